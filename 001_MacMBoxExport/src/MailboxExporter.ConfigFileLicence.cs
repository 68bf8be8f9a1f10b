/*
 * Reads and appends lines of an encrypted config file kept under the common application data
 * folder, where every line is encrypted on its own and decrypted one at a time while scanning.
 * ReadEntryFromConfigFile and CheckProductType look for the first line containing
 * ConstantsDll.FORMAT1 and act on the text that follows it, ReadLicFromConfigFile takes values by
 * line position and also stores two of them in static ConstantsDll fields, and
 * AddEntryInToConfigFile appends one encrypted line. All four build the same path, so moving the
 * file means changing each of them. Each method catches exceptions in its body and logs them
 * through LogDll.
 */
using System;
using System.IO;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public string ReadEntryFromConfigFile()
        {
            string keyPrefix = ConstantsDll.FORMAT1;
            string retDevUserName = string.Empty;
            try
            {
                // The path is common application data, then PRODUCTROOTDIR, then PRODUCTNAMEDIR,
                // then CONFIGFILE, joined with BACKSLASH.
                string configFile = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConstantsDll.BACKSLASH, string.Concat(ConstantsDll.PRODUCTROOTDIR, ConstantsDll.BACKSLASH, ConstantsDll.PRODUCTNAMEDIR), ConstantsDll.BACKSLASH, ConstantsDll.CONFIGFILE);
                if (!System.IO.File.Exists(configFile))
                {
                    // A missing file returns the same TWOFIVE value as the failure path, so
                    // callers cannot tell the two cases apart.
                    return (ConstantsDll.TWOFIVE);
                }

                using (var sr = new StreamReader(new FileStream(configFile, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string decryptString = Security.Decrypt(line, ConstantsDll.ENC_DEC_KEY);
                        // Contains matches the prefix anywhere in the line, but Substring drops a
                        // number of leading characters equal to the prefix length. The result is
                        // the text after the prefix only when the prefix starts the line, and the
                        // break keeps the first match.
                        if (decryptString.Contains(keyPrefix))
                        {
                            retDevUserName = decryptString.Substring(keyPrefix.Length);
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                var message = string.Format(ConstantsDll.EXCEPTION_IS_FORMAT, exception);
                bool result = LogDll.WriteErrorLog(ConstantsDll.FUNCTION_INPUT_PARAMETER_ERROR + message + ConstantsDll.SYSTEM_SERVER_IS_NOT_READACHABLE);
                // Any exception, even one raised after a match, replaces the found value with
                // TWOFIVE.
                retDevUserName = ConstantsDll.TWOFIVE;
            }

            return (retDevUserName);
        }

        public int ReadLicFromConfigFile(ref string type, ref string email, ref string lic)
        {
            // The outputs are cleared first, so a missing file, a short file or an early exception
            // never leaves the caller's earlier values in place.
            email = String.Empty;
            lic = String.Empty;
            type = String.Empty;
            string keyPrefix = ConstantsDll.FORMAT1;
            try
            {
                string configFile = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConstantsDll.BACKSLASH, string.Concat(ConstantsDll.PRODUCTROOTDIR, ConstantsDll.BACKSLASH, ConstantsDll.PRODUCTNAMEDIR), ConstantsDll.BACKSLASH, ConstantsDll.CONFIGFILE);
                if (!System.IO.File.Exists(configFile))
                {
                    return (ConstantsDll.ZERO_INT);
                }

                using (var sr = new StreamReader(new FileStream(configFile, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    // The count starts at ONE_INT and grows by ONE_INT per line, so the
                    // comparisons with TWO_INT through SIX_INT pick lines by position. The first
                    // line is decrypted but feeds no output.
                    int count = ConstantsDll.ONE_INT;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string decryptString = Security.Decrypt(line, ConstantsDll.ENC_DEC_KEY);
                        // The type needs both the right position and the prefix. If that line
                        // lacks the prefix, type stays empty and the method returns ZERO_INT.
                        if ((count == ConstantsDll.TWO_INT) && decryptString.Contains(keyPrefix))
                        {
                            type = decryptString.Substring(keyPrefix.Length);
                        }

                        if (count == ConstantsDll.THREE_INT)
                        {
                            email = decryptString;
                        }

                        if (count == ConstantsDll.FOUR_INT)
                        {
                            lic = decryptString;
                        }

                        if (count == ConstantsDll.FIVE_INT)
                        {
                            // These two assignments change static state seen by other code, and a
                            // file with fewer lines leaves them unchanged.
                            ConstantsDll.LoginText = decryptString;
                        }

                        if (count == ConstantsDll.SIX_INT)
                        {
                            ConstantsDll.NINE25 = decryptString;
                        }

                        count = count + ConstantsDll.ONE_INT;
                    }

                    // ONE_INT is returned only when the type is longer than TEN_INT characters.
                    // Any shorter type falls through to ZERO_INT, even though email and lic are
                    // still filled.
                    if (type.Length > ConstantsDll.TEN_INT)
                    {
                        return (ConstantsDll.ONE_INT);
                    }
                }
            }
            catch (Exception exception)
            {
                var message = string.Format(ConstantsDll.EXCEPTION_IS_FORMAT, exception);
                // On an exception, outputs set before the failure keep their values, while the
                // method returns ZERO_INT.
                bool result = LogDll.WriteErrorLog(ConstantsDll.FUNCTION_INPUT_PARAMETER_ERROR + message + ConstantsDll.SYSTEM_SERVER_IS_NOT_READACHABLE);
            }

            return (ConstantsDll.ZERO_INT);
        }

        public int CheckProductType()
        {
            int retvalue;
            try
            {
                string configFile = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConstantsDll.BACKSLASH, string.Concat(ConstantsDll.PRODUCTROOTDIR, ConstantsDll.BACKSLASH, ConstantsDll.PRODUCTNAMEDIR), ConstantsDll.BACKSLASH, ConstantsDll.CONFIGFILE);

                // FIVE_INT remains when the file exists but no prefixed line holds
                // ConstantsDll.NULL or LT_DEMO.
                retvalue = ConstantsDll.FIVE_INT;
                if (!System.IO.File.Exists(configFile))
                {
                    return (ConstantsDll.THREE_INT);
                }

                using (var sr = new StreamReader(new FileStream(configFile, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {

                        // Lines are decrypted with SECURITY_KEY, the key AddEntryInToConfigFile
                        // encrypts with.
                        string decryptString = Security.Decrypt(line, ConstantsDll.SECURITY_KEY);
                        if (decryptString.Contains(ConstantsDll.FORMAT1))
                        {
                            // This skips SEVEN_INT characters whatever the prefix length. A
                            // prefixed line with any other value does not stop the scan, so a
                            // later line can still match.
                            string strValue = decryptString.Substring(ConstantsDll.SEVEN_INT);
                            if (strValue == ConstantsDll.NULL)
                            {
                                retvalue = ConstantsDll.TWO_INT;
                                break;
                            }
                            else if (strValue == ConstantsDll.LT_DEMO)
                            {
                                retvalue = ConstantsDll.ONE_INT;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                var message = string.Format(ConstantsDll.EXCEPTION_IS_FORMAT, exception);
                bool result = LogDll.WriteErrorLog(ConstantsDll.FUNCTION_INPUT_PARAMETER_ERROR + message + ConstantsDll.SYSTEM_SERVER_IS_READACHABLE);
                // FOUR_INT marks an exception during the path, open or read steps.
                retvalue = ConstantsDll.FOUR_INT;
            }

            return (retvalue);
        }
        public void AddEntryInToConfigFile(string strData)
        {
            try
            {
                string configFile = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConstantsDll.BACKSLASH, string.Concat(ConstantsDll.PRODUCTROOTDIR, ConstantsDll.BACKSLASH, ConstantsDll.PRODUCTNAMEDIR), ConstantsDll.BACKSLASH, ConstantsDll.CONFIGFILE);

                // Append mode creates the file when it is absent but not its folders. A missing
                // folder throws, and the exception is only logged.
                FileStream fileStream = new FileStream(configFile, FileMode.Append, FileAccess.Write);

                StreamWriter writer = new StreamWriter(fileStream);

                // One encrypted string per WriteLine matches the readers, which decrypt line by
                // line.
                string strEncrypt = Security.Encrypt(strData, ConstantsDll.SECURITY_KEY);
                writer.WriteLine(strEncrypt);

                // The writer is closed first so its buffered text is flushed before the stream
                // closes.
                writer.Close();
                fileStream.Close();
            }
            catch (Exception exception)
            {
                var message = string.Format(ConstantsDll.EXCEPTION_IS_FORMAT, exception);
                bool result = LogDll.WriteErrorLog(ConstantsDll.FUNCTION_INPUT_PARAMETER_ERROR + message + ConstantsDll.UNABLE_TO_CREATE_FILE_ON_SERVER);
            }
        }
    }
}

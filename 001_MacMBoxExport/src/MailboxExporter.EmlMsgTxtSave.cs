/*
 * Builds collision-free output paths for EML, EMLX, MSG and TXT exports, and writes messages and
 * contacts with Aspose.Email. Each path builder joins a folder, a subfolder part and a file name
 * with ConstantsDll.TEN, then appends ConstantsDll.NINE and a counter until no file has that name.
 * Paths over 250 characters are cut to 240 plus the extension, and the result is probed by
 * creating and deleting an empty file. A caller gets a path from a MakeUnique method before
 * calling the matching Save method, and every method returns a fixed integer code.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System;
using System.Collections.Generic;
using System.IO;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Writes the chosen path into strActualName. For type 2 it also writes a temporary .msg
        /// path into strTempFileName1. index must be a valid position in
        /// ConvertedEMailsPerFolderCountList, because the fallback name reads that list. Example:
        /// if the base .eml name and the name with counter 1 both exist, the loop settles on
        /// counter 2.
        /// </summary>
        public int MakeUniqueEmlOrEmlxPath(ref string strActualName, string DFP, string str, string strFileSavingName, int index, ref string strTempFileName1, int iExportType)
        {
            strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".eml";

            int temp = 1;
            while (File.Exists(strActualName))
            {
                strActualName = "";

                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + temp + ".eml";
                temp = temp + 1;
            }


            try
            {
                // Remove keeps only the first 240 characters, so a 260-character path becomes 240
                // characters plus ".eml", 244 in all. The cut can drop the counter suffix added
                // above, so existence is checked again with a fresh counter.
                if (strActualName.Length > (250))
                {
                    string strFileNameWithoutExtension = "";
                    strFileNameWithoutExtension = strActualName.Remove(240, strActualName.Length - 240);
                    strActualName = strFileNameWithoutExtension;
                    strActualName = strActualName + ".eml";
                    int temp1 = 1;
                    while (File.Exists(strActualName))
                    {
                        strActualName = strFileNameWithoutExtension + ConstantsDll.NINE + temp1 + ".eml";
                        temp1 = temp1 + 1;
                    }
                }
                // Creating and closing an empty file tests whether the path can be written. If
                // this throws, the catch only logs, no file exists, and the else branch below
                // switches to the short fallback name.
                File.Create(strActualName).Close();
            }
            catch (Exception e)
            {
                string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "File cannot be created");
            }

            // The probe file is deleted so the later save can write to this path. If deletion
            // throws, the short fallback name is used instead.
            if (File.Exists(strActualName))
            {
                try
                {

                    File.Delete(strActualName);
                }
                catch (Exception e)
                {
                    string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                    bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "file name too long");
                    strActualName = DFP + ConstantsDll.TEN + ConvertedEMailsPerFolderCountList[index] + ".eml";

                }
            }
            else
            {
                // The fallback name is just the folder, the separator and this folder's
                // converted-message count, which avoids the long composed name.
                strActualName = DFP + ConstantsDll.TEN + ConvertedEMailsPerFolderCountList[index] + ".eml";
            }

            // For type 2, the EML name chosen above is discarded. The whole search and probe runs
            // again with the ".EMLX" extension.
            if (iExportType == 2)
            {
                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".EMLX";

                temp = 1;
                while (File.Exists(strActualName))
                {
                    strActualName = "";

                    strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + temp + ".EMLX";
                    temp = temp + 1;
                }


                try
                {
                    if (strActualName.Length > (250))
                    {
                        string strFileNameWithoutExtension = "";
                        strFileNameWithoutExtension = strActualName.Remove(240, strActualName.Length - 240);
                        strActualName = strFileNameWithoutExtension;
                        strActualName = strActualName + ".EMLX";
                        int temp1 = 1;
                        while (File.Exists(strActualName))
                        {
                            strActualName = strFileNameWithoutExtension + ConstantsDll.NINE + temp1 + ".EMLX";
                            temp1 = temp1 + 1;
                        }
                    }
                    File.Create(strActualName).Close();
                }
                catch (Exception e)
                {
                    string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                    LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "File cannot be created");
                }

                if (File.Exists(strActualName))
                {
                    try
                    {

                        File.Delete(strActualName);
                    }
                    catch (Exception e)
                    {
                        string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                        bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "file name too long");
                        strActualName = DFP + ConstantsDll.TEN + ConvertedEMailsPerFolderCountList[index] + ".EMLX";

                    }
                }
                else
                {
                    strActualName = DFP + ConstantsDll.TEN + ConvertedEMailsPerFolderCountList[index] + ".EMLX";
                }
                // This temporary MSG path is not checked for uniqueness. SaveMessageAsEmlOrEmlx
                // writes to it and then deletes it.
                strTempFileName1 = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".msg";



            }


            return 27;
        }

        /// <summary>
        /// Type 2 produces EMLX by a round trip: save as MSG to the temporary path, load that file
        /// back, save it as EMLX, then delete the temporary file. Any other type saves plain EML
        /// directly. The ref message itself is not replaced.
        /// </summary>
        public int SaveMessageAsEmlOrEmlx(int iExportType, ref MailMessage mailMessage, string strActualName, string strTempFileName1)
        {
            if (iExportType == 2)
            {
                mailMessage.Save(strTempFileName1, SaveOptions.DefaultMsg);
                MailMessage emlxMail = MailMessage.Load(strTempFileName1);
                emlxMail.Save(strActualName, SaveOptions.CreateSaveOptions(MailMessageSaveType.EmlxFormat));
                // The temporary MSG is removed only after the EMLX save succeeds. If an exception
                // is thrown earlier, it propagates and the temporary file stays on disk.
                if (File.Exists(strTempFileName1))
                {
                    File.Delete(strTempFileName1);
                }
            }
            else
            {
                mailMessage.Save(strActualName, SaveOptions.DefaultEml);
            }

            return 28;
        }

        /// <summary>
        /// Follows the same search, truncation and probe steps as the EML path builder. Its
        /// fallback name uses iCurConvertedEMailsPerFolder directly instead of reading the count
        /// list.
        /// </summary>
        public int MakeUniqueMsgPath(ref string strActualName, string DFP, string str, string strFileSavingName, int iCurConvertedEMailsPerFolder)
        {
            strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".msg";

            int temp = 1;
            while (File.Exists(strActualName))
            {
                strActualName = "";

                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + temp + ".msg";
                temp = temp + 1;
            }
            try
            {
                if (strActualName.Length > (250))
                {
                    string strFileNameWithoutExtension = "";
                    strFileNameWithoutExtension = strActualName.Remove(240, strActualName.Length - 240);
                    strActualName = strFileNameWithoutExtension;
                    strActualName = strActualName + ".msg";


                    int temp1 = 1;
                    while (File.Exists(strActualName))
                    {
                        strActualName = strFileNameWithoutExtension + ConstantsDll.NINE + temp1 + ".msg";
                        temp1 = temp1 + 1;
                    }
                }
                File.Create(strActualName).Close();
            }
            catch (Exception e)
            {
                string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "File cannot be created");
            }
            if (File.Exists(strActualName))
            {
                try
                {

                    File.Delete(strActualName);
                }
                catch (Exception e)
                {
                    string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                    bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "file name too long");
                    strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder + ".msg";

                }
            }
            else
            {
                strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder + ".msg";
            }





            return 29;
        }

        public int SaveMessageAsMsg(ref MailMessage mailMessage, string strActualName)
        {
            // Saves in Unicode MSG format, and PreserveOriginalDates keeps the message's own dates
            // instead of the save time.
            MsgSaveOptions msgSaveOptions = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
            msgSaveOptions.PreserveOriginalDates = true;
            mailMessage.Save(strActualName, msgSaveOptions);

            return 30;
        }

        public int SaveContactAsVCard(ref MapiContact mapiMessageItem, string strActualName)
        {
            // Writes the contact to strActualName in vCard format. No uniqueness check is made
            // here, so the caller supplies the final path.
            mapiMessageItem.Save(strActualName, ContactSaveFormat.VCard);

            return 31;
        }

        /// <summary>
        /// Serializes the message to an in-memory EML stream and treats fewer than 20 bytes as
        /// nearly empty. If serialization throws, the error is logged and the method returns false,
        /// so a failed message counts as not empty.
        /// </summary>
        public bool IsMessageNearlyEmpty(MailMessage mailMessage)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                mailMessage.Save(memoryStream, SaveOptions.DefaultEml);
                if (memoryStream.Length < (20))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "Size of the mail message is less than 20");
            }
            return false;
        }

        /// <summary>
        /// Does the same check but saves into the caller's stream, so the caller can reuse the
        /// serialized bytes afterwards. The length test counts any bytes already in the stream, and
        /// the stream must be non-null.
        /// </summary>
        public bool SaveEmlAndCheckNearlyEmpty(MailMessage mailMessage, ref MemoryStream memoryStream)
        {
            try
            {
                mailMessage.Save(memoryStream, SaveOptions.DefaultEml);
                if (memoryStream.Length < (20))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "Size of the mail message is less than 20");
            }
            return false;
        }

        /// <summary>
        /// Drops the last four characters of strActualName and adds ".txt", so "a.eml" becomes
        /// "a.txt" and "a.msg" becomes "a.txt". Unlike the other path builders, it does not search
        /// for a free .txt name or probe the file.
        /// </summary>
        public int MakeTxtPath(ref string strDOCFileName, string strActualName)
        {
            int oldFileLength = strActualName.Length;
            try
            {

                strDOCFileName = strActualName.Substring(0, oldFileLength - 4);
                strDOCFileName = strDOCFileName + ".txt";

                // Above 250 characters, the first 240 characters of strActualName are kept and the
                // extension ".hmtl" is used, as written. A counter is then appended until no file
                // has that name.
                if (strDOCFileName.Length > (250))
                {
                    string strFileNameWithoutExtension = "";
                    strFileNameWithoutExtension = strActualName.Remove(240, strActualName.Length - 240);
                    strDOCFileName = strFileNameWithoutExtension;
                    strDOCFileName = strDOCFileName + ".hmtl";


                    int temp1 = 1;
                    while (File.Exists(strDOCFileName))
                    {
                        strDOCFileName = strFileNameWithoutExtension + ConstantsDll.NINE + temp1 + ".hmtl";
                        temp1 = temp1 + 1;
                    }
                }
            }
            catch (Exception e)
            {
                // On any exception, the error is logged and the name falls back to the plain
                // ".txt" form without a length limit.
                string strErorrMessage = string.Format(ConstantsDll.TWELVE, e);
                bool bCreateLog = LogDll.WriteErrorLog("Source MSOutlook" + strErorrMessage + "File cannot be created");
                strDOCFileName = strActualName.Substring(0, oldFileLength - 4);
                strDOCFileName = strDOCFileName + ".txt";
            }
            return 32;
        }


    }
}

/*
 * Builds a Word document for one mail message and saves attachments to disk, using the
 * Aspose.Email and Aspose.Words libraries. ConvertMessageToDoc saves each attachment of a
 * MapiMessage under a cleaned, collision-free name. It then assembles an HTML header of date,
 * sender, recipients, subject and attachment names around a body read from a file, and converts
 * that HTML to DOCX. IsAttachmentTooLarge and IsSizeOverAttachmentLimit compare a byte count
 * against a limit scaled from a double argument. SaveMapiAttachmentToFolder writes one attachment
 * into a subfolder, refusing names that resolve outside it. Every failure is logged through
 * LogDll, and callers receive an EnumDll status code or a bool rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        #region Function creates htm
        /// <summary>
        /// This function creates htm, attachment files.
        /// </summary>
        /// <param name="mapiMessage">mapiMessage</param>
        /// <param name="strAttDir">strAttDir</param>        
        /// <param name="mailMessage">mailMessage</param>
        /// <param name="str">str</param>
        /// <param name="strDOCFileName">strDOCFileName</param>
        public int ConvertMessageToDoc(MapiMessage mapiMessage, string strAttDir, Aspose.Email.MailMessage mailMessage, string str, string strDOCFileName)
        {
            // Accumulates each non-empty attachment name followed by a "<br>" break, for the
            // attachment row of the HTML header.
            string strTemp = string.Empty;
            string html;
            string strAttachmentName;

            try
            {

                foreach (MapiAttachment att in mapiMessage.Attachments)
                {
                    try
                    {
                        string strFileName = string.Empty;

                        // The name comes from the first non-null of LongFileName, DisplayName and
                        // FileName, falling back to a fixed placeholder. A non-null but empty name
                        // is kept as empty.
                        if (att.LongFileName != null)
                            strFileName = att.LongFileName;
                        else if (att.DisplayName != null)
                            strFileName = att.DisplayName;
                        else if (att.FileName != null)
                            strFileName = att.FileName;
                        else
                            strFileName = "AspImageS";

                        // Empty names are left out of the header list but still go on to be saved.
                        if (strFileName.Length > 0)
                        {

                            strTemp = strTemp + strFileName;
                            strTemp = strTemp + "<br>";
                        }

                        string strFileNameTime = strFileName.Trim();

                        // Characters that Windows forbids in file names, including both slash
                        // kinds, become underscores, so the name cannot point into another folder.
                        // For example, "a/b:c.txt" becomes "a_b_c.txt".
                        strFileName = strFileName.Replace('^', '_');
                        strFileName = strFileName.Replace('`', '_');
                        strFileName = strFileName.Replace('/', '_');
                        strFileName = strFileName.Replace('\\', '_');
                        strFileName = strFileName.Replace('\0', '_');
                        strFileName = strFileName.Replace(':', '_');
                        strFileName = strFileName.Replace('*', '_');
                        strFileName = strFileName.Replace('?', '_');
                        strFileName = strFileName.Replace('<', '_');
                        strFileName = strFileName.Replace('>', '_');
                        strFileName = strFileName.Replace('|', '_');
                        strFileName = strFileName.Replace('"', '_');

                        strAttachmentName = strAttDir + ConstantsDll.TEN + strFileName;

                        // Each renamed candidate is built from the original name held here, so
                        // suffixes replace rather than stack. If "report.pdf" exists, the loop
                        // tries "report" + NINE + "0" + ".pdf", then "…1.pdf", until a free name
                        // is found.
                        string strAttachmentNameTmp = strAttachmentName;
                        int iCount = 0;
                        while (File.Exists(strAttachmentName))
                        {
                            FileInfo fileInfo = new FileInfo(strAttachmentNameTmp);
                            String path = fileInfo.DirectoryName;
                            String filename = fileInfo.Name;
                            String extension = fileInfo.Extension;
                            String filenameWithoutExtension = filename.Remove(filename.Length - extension.Length, extension.Length);

                            strAttachmentName = strAttDir + ConstantsDll.TEN + filenameWithoutExtension + ConstantsDll.NINE + iCount.ToString() + extension;
                            iCount = iCount + 1;
                        }
                        // Creating the directory does nothing if it already exists, and it must
                        // happen before Save can write into it.
                        Directory.CreateDirectory(strAttDir);
                        att.Save(strAttachmentName);
                    }


                    catch (Exception ex)
                    {
                        string strException;
                        strException = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.FIVEONE);
                    }

                }


            }

            catch (Exception exxx)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, exxx);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.FIVETWO);
            }
            byte[] bytes;
            // Reads the body file before any HTML is built. This call is not inside a try, so a
            // missing or unreadable file throws to the caller instead of returning eCONVFAILURE.
            bytes = System.IO.File.ReadAllBytes(str);
            html = ConstantsDll.HTMLSTART;
            try
            {
                // The date row uses the MAPI delivery time and falls back to the MailMessage date
                // only when that text is empty.
                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                {
                    html = html + ConstantsDll.SIXONETWO + mapiMessage.DeliveryTime.ToString() + ConstantsDll.DATEANDTIME_TD;
                }
                else
                {
                    if (mailMessage.Date.ToString().Length > 0)
                    {
                        html = html + ConstantsDll.SIXONETWO + mailMessage.Date.ToString() + ConstantsDll.DATEANDTIME_TD;
                    }
                }
            }
            catch (Exception e1)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e1);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXZEROZERO);
            }
            try
            {
                // Each header row has its own try, so a null or failing field (here From) is
                // logged and only that row is skipped. Angle brackets are stripped from the
                // address text.
                if (((object)mailMessage.From).ToString().Length > 0)
                {
                    string strFrom = ((object)mailMessage.From).ToString();
                    strFrom = strFrom.Replace("<", "");
                    strFrom = strFrom.Replace(">", "");
                    html = html + ConstantsDll.SIXONEFIVEOFIVE + strFrom + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception e2)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e2);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXZEROONE);
            }

            try
            {
                if (((object)mailMessage.To).ToString().Length > 0)
                {
                    string strTo = ((object)mailMessage.To).ToString();
                    strTo = strTo.Replace("<", "");
                    strTo = strTo.Replace(">", "");
                    html = html + ConstantsDll.SIXONESIXNINETWO + strTo + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception e3)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e3);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXZERONINE);
            }

            try
            {
                // The CC and Bcc rows are added only when the collection holds at least one
                // address.
                if (mailMessage.CC.Count > 0)
                {
                    string strTo = ((object)mailMessage.CC).ToString();
                    strTo = strTo.Replace("<", "");
                    strTo = strTo.Replace(">", "");
                    html = html + ConstantsDll.SIXONEEIGHTFOUR + strTo + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception e4)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e4);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXZERONINEZERO);
            }
            try
            {
                if (mailMessage.Bcc.Count > 0)
                {
                    string strTo = ((object)mailMessage.Bcc).ToString();
                    strTo = strTo.Replace("<", "");
                    strTo = strTo.Replace(">", "");
                    html = html + ConstantsDll.SIXONENINEFOUR + strTo + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception e5)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e5);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXONEZEROONE);
            }
            try
            {
                string resultString = string.Empty;
                if (mailMessage.Subject.ToString().Length > 0)
                {
                    html = html + ConstantsDll.SIXONETWOEIGHTTHREE + mailMessage.Subject.ToString() + ConstantsDll.DATEANDTIME_TD;

                    string strSub = mailMessage.Subject.ToString();
                    strSub.Trim();
                    string strTMP = strSub.Replace('^', '_').Replace('`', '_').Replace('/', '_').Replace('\0', '_').Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_').Replace('"', '_');
                }
            }
            catch (Exception e6)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e6);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.SIXONETWOEIGHT);
            }

            // The attachment row appears only when at least one attachment had a non-empty name.
            if (strTemp.Length > 0)
            {
                html = html + ConstantsDll.SIXONETHREETHREE + strTemp.ToString() + ConstantsDll.DATEANDTIME_TD;
            }

            html = html + ConstantsDll.SIXONEFOURFOUR;

            // The body bytes are decoded as UTF-8 and placed between the header constants, so the
            // body file is expected to be UTF-8 text.
            html = html + Encoding.UTF8.GetString(bytes);

            html = html + ConstantsDll.SIXONEFOURSIXSIX;

            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(html));

            try
            {
                String strDOCFileNameonly = "";
                // Drops the last four characters of the target name to get the stem for numbering.
                // A name shorter than four characters throws here, and the catch below returns
                // eCONVFAILURE.
                strDOCFileNameonly = strDOCFileName.Substring(0, strDOCFileName.Length - 4);
                int DOCCount = 1;
                // Numbering starts at 1. If "x.docx" exists, the next name tried is "x" + NINE +
                // "1" + SIXONEFIVESEVEN, then "…2", and so on.
                while (File.Exists(strDOCFileName))
                {
                    strDOCFileName = strDOCFileNameonly + ConstantsDll.NINE + DOCCount.ToString() + ConstantsDll.SIXONEFIVESEVEN;
                    DOCCount = DOCCount + 1;
                }
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(html);
                writer.Flush();
                // Rewinds the stream so that Aspose.Words reads the HTML from its first byte.
                stream.Position = 0;
            }
            catch (Exception e)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.FIVETWO);
                return (int)EnumDll.enumMbox.eCONVFAILURE;
            }

            try
            {
                // Loads the stream with UTF-8 declared, matching how the HTML was encoded, then
                // saves it in DOCX format whatever the file name's extension.
                Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions() { Encoding = Encoding.UTF8 };
                Aspose.Words.Document doc = new Aspose.Words.Document(stream, loadOptions);

                doc.Save(strDOCFileName, Aspose.Words.SaveFormat.Docx);
            }

            catch (Exception e)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.FIVETWO);
                return (int)EnumDll.enumMbox.eCONVFAILURE;
            }
            // Success is returned only after the document has been saved. Attachment and
            // header-row failures above are logged but do not change the result.
            return (int)EnumDll.enumMbox.eSUCCESS;
        }

        #endregion Function creates htm

        #region Function checks limit of size
        /// <param name="att">att</param>
        /// <param name="dTab3AttSizeCheckDouble1">dTab3AttSizeCheckDouble1</param>
        /// <returns>True or False</returns>
        public bool IsAttachmentTooLarge(MapiAttachment att, double dTab3AttSizeCheckDouble1)
        {
            try
            {


                // Measures the attachment by saving it completely into memory, so the whole
                // attachment is held in RAM while it is checked.
                MemoryStream memStream = new MemoryStream();
                att.Save(memStream);
                long attSize = memStream.Length;
                // The limit is the argument multiplied by two constants and rounded to a long by
                // Convert.ToInt64. If the product overflows a long, the exception is caught and
                // the method returns false.
                long maxAttachmentSize = Convert.ToInt64((dTab3AttSizeCheckDouble1) * ConstantsDll.FIVENINEPOINTTWO * ConstantsDll.THREETHREEZERO);
                // Strictly greater: an attachment exactly equal to the limit is not reported as
                // too large.
                if (attSize > maxAttachmentSize)
                {
                    return true;
                }
            }
            catch (Exception e6)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e6);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.THREEFIVEFIVE);


            }
            return false;
        }

        /// <param name="size">size</param>
        /// <param name="dTab3AttSizeCheckDouble1">dTab3AttSizeCheckDouble1</param>
        /// <returns>True or False</returns>
        public bool IsSizeOverAttachmentLimit(int size, double dTab3AttSizeCheckDouble1)
        {
            try
            {
                // Same comparison as IsAttachmentTooLarge, but against a byte count the caller
                // supplies, widened from int to long. Nothing needs to be serialized.
                long attSize = size;
                long maxAttachmentSize = Convert.ToInt64((dTab3AttSizeCheckDouble1) * ConstantsDll.FIVENINEPOINTTWO * ConstantsDll.THREETHREEZERO);
                if (attSize > maxAttachmentSize)
                {
                    return true;
                }
            }
            catch (Exception e6)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e6);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.THREEEIGHTTOW);
            }
            return false;
        }
        #endregion Function checks limit of size

        #region Function 3.2 to save Attachments

        /// <param name="DFP">DFP</param>
        /// <param name="strTempItem">strTempItem</param>
        /// <param name="strAttachmentName">strAttachmentName</param>
        /// <param name="att">att</param>
        /// <returns>True or False</returns>
        public bool SaveMapiAttachmentToFolder(string DFP, String strTempItem, String strAttachmentName, MapiAttachment att)
        {
            try
            {
                // The attachment folder is DFP joined to strTempItem with ConstantsDll.TEN, and it
                // is created on first use.
                String strAttachmentExtractionFolder = DFP + ConstantsDll.TEN + strTempItem;
                if (!Directory.Exists(strAttachmentExtractionFolder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(strAttachmentExtractionFolder);
                }
                String strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + strAttachmentName;

                // Normalizes the folder to an absolute path ending in exactly one separator.
                // Comparing against that trailing separator stops a sibling folder such as "out2"
                // from passing as inside "out".
                string strFolderFull = Path.GetFullPath(strAttachmentExtractionFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The attachment name is not cleaned in this method, so names like "..\x" are
                // resolved first. Any result outside the folder is rejected through the catch,
                // which returns false.
                if (!Path.GetFullPath(strAttachmentPath).StartsWith(strFolderFull, StringComparison.Ordinal))
                {
                    throw new IOException("Attachment path is outside the extraction folder: " + strAttachmentName);
                }

                // Collision numbering matches ConvertMessageToDoc: suffixes start at 0 and are
                // always built from the original name.
                String strAttachmentPathTmp = strAttachmentPath;
                int iCount = 0;
                while (File.Exists(strAttachmentPath))
                {
                    FileInfo fileInfo = new FileInfo(strAttachmentPathTmp);
                    String path = fileInfo.DirectoryName;
                    String filename = fileInfo.Name;
                    String extension = fileInfo.Extension;
                    String filenameWithoutExtension = filename.Remove(filename.Length - extension.Length, extension.Length);

                    strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + filenameWithoutExtension + ConstantsDll.NINE + iCount.ToString() + extension;
                    iCount = iCount + 1;
                }

                att.Save(strAttachmentPath);

                return true;
            }
            catch (Exception e6)
            {
                string strException;
                strException = string.Format(ConstantsDll.TWELVE, e6);
                LogDll.WriteErrorLog(ConstantsDll.SIX + strException + ConstantsDll.THREEEIGHTTHREE);
                return false;
            }
        }
        #endregion Function 3.2 to save Attachments
    }
}

/*
 * Helpers for a mailbox export. They derive the MIME type, content ID and HTML-encoded text of
 * attachments shown in HTML, format byte sizes, and load one CSV column into OfficeAdminUserList.
 * They also split folder names, create nested folders through an EWS client, create a Unicode PST,
 * and prepare an mbox path before opening an MboxrdStorageWriter on it. Most methods log failures
 * through LogDll and return a status code or null instead of throwing. Created objects come back
 * through ref parameters, and PrepareMboxFilePath fills the path that OpenMboxWriter opens.
 */
using System;
using System.IO;
using System.Net;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The stored MimeTag is used when it looks like type/subtype. Otherwise the extension of
        /// name is mapped, and unlisted extensions become application/octet-stream.
        /// </summary>
        private static string HtmlAttachmentMimeType(MapiAttachment att, string name)
        {
            try
            {
                string text = att.MimeTag;
                // A slash after the first character rejects empty tags and values such as "png" or
                // "/x". An accepted " Image/PNG " comes back as "image/png".
                if (!string.IsNullOrWhiteSpace(text) && text.IndexOf('/') > 0)
                {
                    return text.Trim().ToLowerInvariant();
                }
            }
            catch
            {
            }

            // An exception while reading MimeTag is swallowed so this lookup still runs.
            // GetExtension keeps the dot and gives null for a null name, which falls through to
            // the default branch.
            string text2 = Path.GetExtension(name) ?? string.Empty;
            switch (text2.ToLowerInvariant())
            {
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".tif":
                case ".tiff":
                    return "image/tiff";
                case ".svg":
                    return "image/svg+xml";
                case ".pdf":
                    return "application/pdf";
                case ".txt":
                    return "text/plain";
                case ".htm":
                case ".html":
                    return "text/html";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Returns the content ID without angle brackets, trying the Unicode property first and the
        /// non-Unicode one when that is blank. Any exception yields an empty string.
        /// </summary>
        private static string HtmlAttachmentContentId(MapiAttachment att)
        {
            try
            {
                string text = att.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W);
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = att.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID);
                }
                string text2 = (text ?? string.Empty).Trim();
                // Every leading and trailing angle bracket is stripped, so "<img01@host>" becomes
                // "img01@host". The last Trim removes spaces that were inside the brackets.
                return text2.Trim(new char[]
                {
            '<',
            '>'
                }).Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string HtmlAttribute(string value)
        {
            // Null becomes empty, quotes and angle brackets are escaped, and carriage returns turn
            // into spaces while line feeds stay.
            return WebUtility.HtmlEncode(value ?? string.Empty).Replace("\r", " ");
        }

        /// <summary>
        /// Uses binary units: below 1024 is whole bytes, below 1048576 is KB, and anything larger
        /// is MB, with one decimal in the current culture.
        /// </summary>
        private static string FormatAttachmentSize(long bytes)
        {
            if (bytes < 1024L)
            {
                return bytes.ToString() + " B";
            }
            if (bytes < 1048576L)
            {
                // For example, 1536 bytes gives "1.5 KB", while 1023 stays "1023 B".
                double num = (double)bytes / 1024.0;
                return num.ToString("F1") + " KB";
            }
            // 5242880 bytes gives "5.0 MB". No larger unit exists, so bigger sizes keep counting
            // in MB.
            double num2 = (double)bytes / 1048576.0;
            return num2.ToString("F1") + " MB";
        }
        /// <summary>
        /// Reloads OfficeAdminUserList from a comma-separated file with the fourth field (index 3)
        /// of each row, including any header row.
        /// </summary>
        public bool readCSV(string file)
        {
            try
            {
                // Because the list is cleared first, an exception leaves only the rows added
                // before it.
                this.OfficeAdminUserList.Clear();
                using (StreamReader streamReader = new StreamReader(file))
                {
                    NReco.Csv.CsvReader csvReader = new NReco.Csv.CsvReader(streamReader, ",");
                    while (csvReader.Read())
                    {
                        string item = csvReader[3];
                        this.OfficeAdminUserList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                string text = string.Format("[Error] : {0}", ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Verify that service is created for this number under Pivotal Workplace");
                return 1 > 0;
            }
            return 1 != 0;
        }
        /// <summary>
        /// Walks a nested path under rootURI one level at a time, reusing or creating each folder,
        /// and leaves the deepest folder's info in exchangeFolderInfoTemp. Returns 0 on success, 1
        /// when the logged error mentions "already exists", and -1 otherwise.
        /// </summary>
        public int CreateEWSFolder(ref Aspose.Email.Clients.Exchange.WebService.IEWSClient client, string folder, string rootURI, ref Aspose.Email.Clients.Exchange.ExchangeFolderInfo exchangeFolderInfoTemp)
        {
            try
            {
                int num;
                do
                {
                    // Each pass takes the text before the first WebPath occurrence as one level.
                    num = folder.IndexOf(ConstantsDll.WebPath);
                    if (num != -1)
                    {
                        string foldername = folder.Substring(0, num);
                        if (client.FolderExists(rootURI, foldername, out exchangeFolderInfoTemp))
                        {
                            // Moving rootURI to this folder's Uri makes the next level its child.
                            rootURI = exchangeFolderInfoTemp.Uri;
                        }
                        else
                        {
                            exchangeFolderInfoTemp = client.CreateFolder(rootURI, foldername);
                            rootURI = exchangeFolderInfoTemp.Uri;
                        }
                        // Drops the level and the single character after it.
                        folder = folder.Remove(0, num + 1);
                    }
                    else
                    {
                        // With no separator left, the remainder is the last level, so it is found
                        // or created and the loop ends.
                        if (client.FolderExists(rootURI, folder, out exchangeFolderInfoTemp))
                        {
                            rootURI = exchangeFolderInfoTemp.Uri;
                            break;
                        }
                        exchangeFolderInfoTemp = client.CreateFolder(rootURI, folder);
                        rootURI = exchangeFolderInfoTemp.Uri;
                        break;
                    }
                }
                while (num != -1);
            }
            catch (Exception ex)
            {
                string text = string.Format("[Error] : {0}", ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - FOLDER CREATION IN CreateEWSFolder:");
                if (text.IndexOf("already exists") != -1)
                {
                    return 1;
                }
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Splits file on the first character of MailBeeDelimeter. An exception, such as from an
        /// empty delimiter, is logged and null is returned.
        /// </summary>
        public string[] getSubDirInfoTree(string root, string file, string MailBeeDelimeter)
        {
            try
            {
                return file.Split(new char[]
                {
                    MailBeeDelimeter[0]
                });
            }
            catch (Exception ex)
            {
                string text = string.Format("[Error] : {0}", ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - FOLDER NAME IN getSubDirInfo:");
            }
            return null;
        }

        /// <summary>
        /// "a_b_c" yields three parts. A null dir is logged and null is returned.
        /// </summary>
        public string[] getSubDirInfo(string dir)
        {
            try
            {
                return dir.Split(new char[]
                {
                    '_'
                });
            }
            catch (Exception ex)
            {
                string text = string.Format(ConstantsDll.TWELVE, ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - FOLDER NAME IN getSubDirInfo:");
            }
            return null;
        }
        /// <summary>
        /// Creates a Unicode PST and returns the storage and its root folder through ref. The store
        /// is then renamed from strDateTime and two ConstantsDll values. Returns 0 on success and 1
        /// after logging.
        /// </summary>
        public int CreatePstFile(ref PersonalStorage PSObject, string strDestFile, ref FolderInfo folderInfo_Write, string strDateTime)
        {
            try
            {
                PSObject = PersonalStorage.Create(strDestFile, FileFormatVersion.Unicode);
                folderInfo_Write = PSObject.RootFolder;
                // If renaming throws, PSObject and folderInfo_Write are already assigned even
                // though 1 is returned.
                PSObject.Store.ChangeDisplayName(strDateTime + ConstantsDll.NINE + ConstantsDll.PRODUCTROOTDIR);
                return 0;
            }
            catch (Exception ex)
            {
                string text = string.Format(ConstantsDll.TWELVE, ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - IN PST CREATION CreatePSTPERUSER:");
            }
            return 1;
        }
        /// <summary>
        /// Builds the mbox name for strTempItem under DFP, ensures that item's directory exists,
        /// and then checks the name by creating and deleting an empty file.
        /// </summary>
        public int PrepareMboxFilePath(ref string strActualName, string strTempItem, string DFP)
        {
            try
            {
                int num = 0;
                // The text after the last TEN becomes the base name. When TEN is absent,
                // LastIndexOf gives -1, so Substring(0) uses the whole item.
                num = strTempItem.LastIndexOf(ConstantsDll.TEN);
                if (num != 0)
                {
                    string str = strTempItem.Substring(num + 1);
                    strActualName = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.TEN + str + ConstantsDll.TWOEIGHT;
                }
                else
                {
                    strActualName = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.TEN + strTempItem + ConstantsDll.TWOEIGHT;
                }
                if (!Directory.Exists(DFP + ConstantsDll.TEN + strTempItem))
                {
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(DFP + ConstantsDll.TEN + strTempItem);
                }
            }
            catch (Exception ex)
            {
                string text = string.Format(ConstantsDll.TWELVE, ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - CREATING DIRECTORY :");
                // If naming or directory creation throws, a flatter name directly under DFP is
                // used.
                strActualName = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.TWOEIGHT;
            }
            try
            {
                int num2 = 1;
                // Names over 259 characters are cut to 255 and given the suffix again. While that
                // file exists, a counter is inserted, so the first retry is text2 + NINE + "1" +
                // TWOEIGHT.
                if (strActualName.Length > 259)
                {
                    string text2 = "";
                    text2 = strActualName.Remove(255, strActualName.Length - 255);
                    strActualName = text2;
                    strActualName += ConstantsDll.TWOEIGHT;
                    num2 = 1;
                    while (File.Exists(strActualName))
                    {
                        strActualName = text2 + ConstantsDll.NINE + num2.ToString() + ConstantsDll.TWOEIGHT;
                        num2++;
                    }
                }
                // An empty file is created and deleted to check that the path is writable.
                // Failures are only logged, and the method still returns 0.
                File.Create(strActualName).Close();
                if (File.Exists(strActualName))
                {
                    File.Delete(strActualName);
                }
            }
            catch (Exception ex2)
            {
                string text3 = string.Format(ConstantsDll.TWELVE, ex2);
                bool flag2 = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text3 + " Exception - CREATE TEMP FILE:");
            }
            return 0;
        }
        /// <summary>
        /// Opens strActualName for writing, truncating any existing file, and wraps it in an
        /// MboxrdStorageWriter returned through ref. Returns 0 on success and 1 after logging.
        /// </summary>
        public int OpenMboxWriter(ref FileStream writeStream, string strActualName, ref MboxrdStorageWriter mboxrdStorageWriter)
        {
            try
            {
                writeStream = new FileStream(strActualName, FileMode.Create, FileAccess.Write);
                mboxrdStorageWriter = new MboxrdStorageWriter(writeStream, true);
            }
            catch (Exception ex)
            {
                string text = string.Format(ConstantsDll.TWELVE, ex);
                bool flag = LogDll.WriteErrorLog(ConstantsDll.NewLineWidth + text + " Exception - mboxrdStorageWriter CREATION :");
                // A writer already assigned, including one passed in from an earlier call, is
                // disposed before 1 is returned.
                if (mboxrdStorageWriter != null)
                {
                    mboxrdStorageWriter.Dispose();
                }
                return 1;
            }
            return 0;
        }

    }
}

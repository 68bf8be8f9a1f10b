/*
 * Holds shared per-instance state for the mailbox exporter, plus a GetAttName overload that reads
 * an attachment name by index. The public lists and settings start empty or unset and can be read
 * and changed by every part of the partial class and by callers. Static members (an e-mail regex,
 * a folder-id cache with its lock, and Graph size limits and error-code tables) are shared by all
 * instances. GetAttName looks up the attachment name on the MailMessage, then always passes it to
 * another GetAttName overload that takes the name as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Email;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Mapi;
using Exception = System.Exception;

using Aspose.Email.Storage.Mbox;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Public mutable instance lists, so every part of the partial class and any caller can
        /// read or change them; each starts empty when the object is created.
        /// </summary>
        public List<string> ToList = new List<string>();
        public List<string> CcList = new List<string>();
        public List<string> BccList = new List<string>();
        public List<string> BodyList = new List<string>();
        public List<string> OfficeAdminUserList = new List<string>();

        public List<string> FromListF = new List<string>();
        public List<string> ToListF = new List<string>();
        public List<string> CcListF = new List<string>();
        public List<string> BccListF = new List<string>();
        public List<string> BodyListF = new List<string>();

        public List<string> inputListFin = new List<string>();
        public List<string> inputListFinFIDDll = new List<string>();
        /// <summary>
        /// Integer lists, unlike most of the string lists around them.
        /// </summary>
        public List<int> inputListFinArchFlag = new List<int>();
        public List<string> inputListFinRoot = new List<string>();
        public List<string> inputListAEmail = new List<string>();
        public List<string> inputListFidAd = new List<string>();
        public List<int> TotEMailsPerFolderCountList = new List<int>();
        public List<string> inputListFinUserEmail = new List<string>();
        public List<string> strMailbox = new List<string>();
        public List<string> BodyListSource = new List<string>();
        public List<int> ConvertedEMailsPerFolderCountList = new List<int>();
        public List<string> FailedFilesNamesPerFolderList = new List<string>();
        public List<int> DeletedAttPerFolderCountList = new List<int>();
        public List<int> FailedEMailsPerFolderCountList = new List<int>();
        public List<string> ExportedStatusList = new List<string>();
        /// <summary>
        /// These lists hold Aspose objects (folder info and mboxrd writers) rather than plain
        /// strings.
        /// </summary>
        public List<FolderInfo> inputListFinPSTFolderInfo = new List<FolderInfo>();
        public List<string> inputListFinOLMFolderInfo = new List<string>();
        public List<MboxrdStorageWriter> inputListFinMBOXFileInfo = new List<MboxrdStorageWriter>();
        public List<string> inputListFinCSVFolderInfo = new List<string>();
        public List<string> inputListFinCSVAttFolderInfo = new List<string>();
        public List<MboxrdStorageWriter> inputListFinTBFileInfo = new List<MboxrdStorageWriter>();
        /// <summary>
        /// Eight comma-separated names in one fixed string.
        /// </summary>
        public string strContentsDll = "Date,Subject,Body,From,To,Cc,Attachments,Path";
        /// <summary>
        /// Fixed strings containing HTML bold markup, each ending in " | YES".
        /// </summary>
        public string bdyDll = "- <b>Matching Content - Exclude</b> (Check to exclude documents that contain this text in the document or attachment. Separate multiple entries by semicolon) | YES";
        public string strContentsCalDll = "- <b>Matching Attachment Content - Include</b> (Check to include documents that contain this text in the attachment. Additional file type filtering may be required. Separate multiple entries by semicolon) | YES";
        public string strContentsConDll = "- <b>Matching Attachment Content - Exclude</b> (Check to exclude documents that contain this text in the attachment. Additional file type filtering may be required. Separate multiple entries by semicolon) | YES";

        public string MailBeeDelimeterDest;
        public bool sourceLoginFlag;

        private static readonly Regex BodyEmailRegex = new Regex("[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,}");

        /// <summary>
        /// Static, so one cache is shared by all instances; keys compare ignoring case. Dictionary
        /// is not thread-safe, so concurrent use needs a lock such as the one below.
        /// </summary>
        private static readonly Dictionary<string, string> folderIdCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object folderIdCacheLock = new object();

        public bool FilterCaseSensitive;
        /// <summary>
        /// 3 × 1024 × 1024 = 3,145,728 bytes.
        /// </summary>
        private const long GraphInlineAttachmentLimit = 3L * 1024L * 1024L;
        /// <summary>
        /// 320 × 1024 × 10 = 3,276,800 bytes, which is ten 320 KiB units.
        /// </summary>
        private const int GraphUploadSliceSize = 320 * 1024 * 10;
        /// <summary>
        /// Upper-case error tokens; "TIMEOUT" appears here and also in the network list.
        /// </summary>
        private static readonly string[] GraphRetryableErrors =
        {
            "GENERALEXCEPTION",
            "FAILEDTOCONVERT",
            "SERVICEUNAVAILABLE",
            "TIMEOUT"
        };
        private static readonly string[] GraphAuthErrors =
        {
            "INVALIDAUTHENTICATIONTOKEN",
            "AUTHENTICATIONFAILED",
            "ERROR_AUTHENTICATION_FAILURE"
        };
        private static readonly string[] GraphNetworkErrors =
        {
            "NETWORKERROR",
            "NETWORK",
            "TIMEDOUT",
            "TIMEOUT",
            "CONNECTIONLOST",
            "CONNECT",
            "SSL",
            "SECURECONNECTIONFAILED"
        };

        /// <summary>
        /// Returns an empty name when the message or its attachments are null, or when iFileNo is
        /// out of range. mapiMessage is not read here and is only forwarded.
        /// </summary>
        public string GetAttName(MapiMessage mapiMessage, MailMessage mailMessages, int iFileNo, int SelectedNamingCon)
        {
            string getAttName = string.Empty;
            try
            {
                if (mailMessages != null)
                {
                    if (mailMessages.Attachments != null)
                    {
                        // Both bounds are checked; with 2 attachments, iFileNo 2 fails the check
                        // and the name stays empty.
                        if (iFileNo >= 0)
                        {
                            if (iFileNo < mailMessages.Attachments.Count)
                            {
                                if (mailMessages.Attachments[iFileNo].Name != null)
                                    getAttName = mailMessages.Attachments[iFileNo].Name.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

                // The exception is logged as red HTML and the log result is ignored. Execution
                // then continues to the delegating call.
                string strLogMessage = string.Format("Exception: {0}", e);
                bool result = LogDll.WriteErrorLog("<FONT COLOR='RED'>" + strLogMessage + "</FONT>");
            }
            // Runs on every path, including after a caught exception, with whatever name was
            // found.
            return GetAttName(mapiMessage, mailMessages, getAttName, iFileNo, SelectedNamingCon);
        }
    }
}

/*
 * Writes per-mailbox CSV reports, validates and signs in to Exchange as a destination or a source,
 * uploads messages to Exchange, and drives the Gmail OAuth source controls and the source IMAP
 * reconnect prompt. Both CSV writers take _mbCsvGate and do nothing until _mbCsvRoot is set.
 * Exchange destination work needs ExchangeValidateAndCapture, then ExchangeLogin, then
 * CreateExchangeFolder; that last call caches a folder URI that the upload methods reuse. The
 * source side follows the same order through ExchangeSourceValidateAndCapture and
 * ExchangeSourceLogin. Most failures are logged with a location code and come back as false or 1
 * rather than as exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net.Mail;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using Foundation;
using MailBee;
using MailBee.ImapMail;
using MailBee.Mime;

using System.Net.Http;
using System.Net.Http.Headers;

using CoreGraphics;

using System.Linq;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
    {
        private void MailboxCsvMessageFailed(int index)
        {
            // A null _mbCsvRoot means CSV reporting is off for this run, so no row is written.
            if (_mbCsvRoot == null)
            {
                return;
            }
            try
            {
                // Each message fields below comes from the shared t_mb* values of the message just
                // handled, and a null becomes an empty cell, so this must be called before those
                // values move on to the next message.
                string user = MailboxLogEmail(index);
                string[] header = { "Folder", "Message No.", "Subject", "From", "Date", "Error" };
                string[] row =
                {
                    ReadList(Constants.class1Obj.inputListFin, index),
                    t_mbMsgNo ?? "",
                    t_mbMsgSubject ?? "",
                    t_mbMsgFrom ?? "",
                    t_mbMsgDate ?? "",
                    t_mbLastError ?? ""
                };
                // The lock keeps the header check and the append in AppendCsvRow together when
                // more than one thread writes to the same mailbox folder.
                lock (_mbCsvGate)
                {
                    AppendCsvRow(Path.Combine(MailboxCsvStateFor(user).Folder, "FailedMessages.csv"), header, row);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a reporting error never stops the export.
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.MCSV.003");
            }
        }
        private void MailboxCsvWriteSummary()
        {
            if (_mbCsvRoot == null)
            {
                return;
            }
            try
            {
                bool batch = ConstantsDll.bBatchModeFlagDest;
                // Export types 24, 25 and 27 change only the label of the sixth column to
                // Processed Messages; the value is still admin.Converted.
                bool migration = iExportType == 24 || iExportType == 25 || iExportType == 27;
                List<string> header = new List<string> { "Mailbox" };
                if (batch)
                {
                    header.Add("Saved to");
                }
                header.AddRange(new[] { "Folders", "Folders Skipped", "Total Messages",
                    migration ? "Processed Messages" : "Converted Messages", "Failed Messages" });
                // A null from SummaryExtraColumn leaves both the column and each row value out, so
                // header and rows keep the same width.
                string extra = SummaryExtraColumn();
                if (extra != null)
                {
                    header.Add(extra);
                }
                header.AddRange(new[] { "Status", "Reason", "Log Folder" });

                List<string[]> rows = new List<string[]>();
                lock (_mbCsvGate)
                {
                    foreach (AdminUserLogStats admin in _adminUserLogStats)
                    {
                        MailboxCsvState state = MailboxCsvStateFor(admin.Email);
                        string status;
                        // The first matching case wins. With Folders=0, SkippedFolders=0 and
                        // OpenFailed set, the result is "Sign-in failed". With Folders=5,
                        // SkippedFolders=3 and OpenFailed set, the result is "Partial", unless the
                        // mailbox was aborted.
                        if (admin.OpenFailed && admin.SkippedFolders >= admin.Folders)
                        {
                            status = "Sign-in failed";
                        }
                        else if (state.Aborted)
                        {
                            status = "Aborted";
                        }
                        else if (state.FailedFolders > 0 || admin.Failed > 0 || admin.OpenFailed)
                        {
                            status = "Partial";
                        }
                        else
                        {
                            status = "Completed";
                        }
                        List<string> row = new List<string> { admin.Email };
                        if (batch)
                        {
                            row.Add(admin.Destination ?? string.Empty);
                        }
                        row.AddRange(new[] { admin.Folders.ToString(), admin.SkippedFolders.ToString(), admin.TotalMessages.ToString(),
                            admin.Converted.ToString(), admin.Failed.ToString() });
                        if (extra != null)
                        {
                            row.Add(admin.Extra.ToString());
                        }
                        // The last cell is the per-mailbox log folder from MailboxCsvStateFor, the
                        // same folder that holds FailedMessages.csv.
                        row.AddRange(new[] { status, state.FirstReason ?? string.Empty, state.Folder });
                        rows.Add(row.ToArray());
                    }
                    string path = Path.Combine(_mbCsvRoot, "MailboxSummary.csv");
                    // The old summary is deleted so AppendCsvRow sees a new file and writes the
                    // header once at the top. If there are no mailboxes, no file is left at all.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    foreach (string[] row in rows)
                    {
                        AppendCsvRow(path, header.ToArray(), row);
                    }
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.MCSV.004");
            }
        }
        /// <summary>
        /// The header is written only when the file did not exist before this call. Callers replace
        /// a file by deleting it first, and they keep the header the same for every row.
        /// </summary>
        private static void AppendCsvRow(string path, string[] header, string[] row)
        {
            bool fresh = !File.Exists(path);
            // The append mode (true) adds to the end of the file. Utf8Bom is used for every write,
            // so the byte-order mark comes only at the start of a new file.
            using (StreamWriter sw = new StreamWriter(path, true, Utf8Bom))
            {
                if (fresh)
                {
                    sw.Write(CsvLine(header));
                }
                sw.Write(CsvLine(row));
            }
        }
        private static string CsvLine(string[] fields)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                string f = fields[i] ?? string.Empty;
                // A field is quoted only if it holds a comma, a quote, CR or LF, or starts or ends
                // with a space. Quotes inside are doubled: He said "hi", ok becomes "He said
                // ""hi"", ok".
                if (f.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0 || f.StartsWith(" ") || f.EndsWith(" "))
                {
                    sb.Append('"').Append(f.Replace("\"", "\"\"")).Append('"');
                }
                else
                {
                    sb.Append(f);
                }
            }
            // Each line ends in CRLF, including the last one, so appended rows never run together.
            sb.Append("\r\n");
            return sb.ToString();
        }
        public bool IsExchangeDestination()
        {
            return ExchangeSettings.IsExchangeExportType(iExportType);
        }
        public bool ExchangeValidateAndCapture()
        {
            try
            {
                // The user and domain are trimmed but the password is not, so spaces at the start
                // or end of a password are kept.
                string user = (Tab2Box4EmailEdit.StringValue ?? string.Empty).Trim();
                string pass = Tab2Box4PassEdit.StringValue ?? string.Empty;
                string domain = (Tab4DomainEdit.StringValue ?? string.Empty).Trim();
                string endpoint = ExchangeSettings.NormalizeUrl(Tab2Box4ServerEdit.StringValue);
                // The checks run in order: user, then password, then URL. The first failure shows
                // one alert and returns before ExchangeSettings is touched, so earlier settings
                // stay as they were.
                if (user.Length == 0)
                {
                    ExchangeDetailsMissingAlert("Please enter the Exchange user name.");
                    return false;
                }
                if (pass.Length == 0)
                {
                    ExchangeDetailsMissingAlert("Please enter the Exchange password.");
                    return false;
                }
                string urlError = ExchangeSettings.ValidateUrl(endpoint);
                if (urlError != null)
                {
                    ExchangeDetailsMissingAlert(urlError);
                    return false;
                }
                // domain\user entered into the user box is split out when no domain was given.
                int sep = user.IndexOf('\\');
                // The split needs a backslash that is neither first nor last. For "CORP\jdoe" with
                // an empty domain box, domain becomes "CORP" and user becomes "jdoe". A domain
                // typed in the box prevents the split.
                if (sep > 0 && sep < user.Length - 1 && domain.Length == 0)
                {
                    domain = user.Substring(0, sep).Trim();
                    user = user.Substring(sep + 1).Trim();
                }
                if (user.IndexOf('@') >= 0)
                {
                    domain = string.Empty;
                }
                // The settings are cleared before being filled, so no value from an earlier
                // capture survives. Authentication is always Basic here.
                ExchangeSettings.Clear();
                ExchangeSettings.Url = endpoint;
                ExchangeSettings.AuthMode = ExchangeAuthMode.Basic;
                ExchangeSettings.User = user;
                ExchangeSettings.Password = pass;
                ExchangeSettings.Domain = domain;
                ExchangeSettings.IgnoreCertificateErrors = Tab2Box4ACheck.State == NSCellStateValue.On;
                ExchangeSettings.IsAdminMode = Tab2Box4PCheck.State == NSCellStateValue.On;
                EWSEmail = user;
                EWSPass = pass;
                EWSServer = ExchangeSettings.Host;
                // The normalized URL is written back to the field, so the user sees the form that
                // will be used.
                Tab2Box4ServerEdit.StringValue = endpoint;
                return true;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EVAC.001");
                ExchangeDetailsMissingAlert("Could not read the Exchange details from the screen.");
                return false;
            }
        }
        private void ExchangeDetailsMissingAlert(string message)
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Exchange Server",
                    InformativeText = message
                };
                // RunModal blocks until the alert is dismissed. The login methods post their
                // alerts with BeginInvokeOnMainThread so that the alert runs on the main thread.
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EDMA.001");
            }
        }
        public int ExchangeLogin()
        {
            try
            {
                if (!ExchangeSettings.IsConfigured)
                {
                    LogDll.WriteErrorLog(" Exchange settings not captured before login in VC.EXLI.001");
                    BeginInvokeOnMainThread(() => ExchangeDetailsMissingAlert("Please enter the Exchange server details."));
                    return 1;
                }
                // The cached run folder and the destination flag are reset before sign-in, so a
                // failed login leaves bExchangeDest false and no old folder URI for uploads.
                _exchangeRunFolderUri = null;
                _exchangeRunFolderPath = null;
                ConstantsDll.bExchangeDest = false;
                if (!ExchangeSrv.SignIn())
                {
                    string reason = ExchangeSrv.LastSignInError;
                    LogDll.WriteErrorLog(" Exchange sign-in failed: " + reason + " in VC.EXLI.002");
                    BeginInvokeOnMainThread(() => ExchangeDetailsMissingAlert(string.IsNullOrWhiteSpace(reason)
                        ? "Unable to sign in to the Exchange server." : reason));
                    return 1;
                }
                // A target mailbox is used only in admin mode. Its result is not checked, so the
                // login counts as successful either way.
                if (ExchangeSettings.IsAdminMode && !string.IsNullOrWhiteSpace(ExchangeSettings.TargetMailbox))
                {
                    ExchangeSrv.SelectTargetMailbox(ExchangeSettings.TargetMailbox);
                }
                // bExchangeDest is set only after sign-in. It switches the namespace,
                // special-folder and examine helpers below to their Exchange behaviour.
                ConstantsDll.bExchangeDest = true;
                // Exchange folder paths always use the forward-slash delimiter
                Constants.class1Obj.MailBeeDelimeterDest = "/";
                // Returns ConstantsDll.ZEDL on success and 1 on every failure path, including
                // exceptions.
                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EXLI.003");
                return 1;
            }
        }
        public void ExchangeReset()
        {
            try
            {
                _exchangeRunFolderUri = null;
                _exchangeRunFolderPath = null;
                ConstantsDll.bExchangeDest = false;
                // Clears the same run state that ExchangeLogin resets before it calls
                // ExchangeSrv.Reset.
                ExchangeSrv.Reset(false);
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EXRS.001");
            }
        }
        public string FormatDestinationPathForLog(string destinationFolder)
        {
            string prefix = null;
            try
            {
                // The prefix is the account that receives the data: the Exchange user (EWSEmail
                // first, then ExchangeSettings.User) or IMAPEmailDest for the listed IMAP-style
                // export types. Other types get no prefix.
                if (ExchangeSettings.IsExchangeExportType(iExportType))
                {
                    prefix = !string.IsNullOrWhiteSpace(EWSEmail) ? EWSEmail : ExchangeSettings.User;
                }
                else if (iExportType == 13 || iExportType == 14 || iExportType == 15 || iExportType == 16
                         || iExportType == 17 || iExportType == 18 || iExportType == 19 || iExportType == 23
                         || iExportType == 28)
                {
                    prefix = IMAPEmailDest;
                }
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.FDPL.001");
            }
            bool hasPrefix = !string.IsNullOrWhiteSpace(prefix);
            bool hasParent = !string.IsNullOrWhiteSpace(destinationFolder);
            if (hasPrefix && hasParent)
            {
                return prefix + ConstantsDll.TEN + destinationFolder;
            }
            if (hasPrefix)
            {
                return prefix;
            }
            return destinationFolder ?? string.Empty;
        }
        public string PrefixGmailNamespace(string path)
        {
            // For Gmail OAuth and Exchange destinations the path passes through unchanged.
            // Otherwise a fixed namespace constant goes in front.
            if (ConstantsDll.bGmailOAuthDest || ConstantsDll.bExchangeDest)
            {
                return path;
            }
            return ConstantsDll.THIRTY + path;
        }
        public string PrefixImapNamespace(string path)
        {
            if (ConstantsDll.bGmailOAuthDest || ConstantsDll.bExchangeDest)
            {
                return path;
            }
            return ConstantsDll.TWONINE + path;
        }
        public string GetDestSpecialFolder(int specialFolder, string currentPath)
        {
            try
            {
                // Special-folder lookup goes through the MailBee destination client only. Every
                // other case, including a "NotFound" result or an error, falls back to
                // currentPath.
                if (ConstantsDll.bExchangeDest || ConstantsDll.bGmailOAuthDest)
                {
                    return currentPath;
                }
                if (objMailBeeDest == null)
                {
                    return currentPath;
                }
                string folder = Constants.class1Obj.GetFolder(objMailBeeDest, specialFolder);
                if (string.IsNullOrWhiteSpace(folder) || folder == "NotFound")
                {
                    return currentPath;
                }
                return folder;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.GDSF.001");
                return currentPath;
            }
        }
        public bool ExamineDestFolderMailBee(string path)
        {
            try
            {
                // False is returned for Exchange or OAuth destinations, when there is no client,
                // and on exceptions, so a false result does not always mean the folder is missing.
                if (ConstantsDll.bExchangeDest || ConstantsDll.bGmailOAuthDest)
                {
                    return false;
                }
                return objMailBeeDest != null && objMailBeeDest.ExamineFolder(path);
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EDFM.001");
                return false;
            }
        }
        public bool ExamineDestFolderImap(string path)
        {
            try
            {
                // Same rules as ExamineDestFolderMailBee, but checks through
                // imapClientDest.ExistFolder.
                if (ConstantsDll.bExchangeDest || ConstantsDll.bGmailOAuthDest)
                {
                    return false;
                }
                return imapClientDest != null && imapClientDest.ExistFolder(path);
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EDFI.001");
                return false;
            }
        }
        // Ensures the destination folder once at run start; returns 0 on success, 1 on failure
        public int CreateExchangeFolder(ref string folderPath)
        {
            try
            {
                // No folder is created before ExchangeLogin has signed in.
                if (!ExchangeSrv.IsSignedIn)
                {
                    return 1;
                }
                // A null or empty URI means the path could not be made. The cache below is then
                // left as it was.
                string uri = ExchangeSrv.EnsureFolderPath(folderPath, null);
                if (string.IsNullOrEmpty(uri))
                {
                    return 1;
                }
                // The URI and path are cached as a pair. ResolveExchangeFolderUri returns this URI
                // for an empty path or an equal path without calling the server again.
                _exchangeRunFolderUri = uri;
                _exchangeRunFolderPath = folderPath;
                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.CEF.001");
                return 1;
            }
        }
        public bool UploadMessageToExchange(Aspose.Email.MailMessage mailMessage, string folderPath, bool markAsRead)
        {
            try
            {
                if (mailMessage == null)
                {
                    return false;
                }
                // The folder is resolved for each message. Any path except the cached run path
                // costs an EnsureFolderPath call each time.
                string folderUri = ResolveExchangeFolderUri(folderPath);
                if (string.IsNullOrEmpty(folderUri))
                {
                    return false;
                }
                Aspose.Email.Mapi.MapiMessage mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                // Only the read bit changes: OR sets MSGFLAG_READ, and AND with its complement
                // clears it, leaving the other flags alone.
                mapiMessage.SetMessageFlags(markAsRead
                    ? mapiMessage.Flags | Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ
                    : mapiMessage.Flags & ~Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ);
                Exception appendError;
                string newUri = ExchangeSrv.AppendItem(folderUri, mapiMessage, out appendError);
                // A non-empty new item URI is the only sign of success. A failure with no
                // exception reported returns false without a log entry.
                if (!string.IsNullOrEmpty(newUri))
                {
                    return true;
                }
                if (appendError != null)
                {
                    LogDll.WriteErrorLog(" Exchange append failed: " + appendError + " in VC.UMTE.001");
                }
                return false;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.UMTE.002");
                return false;
            }
        }
        public bool UploadMessageToExchange(MailBee.Mime.MailMessage mailMessageMailBee, string folderPath, bool markAsRead)
        {
            try
            {
                if (mailMessageMailBee == null)
                {
                    return false;
                }
                // The MailBee message is saved as MIME into memory and loaded again as an Aspose
                // message, so both overloads share one upload path.
                using (MemoryStream ms = new MemoryStream())
                {
                    mailMessageMailBee.SaveMessage(ms);
                    // The stream is rewound after saving. Without this, Load would start reading
                    // at the end of the stream and find no message.
                    ms.Position = 0;
                    Aspose.Email.MailMessage mailMessage = Aspose.Email.MailMessage.Load(ms);
                    return UploadMessageToExchange(mailMessage, folderPath, markAsRead);
                }
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.UMTE.003");
                return false;
            }
        }
        private string ResolveExchangeFolderUri(string folderPath)
        {
            // An empty path means the run folder. If CreateExchangeFolder never succeeded, this
            // returns null and the upload returns false.
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return _exchangeRunFolderUri;
            }
            // Paths are compared without regard to case, so "Inbox/Work" and "inbox/work" both get
            // the cached URI.
            if (_exchangeRunFolderUri != null && string.Equals(_exchangeRunFolderPath, folderPath, StringComparison.OrdinalIgnoreCase))
            {
                return _exchangeRunFolderUri;
            }
            return ExchangeSrv.EnsureFolderPath(folderPath, null);
        }
        public bool IsExchangeSourceSelected()
        {
            return ExchangeSourceSettings.IsExchangeSource(selectedSource);
        }
        public bool IsAdminUserSource()
        {
            // Each source type has its own admin flag. For Exchange sources, the flag counts only
            // when an Exchange source is selected.
            if (selectedSource == ConstantsDll.FO)
            {
                return bIAmAdminFlagS;
            }
            if (selectedSource == ConstantsDll.SG)
            {
                return bIAmAdminFlagGS;
            }
            return IsExchangeSourceSelected() && bIAmAdminFlagExSource;
        }
        public string ExchangeAdminUserFolderName(string email)
        {
            string folderName = (email ?? string.Empty).Trim();
            if (folderName.Length == 0)
            {
                return folderName;
            }
            folderName = folderName.Replace("/", "_").Replace("\\", "_");
            // For the listed export types, the destination delimiter is also replaced when it
            // equals ConstantsDll.THIRTEEN, so the name stays a single folder level.
            if ((iExportType == 13 || iExportType == 14 || iExportType == 15 || iExportType == 18
                 || iExportType == 19 || iExportType == 22 || iExportType == 26 || iExportType == 28)
                && Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
            {
                folderName = folderName.Replace(ConstantsDll.THIRTEEN, "_");
            }
            return folderName;
        }
        public bool ExchangeSourceValidateAndCapture()
        {
            try
            {
                string user = (Tab1Email.StringValue ?? string.Empty).Trim();
                string pass = Tab1Pass.StringValue ?? string.Empty;
                string domain = (DomainExServer.StringValue ?? string.Empty).Trim();
                string endpoint = ExchangeSourceSettings.NormalizeUrl(HostExServer.StringValue);
                if (user.Length == 0)
                {
                    ExchangeSourceAlert("Please enter the Exchange user name.");
                    return false;
                }
                if (pass.Length == 0)
                {
                    ExchangeSourceAlert("Please enter the Exchange password.");
                    return false;
                }
                string urlError = ExchangeSourceSettings.ValidateUrl(endpoint);
                if (urlError != null)
                {
                    ExchangeSourceAlert(urlError);
                    return false;
                }
                ExchangeSourceSettings.Clear();
                ExchangeSourceSettings.Url = endpoint;
                ExchangeSourceSettings.User = user;
                ExchangeSourceSettings.Password = pass;
                ExchangeSourceSettings.Domain = domain;
                // These checkboxes are read through IntValue, where any non-zero state counts as
                // on.
                ExchangeSourceSettings.IgnoreCertificateErrors = CheckCertExServer.IntValue != 0;
                ExchangeSourceSettings.IsAdminMode = CheckAdExServer.IntValue != 0;
                // mirror the source connection into the run variables
                Tab1SourceEmail = user;
                Tab1SourcePass = pass;
                EWSServer = ExchangeSourceSettings.Host;
                bIAmAdminFlagExSource = ExchangeSourceSettings.IsAdminMode;
                HostExServer.StringValue = endpoint;
                return true;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESVC.001");
                ExchangeSourceAlert("Could not read the Exchange details from the screen.");
                return false;
            }
        }
        private void ExchangeSourceAlert(string message)
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Exchange Server",
                    InformativeText = message
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESA.001");
            }
        }
        public int ExchangeSourceLogin()
        {
            try
            {
                if (!ExchangeSourceSettings.IsConfigured)
                {
                    LogDll.WriteErrorLog(" Exchange source settings not captured in VC.ESL.001");
                    BeginInvokeOnMainThread(() => ExchangeSourceAlert("Please enter the Exchange server details."));
                    return 1;
                }
                // On failure the reason goes to the log and to an alert posted to the main thread.
                // An empty reason falls back to a generic message.
                if (!ExchangeSourceSrv.SignIn())
                {
                    string reason = ExchangeSourceSrv.LastSignInError;
                    LogDll.WriteErrorLog(" Exchange source sign-in failed: " + reason + " in VC.ESL.002");
                    BeginInvokeOnMainThread(() => ExchangeSourceAlert(string.IsNullOrWhiteSpace(reason)
                        ? "Unable to sign in to the Exchange server." : reason));
                    return 1;
                }
                // GetMailboxInfo runs after a successful sign-in. If it throws, the catch returns
                // 1 even though sign-in succeeded.
                ClientSource = ExchangeSourceSrv.Client;
                mailboxInfoSource = ClientSource.GetMailboxInfo();
                strMailUserName = ExchangeSourceSettings.User;
                strExchangeDomainName = ExchangeSourceSettings.Domain;
                strExchangeURIName = ExchangeSourceSettings.Url;
                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESL.003");
                return 1;
            }
        }
        public bool ExchangeSourceReconnect()
        {
            try
            {
                if (!ExchangeSourceSettings.IsConfigured)
                {
                    return false;
                }
                // Signs in again with the captured settings and shows no alert, for use during a
                // run. Only ClientSource is replaced; mailboxInfoSource keeps its value from
                // ExchangeSourceLogin.
                if (!ExchangeSourceSrv.SignIn())
                {
                    LogDll.WriteErrorLog(" Exchange source reconnect failed: " + ExchangeSourceSrv.LastSignInError + " in VC.ESRC.001");
                    return false;
                }
                ClientSource = ExchangeSourceSrv.Client;
                return true;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESRC.002");
                return false;
            }
        }
        public void ExchangeSourceReset()
        {
            try
            {
                // The cached client and mailbox info are cleared before the service reset, so
                // nothing keeps using the old connection.
                ClientSource = null;
                mailboxInfoSource = null;
                ExchangeSourceSrv.Reset();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESR.001");
            }
        }
        public void ExchangeSourceForgetCredentials()
        {
            try
            {
                // Unlike ExchangeSourceReset, this also clears the captured source settings.
                ExchangeSourceReset();
                ExchangeSourceSettings.Clear();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.ESR.002");
            }
        }
        private void EnsureGmailSourceOAuthButton()
        {
            // The flag is set before the try, so setup runs at most once even if it throws. This
            // keeps the Activated handler from being added twice.
            if (_gmailSourceOAuthInitialized)
            {
                return;
            }
            _gmailSourceOAuthInitialized = true;
            try
            {
                if (GmailOAuthCheckSource == null)
                {
                    return;
                }
                // The checkbox starts off and hidden until UpdateGmailSourceAuthenticationControls
                // shows it for a source it treats as googleSource.
                GmailOAuthCheckSource.State = NSCellStateValue.Off;
                GmailOAuthCheckSource.Hidden = true;
                GmailOAuthCheckSource.Activated += GmailOAuthSourceActivated;
                if (GmailOAuthTextSource != null)
                {
                    GmailOAuthTextSource.Hidden = true;
                }
                if (GmailOAuthImageButtonSource != null)
                {
                    GmailOAuthImageButtonSource.Hidden = true;
                }
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.EGSOB.001");
            }
        }
        private void GmailOAuthSourceActivated(object sender, EventArgs args)
        {
            gmailOAuthSourceSelected = GmailOAuthCheckSource != null && GmailOAuthCheckSource.State == NSCellStateValue.On;
            // The user's explicit choice is remembered in _gmailSourceChoice so it comes back when
            // this source type is selected again.
            _gmailSourceChoice = gmailOAuthSourceSelected;
            // Passing false keeps the value just read from the checkbox instead of replacing it
            // with the remembered choice.
            UpdateGmailSourceAuthenticationControls(false);
        }
        public void UpdateGmailSourceAuthenticationControls(bool sourceChanged = true)
        {
            try
            {
                EnsureGmailSourceOAuthButton();
                // Only selectedSource values ConstantsDll.MG and ConstantsDll.SG count as
                // googleSource.
                bool googleSource = selectedSource == ConstantsDll.MG || selectedSource == ConstantsDll.SG;
                // The value is forced off for other sources. When the source has just changed, the
                // last explicit choice is used, or true if there was none. Otherwise the current
                // value stays.
                if (!googleSource)
                {
                    gmailOAuthSourceSelected = false;
                }
                else if (sourceChanged)
                {
                    gmailOAuthSourceSelected = _gmailSourceChoice ?? true;
                }
                // The global flag mirrors the checkbox so that login code outside this class sees
                // the same choice.
                ConstantsDll.bGmailOAuthSource = gmailOAuthSourceSelected;
                if (GmailOAuthCheckSource != null)
                {
                    GmailOAuthCheckSource.Hidden = !googleSource;
                    GmailOAuthCheckSource.State = gmailOAuthSourceSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                }
                if (GmailOAuthTextSource != null)
                {
                    // The OAuth text shows only when the source is googleSource and OAuth is on;
                    // the image button needs only googleSource.
                    GmailOAuthTextSource.Hidden = !googleSource || !gmailOAuthSourceSelected;
                }
                if (GmailOAuthImageButtonSource != null)
                {
                    GmailOAuthImageButtonSource.Hidden = !googleSource;
                }
                ApplyGmailSourcePasswordVisibility(googleSource);
                ApplyGmailAdminSourceControls();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.UGSAC.001");
            }
        }
        private void ApplyGmailSourcePasswordVisibility(bool googleSource)
        {
            // password hidden when Gmail OAuth is used
            bool hidePassword = googleSource && gmailOAuthSourceSelected;
            if (Tab1Pass != null)
            {
                Tab1Pass.Hidden = hidePassword;
            }
            if (Tab1PassText != null)
            {
                Tab1PassText.Hidden = hidePassword;
            }
            if (Tab1Help1 != null)
            {
                Tab1Help1.Hidden = hidePassword;
            }
            if (Help1 != null)
            {
                Help1.Hidden = hidePassword;
            }
            if (Tab1Box1PassHelp != null)
            {
                Tab1Box1PassHelp.Hidden = hidePassword;
            }
            // The batch-mode controls show only when this product-type check passes and the
            // password controls are visible.
            bool zimbraSource = ConstantsDll.strProdTypeG != "2";
            if (Tab1BatchModeCheck != null)
            {
                Tab1BatchModeCheck.Hidden = hidePassword || !zimbraSource;
            }
            if (Tab1BatchModeCheckLabel != null)
            {
                Tab1BatchModeCheckLabel.Hidden = hidePassword || !zimbraSource;
            }
            // Hiding the password also turns off any batch mode that was on and clears
            // ConstantsDll.bBatchModeFlag, so batch mode never stays on while OAuth hides the
            // password.
            if (hidePassword && Tab1BatchModeCheck != null && Tab1BatchModeCheck.State == NSCellStateValue.On)
            {
                Tab1BatchModeCheck.State = NSCellStateValue.Off;
                ConstantsDll.bBatchModeFlag = false;
            }
        }
        private void ShowGmailSourceOAuthError(string message)
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Google Sign-in Failed",
                    InformativeText = string.IsNullOrWhiteSpace(message)
                        ? "Unable to sign in to the source Gmail account." : message
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.SGSOE.001");
            }
        }
        private static string GetGmailSourceTokenPath()
        {
            // Tokens are kept under
            // ApplicationData/PRODUCTROOTDIR/PRODUCTNAMEDIR/GoogleOAuthSource.
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                ConstantsDll.PRODUCTROOTDIR,
                ConstantsDll.PRODUCTNAMEDIR,
                "GoogleOAuthSource");
        }
        public int LoginGmailOAuthSource()
        {
            try
            {
                string clientId = ConstantsDll.GCID;
                string clientSecret = ConstantsDll.GCS;
                // This throw is caught by the catch below, so a missing client configuration
                // appears as the same sign-in error alert and a return of 1.
                if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
                {
                    throw new InvalidOperationException("Google OAuth is not configured. Set ConstantsDll.GCID and ConstantsDll.GCS.");
                }
                string user = Tab1SourceEmail ?? string.Empty;
                string oauth = string.IsNullOrWhiteSpace(user) ? "gmail-source" : user.Trim().ToLowerInvariant();
                // The async login is waited on with GetAwaiter().GetResult(), which blocks this
                // thread until sign-in completes or fails.
                string signedInUser = GmailOAuthSource.LoginAsync(
                                                           clientId,
                                                           clientSecret,
                                                           GetGmailSourceTokenPath(),
                                                           oauth,
                                                           CancellationToken.None,
                                                           true).GetAwaiter().GetResult();
                if (!string.IsNullOrWhiteSpace(signedInUser))
                {
                    // The address that actually signed in replaces the typed one, and the password
                    // is cleared because OAuth does not use it.
                    Tab1SourceEmail = signedInUser.Trim();
                }
                Tab1SourcePass = string.Empty;
                ConstantsDll.bGmailOAuthSource = true;
                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.LGOS.001");
                ConstantsDll.bGmailOAuthSource = false;
                // GetBaseException gives the innermost message, which is shown to the user on the
                // main thread.
                string reason = ex.GetBaseException().Message;
                BeginInvokeOnMainThread(() => ShowGmailSourceOAuthError(reason));
                return 1;
            }
            finally
            {
                // The window is brought to the front on both success and failure.
                BeginInvokeOnMainThread(() => BringWindowFront());
            }
        }
        public void DisposeGmailOAuthSource()
        {
            try
            {
                // The flag is cleared first, so it is off even if GmailOAuthSource.Reset throws.
                ConstantsDll.bGmailOAuthSource = false;
                GmailOAuthSource.Reset();
            }
            catch (Exception ex)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.DGOS.001");
            }
        }
        public static bool IsConnectionFailure(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            // These exception types count as connection failures without looking at the message. A
            // null exception returns false.
            if (ex is System.Net.Sockets.SocketException || ex is System.IO.IOException
                || ex is TimeoutException || ex is HttpRequestException)
            {
                return true;
            }
            // Otherwise the lowercased message is searched for the markers. "Connection reset"
            // matches "connection", and "SSL handshake failed" matches "ssl". If nothing matches,
            // the inner exceptions are checked one after another.
            string msg = (ex.Message ?? string.Empty).ToLowerInvariant();
            string[] markers = new[] { "not connected", "not yet logged in", "connection", "socket", "timed out", "timeout", "network",
                "unreachable", "reset by peer", "closed by the remote", "no such host", "name resolution", "broken pipe", "unexpectedly closed", "ssl", "handshake" };
            foreach (string marker in markers)
            {
                if (msg.IndexOf(marker, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return ex.InnerException != null && IsConnectionFailure(ex.InnerException);
        }
        public bool HandleSourceImapFailure(ref MailBee.ImapMail.Imap client, Exception ex, string operation)
        {
            try
            {
                // Every failure is logged, including ones that end up not retried.
                string errmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" source IMAP \"" + operation + "\" failed: " + errmsg + " in VC.HSIF.001");
                // Returns false without retrying when a stop is pending, when the error is not a
                // connection failure, or when the user stops at the prompt. Returns true only when
                // ReconnectSourceImap succeeds, given client by ref so it can hand back a new
                // connection.
                if (StopFlag || _sourceNetworkStopRequested)
                {
                    return false;
                }
                if (!IsConnectionFailure(ex))
                {
                    return false;
                }
                if (!WaitForNetworkWithExistingPrompt())
                {
                    // Both flags are set, so later failures in this run return at once and do not
                    // prompt again.
                    _sourceNetworkStopRequested = true;
                    StopFlag = true;
                    LogDll.WriteLog("Saving stopped by the user after the connection was lost.");
                    return false;
                }
                return ReconnectSourceImap(ref client);
            }
            catch (Exception ex2)
            {
                string errmsg = string.Format(ConstantsDll.TWELVE, ex2);
                LogDll.WriteErrorLog(" " + errmsg + " in VC.HSIF.003");
                return false;
            }
        }
        private bool WaitForNetworkWithExistingPrompt()
        {
            // The flag is set to true first, so a false value from an earlier prompt cannot end
            // this wait.
            Connection1AlertFlag = true;
            // If the connection check passes at once, no alert is shown. Otherwise the user is
            // prompted again after each answer until the connection returns or the user stops.
            while (!CheckForInternetConnection1())
            {
                Connection1AlertResponse = 0;
                // The alert is posted to the main thread while this thread sleeps until
                // Connection1AlertResponse becomes 1. So this method must not run on the main
                // thread, or the alert could never run.
                BeginInvokeOnMainThread(() => Connection1Alert());
                while (Connection1AlertResponse != 1)
                {
                    Thread.Sleep(ConstantsDll.ONHUDL);
                }
                // Connection1AlertFlag set to false by the alert means the user chose to stop.
                if (!Connection1AlertFlag)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

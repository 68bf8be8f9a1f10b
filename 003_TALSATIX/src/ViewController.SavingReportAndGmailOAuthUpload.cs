/*
 * Connects a Gmail destination through Google sign-in, sends each uploaded message to MailBee
 * IMAP, Exchange or the Gmail API, turns per-folder counts into a clamped progress value, and
 * writes the saving log report. A run's report is opened by BeginSavingLogReport, which records
 * the start time, starts the network watch and the one-second elapsed-time timer, and writes the
 * settings and filter sections. CompleteSavingLogReport closes it exactly once per run, on a
 * normal finish or an abort. For admin or batch runs, AdminUserLogBegin resets the per-mailbox
 * statistics, and AdminUserLogFolderStart then opens a mailbox section whenever the folder being
 * logged belongs to a different mailbox. gmailOAuthRootLabel is set by CreateGmailOAuthFolder and
 * read by the Gmail upload methods; login and dispose clear it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : AppKit.NSViewController
    {
        /// <summary>
        /// Runs its body only once per controller. Reads the Tab2Box3PassEdit outlet and discards
        /// the value, so the only effect is whatever that read does. Any exception from the read is
        /// logged, not rethrown.
        /// </summary>
        private void EnsureGmailOAuthButton()
        {
            if (gmailOAuthButtonInitialized)
                return;
            // The flag is set before the try block, so a read that throws is not retried on a
            // later call.
            gmailOAuthButtonInitialized = true;
            try
            {
                _ = Tab2Box3PassEdit;
            }
            catch (Exception ex)
            {
                // Every catch block in this file formats the exception through ConstantsDll.TWELVE
                // and appends a "VC.xxx" tag that marks which method logged it.
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.EGOB.001");
            }
        }

        /// <summary>
        /// Shows a modal warning alert, so it must run on the main thread; LoginGmailOAuth reaches
        /// it through BeginInvokeOnMainThread. A null or blank message is replaced by a generic
        /// authentication-failure text.
        /// </summary>
        private void ShowGmailOAuthError(string message)
        {
            try
            {
                new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.ApplicationIcon),
                    MessageText = "Google Sign-in Failed",
                    InformativeText = string.IsNullOrWhiteSpace(message) ? "Unable to authenticate the Gmail account." : message
                }.RunModal();
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.SGOE.001");
            }
        }

        /// <summary>
        /// Builds the per-user ApplicationData path ending in a "GoogleOAuth" folder under the
        /// product directories. LoginGmailOAuth passes this path to GmailOAuthHelper.LoginAsync.
        /// </summary>
        static string GetGmailOAuthTokenPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                ConstantsDll.PRODUCTROOTDIR,
                ConstantsDll.PRODUCTNAMEDIR,
                "GoogleOAuth");
        }
        /// <summary>
        /// Returns 0 on success and 1 on failure. The async login is waited on synchronously, so
        /// the calling thread blocks until sign-in completes, and GetAwaiter().GetResult() rethrows
        /// the original exception rather than an AggregateException. Both the success path and the
        /// failure path bring the window to the front.
        /// </summary>
        public int LoginGmailOAuth()
        {
            try
            {
                string clientId = ConstantsDll.GCID;
                string clientSecret = ConstantsDll.GCS;
                // Missing client credentials are raised as an exception, so they go through the
                // same logging and alert path as a failed sign-in.
                if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
                    throw new InvalidOperationException("Google OAuth is not configured. Set ConstantsDll.GCID and ConstantsDll.GCS.");

                string loginHint = IMAPEmailDest ?? string.Empty;
                // The user key is the destination address trimmed and lower-cased, or "gmail-user"
                // when none was entered. For example, " User@Host " becomes "user@host".
                string userId = string.IsNullOrWhiteSpace(loginHint) ? "gmail-user" : loginHint.Trim().ToLowerInvariant();
                string signedInEmail = GmailOAuthHelper.LoginAsync(clientId, clientSecret, GetGmailOAuthTokenPath(), userId, CancellationToken.None, true).GetAwaiter().GetResult();
                if (string.IsNullOrWhiteSpace(signedInEmail))
                    throw new InvalidOperationException("Google sign-in did not return a Gmail address.");
                // On success the signed-in address replaces whatever was typed as the destination.
                // The password is cleared, the cached root label is dropped, the Gmail OAuth
                // destination flag is set, and the folder delimiter becomes "/".
                IMAPEmailDest = signedInEmail.Trim();
                IMAPPassDest = string.Empty;
                gmailOAuthRootLabel = null;
                ConstantsDll.bGmailOAuthDest = true;
                Constants.class1Obj.MailBeeDelimeterDest = "/";
                try
                {
                    // Any existing MailBee destination connection is disconnected and released.
                    // Errors from Disconnect are ignored so they cannot turn a successful sign-in
                    // into a failure.
                    if (objMailBeeDest != null)
                    {
                        objMailBeeDest.Disconnect();
                        objMailBeeDest = null;
                    }
                }
                catch
                {
                }

                return 0;
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.LGOA.001");
                // GetBaseException gives the innermost exception's message, so the alert shows the
                // underlying cause rather than a wrapper's text.
                string oauthError = ex.GetBaseException().Message;
                BeginInvokeOnMainThread(() => ShowGmailOAuthError(oauthError));
                return 1;
            }
            finally
            {
                BeginInvokeOnMainThread(() => BringWindowFront());
            }
        }
        /// <summary>
        /// Undoes the state that LoginGmailOAuth set: clears the cached label, turns the
        /// destination flag off and disposes the helper. Exceptions are logged and swallowed.
        /// </summary>
        public void DisposeGmailOAuth()
        {
            try
            {
                gmailOAuthRootLabel = null;
                ConstantsDll.bGmailOAuthDest = false;
                GmailOAuthHelper.Dispose();
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.DGOA.001");
            }
        }
        /// <summary>
        /// Returns 0 on success and 1 when the helper returns no label or throws. On success,
        /// folderPath is overwritten with the label's name as the server reports it. The label is
        /// cached so that later uploads to a folder with that name (compared case-insensitively)
        /// pass the label object instead of the path.
        /// </summary>
        public int CreateGmailOAuthFolder(ref string folderPath)
        {
            try
            {
                Google.Apis.Gmail.v1.Data.Label label = GmailOAuthHelper.CreateFolderAsync(folderPath, CancellationToken.None).GetAwaiter().GetResult();
                if (label == null)
                    return 1;
                folderPath = label.Name;
                gmailOAuthRootLabel = label;
                return 0;
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.CGOF.001");
                return 1;
            }
        }
        /// <summary>
        /// For IMAP destinations that need it, prefixes the folder path with "INBOX."
        /// unless it already starts with "inbox".
        /// </summary>
        public string ImapUploadPath(string path)
        {
            // Adds the prefix only when iExportType is 13, ind is 1 and the path is non-empty.
            // Otherwise the path is returned unchanged.
            if (iExportType != 13 || ind != 1 || string.IsNullOrEmpty(path))
                return path;
            // The prefix test ignores case. "Sent" becomes "INBOX.Sent", while "Inbox/Work" and
            // "INBOX.Sent" are left as they are.
            return path.StartsWith("inbox", StringComparison.OrdinalIgnoreCase) ? path : "INBOX." + path;
        }
        /// <summary>
        /// Routes one message by destination. With neither the Gmail OAuth flag nor the Exchange
        /// flag set, it refreshes the MailBee connection if one is due and returns MailBee's
        /// result. On the Exchange and Gmail routes a failure is thrown rather than returned as
        /// false, so callers must handle exceptions as well as the return value.
        /// </summary>
        public bool UploadDestMessage(MailBee.Mime.MailMessage mailMessageMailBee, string folderPath, string strFlags, DateTime messageDate)
        {
            // DestRefreshIfDue runs before every MailBee upload, which keeps the upload on a
            // connection that is current.
            if (!ConstantsDll.bGmailOAuthDest && !ConstantsDll.bExchangeDest)
            {
                DestRefreshIfDue();
                return objMailBeeDest.UploadMessage(mailMessageMailBee, folderPath, strFlags, messageDate);
            }

            // The read state comes from the IMAP flag string through a case-insensitive substring
            // test. For example, "\\Seen \\Flagged" marks the message read, and a null or empty
            // string leaves it unread.
            bool markAsRead = !string.IsNullOrEmpty(strFlags) && strFlags.IndexOf("Seen", StringComparison.OrdinalIgnoreCase) >= 0;
            // Removes the IMAP "INBOX." prefix, such as the one ImapUploadPath adds, before the
            // path reaches Exchange or Gmail. "INBOX.Work" becomes "Work". A null path passes
            // through unchanged.
            if (folderPath != null && folderPath.StartsWith("INBOX.", StringComparison.OrdinalIgnoreCase))
                folderPath = folderPath.Substring("INBOX.".Length);

            if (ConstantsDll.bExchangeDest)
            {
                if (!UploadMessageToExchange(mailMessageMailBee, folderPath, markAsRead))
                    throw new InvalidOperationException("Exchange message save failed.");
                return true;
            }

            UploadMessageToGmailOAuthCore(mailMessageMailBee, folderPath, markAsRead);
            return true;
        }
        /// <summary>
        /// Wraps the core upload so that a null message returns false and any exception is logged
        /// and returns false instead of propagating.
        /// </summary>
        public bool UploadMessageToGmailOAuth(MailBee.Mime.MailMessage mailMessageMailBee, string folderPath, bool markAsRead)
        {
            try
            {
                if (mailMessageMailBee == null)
                    return false;

                UploadMessageToGmailOAuthCore(mailMessageMailBee, folderPath, markAsRead);
                return true;
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.UMGO.001");
                return false;
            }
        }

        /// <summary>
        /// Throws on a null message so that callers can tell the failure apart. When the folder
        /// name matches the cached root label's name case-insensitively, the label object is passed
        /// to the helper. Otherwise the folder path string is passed.
        /// </summary>
        void UploadMessageToGmailOAuthCore(MailBee.Mime.MailMessage mailMessageMailBee, string folderPath, bool markAsRead)
        {
            if (mailMessageMailBee == null)
                throw new ArgumentNullException("mailMessageMailBee");

            if (gmailOAuthRootLabel != null && string.Equals(gmailOAuthRootLabel.Name, folderPath, StringComparison.OrdinalIgnoreCase))
                GmailOAuthHelper.UploadMessageAsync(mailMessageMailBee, gmailOAuthRootLabel, false, markAsRead, CancellationToken.None).GetAwaiter().GetResult();
            else
                GmailOAuthHelper.UploadMessageAsync(mailMessageMailBee, folderPath, false, markAsRead, CancellationToken.None).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Aspose counterpart of the MailBee overload. It uses the same choice between label and
        /// path, written inline. Null messages and exceptions return false, and failures are logged
        /// under a separate tag.
        /// </summary>
        public bool UploadMessageToGmailOAuth(Aspose.Email.MailMessage mailMessage, string folderPath, bool markAsRead)
        {
            try
            {
                if (mailMessage == null)
                    return false;

                if (gmailOAuthRootLabel != null && string.Equals(gmailOAuthRootLabel.Name, folderPath, StringComparison.OrdinalIgnoreCase))
                    GmailOAuthHelper.UploadMessageAsync(mailMessage, gmailOAuthRootLabel, false, markAsRead, CancellationToken.None).GetAwaiter().GetResult();
                else
                    GmailOAuthHelper.UploadMessageAsync(mailMessage, folderPath, false, markAsRead, CancellationToken.None).GetAwaiter().GetResult();

                return true;
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.UMGO.002");
                return false;
            }
        }
        /// <summary>
        /// Gives each folder an equal share, ProgressValue, of the overall bar. The result is the
        /// shares of all folders before folderIndex plus a part of the current folder's share in
        /// proportion to how many of its messages are done. If anything throws, the current
        /// IntermediateProgress is returned unchanged.
        /// </summary>
        private double ComputeIntermediateProgress(int folderIndex, double doneInFolder)
        {
            try
            {
                if (folderIndex < 0)
                    folderIndex = 0;

                // Folders before the current index count as complete; for example, index 2 with a
                // ProgressValue of 10 contributes 20. A negative index has already been treated as
                // 0.
                double completedFolderShare = folderIndex * ProgressValue;
                var totals = Constants.class1Obj != null
                    ? Constants.class1Obj.TotEMailsPerFolderCountList
                    : null;

                // Without a per-folder total for this index, or with a total of zero or less, only
                // the completed folders count. This also avoids dividing by zero.
                if (totals == null || folderIndex >= totals.Count)
                    return ClampProgress(completedFolderShare);

                int totalInFolder = totals[folderIndex];
                if (totalInFolder <= 0)
                    return ClampProgress(completedFolderShare);

                // The done count is clamped to the range 0 to the folder's total, so the current
                // folder never adds more than its own share.
                if (doneInFolder < 0) doneInFolder = 0;
                if (doneInFolder > totalInFolder) doneInFolder = totalInFolder;

                double folderFraction = doneInFolder * (ProgressValue / totalInFolder);
                return ClampProgress(completedFolderShare + folderFraction);
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.CIP.001");
                return IntermediateProgress;
            }
        }
        /// <summary>
        /// Keeps progress between 0 and ConstantsDll.ONHUDL. NaN, negative values and negative
        /// infinity map to 0; positive infinity and anything above the ceiling map to the ceiling.
        /// </summary>
        private static double ClampProgress(double value)
        {
            if (double.IsNaN(value))
                return 0.0;
            if (double.IsPositiveInfinity(value))
                return ConstantsDll.ONHUDL;
            if (double.IsNegativeInfinity(value) || value < 0.0)
                return 0.0;
            if (value > ConstantsDll.ONHUDL)
                return ConstantsDll.ONHUDL;

            return value;
        }

        #region for saving time
        /// <summary>
        /// Marshals the label update onto the main thread, because the elapsed-time timer calls
        /// this from a thread-pool thread. If the Tab4Timer outlet is null, the update is skipped.
        /// The field is set to neither editable nor selectable on every update.
        /// </summary>
        private void SetSavingTimeText(string text)
        {
            try
            {
                BeginInvokeOnMainThread(() =>
                {
                    if (Tab4Timer == null)
                        return;
                    Tab4Timer.Editable = false;
                    Tab4Timer.Selectable = false;
                    Tab4Timer.StringValue = text;
                });
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.SSTT.001");
            }
        }

        /// <summary>
        /// Stops any previous timer without writing a final time, shows zero, and then updates the
        /// label one second after start and every second after that. It reads _savingStartedAt, so
        /// BeginSavingLogReport sets that field before calling here.
        /// </summary>
        private void StartSavingTimeDisplay()
        {
            StopSavingTimeDisplay(false);
            SetSavingTimeText("Saving Time : 00:00:00");
            _savingTimeTimer = new Timer(_ =>
            {
                try
                {
                    // Exceptions in the callback are swallowed so that a failed update cannot
                    // escape on the timer's thread.
                    SetSavingTimeText("Saving Time : " + LogDll.FormatElapsed(DateTime.Now - _savingStartedAt));
                }
                catch
                {
                }
            }, null, 1000, 1000);
        }

        private void StopSavingTimeDisplay(bool showFinalTime = true)
        {
            // Takes the field into a local and clears it before disposing, so that a second call
            // finds nothing to dispose.
            Timer timer = _savingTimeTimer;
            _savingTimeTimer = null;
            if (timer != null)
                timer.Dispose();

            // The final time is written only when requested and only if a start time was recorded;
            // the default DateTime means no run has started.
            if (!showFinalTime || _savingStartedAt == default(DateTime))
                return;

            SetSavingTimeText("Saving Time : " + LogDll.FormatElapsed(DateTime.Now - _savingStartedAt));
        }

        /// <summary>
        /// Opens the report for a run. The order matters: the folder table is flushed and a failure
        /// batch begins, the start time is recorded, the current DFP is kept as the run's output
        /// root, the abort and completed flags are reset, and only then do the network watch and
        /// timer start. Exceptions are logged, and the run continues.
        /// </summary>
        private void BeginSavingLogReport(string operatingSystem, bool isAppleSilicon)
        {
            try
            {
                LogDll.FlushFolderTable();
                LogDll.BeginMessageFailureBatch();
                _savingStartedAt = DateTime.Now;
                _runOutputRoot = DFP;
                _connectionLostAbort = false;
                _savingReportCompleted = false;
                StartNetworkWatch();
                StartSavingTimeDisplay();

                // A product type of "2" selects the standard name, "3" selects the pro name, and
                // any other value selects the demo name.
                string productName = ConstantsDll.strProdTypeG == "2" ? ConstantsDll.STANDARD_PRODUCTNAME
                    : (ConstantsDll.strProdTypeG == "3" ? ConstantsDll.PRO_PRODUCTNAME : ConstantsDll.PRODUCTNAMEDEMO);
                string exportTypeLabel = string.Empty;
                // If the export-type lookup throws, the numeric iExportType is written instead.
                try { exportTypeLabel = Constants.class1Obj.GetExportTypeString(iExportType); } catch { exportTypeLabel = iExportType.ToString(); }

                LogDll.BeginConversionReport(
                    productName,
                    string.IsNullOrWhiteSpace(operatingSystem) ? "macOS" : operatingSystem,
                    isAppleSilicon ? "Apple Silicon" : "Intel",
                    exportTypeLabel,
                    DescribeSavingDestination(),
                    _savingStartedAt);

                LogDll.WriteSection("Saving Settings", '-');
                LogDll.WriteReportField("Source", selectedSource);
                string savingLogSourceAccount = SavingLogSourceAccount();
                LogDll.WriteReportField("Source Account", string.IsNullOrWhiteSpace(savingLogSourceAccount) ? "Not Applicable" : savingLogSourceAccount);
                // The destination batch flag takes precedence over the source batch flag when both
                // are set.
                LogDll.WriteReportField("Batch Mode", ConstantsDll.bBatchModeFlagDest ? "Selected (Source and Destination)" : (ConstantsDll.bBatchModeFlag ? "Selected (Source)" : "Not Selected"));
                LogDll.WriteReportField("Copy Email to Default Folder", bDF ? "Yes" : "No");
                // Resets the per-mailbox statistics for this run and, for admin or batch runs,
                // writes the selected-mailbox count before the filter section.
                AdminUserLogBegin();
                WriteFilterOptionsToLog();
                LogDll.WriteReportDivider();
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.BSLR.001");
            }
        }

        /// <summary>
        /// For admin or batch runs, returns the output root recorded when the run started, as long
        /// as that folder still exists. Otherwise, or if the check throws, it returns the current
        /// DFP.
        /// </summary>
        private string SavedOutputFolderToOpen()
        {
            try
            {
                if (IsAdminUserSavingLog() && !string.IsNullOrEmpty(_runOutputRoot) && Directory.Exists(_runOutputRoot))
                    return _runOutputRoot;
            }
            catch
            {
            }

            return DFP;
        }

        /// <summary>
        /// Chooses the source account shown in the report, in order of precedence. Batch runs get a
        /// fixed note. An admin with ConstantsDll.FO gets the admin's signed-in address, or else
        /// the typed address marked as entered at login, or else an empty string. Later checks fall
        /// back to token or signed-in accounts, and finally to Tab1SourceEmail.
        /// </summary>
        private string SavingLogSourceAccount()
        {
            if (IsBatchUserSavingLog())
                return "Several accounts (batch mode) - see each Mailbox section";

            if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
            {
                if (!string.IsNullOrWhiteSpace(ConstantsDll.AdminSignedInEmail))
                    return ConstantsDll.AdminSignedInEmail;

                return string.IsNullOrWhiteSpace(Tab1SourceEmail)
                    ? string.Empty
                    : Tab1SourceEmail + " (entered at login)";
            }

            // Microsoft sources: prefer the account resolved from the token.
            if (selectedSource == ConstantsDll.FO || selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
            {
                // Reads the username from the source authentication result in ConstantsDll.result.
                // A blank username falls through to the checks below.
                string signedIn = MicrosoftSignedInAccount(ConstantsDll.result);
                if (!string.IsNullOrWhiteSpace(signedIn))
                    return signedIn;
            }

            // Google OAuth: prefer the signed-in account.
            if (ConstantsDll.bGmailOAuthSource && !string.IsNullOrWhiteSpace(GmailOAuthSource.SignedInEmailAddress))
                return GmailOAuthSource.SignedInEmailAddress.Trim();

            // Zoho source: prefer the signed-in account.
            if (selectedSource == "Zoho Mail" && !string.IsNullOrWhiteSpace(ConstantsDll.ZohoSourceEmail))
                return ConstantsDll.ZohoSourceEmail;

            return Tab1SourceEmail;
        }

        /// <summary>
        /// The e-mail address carried in the upn, email or login_hint query parameter of a URL.
        /// </summary>
        public static string SignedInAdminFromUrl(string url)
        {
            try
            {
                // A null URL is treated as empty, so it returns an empty string before Substring
                // could be reached. '#' also acts as a separator, so parameters after a fragment
                // marker are checked as well.
                int queryStart = (url ?? string.Empty).IndexOf('?');
                if (queryStart < 0)
                    return string.Empty;

                foreach (var pair in url.Substring(queryStart + 1).Split(new[] { '&', '#' }))
                {
                    int eq = pair.IndexOf('=');
                    // Pairs with no '=' or with an empty key are skipped. Keys are compared
                    // case-insensitively.
                    if (eq <= 0)
                        continue;
                    string key = pair.Substring(0, eq).ToLowerInvariant();
                    if (key != "upn" && key != "email" && key != "login_hint")
                        continue;
                    // '+' becomes a space before percent-decoding, as in form encoding. The first
                    // matching value with an '@' after its first character is returned; for
                    // example, "email=user%40host" yields "user@host".
                    string value = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')).Trim();
                    if (value.IndexOf('@') > 0)
                        return value;
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the trimmed account username from an MSAL result. A null result, a null account
        /// or a blank username gives an empty string.
        /// </summary>
        private static string MicrosoftSignedInAccount(Microsoft.Identity.Client.AuthenticationResult result)
        {
            try
            {
                if (result != null && result.Account != null && !string.IsNullOrWhiteSpace(result.Account.Username))
                    return result.Account.Username.Trim();
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Produces the destination text for the report header. The checks run in order: a
        /// Microsoft target account for types 16, 17 and 23, the Zoho address for 28, and then the
        /// IMAP-style address, Exchange details, cloud service names or the destination path. Any
        /// exception gives an empty string.
        /// </summary>
        private string DescribeSavingDestination()
        {
            try
            {
                if (iExportType == 16 || iExportType == 17 || iExportType == 23)
                {
                    string signedIn = MicrosoftSignedInAccount(ConstantsDll.resultTar);
                    if (!string.IsNullOrWhiteSpace(signedIn))
                        return signedIn;
                }

                if (iExportType == 28 && !string.IsNullOrWhiteSpace(ConstantsDll.ZohoDestEmail))
                    return ConstantsDll.ZohoDestEmail;

                // Types 16, 17, 23 and 28 reach this line when no signed-in account was found
                // above. They then show IMAPEmailDest, or the destination path when IMAPEmailDest
                // is blank.
                if (iExportType == 13 || iExportType == 14 || iExportType == 15 ||
                    iExportType == 16 || iExportType == 17 || iExportType == 18 || iExportType == 19 || iExportType == 23 || iExportType == 28)
                    return string.IsNullOrWhiteSpace(IMAPEmailDest) ? strDestFilePathTab3 : IMAPEmailDest;

                // For Exchange types, the precedence is the EWS email address, then the configured
                // user, then the server, and then the destination path.
                if (ExchangeSettings.IsExchangeExportType(iExportType))
                {
                    if (!string.IsNullOrWhiteSpace(EWSEmail))
                        return EWSEmail;
                    if (!string.IsNullOrWhiteSpace(ExchangeSettings.User))
                        return ExchangeSettings.User;
                    return string.IsNullOrWhiteSpace(EWSServer) ? strDestFilePathTab3 : EWSServer;
                }

                if (iExportType == 20)
                    return "Dropbox";
                if (iExportType == 21)
                    return "Google Drive";

                return strDestFilePathTab3;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Closes the report; it is safe to call from both the finish path and the abort path. The
        /// order matters. In-progress folders are written out before the folder table is flushed.
        /// The connection-lost reason appears only on an abort caused by lost connectivity. The
        /// final elapsed time is shown before the failure batch and the timing and status lines are
        /// written.
        /// </summary>
        private void CompleteSavingLogReport(bool aborted)
        {
            try
            {
                if (_savingReportCompleted)
                    return;
                // The flag is set before any work, so a second call writes nothing even if this
                // one throws partway through.
                _savingReportCompleted = true;
                StopNetworkWatch();

                if (aborted)
                    FlushInProgressFoldersToLog();

                LogDll.FlushFolderTable();
                AdminUserLogFinish();
                if (aborted && _connectionLostAbort)
                {
                    LogDll.WriteLog("");
                    LogDll.WriteLog(ConnectionLostReason());
                }
                StopSavingTimeDisplay(true);
                LogDll.FlushMessageFailureBatch();
                LogDll.WriteTimingAndStatus(aborted);
                LogDll.WriteReportDivider();
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.CSLR.001");
            }
        }

        /// <summary>
        /// On abort, marks folders still in progress as stopped and writes them to the
        /// log with the counts reached so far.
        /// </summary>
        private void FlushInProgressFoldersToLog()
        {
            // Entries with the ConstantsDll.FOURTWO status are the ones switched to
            // ConstantsDll.SEVENEIGHT. Each one gets a mailbox section, if needed, and a block of
            // per-folder counts.
            try
            {
                MailboxExporter class1 = Constants.class1Obj;
                if (class1 == null || class1.ExportedStatusList == null)
                    return;

                bool changed = false;
                for (int i = 0; i < class1.ExportedStatusList.Count; i++)
                {
                    if (class1.ExportedStatusList[i] != ConstantsDll.FOURTWO)
                        continue;

                    class1.ExportedStatusList[i] = ConstantsDll.SEVENEIGHT;
                    changed = true;

                    AdminUserLogFolderStart(i);
                    LogDll.WriteLog(ConstantsDll.FOUREIGHT + ReadList(class1.inputListFin, i));
                    // Types 24, 25 and 27 use the ConstantsDll.EIGHTONE label for the converted
                    // count; all other types use ConstantsDll.EIGHTTWO. Only these three types
                    // also get a deleted-attachment line, each under its own label.
                    LogDll.WriteLog((iExportType == 24 || iExportType == 25 || iExportType == 27 ? ConstantsDll.EIGHTONE : ConstantsDll.EIGHTTWO) + ReadCount(class1.ConvertedEMailsPerFolderCountList, i));
                    LogDll.WriteLog(ConstantsDll.EIGHTTHREE + ReadCount(class1.FailedEMailsPerFolderCountList, i));
                    LogDll.WriteLog(ConstantsDll.EIGHTFIVE + ReadCount(class1.TotEMailsPerFolderCountList, i));
                    if (iExportType == 24)
                        LogDll.WriteLog(ConstantsDll.EIGHTSIX + ReadCount(class1.DeletedAttPerFolderCountList, i));
                    else if (iExportType == 25)
                        LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + ReadCount(class1.DeletedAttPerFolderCountList, i));
                    else if (iExportType == 27)
                        LogDll.WriteLog(ConstantsDll.ONEONETWO + ReadCount(class1.DeletedAttPerFolderCountList, i));
                    LogDll.WriteLog("Status: " + ConstantsDll.SEVENEIGHT);
                    LogDll.WriteLog(ConstantsDll.FOUR);
                    // Passing false closes the mailbox block as not completed.
                    AdminUserLogFolderEnd(i, false);
                }

                // Refresh the export status table.
                if (changed)
                    BeginInvokeOnMainThread(() => UpdateExportStatus());
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.FIPF.001");
            }
        }

        /// <summary>
        /// Returns an empty string for a null list, an index outside the list, or a null entry, so
        /// log lines never contain "null".
        /// </summary>
        private static string ReadList(List<string> list, int index)
        {
            if (list == null || index < 0 || index >= list.Count)
                return string.Empty;
            return list[index] ?? string.Empty;
        }

        /// <summary>
        /// When the run was not stopped, the answer is the selected folders minus the skipped
        /// folders. After a stop, it uses the statuses instead. Every non-empty status counts as
        /// started, and ConstantsDll.SEVENFIVE or ConstantsDll.SEVENEIGHT counts as finished. For
        /// example, with 10 inputs and 2 skipped (8 selected), 6 started and 3 finished give
        /// max(6−2, 3) = 4.
        /// </summary>
        private int FoldersProcessedCount()
        {
            MailboxExporter class1 = Constants.class1Obj;
            int selectedCount = class1.inputListFin.Count - iTotFoldersSkippedCount;
            if (!StopFlag || class1.ExportedStatusList == null)
                return selectedCount;

            int started = 0, finished = 0;
            // Iterates over an array copy of the status list, so changes made to the list during
            // the loop do not affect it.
            foreach (string status in class1.ExportedStatusList.ToArray())
            {
                if (string.IsNullOrEmpty(status))
                    continue;
                started++;
                if (status == ConstantsDll.SEVENFIVE || status == ConstantsDll.SEVENEIGHT)
                    finished++;
            }
            int processed = Math.Max(started - iTotFoldersSkippedCount, finished);
            // The result is clamped to between 0 and the selected count.
            return Math.Max(0, Math.Min(processed, selectedCount));
        }

        /// <summary>
        /// Returns "0" for a null list or an index outside it, so every count line shows a number.
        /// </summary>
        private static string ReadCount(List<int> list, int index)
        {
            if (list == null || index < 0 || index >= list.Count)
                return "0";
            return list[index].ToString();
        }

        /// <summary>
        /// Writes each filter group's headline, and writes the indented detail lines only when that
        /// group is enabled. Dates use the "dd MMM yyyy" format, and the extension list appears
        /// only when it has entries.
        /// </summary>
        private void WriteFilterOptionsToLog()
        {
            try
            {
                LogDll.WriteSection("Filter Options", '-');
                LogDll.WriteReportField("Advance Settings for Selective Backup", T3C1 ? "Enabled" : "Not Used");
                if (T3C1)
                {
                    LogDll.WriteReportField("  Date Range", T3C11 ? nsDate1.ToString("dd MMM yyyy") + " to " + nsDate2.ToString("dd MMM yyyy") : "Not Applied");
                    LogDll.WriteReportField("  From Contains", DescribeTextFilter(T3C12, strFromCtrl));
                    LogDll.WriteReportField("  To Contains", DescribeTextFilter(T3C13, strToCtrl));
                    LogDll.WriteReportField("  Subject Contains", DescribeTextFilter(T3C14, strSubCtrl));
                    LogDll.WriteReportField("  Cc Contains", DescribeTextFilter(T3C15, strCcCtrl));
                    LogDll.WriteReportField("  Bcc Contains", DescribeTextFilter(T3C16, strBccCtrl));
                    LogDll.WriteReportField("  Body Contains", DescribeTextFilter(T3C17, strBodyCtrl));
                    LogDll.WriteReportField("  Case Sensitive", bFilterCaseSensitive ? "Yes" : "No");
                    LogDll.WriteReportField("  Email Size", T3C18 ? dTab3Check1SizeCheckDouble.ToString() + " " + DescribeSizeUnit(iTab3Check1SizeCheckType) : "Not Applied");
                }

                LogDll.WriteReportField("Selective Export Settings for Folders", T3C2 ? "Enabled" : "Not Used");
                if (T3C2)
                {
                    LogDll.WriteReportField("  Only Export Sent Folder", T3C21 ? "Yes" : "No");
                    LogDll.WriteReportField("  Exclude Body and Attachments", T3C22 ? "Yes" : "No");
                }

                LogDll.WriteReportField("Keep Empty Folder(s)", EmptyFolderFlag ? "Yes" : "No");

                LogDll.WriteReportField("Selective Attachment Delete Settings", bFilter5 ? "Enabled" : "Not Used");
                if (bFilter5)
                {
                    LogDll.WriteReportField("  Filter by Extension", bFilter6 ? "Enabled" : "Not Applied");
                    if (bFilter6)
                    {
                        LogDll.WriteReportField("    Word Documents", bFilter61 ? "Yes" : "No");
                        LogDll.WriteReportField("    Excel Documents", bFilter62 ? "Yes" : "No");
                        LogDll.WriteReportField("    PDF Documents", bFilter63 ? "Yes" : "No");
                        LogDll.WriteReportField("    User Defined Extensions", bFilter64 ? "Yes" : "No");
                        if (FilterExt != null && FilterExt.Count > 0)
                            LogDll.WriteReportField("    Extensions Applied", string.Join(", ", FilterExt));
                    }

                    LogDll.WriteReportField("  Filter by Attachment Size", bFilter7 ? dTab3AttSizeCheckDouble1.ToString() + " KB" : "Not Applied");
                    LogDll.WriteReportField("  Save Attachment Before Deleting", bFilter8 ? "Yes" : "No");
                }

                LogDll.WriteReportField("Extract Email Addresses", iExtractAttFlag == 1 ? "Yes" : "No");
                if (iExtractAttFlag == 1)
                    LogDll.WriteReportField("  Single Output CSV", iSingleCsv == 1 ? "Yes" : "No");
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.WFOL.001");
            }
        }

        /// <summary>
        /// A filter that is disabled, or enabled with blank text, is reported as "Not Applied".
        /// Otherwise the trimmed text is shown.
        /// </summary>
        private static string DescribeTextFilter(bool enabled, string value)
        {
            if (!enabled || string.IsNullOrWhiteSpace(value))
                return "Not Applied";
            return value.Trim();
        }

        /// <summary>
        /// Size types 0, 1 and 2 map to their unit constants, and any other value is labelled "GB".
        /// </summary>
        private static string DescribeSizeUnit(int sizeType)
        {
            switch (sizeType)
            {
                case 0:
                    return ConstantsDll.TENTHREETHREE;
                case 1:
                    return ConstantsDll.TENTHREEFOUR;
                case 2:
                    return ConstantsDll.TENTHREEFIVE;
                default:
                    return "GB";
            }
        }

        /// <summary>
        /// Opens SavingLog.txt from the product folders on the Desktop with its default
        /// application. If the file is absent, an informational alert is shown instead. Exceptions
        /// are logged.
        /// </summary>
        public void ViewSavingReport()
        {
            try
            {
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    ConstantsDll.PRODUCTROOTDIR,
                    ConstantsDll.PRODUCTNAMEDIR,
                    "SavingLog.txt");

                if (File.Exists(logPath))
                {
                    NSWorkspace.SharedWorkspace.OpenFile(logPath);
                    return;
                }

                new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    Icon = NSImage.ImageNamed(NSImageName.ApplicationIcon),
                    MessageText = "No Report Yet",
                    InformativeText = "The saving report is created the first time you run a backup. Nothing has been written yet."
                }.RunModal();
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.VSR.001");
            }
        }

        /// <summary>
        /// Exported under the Objective-C selector "viewSavingReport:" so that an interface element
        /// can target it. The sender is ignored.
        /// </summary>
        [Action("viewSavingReport:")]
        public void ViewSavingReportAction(NSObject sender)
        {
            ViewSavingReport();
        }

        /// <summary>
        /// Batch runs always use the per-mailbox log. Otherwise the source's own admin flag decides
        /// for ConstantsDll.FO, ConstantsDll.SG and Exchange sources, and every other source
        /// returns false.
        /// </summary>
        bool IsAdminUserSavingLog()
        {
            if (IsBatchUserSavingLog())
                return true;
            if (selectedSource == ConstantsDll.FO)
                return bIAmAdminFlagS;
            if (selectedSource == ConstantsDll.SG)
                return bIAmAdminFlagGS;
            if (IsExchangeSourceSelected())
                return bIAmAdminFlagExSource;
            return false;
        }

        bool IsBatchUserSavingLog()
        {
            return ConstantsDll.bBatchModeFlag || ConstantsDll.bBatchModeFlagDest;
        }

        /// <summary>
        /// Source mailbox address for a folder index - from the batch list in batch mode,
        /// otherwise from the admin-selected accounts.
        /// </summary>
        string MailboxLogEmail(int index)
        {
            // The address is trimmed and is empty when the index falls outside the list.
            if (IsBatchUserSavingLog())
                return ReadList(Constants.class1Obj.inputListFinUserEmail, index).Trim();
            return ReadList(Constants.class1Obj.inputListAEmail, index).Trim();
        }

        /// <summary>
        /// Destination mapped to a source mailbox in batch mode: the destination row at the
        /// position of the matching source row, found by exact match first and then by prefix.
        /// </summary>
        string MailboxLogDestination(string sourceEmail)
        {
            // Returns empty unless destination batch mode is on and a source address is given. Any
            // exception also returns empty.
            if (!ConstantsDll.bBatchModeFlagDest || string.IsNullOrEmpty(sourceEmail))
                return string.Empty;

            try
            {
                var sourceEmails = ConstantsDll.BatchModeEmailList;
                var destinationEmails = ConstantsDll.BatchModeEmailListDest;
                if (sourceEmails == null || destinationEmails == null)
                    return string.Empty;

                // The exact match trims list entries and ignores case. The prefix fallback does
                // not trim, so it catches entries that only start with the address. A position
                // past the end of the destination list returns empty.
                int position = sourceEmails.FindIndex(x => string.Equals(x?.Trim(), sourceEmail, StringComparison.OrdinalIgnoreCase));
                if (position < 0)
                    position = sourceEmails.FindIndex(x => x != null && x.StartsWith(sourceEmail, StringComparison.OrdinalIgnoreCase));

                return position >= 0 && position < destinationEmails.Count
                    ? (destinationEmails[position] ?? string.Empty).Trim()
                    : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clears the statistics and starts the mailbox CSV on every run, including runs that are
        /// neither admin nor batch, so that no stale entries carry over. After that it returns
        /// unless the run uses the per-mailbox log.
        /// </summary>
        private void AdminUserLogBegin()
        {
            _adminUserLogStats.Clear();
            _adminUserLogCurrent = null;
            MailboxCsvBegin();

            if (!IsAdminUserSavingLog())
                return;

            try
            {
                // Mailboxes are counted as distinct trimmed, non-blank addresses, ignoring case.
                // For example, "A@x", "a@x " and "" count as 1.
                var mailboxes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var source = IsBatchUserSavingLog() ? Constants.class1Obj.inputListFinUserEmail : Constants.class1Obj.inputListAEmail;
                foreach (var email in source)
                {
                    if (!string.IsNullOrWhiteSpace(email))
                        mailboxes.Add(email.Trim());
                }

                LogDll.WriteReportField("Mailboxes Selected", mailboxes.Count);
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.EALB.001");
            }
        }

        /// <summary>
        /// Consecutive folders from the same mailbox write nothing new. On a change of mailbox, the
        /// previous mailbox's summary is written first. The new mailbox then reuses its existing
        /// statistics entry if it was seen before, so its totals accumulate across folders that are
        /// not adjacent, or gets a new entry with its batch destination.
        /// </summary>
        private void AdminUserLogFolderStart(int index)
        {
            if (!IsAdminUserSavingLog())
                return;

            try
            {
                string email = MailboxLogEmail(index);

                if (_adminUserLogCurrent != null && string.Equals(_adminUserLogCurrent.Email, email, StringComparison.OrdinalIgnoreCase))
                    return;

                AdminUserLogWriteUserSummary(_adminUserLogCurrent);
                _adminUserLogCurrent = null;

                foreach (var user in _adminUserLogStats)
                {
                    if (string.Equals(user.Email, email, StringComparison.OrdinalIgnoreCase))
                    {
                        _adminUserLogCurrent = user;
                        break;
                    }
                }

                if (_adminUserLogCurrent == null)
                {
                    _adminUserLogCurrent = new AdminUserLogStats { Email = email, Destination = MailboxLogDestination(email) };
                    _adminUserLogStats.Add(_adminUserLogCurrent);
                }

                // An empty address is shown as "(unknown)". The "Saved to" line is written only
                // when a destination was mapped.
                LogDll.WriteSection("Mailbox: " + (email.Length > 0 ? email : "(unknown)"), '=');
                if (!string.IsNullOrEmpty(_adminUserLogCurrent.Destination))
                    LogDll.WriteReportField("Saved to", _adminUserLogCurrent.Destination);
                LogDll.WriteLog("");
            }
            catch (Exception ex)
            {
                string excepDetails = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + excepDetails + " in VC.EALFS.001");
            }
        }
        #endregion

    }
}

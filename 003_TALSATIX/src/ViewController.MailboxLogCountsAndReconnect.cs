using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AppKit;
using Foundation;
using Microsoft.Graph.Models;

using MailBee.ImapMail;
using Aspose.Email;
using Aspose.Email.Clients.Imap;


namespace MacMBoxExport
{
    /* --------------------------------------------------------------
     * ViewController.Simple.cs
     * - Per-user saving log and summary tables, message counting,
     *   connection refresh, attachment-removal replace, CSV mailbox log
     * -------------------------------------------------------------- */

    public partial class ViewController : NSViewController
    {
        // ---------------------------------------------------
        // Per-user summary tally for admin-user saving log
        private void AdminUserLogFolderEnd(int index, bool skipped)
        {
            // Admin user saving log: tally this folder into the current
            // account only if the admin user saving log is on (no per-folder
            // folders, no per-folder text file - just the per-user summary)
            SettleCheckedMessage();
			// Settling runs before the guard, so a pending count is corrected even when the admin
			// user saving log is off.
			if (!IsAdminUserSavingLog() || _adminUserLogCurrent == null)
                return;
			// CSV mailbox log: close the folder row (status + counts + elapsed)
			MailboxCsvFolderRow(index, skipped);

            try
            {
                var def = Constants.class1Obj;
                _adminUserLogCurrent.Folders++;
                if (skipped)
                    _adminUserLogCurrent.SkippedFolders++;

                if (int.TryParse(ReadCount(def.TotEMailsPerFolderCountList, index), out int tot))
                    _adminUserLogCurrent.TotalMessages += tot;
                // Skipped folders add to the total only. Their converted and failed counts are not
                // tallied.
                if (!skipped &&
                    int.TryParse(ReadCount(def.ConvertedEMailsPerFolderCountList, index), out int conv))
                    _adminUserLogCurrent.Converted += conv;
                if (!skipped &&
                    int.TryParse(ReadCount(def.FailedEMailsPerFolderCountList, index), out int fail))
                    _adminUserLogCurrent.Failed += fail;
                // The extra count is only summed when the mode has a summary column (24, 25, 27).
                if (!skipped && SummaryExtraColumn() != null &&
                    int.TryParse(ReadCount(def.DeletedAttPerFolderCountList, index), out int extra))
                    _adminUserLogCurrent.Extra += extra;
            }
            catch (Exception ex)
            {
                var op = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + op + " in VC.EALFE.001");
            }
        }

        private void AdminUserLogMailboxFailed(int index, string reason)
        {
            // No folder could even be opened (sign-in or server fault):
            // log the folder as skipped for the user, count one skipped
            // folder and mark the user's mailbox as not opened.
            if (!IsAdminUserSavingLog())
                return;

            // AdminUserLogFolderStart may leave no current account, and then nothing is logged.
            AdminUserLogFolderStart(index);
            if (_adminUserLogCurrent == null)
                return;

            LogDll.WriteLog(ConstantsDll.FOUREIGHT +
                ReadList(Constants.class1Obj.inputListFin, index));
            // The reason already says WHY the mailbox could not be opened
            // (wrong password, server unreachable, tls, certificate, ...) -
            // don't prefix a second, contradictory explanation.
            if (!string.IsNullOrWhiteSpace(reason) &&
                reason.StartsWith("mailbox could not be opened", StringComparison.OrdinalIgnoreCase))
                LogDll.WriteLog("Status: Skipped - " + reason);
            else
                LogDll.WriteLog("Status: Skipped - mailbox could not be opened" +
                    (string.IsNullOrWhiteSpace(reason) ? string.Empty : " (" + reason + ")"));
            LogDll.WriteLog(ConstantsDll.FOUR);
            _adminUserLogCurrent.OpenFailed = true;
			// Keep this reason for the CSV mailbox log's Reason column
			_mbCsvPendingReason = string.IsNullOrWhiteSpace(reason) ? "mailbox could not be opened"
				: reason.StartsWith("mailbox could not be opened", StringComparison.OrdinalIgnoreCase)
					? reason : "mailbox could not be opened (" + reason + ")";
            AdminUserLogFolderEnd(index, true);
        }

        private string SummaryExtraColumn()
        {
            // The optional per-mode summary column: attachments removed
            // (type 24), email addresses extracted (25) or attachments
            // extracted (27)
            switch (iExportType)
            {
                case 24: return "Total Attachments Removed";
                case 25: return "Total Email Addresses Extracted";
                case 27: return "Total Attachments Extracted";
                default: return null;
            }
        }

        private void AdminUserLogWriteUserSummary(AdminUserLogStats s)
        {
            if (s == null)
                return;

            // Account block inside the run section: a standard summary
            // table (same look as every table in the log), boxed and
            // pipe-aligned so the columns line up
            LogDll.FlushFolderTable();
            LogDll.WriteSection("Summary for " + s.Email, '-');
            var batchMode = ConstantsDll.bBatchModeFlagDest;
            string extra = SummaryExtraColumn();
            var headers = new List<string> { "Mailbox" };
            var values = new List<string> { s.Email };
            if (batchMode)
            {
                headers.Add("Saved to");
                values.Add(s.Destination ?? string.Empty);
            }
            headers.AddRange(new[] { "Folders", "Folders Skipped",
                "Total Messages", "Converted Messages", "Failed Messages" });
            values.AddRange(new string[] {
                s.Folders.ToString(), s.SkippedFolders.ToString(), s.TotalMessages.ToString(),
                s.Converted.ToString(), s.Failed.ToString() });
            if (extra != null)
            {
                headers.Add(extra);
                values.Add(s.Extra.ToString());
            }
            LogDll.WriteTable(headers.ToArray(), new List<string[]> { values.ToArray() }, null);
            if (s.OpenFailed)
                LogDll.WriteLog("Note: the mailbox could not be opened for some folders.");
            LogDll.WriteLog("");
        }

        private void AdminUserLogFinish()
        {
            // Close out the account saving log: write the summary for the
            // last account and append the final overall summary table at
            // the bottom of the log.  Only runs when admin user saving log
            // was on; the individual per-account summaries were already
            // written as each mailbox finished.
            if (!IsAdminUserSavingLog() || _adminUserLogStats.Count == 0)
                return;

            try
            {
                // Close out the last account's block so the overall summary
                // table starts clean on its own lines
                AdminUserLogWriteUserSummary(_adminUserLogCurrent);
                // No current account now, so a late AdminUserLogFolderEnd tallies nothing.
                _adminUserLogCurrent = null;

                // Overall summary block ; a fixed-width table WITH the
                // vertical pipes
                LogDll.WriteSection("Mailbox Summary", '=');
                var batchMode = ConstantsDll.bBatchModeFlagDest;
                string extra = SummaryExtraColumn();
                var rows = new List<string[]>();
                int totFolders = 0, totMsgs = 0, totConv = 0, totFail = 0, totExtra = 0;
                foreach (var s in _adminUserLogStats)
                {
                    var row = new List<string> { s.Email };
                    if (batchMode)
                        row.Add(s.Destination ?? string.Empty);
                    row.AddRange(new[] { s.Folders.ToString(), s.TotalMessages.ToString(),
                        s.Converted.ToString(), s.Failed.ToString() });
                    if (extra != null)
                        row.Add(s.Extra.ToString());
                    rows.Add(row.ToArray());
                    totFolders += s.Folders;
                    totMsgs += s.TotalMessages;
                    totConv += s.Converted;
                    totFail += s.Failed;
                    totExtra += s.Extra;
                }
                var headers = new List<string> { "Mailbox" };
                var totals = new List<string> { "All mailboxes (" + _adminUserLogStats.Count + ")" };
                if (batchMode)
                {
                    headers.Add("Saved to");
                    // An empty cell keeps the footer aligned with the headers.
                    totals.Add("");
                }
                // Unlike the per-account table there is no Folders Skipped column. Each row, the
                // header and the footer must keep the same column count.
                headers.AddRange(new[] { "Folders", "Total Messages",
                    "Converted Messages", "Failed Messages" });
                totals.AddRange(new[] { totFolders.ToString(), totMsgs.ToString(),
                    totConv.ToString(), totFail.ToString() });
                if (extra != null)
                {
                    headers.Add(extra);
                    totals.Add(totExtra.ToString());
                }
                var footer = totals.ToArray();
                LogDll.WriteTable(headers.ToArray(), rows, footer);
                LogDll.WriteLog("");
				// CSV mailbox log: the summary file
				MailboxCsvWriteSummary();
                // Cleared so a second call returns early on the empty list.
                _adminUserLogStats.Clear();
            }
            catch (Exception ex)
            {
                var op = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + op + " in VC.EALF.001");
            }
        }

        private bool DemoFolderLimitReached(int totDBsavedCount, int index)
        {
            // Trial restriction: 25 emails per folder
            if (ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE)
                return false;
            try
            {
                // Counts already saved plus those converted in this folder. For example 10 + 15 =
                // 25 reaches the limit.
                return totDBsavedCount + Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] >= 25;
            }
            catch
            {
                // An unreadable count never blocks the export.
                return false;
            }
        }

        private void CountCheckedMessage(int index)
        {
            // Counts one finished message.  A failure for a message can be
            // reported after it was counted, so the count is settled lazily:
            // the next counted message or folder end applies any new failure
            // that happened since.
            SettleCheckedMessage();
            try
            {
                Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
                iTotConvertedEmailsCount++;
                _pcIndex = index;
                // Snapshot the folder's failure count. A later settle treats any rise above it as
                // a failure of this message.
                _pcFailBefore = Constants.class1Obj.FailedEMailsPerFolderCountList[index];
            }
            catch
            {
                // A bad index leaves nothing pending to settle.
                _pcIndex = -1;
            }
        }

        private void SettleCheckedMessage()
        {
            int index = _pcIndex;
            // Clear the pending index before acting, so the same message is never uncounted twice.
            _pcIndex = -1;
            if (index < 0)
                return;
            try
            {
                // A failure reported after the message was counted: take it back out of the
                // converted counts.
                if (Constants.class1Obj.FailedEMailsPerFolderCountList[index] > _pcFailBefore)
                    UncountProcessed(index);
            }
            catch
            {
            }
        }

        private void UncountProcessed(int index)
        {
            // A processed message that turned out to be a failure: take it
            // back out of the converted counts
            try
            {
				Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] =
					Math.Max(0, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] - 1);
                // Clamped at zero so the totals never go negative.
                iTotConvertedEmailsCount = Math.Max(0, iTotConvertedEmailsCount - 1);
                // Screen updates go through the main thread.
                BeginInvokeOnMainThread(() => UpdateExportStatus());
            }
            catch
            {
            }
        }

        private bool IsCheckCountType()
        {
            return iExportType == 24 || iExportType == 25 || iExportType == 27;
        }

        private int UserCheckedCount(string userEmail, int endExclusive)
        {
            // Processed (checked) messages of one user up to (excl.) the
            // given folder index, for the per-mailbox elapsed line
            SettleCheckedMessage();
            int total = 0;
            try
            {
                var infin = Constants.class1Obj.inputListFinUserEmail;
                var conv = Constants.class1Obj.ConvertedEMailsPerFolderCountList;
                // Bounded by the caller's end and by both lists, so lists of different lengths do
                // not throw.
                int n = Math.Min(endExclusive, Math.Min(infin.Count, conv.Count));
                for (int i = 0; i < n; i++)
                {
                    if (infin[i] == userEmail)
                        total += conv[i];
                }
            }
            catch
            {
            }
            return total;
        }

        private void RetryShowProgress(int done, int total)
        {
            // Lightweight progress for the resume-from-error retry: just the
            // count on the folder's row, shown now and then so the screen
            // doesn't freeze until the rewrite is done
            if (total <= 0)
                return;
            try
            {
                // Show on the first, every fifth and the last item. For a total of 12 that is 1,
                // 5, 10 and 12.
                if (done == 1 || done == total || done % 5 == 0)
                {
                    Constants.class1Obj.ExportedStatusList[iForIndex] =
                        "Retrying " + done + "/" + total;
                    BeginInvokeOnMainThread(() => UpdateExportStatus());
                }
            }
            catch
            {
            }
        }

        private void RetryRestoreStatus(string previous)
        {
            if (previous == null)
                return;
            try
            {
                Constants.class1Obj.ExportedStatusList[iForIndex] = previous;
                BeginInvokeOnMainThread(() => UpdateExportStatus());
            }
            catch
            {
            }
        }

        private void UndoCheckedMessage()
        {
            // The current message was counted but turned out not to be
            // usable: give the count back
            int index = _pcIndex;
            // Cleared first, so a later SettleCheckedMessage finds nothing pending for this
            // message.
            _pcIndex = -1;
            if (index >= 0)
                UncountProcessed(index);
        }

        private void RefreshImapSession(ref Imap client, string folder)
        {
            // MailBee source: rebuild the connection and re-select the folder
            Imap fresh = null;
            try
            {
                // Sign-in, a live session and re-selecting the folder must all succeed before the
                // swap.
                if (Constants.class1Obj.Tab1NextThread_LoginForLib2(
                        ref fresh, Tab1SourceEmail, Tab1SourcePass,
                        Tab1SourceHost, Tab1SourcePort, selectedSource) == 0
                    && ImapSessionAlive(fresh)
                    && fresh.SelectFolder(folder))
                {
                    var stale = client;
                    // Age of the old session, taken before the tracked start time is reset.
                    var hadAge = DateTime.Now - _imapTrackedSince;
                    client = fresh;
                    _imapTracked = fresh;
                    _imapTrackedSince = DateTime.Now;
                    // The old session is dropped only after the new one is in place. Errors on
                    // disconnect are ignored.
                    try { stale?.Disconnect(); } catch { }
                    LogDll.WriteErrorLog("Connection refreshed in folder " + folder +
                        " (previous connection open " + (int)hadAge.TotalMinutes + "m " + hadAge.Seconds + "s)");
                    return;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IRC.003");
            }
            // A failed proactive refresh must not strand the batch: fall back
            // (or stay) on the current connection and try again in 30 seconds
            try
            {
                // Never disconnect the connection still in use. fresh is null when sign-in threw
                // early.
                if (!ReferenceEquals(fresh, client))
                    fresh?.Disconnect();
            }
            catch { }
            LogDll.WriteErrorLog("Connection refresh failed in folder " + folder +
                "; keeping the current connection, will try again in 30 seconds");
            // Backdating the start time makes the age check come due again 30 seconds from now,
            // without waiting a full ImapRefreshAfter. For example, with a 20 minute
            // ImapRefreshAfter the session looks 19m30s old.
            _imapTrackedSince = DateTime.Now - ImapRefreshAfter + TimeSpan.FromSeconds(30);
        }

        private bool ImapSessionAlive(Imap client)
        {
            try
			{
				// A property that throws counts as a dead session.
				return client != null && client.IsConnected && client.IsLoggedIn;
			}
			catch
			{
				return false;
			}
        }

        private void ShowReconnectStatus(int attempt)
        {
            try
			{
				Constants.class1Obj.ExportedStatusList[iForIndex] =
					"Reconnecting (attempt " + attempt + ")";
				BeginInvokeOnMainThread(() => UpdateExportStatus());
			}
			catch
			{
			}
        }

        private bool ImapReconnectSleep(int ms)
        {
            // Sleep in 200 ms slices so a stop is seen quickly. The wait rounds up: 300 ms sleeps
            // 400 ms.
            for (int s = 0; s < ms; s += 200)
            {
                if (StopFlag)
                    return false;
                Thread.Sleep(200);
            }
            // False means a stop was requested, during or right after the wait.
            return !StopFlag;
        }

        private int AppendFailedReconnect()
        {
            // A save to the destination failed: within the retry window of
            // an earlier sign-in the message counts as failed; otherwise sign
            // the destination in again once and retry the message
            try
            {
                // On stop, or on any failure below, 1 means the message counts as failed.
                if (StopFlag)
                    return 1;
                // Only one re-sign-in per window. A second failed save inside AppendRetryWindow
                // counts the message as failed and clears the grant, so the next failure after
                // that may sign in again.
                if (DateTime.Now - _appendRetryGrantedAt < AppendRetryWindow)
                {
                    _appendRetryGrantedAt = DateTime.MinValue;
                    return 1;
                }
                // 0 is success here, as elsewhere in this file.
                if (Tab2MailBeeLogin() == 0)
                {
                    DestMarkFresh();
                    LogDll.WriteErrorLog(" Destination signed in again after a failed save; retrying the message in VC.AFR.001");
                    // Start the window so a repeat failure of this same message is not retried
                    // without end.
                    _appendRetryGrantedAt=DateTime.Now;
                    return 0;
                }
                LogDll.WriteErrorLog(" Destination sign-in failed after a failed save; message counted as failed in VC.AFR.002");
                return 1;
            }
            catch (Exception ex)
            {
                var op = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + op + " in VC.AFR.003");
                return 1;
            }
        }

        private void DestMarkFresh()
        {
            _destTracked = objMailBeeDest;
            _destTrackedSince = DateTime.Now;
        }

        private void DestRefreshIfDue()
        {
            // Proactive refresh of the destination connection after
            // DestRefreshAfter, or when the server closed it. On failure the
            // current connection keeps being used and the next try follows
            // in 30 seconds
            try
            {
                if (objMailBeeDest == null)
                    return;
                if (!ReferenceEquals(objMailBeeDest, _destTracked))
                {
                    DestMarkFresh();       // replaced elsewhere: track the new connection
                    return;
                }
                var age = DateTime.Now - _destTrackedSince;
                bool closed = false;
                try
                {
                    closed = !objMailBeeDest.IsConnected;
                }
                catch
                {
                }
                // Refresh only when the server closed the connection or it has reached
                // DestRefreshAfter.
                if (!closed && age < DestRefreshAfter)
                    return;
                if (StopFlag || DateTime.Now < _destNextTryAt)
                    return;

                var oldConn = objMailBeeDest;
                // ind is saved together with the connection so both can be restored if the refresh
                // fails.
                var saveInd = ind;
                if (Tab2MailBeeLogin() == 0 && objMailBeeDest != null
                    && !ReferenceEquals(objMailBeeDest, oldConn))
                {
                    DestMarkFresh();
                    try { oldConn.Disconnect(); } catch { }
                    LogDll.WriteErrorLog(closed
                        ? " Destination connection was closed by the server; signed in again in VC.DRF.004"
                        : " Destination connection refreshed (previous connection open "
                          + (int)age.TotalMinutes + "m " + age.Seconds + "s) in VC.DRF.001");
                }
                else
                {
                    // A new connection that came back from a sign-in that did not count as success
                    // is dropped. It is never disconnected when it is the old one.
                    if (!ReferenceEquals(objMailBeeDest, oldConn))
                        try { objMailBeeDest?.Disconnect(); } catch { }
                    // Put back the connection and ind saved before the attempt, in case the failed
                    // sign-in replaced them, so the caller keeps working on the old session.
                    objMailBeeDest = oldConn;
                    ind = saveInd;
                    _destTracked = oldConn;
                    // Same backdating as for the source connection: the tracked age reaches
                    // DestRefreshAfter again in 30 seconds.
                    _destTrackedSince = DateTime.Now - DestRefreshAfter + TimeSpan.FromSeconds(30);
                    // Also bars any retry before then, even when the server has closed the
                    // connection and the age test alone would pass.
                    _destNextTryAt = DateTime.Now + TimeSpan.FromSeconds(30);
                    LogDll.WriteErrorLog(" Destination connection refresh failed; keeping the current connection, will try again in 30 seconds in VC.DRF.002");
                }
            }
            catch (Exception ex)
            {
                var op = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + op + " in VC.DRF.003");
            }
        }

        // Attachment removal (type 24) over IMAP: the uids of the stripped
        // copies appended and of the originals still to be removed
        private void AspAtt24Reset()
        {
            _aspAtt24PendingUids.Clear();
            _aspAtt24AppendedUids.Clear();
        }

        private bool AspAtt24IsOwnCopy(string uid)
        {
            return !string.IsNullOrEmpty(uid) && _aspAtt24AppendedUids.Contains(uid);
        }

        private bool AspAtt24ReplaceMessage(ImapClient client, string folder,
            ImapMessageInfo original, MailMessage stripped)
        {
            // The stripped copy is appended first. The original is only queued here and removed at
            // commit, so it stays if the append throws.
            var uid=client.AppendMessage(folder,stripped);
            if (!string.IsNullOrEmpty(uid))
                _aspAtt24AppendedUids.Add(uid);
            // The read state is copied only when the append returned a uid. A failure here is
            // logged and the replace still counts.
            if (original.IsRead && !string.IsNullOrEmpty(uid))
            {
                try
                {
                    client.AddMessageFlags(uid, ImapMessageFlags.IsRead);
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.AA24.1");
                }
            }
            // Always returns true. Errors from the append reach the caller as exceptions.
            _aspAtt24PendingUids.Add(original.UniqueId);
            return true;
        }

        private void AspAtt24Commit(ImapClient client, string folder, string trashFolder, bool moveToTrash)
        {
            // Remove the originals of the replaced messages: move them to the
            // trash folder and expunge them there, or flag them deleted and
            // expunge them in the folder itself
            if (client==null || _aspAtt24PendingUids.Count==0)
            {
                AspAtt24Reset();
                return;
            }
            // No trash move when the folder is the trash folder itself (compared
            // case-insensitively). The originals are then expunged in place.
            bool useTrash=moveToTrash && !string.IsNullOrEmpty(trashFolder)
				&& !string.Equals(folder,trashFolder,StringComparison.OrdinalIgnoreCase);
            try
            {
                client.SelectFolder(folder);
                if (useTrash)
                {
                    var copied=new List<string>();
                    foreach (var uid in _aspAtt24PendingUids)
                    {
                        try
                        {
                            // Only a non-empty returned uid is flagged in the trash folder.
                            // Messages moved without one are left there.
                            var moved=client.MoveMessage(uid,trashFolder);
                            if (!string.IsNullOrEmpty(moved))
                                copied.Add(moved);
                        }
                        catch (Exception ex)
                        {
                            LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.AA24.2");
                        }
                    }
                    if (copied.Count>0)
                    {
                        client.SelectFolder(trashFolder);
                        foreach (var uid in copied)
                        {
                            try
                            {
                                client.AddMessageFlags(uid,ImapMessageFlags.Deleted);
                            }
                            catch (Exception ex)
                            {
                                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.AA24.3");
                            }
                        }
                        client.CommitDeletes();
                        // Leave the client on the working folder again.
                        client.SelectFolder(folder);
                    }
                }
                else
                {
                    foreach (var uid in _aspAtt24PendingUids)
                    {
                        try
                        {
                            client.AddMessageFlags(uid,ImapMessageFlags.Deleted);
                        }
                        catch (Exception ex)
                        {
                            LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.AA24.4");
                        }
                    }
                    client.CommitDeletes();
                }
            }
            catch (Exception ex)
            {
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.AA24.5");
			}
			finally
			{
				// The pending lists are always cleared, so originals that could not be removed are
				// not tried again on the next commit.
				AspAtt24Reset();
			}
		}

		// Reason a sign-in failed: the provider's message when its sign-in
		// helper recorded one, else the caller's server message
		private string TakeLoginFailReason(string fallback)
		{
			// Taken once: the stored reason is cleared so a later failure does not reuse it.
			var reason = string.IsNullOrWhiteSpace(_lastLoginFailReason)
				? fallback : _lastLoginFailReason;
			_lastLoginFailReason = string.Empty;
			return reason;
		}

		// Batch worker skip: the source account sign-in fails (wrong password, account locked/expired) -
		// skip that account's folders and log the provider error as the reason
		private void BatchSkipFolderLoginFailed(int index, string reason)
		{
			// Without a new reason, the account's remembered reason and sign-in flag from an
			// earlier folder are reused.
			if (!string.IsNullOrWhiteSpace(reason))
			{
				_batchSkipReason = "mailbox could not be opened (sign-in failed: " + reason + ")";
				_batchSkipIsSignIn = true;
			}
			BatchSkipFolderCore(index, _batchSkipReason, true, _batchSkipIsSignIn);
		}

		private void BatchSkipAccountFolder(int index, string reason)
		{
			// A given reason replaces the remembered skip reason of the
			// account; without one the remembered reason is used
			if (!string.IsNullOrWhiteSpace(reason))
			{
				_batchSkipReason=reason;
				// A plain skip reason is not a sign-in failure.
				_batchSkipIsSignIn=false;
			}
			BatchSkipFolderCore(index, _batchSkipReason, true, false);
		}

		// Worker folder setup failure: skip one folder, not the whole account
		private void SkipFolderSetupFailed(int index, string reason)
		{
			BatchSkipFolderCore(index, reason, false, false);
		}

		private void BatchSkipFolderCore(int index, string reason, bool beforeFolderSetup,
			bool signInFailed)
		{
			var def = Constants.class1Obj;
			try
			{
				if (def.ExportedStatusList != null && index >= 0
					&& index < def.ExportedStatusList.Count)
					def.ExportedStatusList[index] = ConstantsDll.SEVENNINE;
				// Keep the folder list aligned with the input list
				if (beforeFolderSetup && index >= 0)
				{
					// Pad with empty entries so Insert at index is valid. Insert shifts any
					// entries already at or after index one place on.
					while (curFolderList.Count < index)
						curFolderList.Add(string.Empty);
					curFolderList.Insert(index, ReadList(def.inputListFin, index));
				}
			}
			catch (Exception ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.BLS.001");
			}
			// The counters go up even when the status or folder-list update above threw.
			iTotFoldersSkippedCount++;
			iFileCountForDispaly++;
			if (signInFailed)
				AdminUserLogMailboxFailed(index, reason);
			else
			{
				AdminUserLogFolderStart(index);
				LogDll.WriteLog(ConstantsDll.FOUREIGHT + ReadList(def.inputListFin, index));
				LogDll.WriteLog("Status: Skipped - " + reason);
				LogDll.WriteLog(ConstantsDll.FOUR);
				// CSV mailbox log: pending reason for this folder's log row
				_mbCsvPendingReason = reason;
				AdminUserLogFolderEnd(index, true);
			}
			// Progress for this folder, as if it had been processed.
			try { Progress = ProgressValue * (index + 1); } catch { }
			BeginInvokeOnMainThread(() => { UpdateExportStatus(); UpdateProgressBar(); });
		}


        // ---------------------------------------------------------------
        // CSV mailbox log.
        //
        // With the admin user saving log on, the program writes
        //   <log dir>/<user folder>/SavingLog.csv
        // with one row per folder: Folder, Status, Total/Converted/Failed
        // messages, the optional per-mode count, Reason, Started and
        // Finished. Skipped folders show "Skipped", or "Failed" for folders
        // skipped by a batch skip. Rows are appended as each folder
        // finishes.
        //
		void MailboxCsvBegin()
		{
			// The per-user single CSV export starts from the export path
			_singleCsvRoot = filePathExportEmail;
			// Reset so the first folder of the run always starts a new user.
			_singleCsvUser = null;
			lock (_mbCsvGate)
			{
				_mbCsvRoot = null;
				_mbCsvStates.Clear();
				_mbCsvPendingReason = null;
				// An unset start time (default DateTime) falls back to now.
				_mbCsvLastTime = _savingStartedAt
					== default(DateTime) ? DateTime.Now : _savingStartedAt;
			}
			// The CSV mailbox log is only written with the admin user saving log
			if (!IsAdminUserSavingLog())
				return;
			try
			{
				string root;
				// The default folder when it exists, else a dated Logs folder
				if (!string.IsNullOrEmpty(DFP)
					&& Path.IsPathRooted(DFP)
					&& Directory.Exists(DFP))
				{
					root = DFP;
				}
				else
				{
					root = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
						ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR,
						"Logs", _mbCsvLastTime.ToString("dd-MMM-yyyy_HH-mm-ss"));
					Directory.CreateDirectory(root);
				}
				lock (_mbCsvGate)
				{
					_mbCsvRoot = root;
				}
				// From here on every logged error is passed to MailboxCsvOnErrorLogged.
				LogDll.ErrorLogged = MailboxCsvOnErrorLogged;
				LogDll.WriteReportField("Mailbox logs (CSV)", root);
			}
			catch (Exception ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.MCSV.001");
			}
		}

        // Per-mailbox subfolder (created on first use)
        string MailboxCsvUserFolder(string email)
        {
            var folder = ExchangeAdminUserFolderName(email);
            if (string.IsNullOrEmpty(folder))
                folder = "unknown mailbox";
            var dir = Path.Combine(_mbCsvRoot, folder);
            Directory.CreateDirectory(dir);
            return dir;
        }

        MailboxCsvState MailboxCsvStateFor(string email)
        {
            // A null email shares the empty-string key.
            if (!_mbCsvStates.TryGetValue(email ?? string.Empty, out var s))
            {
                s = new MailboxCsvState { Folder = MailboxCsvUserFolder(email) };
                _mbCsvStates[email ?? string.Empty] = s;
            }
            return s;
        }

        // Single CSV export of email addresses (type 25) with the admin user
        // saving log: on the first folder of each mailbox, clear the collected
        // lists and point the export path to that user's subfolder
        private void AdminSingleCsvBeginFolder(int index)
        {
			if (iExportType!=25
				|| iSingleCsv != 1 || IsBatchUserSavingLog() || !IsAdminUserSavingLog())
				return;
			if (string.IsNullOrEmpty(_singleCsvRoot))
				return;
			try
			{
				var user=MailboxLogEmail(index);
				// Same user (compared case-insensitively): only the first folder of each mailbox
				// clears the lists and moves the path.
				if (_singleCsvUser!=null
					&& string.Equals(_singleCsvUser,user,StringComparison.OrdinalIgnoreCase))
					return;
				_singleCsvUser=user;
				Constants.class1Obj.FromListF.Clear();
				Constants.class1Obj.ToListF.Clear();
				Constants.class1Obj.CcListF.Clear();
				Constants.class1Obj.BccListF.Clear();
				Constants.class1Obj.BodyListF.Clear();
				var folder=ExchangeAdminUserFolderName(user);
				if (string.IsNullOrEmpty(folder))
					folder="unknown mailbox";
				var dir=Path.Combine(_singleCsvRoot,folder);
				Directory.CreateDirectory(dir);
				filePathExportEmail=dir;
			}
			catch (Exception ex)
			{
				LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.MCSV.010");
			}
        }

        string MailboxCsvExtraColumn()
        {
            switch (iExportType)
            {
                case 24: return "Attachments Deleted";
                case 25: return "Email Addresses Extracted";
                case 27: return "Attachments Extracted";
                default: return null;
            }
        }

        void MailboxCsvFolderRow(int index, bool skipped)
        {
            if (_mbCsvRoot == null)
                return;
            try
            {
                var def = Constants.class1Obj;
                var email = MailboxLogEmail(index);
                var status = ReadList(def.ExportedStatusList, index);
                var total = ReadCount(def.TotEMailsPerFolderCountList, index);
                var reason = _mbCsvPendingReason;
                _mbCsvPendingReason = null;
                if (skipped)
                {
                    // Only folders marked by a batch skip become "Failed". Other skips are
                    // "Skipped".
                    status = status == ConstantsDll.SEVENNINE ? "Failed" : "Skipped";
                    // The total is compared as text. An empty folder with no reason given gets
                    // one.
                    if (string.IsNullOrEmpty(reason) && total == "0")
                        reason = "folder has no messages";
                }
                else if (string.IsNullOrEmpty(status)
					|| status == ConstantsDll.FOURTWO)
					status = ConstantsDll.SEVENFIVE;

                // Per-folder CSV row: the check-count modes (24, 25, 27)
                // name the count column "Processed Messages"
                bool processedNames = iExportType == 24 || iExportType == 25 || iExportType == 27;
                var extra = MailboxCsvExtraColumn();
                var headers = new List<string> { "Folder", "Status", "Total Messages",
                    processedNames ? "Processed Messages" : "Converted Messages", "Failed Messages" };
                var values = new List<string> { ReadList(def.inputListFin, index), status, total,
                    skipped ? "0" : ReadCount(def.ConvertedEMailsPerFolderCountList, index),
                    skipped ? "0" : ReadCount(def.FailedEMailsPerFolderCountList, index) };
                if (extra != null)
                {
                    headers.Add(extra);
                    values.Add(skipped ? "0" : ReadCount(def.DeletedAttPerFolderCountList, index));
                }
                var now = DateTime.Now;
                headers.AddRange(new[] { "Reason", "Started", "Finished" });
                values.AddRange(new[] { reason ?? string.Empty,
                    _mbCsvLastTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    now.ToString("yyyy-MM-dd HH:mm:ss") });
                // The next row's Started is this row's Finished. The first row starts at the
                // saving start time (see MailboxCsvBegin).
                _mbCsvLastTime = now;

                // The state dictionary and the file append share one lock.
                lock (_mbCsvGate)
                {
                    var st = MailboxCsvStateFor(email);
                    // Only batch-skipped ("Failed") folders count as failed folders.
                    if (status == "Failed")
                        st.FailedFolders++;
                    // an aborted folder marks the mailbox as aborted
                    if (status == ConstantsDll.SEVENEIGHT)
                        st.Aborted = true;
                    // Keeps the first reason of a "Failed" row only. Later reasons are not stored.
                    if (string.IsNullOrEmpty(st.FirstReason) && !string.IsNullOrEmpty(reason)
                        && status == "Failed")
                        st.FirstReason = reason;
                    AppendCsvRow(Path.Combine(st.Folder, "SavingLog.csv"), headers.ToArray(), values.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.MCSV.002");
            }
        }

        void MailboxCsvMessage(string number, string subject, string from, string date)
        {
            if (_mbCsvRoot == null)
                return;
            // Details are held for the current message. The last error is cleared so an earlier
            // message's error is not shown against this one.
            t_mbMsgNo = number ?? string.Empty;
            t_mbMsgSubject = subject ?? string.Empty;
            t_mbMsgFrom = from ?? string.Empty;
            t_mbMsgDate = date ?? string.Empty;
            t_mbLastError = null;
        }

        void MailboxCsvMessage(int number, string subject, string from, string date)
        {
            MailboxCsvMessage(number.ToString(), subject, from, date);
        }

        // MailBee envelope details for the current message
        void MailboxCsvMessageMailBee(int number, EnvelopeCollection envelopes)
        {
            if (_mbCsvRoot == null)
                return;
            try
            {
                // Only the first envelope is used. Without one the row gets empty fields.
                var env = (envelopes != null && envelopes.Count > 0) ? envelopes[0] : null;
                if (env == null)
                {
                    MailboxCsvMessage(number, "", "", "");
                    return;
                }
                MailboxCsvMessage(number, env.Subject, env.From == null ? "" : env.From.ToString(),
                    env.Date.ToString("yyyy-MM-dd HH:mm"));
            }
            catch
            {
                MailboxCsvMessage(number, "", "", "");
            }
        }

        // Microsoft Graph message details for the current message
        void MailboxCsvMessageGraph(int number, Message message)
        {
            if (_mbCsvRoot == null)
                return;
            try
            {
                // The From address, else the Sender address, else empty.
                var from = message?.From?.EmailAddress?.Address
                    ?? message?.Sender?.EmailAddress?.Address ?? "";
                var date = message?.ReceivedDateTime?.ToString("yyyy-MM-dd HH:mm") ?? "";
                MailboxCsvMessage(number, message?.Subject, from, date);
            }
            catch
            {
                MailboxCsvMessage(number, "", "", "");
            }
        }

        // LogDll's error sink: remember the latest logged error so the next
        // result row's Details column can name it
        void MailboxCsvOnErrorLogged(string message)
        {
            if (_mbCsvRoot == null || string.IsNullOrWhiteSpace(message))
                return;
            try
            {
                var text = message.Trim();
                var loc = string.Empty;
                // The location tag starts after " in ". For example "... in VC.DRF.002" gives
                // "VC.DRF.002".
                var markerAt = text.LastIndexOf(" in VC", StringComparison.OrdinalIgnoreCase);
                if (markerAt >= 0)
                    loc = text.Substring(markerAt + 4).Trim();
                // The message is not blank, so after trimming at least one non-empty line exists
                // for [0].
                var sentence = text.Split(new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                if (sentence.Length > 300)
                    sentence = sentence.Substring(0, 300);
                // The location is added only when the first line does not already contain it.
                t_mbLastError = loc.Length > 0 && sentence.IndexOf(loc, StringComparison.OrdinalIgnoreCase) < 0
                    ? sentence + " (" + loc + ")" : sentence;
            }
            catch
            {
            }
        }

	}
}

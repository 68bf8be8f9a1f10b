/*
 * Runs the saving job for the IMAP source on a background worker, folder by folder. All four
 * DoWork entry points call ImapSourceRun. It prepares the run once in ImapJobBegin and then walks
 * inputListFin; in batch mode it signs in again whenever the row's mailbox changes. For each
 * folder that is not skipped, ImapFolder opens it in the source, sets up the destination writer or
 * path for the saving type, passes the message range to ImapMessages and closes out with
 * ImapFolderEnd. ImapJobEnd finishes the run and hands completion to the main thread. Instance
 * fields such as DFP, objMailBee, objMailBeeDest, iForIndex and StopFlag carry state between these
 * steps, and EnsureImapConnected keeps the source session usable or stops the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AppKit;
using MailBee.ImapMail;

namespace MacMBoxExport
{
    // The worker of the generic IMAP source (the MailBee connection that IMAPLogin opened, iLibFlag 1): every saving
    // type, for one account or for the accounts of a batch CSV. Per folder it sets the destination up and hands the
    // message numbers to bkThreadTab4Next_DoWork_retry (ViewController.ImapPerMessageSaving.cs), the per-message routine of this
    // source; the types that routine has no branch for go through ImapMessage (ViewController.ImapMessages.cs).
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// The run's timestamp name, in the form dd-MMM-yyyy_HH-mm-ss. ImapJobBegin sets it, and it
        /// names the PST root, the profile folder for type 8, the cloud upload root and the
        /// destination root folder.
        /// </summary>
        string _imapRunName;
        /// <summary>
        /// The PST root folder that CreatePstFile returns for type 0. ImapFolderDestination starts
        /// each folder's path from it.
        /// </summary>
        Aspose.Email.Storage.Pst.FolderInfo _imapPstRoot;
        /// <summary>
        /// True when incremental backup applies to this run: bIncBackup is set and the product type
        /// is not ConstantsDll.TWOFIVE.
        /// </summary>
        bool _imapIncRun;
        /// <summary>
        /// True when FindOrAddIncrementalRun returned 1. Only then does ImapIncrementalFirst try to
        /// read a folder's stored record instead of inserting a fresh one.
        /// </summary>
        bool _imapIncRepeat;
        /// <summary>
        /// The current folder's incremental record, set by ImapIncrementalFirst and null when
        /// incremental backup is off. ImapFolderEnd writes the folder's counts back through it.
        /// </summary>
        FolderTableRecord _imapIncRecord;
        // Batch mode: the CSV rows whose sign-in failed while their folders were listed (BatchMode_Thread), and why
        readonly List<KeyValuePair<string, string>> _batchListFailed = new List<KeyValuePair<string, string>>();

        // IMAP source to files, IMAP/Gmail/Yahoo/Rediffmail/Zoho accounts or Exchange
        void bkThreadTab4Next_DoWork(object sender, DoWorkEventArgs eArgs)
        {
            // The three handlers do the same work; iExportType and the batch flags decide the
            // branches inside ImapSourceRun.
            ImapSourceRun();
        }

        // IMAP source to Office 365, Outlook.com or Hotmail (16, 17, 23) through Graph
        void bkThreadTab4Next_DoWorkTO(object sender, DoWorkEventArgs eArgs)
        {
            ImapSourceRun();
        }

        // Source batch mode: the folders of every account of the batch CSV (ConstantsDll.bBatchModeFlag)
        void bkThreadTab4Next_DoWork_BatchMode(object sender, DoWorkEventArgs eArgs)
        {
            ImapSourceRun();
        }

        // Destination batch mode, started straight from Tab2StartBackupClickBatchMode: source account i goes to
        // destination account i, which signs in when its source account's first folder comes up. The dialog's
        // closing after Next clears ConstantsDll.bBatchModeFlagDest (OffTab1CheckBox); this run is that mode.
        void bkThreadTab4Next_DoWork_BatchModeDest(object sender, DoWorkEventArgs eArgs)
        {
            // InvokeOnMainThread waits for the block, so bBatchModeFlagDest is already true when
            // ImapSourceRun reads it. ImapJobBegin therefore skips ImapDestRoot, and each
            // destination account gets its root in ImapBatchSignIn instead.
            InvokeOnMainThread(() =>
            {
                ConstantsDll.bBatchModeFlagDest = true;
                ChangeTab2StatusTextSuccess();
                StopTab2ProgressBar();
                ShowStopButton();
                CallTab4();
            });
            ImapSourceRun();
        }

        void ImapSourceRun()
        {
            try
            {
                // ImapJobBegin returns false only when the PST file can't be created, and it has
                // already reset the UI, so the run ends without ImapJobComplete.
                if (!ImapJobBegin())
                {
                    return;
                }
                // account is the batch mailbox signed in last, and accountFailed holds its sign-in
                // failure reason (null on success). Further rows of a failed mailbox are then
                // skipped without another sign-in.
                string account = null;
                string accountFailed = null;
                // The loop ends early on StopFlag (set by the user or by a lost connection) or
                // when ImapItemLimitReached is true. iForIndex lets EnsureImapConnected read this
                // folder's status.
                for (int i = 0; i < Constants.class1Obj.inputListFin.Count && !StopFlag && !ImapItemLimitReached(); i++)
                {
                    iForIndex = i;
                    // A sign-in happens whenever the mailbox differs from the previous row's,
                    // compared without case. For rows a, a, b, a that means three sign-ins, so the
                    // rows of one mailbox share a session only when they are adjacent.
                    if (ConstantsDll.bBatchModeFlag && !string.Equals(account, MailboxLogEmail(i), StringComparison.OrdinalIgnoreCase))
                    {
                        account = MailboxLogEmail(i);
                        accountFailed = ImapBatchSignIn(account);
                        if (accountFailed != null)
                        {
                            // The per-folder slot is inserted before the skip is reported, so the
                            // lists indexed by i have an entry for this folder.
                            Constants.class1Obj.InsertFolderExportSlot(i, iExportType);
                            BatchSkipFolderLoginFailed(i, accountFailed);
                            continue;
                        }
                    }
                    else if (ConstantsDll.bBatchModeFlag && accountFailed != null)
                    {
                        // Later folders of a mailbox whose sign-in failed are reported with no
                        // reason of their own.
                        Constants.class1Obj.InsertFolderExportSlot(i, iExportType);
                        BatchSkipAccountFolder(i, null);
                        continue;
                    }
                    ImapFolder(i);
                }
                // Reached after a normal end or a stop. The exception path below calls
                // ImapJobComplete directly, which skips the upload and the disposal of the
                // destination connection.
                ImapJobEnd();
            }
            catch (Exception ex)
            {
                // Any exception out of the loop ends the whole run.
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IW.001");
                ImapJobComplete();
            }
        }

        // The run's start: saving log header, counters, the PST file, the Thunderbird folder, the root folder in the
        // destination account and the incremental-backup row
        bool ImapJobBegin()
        {
            // The machine details stay empty if reading them throws, so the log header is still
            // written.
            string model = string.Empty, osName = string.Empty, osVersion = string.Empty, osRelease = string.Empty;
            bool appleSilicon = false;
            try
            {
                appleSilicon = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref model, ref osName, ref osVersion, ref osRelease);
            }
            catch
            {
            }
            BeginSavingLogReport(model, appleSilicon);
            // Failed batch rows are logged right after the header, before any folder.
            ImapBatchListFailures();
            LogDll.WriteLog(ConstantsDll.THREE + Constants.class1Obj.GetExportTypeString(iExportType) + ConstantsDll.FOUR);
            ThreadInitializaion();
            // Counters from an earlier run on this controller are reset so they don't carry over.
            iForIndex = iCurMsgFilesCount = iUploadCount = ConstantsDll.iFileIndexForProgress = ConstantsDll.iLastUpload = 0;
            IntermediateProgress = 0;
            bIsThreadRunning = false;
            ConstantsDll.lUploadFiles.Clear();
            _imapRunName = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
            // The cloud upload paths take the current destination path and the run name as their
            // root.
            ConstantsDll.strDestRoot = strDestFilePathTab3;
            ConstantsDll.PathForDropBox = DFP;
            ConstantsDll.RootPathForDropBox = _imapRunName;
            ImapForgetAddresses();
            // The two status column titles depend on the type: 24, 25 and 27 share THREETWO as the
            // first title with their own second, and every other type uses TWOSIX and TWOSEVEN.
            string[] columns = iExportType == 24 ? new[] { ConstantsDll.THREETWO, ConstantsDll.THREETHREE } : iExportType == 25 ? new[] { ConstantsDll.THREETWO, ConstantsDll.FOURONE }
                : iExportType == 27 ? new[] { ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR } : new[] { ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN };
            // Queued without waiting, so the worker can go on before the columns change.
            BeginInvokeOnMainThread(() =>
            {
                ChangeColumnName(columns[0], columns[1]);
                DisableStartBackupButton();
            });
            if (iExportType == 12)
            {
                Constants.class1Obj.CreatePdfConverter();
            }
            if (iExportType == 0)
            {
                // The PST name gets a free number: the base name first, then NINE plus 1, 2, and
                // so on. If the base and number 1 exist, number 2 is used.
                string pstPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.ELEVEN;
                for (int n = 1; File.Exists(pstPath); n++)
                {
                    pstPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + n + ConstantsDll.ELEVEN;
                }
                Aspose.Email.Storage.Pst.PersonalStorage pst = null;
                // A nonzero result means the PST could not be created; the UI is reset on the main
                // thread and the run does not start.
                if (Constants.class1Obj.CreatePstFile(ref pst, pstPath, ref _imapPstRoot, _imapRunName) != 0)
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        OnExportCompleteInCaseOfError();
                        EnableStartBackupButton();
                    });
                    return false;
                }
            }
            if (iExportType == 8)
            {
                // <profile>/<root>_<run> and its .sbd folder, where the folders' mbox files go
                string profile = Constants.class1Obj.FindThunderbirdPath();
                // Without a profile path, the folder is made under the destination path.
                if (string.IsNullOrEmpty(profile))
                {
                    profile = DFP;
                }
                TBPP = profile + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + _imapRunName + ConstantsDll.FOURTEEN;
                Directory.CreateDirectory(TBPP);
                File.Create(profile + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + _imapRunName).Close();
                // DFP and the displayed path both point into TBPP, so each folder's mbox goes
                // there.
                DFP = strDestFilePathForDisplay = TBPP;
            }
            // In destination batch mode no destination account is signed in yet; ImapBatchSignIn
            // creates each root after that account signs in.
            if (!ConstantsDll.bBatchModeFlagDest)
            {
                ImapDestRoot();
            }
            _imapIncRun = bIncBackup && ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE;
            if (_imapIncRun)
            {
                // "NONE" stands in the record when no destination account is set.
                var run = new RootTableRecord(ConstantsDll.strEmailG, selectedSource, Tab1SourceEmail, Constants.class1Obj.GetExportTypeString(iExportType),
                    string.IsNullOrEmpty(IMAPEmailDest) ? "NONE" : IMAPEmailDest, string.Empty);
                _imapIncRepeat = Constants.class1Obj.FindOrAddIncrementalRun(run) == 1;
            }
            return true;
        }

        // Batch mode: each CSV row whose sign-in failed when the folders were listed gets its mailbox section in the
        // saving log and a "Sign-in failed" row, with the reason, in the mailbox summary CSV
        void BatchListFailed(string email)
        {
            // The reason comes from TakeLoginFailReason, given the generic text. The row is only
            // recorded here; ImapBatchListFailures reports it when the run starts.
            _batchListFailed.Add(new KeyValuePair<string, string>(email, TakeLoginFailReason("the server did not accept the sign-in")));
        }

        /// <summary>
        /// Writes the failures recorded by BatchListFailed once, after the log header. Outside
        /// batch mode it does nothing.
        /// </summary>
        void ImapBatchListFailures()
        {
            if (!ConstantsDll.bBatchModeFlag)
            {
                return;
            }
            foreach (KeyValuePair<string, string> failed in _batchListFailed)
            {
                string reason = "mailbox could not be opened (sign-in failed: " + failed.Value + ")";
                LogDll.WriteSection("Mailbox: " + failed.Key, '=');
                LogDll.WriteLog("Status: Skipped - " + reason);
                LogDll.WriteLog(ConstantsDll.FOUR);
                _adminUserLogStats.Add(new AdminUserLogStats { Email = failed.Key, OpenFailed = true });
                // Mailbox CSV state is kept only when a summary CSV root exists. The lock on
                // _mbCsvGate guards the shared per-mailbox state.
                if (_mbCsvRoot != null)
                {
                    lock (_mbCsvGate)
                    {
                        MailboxCsvStateFor(failed.Key).FirstReason = reason;
                    }
                }
            }
        }

        // The run's root folder in the destination account (none when the messages go to its default folders)
        void ImapDestRoot()
        {
            // Types 16, 17 and 23 always get a root; other types get one only when
            // ImapAccountDestination is true, and file types return here with DFP untouched.
            bool graph = iExportType == 16 || iExportType == 17 || iExportType == 23;
            if (!graph && !ImapAccountDestination())
            {
                return;
            }
            // DFP changes meaning here, from a file path to the destination root folder name. With
            // bDF it is empty. For type 18 it is the run name alone, and otherwise PRODUCTROOTDIR,
            // NINE and the run name.
            DFP = bDF ? string.Empty : (iExportType == 18 ? _imapRunName : ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + _imapRunName);
            try
            {
                if (bDF)
                {
                }
                else if (graph)
                {
                    // parentFol receives CreateFolderOut's result for the root folder.
                    parentFol = Constants.class1Obj.CreateFolderOut(DFP);
                }
                else if (iExportType != 18 && Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
                {
                    // When the first CreateIMAPFolderMailBee call returns 1, the name is prefixed
                    // with TWO and created again. Type 18 creates nothing here; ImapDestFolder
                    // makes each folder instead.
                    DFP = ConstantsDll.TWO + DFP;
                    Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; the run goes on with DFP as already set.
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IW.002");
            }
        }

        /// <summary>
        /// The saving types whose destination is a mail account reached through objMailBeeDest.
        /// ImapDestRoot and ImapFolderDestination both use this list.
        /// </summary>
        bool ImapAccountDestination()
        {
            return iExportType == 13 || iExportType == 14 || iExportType == 15 || iExportType == 18 || iExportType == 19
                || iExportType == 22 || iExportType == 26 || iExportType == 28;
        }

        // Batch mode: signs the source account of a CSV row in (and, in destination batch mode, the destination account
        // of the same row); the reason when that fails, so that the row's folders are reported and the others go on
        string ImapBatchSignIn(string email)
        {
            // The row is found by trimmed, case-insensitive email. When it is not found (-1), the
            // password is empty and, in destination batch mode, no destination row exists.
            int row = ConstantsDll.BatchModeEmailList.FindIndex(x => string.Equals((x ?? string.Empty).Trim(), email, StringComparison.OrdinalIgnoreCase));
            Tab1SourceEmail = email;
            Tab1SourcePass = row >= 0 && row < ConstantsDll.BatchModePassList.Count ? ConstantsDll.BatchModePassList[row] : string.Empty;
            try
            {
                // The previous mailbox's connection is closed; errors from closing are ignored.
                objMailBee?.Disconnect();
            }
            catch
            {
            }
            objMailBee = null;
            // Cleared so TakeLoginFailReason reports only this attempt.
            _lastLoginFailReason = string.Empty;
            // Sign-in fails on a nonzero result or when the new session is not alive.
            if (Constants.class1Obj.Tab1NextThread_LoginForLib2(ref objMailBee, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource) != 0
                || !ImapSessionAlive(objMailBee))
            {
                // the other IMAP library's sign-in says why, without its alerts
                Aspose.Email.Clients.Imap.ImapClient probe = null;
                // _batchLoginQuiet holds only for the probe sign-in and is reset in finally, even
                // when the probe throws.
                _batchLoginQuiet = true;
                try
                {
                    Tab1NextThread_Login(ref probe);
                    probe?.Dispose();
                }
                finally
                {
                    _batchLoginQuiet = false;
                }
                return TakeLoginFailReason("the server did not accept the sign-in");
            }
            // iLibFlag 1 marks the MailBee connection as the source for the per-message code.
            iLibFlag = 1;
            if (!ConstantsDll.bBatchModeFlagDest)
            {
                return null;
            }
            // The destination account is taken from the same row index as the source in the
            // destination lists.
            if (row < 0 || row >= ConstantsDll.BatchModeEmailListDest.Count)
            {
                return "no destination account for this row in the destination CSV";
            }
            IMAPEmailDest = ConstantsDll.BatchModeEmailListDest[row].Trim();
            IMAPPassDest = ConstantsDll.BatchModePassListDest[row];
            try
            {
                objMailBeeDest?.Disconnect();
            }
            catch
            {
            }
            objMailBeeDest = null;
            // A nonzero result from Tab2MailBeeLogin is a failed destination sign-in; the row's
            // folders are then reported with this text.
            if (Tab2MailBeeLogin() != 0)
            {
                return "destination account " + IMAPEmailDest + " could not be signed in";
            }
            // Each destination account gets its own run root before its folders are saved.
            ImapDestRoot();
            return null;
        }

        // One selected folder: open it in the source, set its destination up, save its messages, write its log lines
        void ImapFolder(int index)
        {
            var lists = Constants.class1Obj;
            string item = lists.inputListFin[index];
            string name = item;
            // When the source delimiter is THIRTEEN, the display name drops TWO and uses TEN
            // between levels. item stays raw because SelectFolder needs the server's own name.
            if (MailBeeDelimeter == ConstantsDll.THIRTEEN)
            {
                name = name.Replace(ConstantsDll.TWO, string.Empty).Replace(ConstantsDll.THIRTEEN, ConstantsDll.TEN);
            }
            // In source batch mode, every mailbox's folders are prefixed with a per-mailbox folder
            // name, so accounts do not mix in one destination.
            if (ConstantsDll.bBatchModeFlag && !ConstantsDll.bBatchModeFlagDest)
            {
                name = ExchangeAdminUserFolderName(MailboxLogEmail(index)) + ConstantsDll.TEN + name;
            }
            // Failure lists are per folder and must start empty for this folder's log lines.
            FailedList.Clear();
            FailedListR.Clear();
            NewFailedList.Clear();
            _mainFailCounted.Clear();
            AdminSingleCsvBeginFolder(index);
            int count = ImapOpenFolder(item);
            // A count of -1 (the folder could not be opened) leaves the stored total untouched.
            if (count >= 0)
            {
                lists.TotEMailsPerFolderCountList[index] = count;
            }
            // Empty folders are skipped unless EmptyFolderFlag is set. With T3C21, only names
            // containing "sent" (any case) go on: "INBOX" is skipped and "Sent Items" is kept. The
            // empty check comes first, so an empty Sent folder reports "folder has no messages".
            string skip = (count == 0 && !EmptyFolderFlag) ? "folder has no messages"
                : (T3C21 && item.IndexOf("sent", StringComparison.OrdinalIgnoreCase) < 0) ? "only the Sent folder is exported" : null;
            if (skip != null)
            {
                BatchSkipFolderCore(index, skip, true, false);
                lists.InsertFolderExportSlot(index, iExportType);
                // A skipped folder gets SEVENFIVE, the same status ImapFolderEnd gives a finished
                // folder.
                lists.ExportedStatusList[index] = ConstantsDll.SEVENFIVE;
                return;
            }
            curFolder = name;
            curFolderList.Insert(index, name);
            // The open failure is checked only after the skip test, so a folder skipped by T3C21
            // is never reported as failing to open.
            if (count < 0 || !ImapFolderDestination(name))
            {
                lists.InsertFolderExportSlot(index, iExportType);
                SkipFolderSetupFailed(index, count < 0 ? "could not open this folder in the source mailbox" : "could not create this folder at the destination");
                return;
            }
            // The slot is inserted before the writer is stored, so the per-type lists can be
            // written at this index.
            lists.InsertFolderExportSlot(index, iExportType);
            // The folder's writer or path is stored by folder index for the per-message routine;
            // the other types keep their state only in fields.
            switch (iExportType)
            {
                case 0: lists.inputListFinPSTFolderInfo[index] = folderInfo_Write; break;
                case 4: lists.inputListFinMBOXFileInfo[index] = mboxrdStorageWriter; break;
                case 7: lists.inputListFinCSVFolderInfo[index] = strCsvFileName; lists.inputListFinCSVAttFolderInfo[index] = strCsvAttDir; break;
                case 8: lists.inputListFinTBFileInfo[index] = mboxrdStorageWriterTB; break;
                case 9: lists.inputListFinOLMFolderInfo[index] = OLMDestPath; break;
            }
            iFileCountForDispaly++;
            iCurConvertedEMailsPerFolder = 0;
            BeginInvokeOnMainThread(() => UpdateExportStatus());

            // Message numbering starts at 1 unless an incremental record says otherwise.
            int first = ImapIncrementalFirst(name);
            ImapMessages(index, item, name, first, count);
            ImapFolderEnd(index, item, count);
        }

        // Selects the folder in the source connection: its message count, or -1 when it can't be opened
        int ImapOpenFolder(string item)
        {
            try
            {
                // EnsureImapConnected may refresh or replace objMailBee before the select. If
                // SelectFolder returns false, the result falls through to -1.
                if (EnsureImapConnected(ref objMailBee, item) && objMailBee.SelectFolder(item))
                {
                    iLibFlag = 1;
                    return objMailBee.MessageCount;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IW.003");
            }
            return -1;
        }

        // Where the folder's messages go, per saving type (the state the per-message routine reads)
        bool ImapFolderDestination(string name)
        {
            try
            {
                switch (iExportType)
                {
                    case 0:
                        // Starts from the PST root; OpenOrCreatePstFolderPath replaces it with the
                        // folder's own PST folder.
                        folderInfo_Write = _imapPstRoot;
                        return Constants.class1Obj.OpenOrCreatePstFolderPath(name, ref folderInfo_Write) == 0;
                    case 4:
                        string mboxFile = string.Empty;
                        Constants.class1Obj.PrepareMboxFilePath(ref mboxFile, name, DFP);
                        // writeStream and mboxrdStorageWriter stay open for the whole folder;
                        // ImapFolderEnd disposes them.
                        return Constants.class1Obj.OpenMboxWriter(ref writeStream, mboxFile, ref mboxrdStorageWriter) == 0;
                    case 7:
                        return Constants.class1Obj.PrepareCsvPaths(ref strCsvFileName, ref strCsvAttDir, name, DFP) == 0;
                    case 8:
                        return ImapThunderbirdFolder(name);
                    case 9:
                        // A free directory name, as with the PST file: the plain name, then NINE
                        // plus 1, 2, and so on.
                        OLMDestPath = DFP + ConstantsDll.THREEONE + name;
                        for (int n = 1; Directory.Exists(OLMDestPath); n++)
                        {
                            OLMDestPath = DFP + ConstantsDll.THREEONE + name + ConstantsDll.NINE + n;
                        }
                        Directory.CreateDirectory(OLMDestPath);
                        return true;
                    case 16:
                    case 17:
                    case 23:
                        // With bDF the folder maps to a default folder by its name; otherwise it
                        // sits under the root folder in DFP.
                        IMAPDestPath = bDF ? name : DFP + ConstantsDll.TEN + name;
                        parentFol = bDF ? Constants.class1Obj.CreateDefaultFolderOut(name) : Constants.class1Obj.CreateFolderOut(IMAPDestPath);
                        return !string.IsNullOrEmpty(parentFol);
                    case 24:
                        // Type 24 creates no destination; its removals are committed in
                        // ImapFolderEnd.
                        return true;
                }
                if (ImapAccountDestination())
                {
                    IMAPDestPath = ImapDestFolder(name);
                    return !string.IsNullOrEmpty(IMAPDestPath);
                }
                // The other file types get one directory per folder under DFP, with parent levels
                // created as needed.
                Directory.CreateDirectory(DFP + ConstantsDll.TEN + name);
                return true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IW.004");
                return false;
            }
        }

        // Thunderbird layout under the run's .sbd folder: a/b/c is a.sbd/b.sbd/c, each level with its (empty) mbox file
        bool ImapThunderbirdFolder(string name)
        {
            // The name is split on TEN's first character. Every level but the last gets a
            // placeholder file, if missing, and a FOURTEEN directory, and dir descends into each.
            string[] parts = name.Split(ConstantsDll.TEN[0]);
            string dir = TBPP;
            for (int k = 0; k < parts.Length - 1; k++)
            {
                if (!File.Exists(dir + ConstantsDll.TEN + parts[k]))
                {
                    File.Create(dir + ConstantsDll.TEN + parts[k]).Close();
                }
                dir = dir + ConstantsDll.TEN + parts[k] + ConstantsDll.FOURTEEN;
                Directory.CreateDirectory(dir);
            }
            string mbox = dir + ConstantsDll.TEN + parts[parts.Length - 1];
            // A placeholder left empty by an earlier child folder is removed before the folder's
            // own mbox is opened; a file with content is kept.
            if (File.Exists(mbox) && new FileInfo(mbox).Length == 0)
            {
                File.Delete(mbox);
            }
            return Constants.class1Obj.OpenThunderbirdMboxWriter(ref writeStreamTB, mbox, ref mboxrdStorageWriterTB) == 0;
        }

        // The folder of an IMAP, Gmail or Exchange destination that a source folder's messages go to, created when
        // missing: under the run's root folder, or with "default folders" the destination's own Inbox, Sent, ...
        string ImapDestFolder(string name)
        {
            // The destination's own delimiter is used, or TEN when none is known.
            string delimiter = Constants.class1Obj.MailBeeDelimeterDest ?? ConstantsDll.TEN;
            // A leading TWO is removed before the name is mapped.
            if (name.StartsWith(ConstantsDll.TWO, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(ConstantsDll.TWO.Length);
            }
            string path = name.Replace(ConstantsDll.TEN, delimiter);
            // Without bDF, every folder goes under the run root in DFP.
            if (!bDF)
            {
                path = DFP + delimiter + path;
            }
            else if (name.IndexOf(ConstantsDll.TEN) < 0)
            {
                DefaultMailFolder kind = MboxFolderMapping.ClassifyDefaultFolder(name);
                // Types 14 and 15 use their provider's folder names. For example, a source "Junk"
                // folder becomes THIRTY plus "Spam", and unmatched kinds keep the path.
                if (iExportType == 14 || iExportType == 15)
                {
                    path = kind == DefaultMailFolder.Inbox ? "INBOX" : kind == DefaultMailFolder.Sent ? ConstantsDll.GMAILSENT : kind == DefaultMailFolder.Drafts ? ConstantsDll.THIRTY + "Drafts"
                        : kind == DefaultMailFolder.Trash ? ConstantsDll.THIRTY + "Trash" : kind == DefaultMailFolder.Junk ? ConstantsDll.THIRTY + "Spam" : path;
                }
                else
                {
                    // GetFolder's numbers: Inbox, Sent, Trash, Drafts, Archive, Spam
                    int special = Array.IndexOf(new[] { DefaultMailFolder.Inbox, DefaultMailFolder.Sent, DefaultMailFolder.Trash, DefaultMailFolder.Drafts, DefaultMailFolder.Archive, DefaultMailFolder.Junk }, kind);
                    // The index (0 to 5) selects the special folder, and -1 leaves the path
                    // unchanged. Only top-level names are mapped; nested paths stay as given.
                    path = special < 0 ? path : GetDestSpecialFolder(special, path);
                }
            }
            // When the language was changed to anything but NINEONE, each level is translated. A
            // level with no translation keeps its text.
            if (bDF && ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
            {
                string[] parts = path.Split(delimiter[0]);
                for (int k = 0; k < parts.Length; k++)
                {
                    string translated = Constants.class1Obj.ReturnLanguageText(ref parts[k], selectedLang);
                    parts[k] = string.IsNullOrEmpty(translated) ? parts[k] : translated;
                }
                path = string.Join(delimiter, parts);
            }
            if (iExportType == 18)
            {
                // Rediffmail: one level, at most 20 characters
                path = path.Replace(delimiter, ConstantsDll.NINE);
                // Example: a 25-character name keeps its first 20 characters. If that folder
                // exists, it becomes the first 17 characters plus NINE and k, with k counting from
                // 1 until the name is free or ONHUDL is reached.
                if (path.Length > 20)
                {
                    path = path.Substring(0, 20);
                    for (int k = 1; k < ConstantsDll.ONHUDL && ExamineDestFolderMailBee(path); k++)
                    {
                        path = path.Substring(0, 17) + ConstantsDll.NINE + k;
                    }
                }
            }
            // CreateIMAPFolderMailBee gets the path by ref and may change it.
            Constants.class1Obj.CreateIMAPFolderMailBee(ref path, objMailBeeDest, ind);
            // With bDF and no Exchange or OAuth destination, a path still missing after creation
            // gets the account's namespace prefix and is created again.
            if (bDF && !ConstantsDll.bExchangeDest && !ConstantsDll.bGmailOAuthDest && !ExamineDestFolderMailBee(path))
            {
                path = (iExportType == 14 || iExportType == 15) ? PrefixGmailNamespace(path) : PrefixImapNamespace(path);
                Constants.class1Obj.CreateIMAPFolderMailBee(ref path, objMailBeeDest, ind);
            }
            return path;
        }

        // Incremental backup: the message number to start at (after the ones an earlier run of this backup saved)
        int ImapIncrementalFirst(string name)
        {
            // Reset first, so ImapFolderEnd updates nothing when incremental backup is off.
            _imapIncRecord = null;
            if (!_imapIncRun)
            {
                return 1;
            }
            var folder = new FolderTableRecord(name, ConstantsDll.RootTableIndex, 0, 0, 0, 0, 0, 0);
            // A stored record is read only for a repeated run. Otherwise, or when the read fails,
            // the new record with zero counts is inserted.
            if (!_imapIncRepeat || !Constants.class1Obj.ReadFolderRecord(ref folder))
            {
                Constants.class1Obj.InsertFolderRecord(folder);
            }
            _imapIncRecord = folder;
            // If 120 messages were saved before, this run starts at message 121.
            return folder.messSaved + 1;
        }

        // The folder's end: the removal of the originals (24), the incremental-backup row, status, progress, log lines
        void ImapFolderEnd(int index, string item, int count)
        {
            var lists = Constants.class1Obj;
            // Type 24 commits the removals for the whole folder once, after all of its messages.
            if (iExportType == 24 && imapClient != null)
            {
                AspAtt24Commit(imapClient, item, null, false);
            }
            if (iExportType == 4 || iExportType == 8)
            {
                // the folder's mbox file is complete
                (iExportType == 4 ? mboxrdStorageWriter : mboxrdStorageWriterTB)?.Dispose();
                // The stream is disposed after its writer, so the folder's mbox file is closed
                // before the next folder opens one.
                writeStream?.Dispose();
            }
            // A stopped folder's record is not updated, so the next run starts again from the
            // previous saved point.
            if (_imapIncRecord != null && !StopFlag)
            {
                // messSaved becomes the folder's full count, not the number converted. For a
                // 500-message folder, the next run starts at 501.
                _imapIncRecord.totMess = _imapIncRecord.messSaved = count;
                _imapIncRecord.cmessSaved = lists.ConvertedEMailsPerFolderCountList[index];
                _imapIncRecord.messFailed = lists.FailedEMailsPerFolderCountList[index];
                lists.UpdateFolderRecord(_imapIncRecord);
            }
            SettleCheckedMessage();
            // SEVENEIGHT marks a folder that ended by a stop.
            lists.ExportedStatusList[index] = StopFlag ? ConstantsDll.SEVENEIGHT : ConstantsDll.SEVENFIVE;
            // Progress grows by ProgressValue per folder, counted by index rather than by folders
            // actually saved.
            Progress = ProgressValue * (index + 1);
            AdminUserLogFolderStart(index);
            LogDll.WriteLog(ConstantsDll.FOUREIGHT + lists.inputListFin[index]);
            // IsCheckCountType picks between EIGHTONE and EIGHTTWO as the label for the converted
            // count.
            LogDll.WriteLog((IsCheckCountType() ? ConstantsDll.EIGHTONE : ConstantsDll.EIGHTTWO) + lists.ConvertedEMailsPerFolderCountList[index]);
            LogDll.WriteLog(ConstantsDll.EIGHTTHREE + lists.FailedEMailsPerFolderCountList[index]);
            if (NewFailedList.Count > 0)
            {
                LogDll.WriteLog(ConstantsDll.EIGHTFOUR + string.Join(", ", NewFailedList));
            }
            LogDll.WriteLog(ConstantsDll.EIGHTFIVE + lists.TotEMailsPerFolderCountList[index]);
            // Types 24, 25 and 27 also log their per-folder deleted count.
            string extra = iExportType == 24 ? ConstantsDll.EIGHTSIX : iExportType == 25 ? ConstantsDll.EIGHTSEVEN : iExportType == 27 ? ConstantsDll.ONEONETWO : null;
            if (extra != null)
            {
                LogDll.WriteLog(extra + lists.DeletedAttPerFolderCountList[index]);
            }
            LogDll.WriteLog(ConstantsDll.SIX + ConstantsDll.FOUR);
            AdminUserLogFolderEnd(index, false);
            iCurMsgFilesCount++;
            BeginInvokeOnMainThread(() =>
            {
                UpdateExportStatus();
                UpdateProgressBar();
            });
        }

        // The run's end: the cloud upload (20, 21), the destination connection, then MainThreadCompleteProc
        void ImapJobEnd()
        {
            if (iExportType == 20 || iExportType == 21)
            {
                // Waits while an upload thread is still running, for at most ONTHDL + 1 sleeps of
                // FIHUDL each. iLastUpload 1 then marks the final upload.
                for (int k = 0; bIsThreadRunning && k <= ConstantsDll.ONTHDL; k++)
                {
                    Thread.Sleep(ConstantsDll.FIHUDL);
                }
                ConstantsDll.iLastUpload = 1;
                if (iExportType == 20)
                {
                    ThreadDPUpload();
                }
                else
                {
                    ThreadGDUpload();
                }
            }
            try
            {
                // Disposal errors are logged so completion still runs.
                objMailBeeDest?.Dispose();
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IW.005");
            }
            ImapJobComplete();
        }

        void ImapJobComplete()
        {
            // bMainThreadComplete is set before the completion work is queued on the main thread.
            bMainThreadComplete = true;
            BeginInvokeOnMainThread(() =>
            {
                MainThreadCompleteProc();
                EnableStartBackupButton();
            });
        }

        // Before each message: true when the source connection can be used. A live one is renewed after
        // ImapRefreshAfter (RefreshImapSession); a dropped one signs in again after growing waits (ImapReconnectWaitsMs),
        // for at most ImapReconnectLimit, after which the run stops (ConnectionLostReason). False too when the user stops.
        public bool EnsureImapConnected(ref Imap client, string folder)
        {
            // A stop by the user returns false at once, before any reconnect.
            if (StopFlag)
            {
                return false;
            }
            // A live session is tracked from the first time this object is seen. Once it has been
            // in use for ImapRefreshAfter, RefreshImapSession renews it through the ref.
            if (ImapSessionAlive(client))
            {
                if (!ReferenceEquals(client, _imapTracked))
                {
                    _imapTracked = client;
                    _imapTrackedSince = DateTime.Now;
                }
                else if (DateTime.Now - _imapTrackedSince >= ImapRefreshAfter)
                {
                    RefreshImapSession(ref client, folder);
                }
                return true;
            }
            // The folder's status is read before the attempts and restored on success; an empty
            // status is passed as null.
            string status = ReadList(Constants.class1Obj.ExportedStatusList, iForIndex);
            DateTime lostAt = DateTime.Now;
            // The attempts are bounded by time since the loss was noticed, not by their number.
            for (int attempt = 1; DateTime.Now - lostAt < ImapReconnectLimit; attempt++)
            {
                ShowReconnectStatus(attempt);
                // The wait index is min(attempt, length) - 1. With three waits, attempts 1 to 3
                // use them in order and every later attempt uses the third. A false return from
                // the sleep ends at once without the abort flag.
                if (!ImapReconnectSleep(ImapReconnectWaitsMs[Math.Min(attempt, ImapReconnectWaitsMs.Length) - 1]))
                {
                    return false;
                }
                Imap fresh = null;
                try
                {
                    // The new session must sign in, be alive and, when a folder is given, select
                    // it.
                    if (Constants.class1Obj.Tab1NextThread_LoginForLib2(ref fresh, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource) == 0
                        && ImapSessionAlive(fresh) && (string.IsNullOrEmpty(folder) || fresh.SelectFolder(folder)))
                    {
                        try
                        {
                            // The old client is dropped, and the caller's variable gets the new
                            // session through ref.
                            client?.Disconnect();
                        }
                        catch
                        {
                        }
                        client = _imapTracked = fresh;
                        _imapTrackedSince = DateTime.Now;
                        LogDll.WriteErrorLog("Server connected again in folder " + folder + " (attempt " + attempt + ")");
                        RetryRestoreStatus(status.Length > 0 ? status : null);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.EIC.001");
                }
                try
                {
                    // A failed attempt's connection is closed before the next wait.
                    fresh?.Disconnect();
                }
                catch
                {
                }
            }
            // After the limit, StopFlag ends the folder loop in ImapSourceRun, and
            // _connectionLostAbort records why the run stopped.
            _connectionLostAbort = true;
            StopFlag = true;
            LogDll.WriteErrorLog(" " + ConnectionLostReason() + " in VC.EIC.002");
            return false;
        }

        // Why a run stopped by itself: the mail server could not be reached again
        public string ConnectionLostReason()
        {
            // The minutes are truncated by the int cast, so a limit of 90 seconds would read as 1
            // minute.
            return "The connection to the mail server was lost and could not be restored within "
                + (int)ImapReconnectLimit.TotalMinutes + " minutes, so the saving stopped.";
        }
    }
}

/*
 * Exports the source folders queued in Constants.class1Obj.inputListFin from an Exchange mailbox,
 * reached through an Aspose IEWSClient, into one destination chosen by the shared field
 * iExportType. The worker first prepares a run-wide destination: a PST file, a timestamped local,
 * IMAP or Graph root, or a profile-path tree for export type 8. It then signs in to the source
 * and, for each folder, builds the matching destination object, walks the source path down to a
 * folder URI, and pages through its messages 30 at a time, converting or uploading each one.
 * Counts, handles and status are kept in parallel lists on Constants.class1Obj, all indexed by the
 * folder position iForIndex. AppKit updates are posted with BeginInvokeOnMainThread, and the run
 * ends by resetting the source connection and calling MainThreadCompleteProc.
 */
using System;
using Foundation;
using AppKit;

using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Microsoft.Graph;
using Microsoft.Graph.Models;

using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using NReco.Csv;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Headers;

using System.CodeDom.Compiler;
using MailBee;
using MailBee.ImapMail;
using MailBee.Mime;
using static System.Net.Mime.MediaTypeNames;
using Application = AppKit.NSApplication;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
    /// <summary>
    /// Takes BackgroundWorker DoWorkEventArgs, so it runs on a worker thread and must not touch
    /// AppKit directly. Every UI step is therefore posted with BeginInvokeOnMainThread and never
    /// awaited, and a posted update can land after later worker steps. Results are left in fields
    /// and in the shared lists on Constants.class1Obj, not in eArgs. The early returns on PST or
    /// sign-in failure happen before DisableStartBackupButton is posted. Only the normal end and
    /// the outer catch therefore need to post EnableStartBackupButton.
    /// </summary>
    private void bkThreadTab4Next_DoWorkSourceExchange(object sender, DoWorkEventArgs eArgs)
        {
            // Set to ConstantsDll.TEN here and again after sign-in, and never changed in between.
            // The THIRTEEN test on it inside the folder loop rewrites folder paths only when those
            // two constants hold the same value.
            string strMailBoxName = ConstantsDll.TEN;
            // Fixed at 1 and never reassigned in this method. Wherever the code chooses between
            // the MailBee destination client objMailBeeDest (with MailBeeDelimeterDest) and
            // imapClientDest (with its Delimiter), this flag selects the MailBee side.
            int iSoftwareFlag = 1;
            // Messages bound for IMAP-style destinations are round-tripped through a fixed file in
            // this directory. Each one is written as EML and then loaded back as a MailBee message
            // before upload.
            string tempPath = Path.GetTempPath();

            // Filled by GetMcInfoSw through ref parameters. Only wMcInfo is passed on, to
            // BeginSavingLogReport. If the lookup throws, the strings stay empty and the export
            // still runs.
            string wMcInfo = string.Empty;
            string wOSInfo = string.Empty;
            string wCLRInfo = string.Empty;
            string wCPUInfo = string.Empty;
            bool bMacArm = false;

            // Hardware and runtime details only feed the log header, so a failure here is
            // swallowed without a log line. bMacArm keeps its false default in that case.
            try
            {
                bMacArm = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref wMcInfo, ref wOSInfo, ref wCLRInfo, ref wCPUInfo);
            }
            catch
            {
            }

            try
            {
                // Starts the log report with the machine description and the processor flag. An
                // exception here is logged and does not stop the export.
                BeginSavingLogReport(wMcInfo, bMacArm);
            }
            catch (Exception exBeginSavingLogReport)
            {
                // Every catch in this method uses one pattern: format the exception with
                // ConstantsDll.TWELVE and log it with a distinct location tag such as VC.1.001. A
                // log line can then be traced back to exactly one catch block.
                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exBeginSavingLogReport);
                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.001");
            }

            try
            {
                // Resolves the numeric export type to its display text so the log records which
                // destination this run used.
                string strExportOption = Constants.class1Obj.GetExportTypeString(iExportType);

                LogDll.WriteLog(ConstantsDll.THREE + strExportOption);
                LogDll.WriteLog(ConstantsDll.FOUR);

                // Resets the per-run bookkeeping before any destination exists.
                // ThreadInitializaion runs first, then the upload index and list in ConstantsDll
                // are cleared, and the upload count and bIsThreadRunning are reset. The
                // cloud-upload wait at the end of each folder polls bIsThreadRunning, so it must
                // start false.
                ThreadInitializaion();
                ConstantsDll.iFileIndexForProgress = 0;
                ConstantsDll.iLastUpload = 0;
                ConstantsDll.lUploadFiles.Clear();
                iUploadCount = 0;
                bIsThreadRunning = false;

                // One timestamp is shared by the whole run. It uses hyphens and an underscore
                // instead of colons and spaces, so it can be used inside file and folder names.
                // The PST name, the local, IMAP and Graph run roots and the profile-path tree are
                // all derived from this single value.
                string strCurDateTime = System.DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
                // pst receives the PST storage object from CreatePstFile. folderInfo_Write is the
                // shared field the PST folder steps write through. curPSTFolder keeps the PST root
                // so each source folder can be resolved from the top.
                PersonalStorage pst = null;
                folderInfo_Write = null;
                FolderInfo curPSTFolder = null;
                // Published in ConstantsDll before any folder is processed, for code elsewhere
                // that reads the destination root.
                ConstantsDll.strDestRoot = strDestFilePathTab3;
                string parentFol = string.Empty;

                // Export type 0 writes every folder into a single PST file, so the file is created
                // once before the folder loop rather than per folder.
                if (iExportType == 0)
                {
                    string strCurDateTime1 = strCurDateTime;
                    // Finds the first free PST file name under DFP. The plain name is tried first,
                    // then the name with ConstantsDll.NINE and a counter that starts at 1. If both
                    // the plain name and suffix 1 exist, the loop stops on suffix 2. An existing
                    // file from an earlier run is therefore never overwritten.
                    string filePath1 = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.ELEVEN;
                    int iDFNIndex = 1;

                    while (File.Exists(filePath1))
                    {
                        filePath1 = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + iDFNIndex.ToString() + ConstantsDll.ELEVEN;
                        iDFNIndex++;
                    }

                    try
                    {
                        // Creates the PST and hands back the storage object and its root folder
                        // through ref. A return of 1 ends the worker at once with no UI
                        // notification. Because the start button has not been disabled yet, there
                        // is nothing to re-enable.
                        int ret = Constants.class1Obj.CreatePstFile(ref pst, filePath1, ref folderInfo_Write, strCurDateTime1);

                        if (ret == 1)
                            return;
                        
                        // The root is kept separately because folderInfo_Write is overwritten per
                        // folder. Each later folder path is opened starting again from this root.
                        curPSTFolder = folderInfo_Write;
                    }
                    catch (Exception exPSTFile)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exPSTFile);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.002");

						// An exception while creating the PST is the one setup failure that tells
						// the UI. It posts OnExportCompleteInCaseOfError and then leaves the
						// worker.
						this.BeginInvokeOnMainThread(() =>
						{
							OnExportCompleteInCaseOfError();
						});

						return;
                    }
                }

                // When bDF is false, all output goes under one new run root named from
                // PRODUCTROOTDIR, NINE and the timestamp. When bDF is true no run root is created
                // here, and later steps map source folder names onto the destination's own folders
                // instead.
                if (!bDF)
                {
                    // Graph-based types 16, 17 and 23 create the run root as a folder through
                    // CreateFolderOut. The value it returns is kept in parentFol, and the message
                    // loop uses it as the folder every message is created in. A failure is logged
                    // and leaves parentFol empty, which later makes each message fail with tag
                    // VC.1.SE053.
                    if (iExportType == 16 || iExportType == 17 || iExportType == 23)
                    {
                        string strCurDateTime1 = strCurDateTime;
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime1;

                        try
                        {
                            parentFol = Constants.class1Obj.CreateFolderOut(DFP);
                        }
                        catch (Exception exCreateFolderOut)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateFolderOut);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE050");
                        }
                    }

                    // IMAP-style destination types share one run-root rule. Type 18 only sets DFP
                    // to the bare timestamp and creates nothing now, because its folder names are
                    // built and created per folder below.
                    if (iExportType == 14 || iExportType == 15 || iExportType == 18 || iExportType == 19 || iExportType == 28 || iExportType == 22 || iExportType == 26)
                    {
                        string strCurDateTime1 = strCurDateTime;
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime1;

                        try
                        {
                            if (iExportType == 18)
                            {
                                DFP = strCurDateTime1;
                            }
                            else if (iSoftwareFlag == 1)
                            {
                                // A result of 1 from CreateIMAPFolderMailBee gets exactly one
                                // retry with ConstantsDll.TWO prefixed to the name. The retry's
                                // result is not checked. DFP is passed by ref, so whatever name
                                // the call settles on becomes the run root used by later folders.
                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
                                }
                            }
                            else
                            {
                                if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
                                }
                            }
                        }
                        catch (Exception exCreateIMAPFolder)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateIMAPFolder);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.003");
                        }
                    }

                    // Type 13 builds its run root from the timestamp just like the other IMAP
                    // types, and applies the same create-then-retry-with-prefix rule.
                    if (iExportType == 13)
                    {
                        string strCurDateTime1 = strCurDateTime;
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime1;

                        try
                        {
                            if (iSoftwareFlag == 1)
                            {
                                // When the destination delimiter equals ConstantsDll.THIRTEEN, DFP
                                // is rebuilt from the same root pieces and the same run timestamp
                                // before the folder is created.
                                if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
                                {
                                    DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime;
                                }

                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
                                }
                            }
                            else
                            {
                                if (imapClientDest.Delimiter == ConstantsDll.THIRTEEN)
                                {
                                    DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime;
                                }

                                if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
                                }
                            }
                        }
                        catch (Exception exCreateIMAPFolder)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateIMAPFolder);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.004");
                        }
                    }
                }

                // Holds the writer opened beside the export type 8 tree. It is disposed only if
                // its own creation fails.
                MboxrdStorageWriter mboxrdStorageWriterRoot = null;

                // Export type 8 writes into a directory tree under the path FindThunderbirdPath
                // returns. The sentinel ConstantsDll.TWOTHREE falls back to DFP. An empty path
                // sets flag12, which later makes each folder build its files under DFP instead of
                // TBPP.
                if (iExportType == 8)
                {
                    string strTBPath = Constants.class1Obj.FindThunderbirdPath();

                    if (strTBPath == ConstantsDll.TWOTHREE)
                    {
                        strTBPath = DFP;
                    }

                    try
                    {
                        if (strTBPath.Length > 0)
                        {
                            TBPP = strTBPath;

                            if (TBPP.Length <= 0)
                            {
                                flag12 = 1;
                            }
                            else
                            {
                                string strCurDateTime1 = strCurDateTime;
                                string strTBRootPath = TBPP;
                                // TBPP becomes a new directory named from the found path,
                                // PRODUCTROOTDIR, NINE, the timestamp and the FOURTEEN suffix. DFP
                                // and the display path are pointed at it, so every later step that
                                // writes under DFP lands inside this tree.
                                TBPP = TBPP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime1 + ConstantsDll.FOURTEEN;
                                strDestFilePathForDisplay = TBPP;
                                DFP = TBPP;

                                try
                                {
                                    Directory.CreateDirectory(TBPP);
                                }
                                catch (Exception exCreateTBDir)
                                {
                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateTBDir);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.005");
                                }

                                // The companion file is made only when the directory really
                                // exists. A failed CreateDirectory is logged above but does not
                                // stop the run.
                                if (Directory.Exists(TBPP))
                                {
                                    try
                                    {
                                        // The root file takes the same name as the new directory
                                        // without the FOURTEEN suffix and sits beside it. Nested
                                        // folders below follow the same pairing of a file with a
                                        // suffixed directory.
                                        string fName1 = strTBRootPath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strCurDateTime1;

                                        try
                                        {
                                            // FileMode.Create truncates any existing file with
                                            // this name. The stream is handed to the writer, which
                                            // owns it from here on.
                                            mboxrdStorageWriterRoot = new MboxrdStorageWriter(new FileStream(fName1, FileMode.Create, FileAccess.Write), false);
                                        }
                                        catch (Exception exCreateTBRootFile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateTBRootFile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.006");

                                            if (mboxrdStorageWriterRoot != null)
                                            {
                                                mboxrdStorageWriterRoot.Dispose();
                                            }
                                        }
                                    }
                                    catch (Exception exCreateTBRootPath)
                                    {
                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateTBRootPath);
                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.007");
                                    }
                                }
                            }
                        }
                        else
                        {
                            flag12 = 1;
                        }
                    }
                    catch (Exception exFindThunderbirdPath)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exFindThunderbirdPath);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.008");
                    }
                }

                // Per-run writer fields and counters are cleared before the loop. The MBOX and CSV
                // steps fill them again per folder, and the progress and display counters start
                // from zero.
                mboxrdStorageWriter = null;
                writeStream = null;
                iForIndex = 0;

                IntermediateProgress = 0;

                iCurMsgFilesCount = 0;
                iFileCountForDispaly = 0;
                iCurThreadCount = 0;

                IEWSClient client = null;

                try
                {
                    // ExchangeSourceReconnect signs in and, on success, exposes the connected
                    // client through ClientSource. A false result logs LastSignInError, clears
                    // Connection1AlertResponse to 0 and shows Connection1Alert1. An exception
                    // leaves client null, which the next check handles the same way.
                    if (!ExchangeSourceReconnect())
                    {
                        LogDll.WriteErrorLog(" Exchange source sign-in failed: "
                            + ExchangeSourceSrv.LastSignInError + " in VC.1.SE001");
                        Connection1AlertResponse = 0;

						this.BeginInvokeOnMainThread(() =>
						{
							Connection1Alert1();
						});
						return;
                    }

                    client = ClientSource;
                }
                catch (Exception exSrvIsSignedIn)
                {
                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrvIsSignedIn);
                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE002");
                    client = null;
                }

                // The alert path here matches a failed sign-in. Connection1AlertResponse is reset
                // to 0 before the alert is posted, and then the worker ends.
                if (client == null)
                {
                    Connection1AlertResponse = 0;

					this.BeginInvokeOnMainThread(() =>
					{
						Connection1Alert1();
					});
					return;
                }

                try
                {
                    // Mailbox info is fetched only while the field is still null, so a value left
                    // from an earlier run is reused as is. In admin mode it is replaced per folder
                    // after impersonation below. Its RootUri is the starting point of every folder
                    // lookup.
                    if (mailboxInfoSource == null)
                    {
                        mailboxInfoSource = client.GetMailboxInfo();
                    }
                }
                catch (Exception exGetMailboxInfo)
                {
                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetMailboxInfo);
                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE003");
                    Connection1AlertResponse = 0;

					this.BeginInvokeOnMainThread(() =>
					{
						Connection1Alert1();
					});
					return;
                }

                // Reset to ConstantsDll.TEN after sign-in. The folder loop compares it with
                // THIRTEEN to decide whether to rewrite source paths.
                strMailBoxName = ConstantsDll.TEN;

				// Posted only after the source connection is proven. Every earlier return
				// therefore leaves the start button in its original state.
				this.BeginInvokeOnMainThread(() =>
				{
					DisableStartBackupButton();
				});

				// Snapshot of DFP used by export type 25 to build per-folder address CSV paths. It
				// keeps pointing at the run root even when DFP changes later.
				string tempDestPathForAtt = DFP;
                // The end-of-folder cloud-upload steps read this directory and this run stamp to
                // find and rename staged files.
                ConstantsDll.PathForDropBox = DFP;
                ConstantsDll.RootPathForDropBox = strCurDateTime;
                string strExportOption2 = Constants.class1Obj.GetExportTypeString(iExportType);
                string strIPAddr = string.Empty;

                // The IP address only goes into the run record. A failure leaves it empty and is
                // not logged.
                try
                {
                    strIPAddr = GetIP();
                }
                catch
                {
                }

                // A missing or empty destination address is stored as "NONE", so the run record
                // always carries a non-empty value.
                if (IMAPEmailDest == null || IMAPEmailDest.Length < 1 || IMAPEmailDest == "NONE")
                {
                    IMAPEmailDest = "NONE";
                }

                // Describes this run: account, selected source, source address, export type text,
                // destination address and IP. It is used to find or add the incremental-run root
                // entry.
                RootTableRecord rtRec = new RootTableRecord(ConstantsDll.strEmailG,
                    selectedSource, Tab1SourceEmail, strExportOption2, IMAPEmailDest, strIPAddr);
                int iRootIndexExistingFlag = 0;

                // Incremental tracking applies only when the product type is not TWOFIVE and
                // bIncBackup is set. A result of 1 from FindOrAddIncrementalRun means an earlier
                // matching run exists, so folder records are read instead of inserted.
                if (ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE)
                {
                    if (bIncBackup && Constants.class1Obj.FindOrAddIncrementalRun(rtRec) == 1)
                    {
                        iRootIndexExistingFlag = 1;
                    }
                }

                // These are the address dedupe lists used by export type 25. They are cleared once
                // per run here. Unless iSingleCsv is 1 they are cleared again per folder below. In
                // single-CSV mode an address written for one folder is therefore not written again
                // for any later folder.
                Constants.class1Obj.FromListF.Clear();
                Constants.class1Obj.ToListF.Clear();
                Constants.class1Obj.CcListF.Clear();
                Constants.class1Obj.BccListF.Clear();
                Constants.class1Obj.BodyList.Clear();
                Constants.class1Obj.BodyListF.Clear();

                // The PDF converter is created once per run, and every message of export type 12
                // reuses it.
                if (iExportType == 12)
                {
                    Constants.class1Obj.CreatePdfConverter();
                }

                // Each entry is one source folder path. iForIndex is advanced by hand on every
                // path that moves on to the next folder, including each skip, so it stays equal to
                // this folder's position in inputListFin and in every parallel list on
                // Constants.class1Obj.
                foreach (string strFolderUri in Constants.class1Obj.inputListFin)
                {
                    bool bDraftFolder = false;

                    // A folder counts as drafts when its last five characters, lower-cased, equal
                    // ConstantsDll.DF, or its last six equal ConstantsDll.DFS. The length guards
                    // keep Substring from throwing on short names. Graph exports use this flag to
                    // create messages as drafts.
                    if (strFolderUri.Length >= 5)
                    {
                        if (strFolderUri.Substring(strFolderUri.Length - 5).ToLower() == ConstantsDll.DF)
                        {
                            bDraftFolder = true;
                        }
                        else if (strFolderUri.Length >= 6 && strFolderUri.Substring(strFolderUri.Length - 6).ToLower() == ConstantsDll.DFS)
                        {
                            bDraftFolder = true;
                        }
                    }

                    int iOldMailCount = 0;

                    // In per-folder CSV mode, the address lists are emptied here so that dedupe
                    // works within one folder only.
                    if (iSingleCsv != 1)
                    {
                        Constants.class1Obj.FromListF.Clear();
                        Constants.class1Obj.ToListF.Clear();
                        Constants.class1Obj.CcListF.Clear();
                        Constants.class1Obj.BccListF.Clear();
                        Constants.class1Obj.BodyListF.Clear();
                    }

                    // BodyList is emptied per folder, not per message. Addresses found in earlier
                    // message bodies stay in it for the rest of the folder, and BodyListF keeps
                    // them from being written twice.
                    Constants.class1Obj.BodyList.Clear();
                    Constants.class1Obj.BodyListSource.Clear();
                    AdminSingleCsvBeginFolder(iForIndex);

                    string strUri = strFolderUri;

                    // Only runs when ConstantsDll.TEN and THIRTEEN hold the same value, since
                    // strMailBoxName was just set to TEN. It removes every ConstantsDll.TWO and
                    // turns THIRTEEN separators into TEN.
                    if (strMailBoxName == ConstantsDll.THIRTEEN)
                    {
                        strUri = strUri.Replace(ConstantsDll.TWO, "");
                        strUri = strUri.Replace(ConstantsDll.THIRTEEN, ConstantsDll.TEN);
                    }

                    // Keeps the folder path before any admin prefix is added. The source lookup
                    // below walks this value, while strUri may gain the user's folder name for the
                    // destination side.
                    string strUriSource = strUri;
                    string strFolderUriSource = string.Empty;

                    // In admin mode, each folder belongs to the mailbox at the same index in
                    // inputListAEmail. Its destination path is prefixed with that user's folder
                    // name so different users' folders do not collide.
                    if (IsExchangeSourceSelected() && bIAmAdminFlagExSource)
                    {
                        try
                        {
                            string strAdminUserFolderName = ExchangeAdminUserFolderName(Constants.class1Obj.inputListAEmail[iForIndex]);

                            if (strAdminUserFolderName.Length > 0)
                            {
                                strFolderUriSource = strAdminUserFolderName + ConstantsDll.TEN;
                                strUri = strFolderUriSource + strUri;
                            }
                        }
                        catch (Exception exAdminExchangeSourceUserFolderPrefix)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exAdminExchangeSourceUserFolderPrefix);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE071");
                        }
                    }

                    // Per-folder count of items handled by types 24, 25 and 27: attachments
                    // removed, addresses written or attachments saved. It is logged at the end of
                    // the folder and copied into DeletedAttPerFolderCountList.
                    int nCounter = 0;

                    ConstantsDll.iFileIndexForProgress = 0;
                    FailedList.Clear();

                    // StopFlag is checked before any destination work, so a stop request ends the
                    // folder loop without touching the next folder.
                    if (StopFlag)
                    {
                        break;
                    }

                    // Under product type TWOFIVE the run is capped. Types 24, 25 and 27 stop at 20
                    // items in iTotAttDeletedCount across the whole run. Other types stop at 25
                    // messages for a folder, counting iOldMailCount. Reaching either cap ends the
                    // whole folder loop, not only the current folder.
                    if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                    {
                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                        {
                            if (iTotAttDeletedCount >= 20)
                                break;
                        }
                    }
                    else
                    {
                        // The count entry for this index may not exist yet, because it is inserted
                        // later in this iteration. The empty catch turns an out-of-range index
                        // into no check.
                        try
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                            {
                                if (iOldMailCount + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                                {
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Inserted before any skip, so curFolderList stays aligned with iForIndex. The
                    // save steps later read curFolderList[index12] as the folder part of each
                    // output path.
                    curFolder = strUri;
                    curFolderList.Insert(iForIndex, strUri);

                    // Unless EmptyFolderFlag is set, a folder with zero messages is logged as
                    // skipped and counted, and no destination is created for it.
                    // InsertFolderExportSlot is called here in place of the list inserts made
                    // further down.
                    if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
                    {
                        Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                        AdminUserLogFolderStart(iForIndex);
                        LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                        LogDll.WriteLog(ConstantsDll.FOURNINE);
                        LogDll.WriteLog(ConstantsDll.FIFTY);
                        LogDll.WriteLog(ConstantsDll.FIVEONE);
                        LogDll.WriteLog(ConstantsDll.FOUR);
                        AdminUserLogFolderEnd(iForIndex, true);
                        iTotFoldersSkippedCount++;
                        iFileCountForDispaly++;
                        iForIndex++;
                        continue;
                    }

                    // Record key for this folder within the current run root. Its saved-message
                    // count is read back on incremental runs.
                    FolderTableRecord rec = new FolderTableRecord(strUri, ConstantsDll.RootTableIndex, 0, 0, 0, 0, 0, 0);

                    if (ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE && bIncBackup)
                    {
                        if (iRootIndexExistingFlag == 1)
                        {
                            // ReadFolderRecord fills rec through ref when a record exists.
                            // Otherwise a fresh one is inserted with zero counts. iOldMailCount
                            // then takes the saved count and feeds DemoFolderLimitReached for this
                            // folder.
                            if (!Constants.class1Obj.ReadFolderRecord(ref rec))
                            {
                                Constants.class1Obj.InsertFolderRecord(rec);
                            }

                            iOldMailCount = rec.messSaved;
                        }
                        else
                        {
                            Constants.class1Obj.InsertFolderRecord(rec);
                        }
                    }

					// Posts the column caption change. The attachment and address types rename the
					// same column again just below.
					this.BeginInvokeOnMainThread(() =>
					{
						ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
					});

					// Every folder path is resolved from the PST root, so the shared handle is
					// reset to the root before OpenOrCreatePstFolderPath walks and extends it.
					folderInfo_Write = curPSTFolder;

                    if (iExportType == 0)
                    {
                        try
                        {
                            // A non-zero result means the folder path could not be made inside the
                            // PST. The folder is skipped with a reason, after
                            // InsertFolderExportSlot stands in for the list inserts.
                            if (Constants.class1Obj.OpenOrCreatePstFolderPath(strUri, ref folderInfo_Write) != 0)
                            {
                                Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                                SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
                                iForIndex++;
                                continue;
                            }
                        }
                        catch (Exception exCreateMessagingFolderPSTFile)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateMessagingFolderPSTFile);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.012");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
                            iForIndex++;
                            continue;
                        }
                    }
                    else if (iExportType == 4)
                    {
                        // PrepareMboxFilePath builds the per-folder MBOX file name under DFP.
                        // OpenMboxWriter returns 1 on failure and otherwise leaves the open writer
                        // in mboxrdStorageWriter, which is stored in the list below.
                        string fName1 = string.Empty;
                        Constants.class1Obj.PrepareMboxFilePath(ref fName1, strUri, DFP);

                        try
                        {
                            if (Constants.class1Obj.OpenMboxWriter(ref writeStream, fName1, ref mboxrdStorageWriter) == 1)
                            {
                                Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                                SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
                                iForIndex++;
                                continue;
                            }
                        }
                        catch (Exception exCreateMBoxFormatFile)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateMBoxFormatFile);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.013");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
                            iForIndex++;
                            continue;
                        }
                    }
                    else if (iExportType == 7)
                    {
                        // Fills the shared fields strCsvFileName and strCsvAttDir for this folder.
                        // A failure is only logged, so the folder goes on with whatever values
                        // those fields already held.
                        try
                        {
                            Constants.class1Obj.PrepareCsvPaths(ref strCsvFileName, ref strCsvAttDir, strUri, DFP);
                        }
                        catch (Exception exCreateCSVExportOptionFileForEmail)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateCSVExportOptionFileForEmail);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.014");
                        }
                    }
                    else if (iExportType == 8)
                    {
                        string tempSubDirPath = "";
                        bool bTBSkipFolder = false;

                        try
                        {
                            // flag12 was set during run setup when no profile path was found.
                            // Per-folder files then go under DFP instead of TBPP.
                            if (flag12 == 1)
                            {
                                tempSubDirPath = DFP;
                            }
                            else
                            {
                                tempSubDirPath = TBPP;
                            }

                            string finalSubDirPath = tempSubDirPath;
                            string innerDirPath = "";
                            // getSubDirInfo splits the folder path into its segments. A null
                            // result means nothing is created and no writer is opened for this
                            // folder.
                            string[] subDirInfo = Constants.class1Obj.getSubDirInfo(strUri);

                            if (subDirInfo != null)
                            {
                                // Mirrors nested folders as a file plus a directory with the same
                                // name and the FOURTEEN suffix. For segments A and B it creates
                                // the directory base+TEN+A+FOURTEEN with an empty file base+TEN+A
                                // beside it. It then creates the directory for B inside that one
                                // and opens the file for B as this folder's message writer.
                                for (int i = 0; i < subDirInfo.Length; i++)
                                {
                                    string q1 = subDirInfo[i];
                                    innerDirPath = finalSubDirPath;
                                    finalSubDirPath = finalSubDirPath + ConstantsDll.TEN + q1 + ConstantsDll.FOURTEEN;

                                    if (!Directory.Exists(finalSubDirPath))
                                    {
                                        Directory.CreateDirectory(finalSubDirPath);
                                    }

                                    if (Directory.Exists(finalSubDirPath))
                                    {
                                        try
                                        {
                                            string fName1 = innerDirPath + ConstantsDll.TEN + q1;
                                            if (!File.Exists(fName1))
                                            {
                                                if (i == subDirInfo.Length - 1)
                                                {
                                                    try
                                                    {
                                                        // A result of 1 means the writer for the last
                                                        // segment could not be opened. The writer is
                                                        // disposed, and the folder is marked to be skipped
                                                        // once the loop exits.
                                                        if (Constants.class1Obj.OpenThunderbirdMboxWriter(ref writeStreamTB, fName1, ref mboxrdStorageWriterTB) == 1)
                                                        {
                                                            if (mboxrdStorageWriterTB != null)
                                                            {
                                                                mboxrdStorageWriterTB.Dispose();
                                                            }
                                                            // iForIndex is advanced inside the loop. The slot
                                                            // call after the loop therefore uses iForIndex - 1
                                                            // to reach this folder.
                                                            iForIndex++;
                                                            iFileCountForDispaly++;
                                                            bTBSkipFolder = true;
                                                            break;
                                                        }
                                                    }
                                                    catch (Exception exCreateMozillaTB)
                                                    {
                                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateMozillaTB);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.017");

                                                        if (mboxrdStorageWriterTB != null)
                                                        {
                                                            mboxrdStorageWriterTB.Dispose();
                                                        }
                                                        iForIndex++;
                                                        iFileCountForDispaly++;
                                                        bTBSkipFolder = true;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Intermediate segments only need an empty
                                                    // placeholder file. Close releases the handle that
                                                    // File.Create returns.
                                                    File.Create(fName1).Close();
                                                }
                                            }
                                        }
                                        catch (Exception exSubDirPathMozillaTB)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSubDirPathMozillaTB);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.018");
                                            iForIndex++;
                                            iFileCountForDispaly++;
                                            bTBSkipFolder = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exCreateMozillaPath)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateMozillaPath);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.019");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            iForIndex++;
                            iFileCountForDispaly++;
                            continue;
                        }

                        // The segment loop could only break out of itself, so the folder skip is
                        // finished here. The slot is inserted for the folder that was already
                        // counted past.
                        if (bTBSkipFolder)
                        {
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex - 1, iExportType);
                            continue;
                        }
                    }
                    else if (iExportType == 14 || iExportType == 15 || iExportType == 18 || iExportType == 19 || iExportType == 28 || iExportType == 22 || iExportType == 26)
                    {
                        // IMAP-style types compute the destination folder name in outStr. When bDF
                        // is true it comes from the source path itself; otherwise it goes under
                        // the run root.
                        string outStr = strUri;

                        if (bDF)
                        {
                            outStr = strUri;

                            // When a language other than ConstantsDll.NINEONE is selected, each
                            // path segment is replaced by its translation. The path is split at
                            // every ConstantsDll.TEN. ReturnLanguageText is called per segment, an
                            // empty result keeps the original segment, and the pieces are rejoined
                            // with TEN. A path of three segments comes back with two separators.
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string str = outStr;
                                string strTemp = string.Empty;
                                int index1 = 1;

                                // index1 starts at 1 only to enter the loop. Each pass cuts the
                                // text up to and including the next separator, and the pass that
                                // finds no separator handles the last segment and ends the loop.
                                while (index1 != -1)
                                {
                                    index1 = str.IndexOf(ConstantsDll.TEN);

                                    if (index1 != -1)
                                    {
                                        string str1 = str.Substring(0, index1);
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str1 = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str1;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str1;
                                        }

                                        str = str.Remove(0, index1 + 1);
                                    }
                                    else
                                    {
                                        string str1 = str;
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str1 = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str1;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str1;
                                        }
                                    }
                                }

                                if (strTemp.Length > 0)
                                {
                                    outStr = strTemp;
                                }
                            }
                        }
                        else
                        {
                            // Without bDF, the folder goes under the run root DFP, joined with the
                            // destination delimiter of the chosen client.
                            outStr = DFP;

                            string strUriTemp = strUri;
                            int subStringIndex1 = -1;

                            subStringIndex1 = strUri.IndexOf(ConstantsDll.TWO);

                            // When strUri starts with ConstantsDll.TWO, its first six characters
                            // are dropped before joining, so that prefix is not repeated under the
                            // run root.
                            if (subStringIndex1 != -1 && subStringIndex1 == 0)
                            {
                                strUriTemp = strUri.Remove(0, 6);
                            }

                            if (iSoftwareFlag == 1)
                            {
                                outStr = outStr + Constants.class1Obj.MailBeeDelimeterDest + strUriTemp;
                            }
                            else
                            {
                                outStr = outStr + imapClientDest.Delimiter + strUriTemp;
                            }
                        }

                        try
                        {
                            // Type 18 folder names are flattened and limited to 20 characters.
                            // Every ConstantsDll.TEN becomes NINE first. Only names longer than 20
                            // are created here; a shorter name is kept as is and is not created in
                            // this step.
                            if (iExportType == 18)
                            {
                                outStr = outStr.Replace(ConstantsDll.TEN, ConstantsDll.NINE);

                                if (outStr.Length > 20)
                                {
                                    outStr = outStr.Substring(0, 20);

                                    bool bFolderExist1 = false;

                                    try
                                    {
                                        if (iSoftwareFlag == 1)
                                        {
                                            bFolderExist1 = ExamineDestFolderMailBee(outStr);
                                        }
                                        else
                                        {
                                            bFolderExist1 = ExamineDestFolderImap(outStr);
                                        }
                                    }
                                    catch (Exception exDestFolderExistActive)
                                    {
                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDestFolderExistActive);
                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.020");
                                    }

                                    // If the truncated name already exists, the first 17
                                    // characters get NINE and a counter from 1 upward until
                                    // ONHUDL. The first free name is created and used.
                                    if (bFolderExist1)
                                    {
                                        for (int jj = 1; jj < ConstantsDll.ONHUDL; jj++)
                                        {
                                            string tempStr222 = outStr.Substring(0, 17);
                                            tempStr222 = tempStr222 + ConstantsDll.NINE + jj.ToString();

                                            if (iSoftwareFlag == 1)
                                            {
                                                bFolderExist1 = ExamineDestFolderMailBee(tempStr222);
                                            }
                                            else
                                            {
                                                bFolderExist1 = ExamineDestFolderImap(tempStr222);
                                            }

                                            if (!bFolderExist1)
                                            {
                                                if (iSoftwareFlag == 1)
                                                {
                                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref tempStr222, objMailBeeDest, ind);
                                                }
                                                else
                                                {
                                                    Constants.class1Obj.CreateIMAPFolder(ref tempStr222, imapClientDest);
                                                }

                                                outStr = tempStr222;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A truncated name that is still free is created directly.
                                        if (iSoftwareFlag == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }
                                    }
                                }
                            }
                            else if (iExportType == 14)
                            {
                                // Type 14 with bDF sends top-level source folders to the fixed
                                // "[Gmail]/..." system folders. Names containing "/" are left for
                                // normal creation.
                                if (bDF)
                                {
                                    int flag11 = 0;

                                    // Only single-level names are matched. Matching is by
                                    // lower-case substring in the order sent, drafts, trash, spam,
                                    // deleted, junk, bulk, so a name such as "Junk E-mail" goes to
                                    // "[Gmail]/Spam". The first match wins.
                                    if (outStr.IndexOf("/") == -1)
                                    {
                                        if (outStr == "Inbox")
                                        {
                                            outStr = "[Gmail]/Inbox";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("sent") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Sent";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf(ConstantsDll.DF) != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Drafts";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf("trash") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Trash";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("spam") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("deleted") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Trash";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("junk") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("bulk") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }

                                        // Checked after the chain: an exact "Important" still maps
                                        // to "[Gmail]/Important", because that name contains none
                                        // of the keywords above.
                                        if (outStr == "Important")
                                        {
                                            outStr = "[Gmail]/Important";
                                            flag11 = 1;
                                        }
                                    }

                                    // Names not mapped to a system folder are created as they are
                                    // and then checked. If the folder still does not exist, the
                                    // name is passed through PrefixGmailNamespace and created once
                                    // more under that form.
                                    if (flag11 == 0)
                                    {
                                        if (iSoftwareFlag == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }

                                        bool bFolderExist1 = false;

                                        try
                                        {
                                            if (iSoftwareFlag == 1)
                                            {
                                                bFolderExist1 = ExamineDestFolderMailBee(outStr);
                                            }
                                            else
                                            {
                                                bFolderExist1 = ExamineDestFolderImap(outStr);
                                            }
                                        }
                                        catch (Exception exDestFolderExist)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDestFolderExist);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.022");
                                        }

                                        if (!bFolderExist1)
                                        {
                                            outStr = PrefixGmailNamespace(outStr);

                                            if (iSoftwareFlag == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without bDF the name is already under the run root, so it is
                                    // created without any mapping.
                                    if (iSoftwareFlag == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                    }
                                }
                            }
                            else if (iExportType == 15)
                            {
                                // Type 15 applies exactly the same system-folder mapping and
                                // fallback as type 14.
                                if (bDF)
                                {
                                    int flag11 = 0;

                                    if (outStr.IndexOf("/") == -1)
                                    {
                                        if (outStr == "Inbox")
                                        {
                                            outStr = "[Gmail]/Inbox";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("sent") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Sent";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf(ConstantsDll.DF) != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Drafts";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf("trash") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Trash";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("spam") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("deleted") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Trash";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("junk") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("bulk") != -1
                                            )
                                        {
                                            outStr = "[Gmail]/Spam";
                                            flag11 = 1;
                                        }

                                        if (outStr == "Important")
                                        {
                                            outStr = "[Gmail]/Important";
                                            flag11 = 1;
                                        }
                                    }

                                    if (flag11 == 0)
                                    {
                                        if (iSoftwareFlag == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }

                                        bool bFolderExist1 = false;

                                        try
                                        {
                                            if (iSoftwareFlag == 1)
                                            {
                                                bFolderExist1 = ExamineDestFolderMailBee(outStr);
                                            }
                                            else
                                            {
                                                bFolderExist1 = ExamineDestFolderImap(outStr);
                                            }
                                        }
                                        catch (Exception exDestFolderExist)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDestFolderExist);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.023");
                                        }

                                        if (!bFolderExist1)
                                        {
                                            outStr = PrefixGmailNamespace(outStr);

                                            if (iSoftwareFlag == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (iSoftwareFlag == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                    }
                                }
                            }
                            else
                            {
                                // The remaining IMAP types ask GetDestSpecialFolder for the
                                // destination's own special folder. The numeric code passed in
                                // identifies which one: 1 inbox, 2 drafts, 3 sent, 4 deleted or
                                // trash, 5 spam, junk or bulk, 6 archive.
                                if (bDF)
                                {
                                    int flag11 = 0;

                                    if (outStr.IndexOf("/") == -1)
                                    {
                                        if (outStr == "Inbox")
                                        {
                                            // Only the inbox lookup has a fallback: a "NotFound"
                                            // answer keeps the plain name "Inbox". The other codes
                                            // use whatever GetDestSpecialFolder returns.
                                            outStr = GetDestSpecialFolder(1, outStr);

                                            if (outStr == "NotFound")
                                            {
                                                outStr = "Inbox";
                                            }

                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("sent") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(3, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf(ConstantsDll.DF) != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(2, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("archive") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(6, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("spam") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("deleted") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(4, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf("trash") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(4, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("junk") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("bulk") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                    }

                                    // Unmapped names are created, checked, and if still missing,
                                    // retried once under PrefixImapNamespace.
                                    if (flag11 == 0)
                                    {
                                        if (iSoftwareFlag == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }

                                        bool bFolderExist1 = false;

                                        try
                                        {
                                            if (iSoftwareFlag == 1)
                                            {
                                                bFolderExist1 = ExamineDestFolderMailBee(outStr);
                                            }
                                            else
                                            {
                                                bFolderExist1 = ExamineDestFolderImap(outStr);
                                            }
                                        }
                                        catch (Exception exDestFolderExist)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDestFolderExist);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.025");
                                        }

                                        if (!bFolderExist1)
                                        {
                                            outStr = PrefixImapNamespace(outStr);

                                            if (iSoftwareFlag == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (iSoftwareFlag == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                    }
                                }
                            }

                            // The name the steps above ended on is kept for the whole folder. Each
                            // message upload goes to ImapUploadPath(IMAPDestPath).
                            IMAPDestPath = outStr;
                        }
                        catch (Exception exCreateIMAPFolderB)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateIMAPFolderB);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.026");
                        }
                    }
                    else if (iExportType == 13)
                    {
                        // When the MailBee destination delimiter equals ConstantsDll.THIRTEEN, the
                        // source separators are converted first, so every name built below already
                        // uses it.
                        if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
                        {
                            strUri = strUri.Replace(ConstantsDll.TEN, ConstantsDll.THIRTEEN);
                        }

                        string outStr = strUri;

                        if (bDF)
                        {
                            outStr = strUri;

                            // The same per-segment translation as above, applied to the type 13
                            // path.
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string str = outStr;
                                string strTemp = string.Empty;
                                int index1 = 1;

                                while (index1 != -1)
                                {
                                    index1 = str.IndexOf(ConstantsDll.TEN);

                                    if (index1 != -1)
                                    {
                                        string str1 = str.Substring(0, index1);
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str1 = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str1;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str1;
                                        }

                                        str = str.Remove(0, index1 + 1);
                                    }
                                    else
                                    {
                                        string str1 = str;
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str1 = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str1;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str1;
                                        }
                                    }
                                }

                                if (strTemp.Length > 0)
                                {
                                    outStr = strTemp;
                                }
                            }

                            // Source separators are replaced with the destination client's
                            // delimiter, so the name is valid on that server.
                            if (iSoftwareFlag == 1)
                            {
                                outStr = outStr.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                            }
                            else
                            {
                                outStr = outStr.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
                            }
                        }
                        else
                        {
                            // Without bDF the name is the run root plus the delimiter plus the
                            // folder path, after a leading ConstantsDll.TWO prefix of six
                            // characters is dropped.
                            outStr = DFP;

                            string strUriTemp = strUri;
                            int subStringIndex1 = -1;

                            subStringIndex1 = strUri.IndexOf(ConstantsDll.TWO);

                            if (subStringIndex1 != -1 && subStringIndex1 == 0)
                            {
                                strUriTemp = strUri.Remove(0, 6);
                            }

                            if (iSoftwareFlag == 1)
                            {
                                outStr = outStr + Constants.class1Obj.MailBeeDelimeterDest + strUriTemp;
                            }
                            else
                            {
                                outStr = outStr + imapClientDest.Delimiter + strUriTemp;
                            }
                        }

                        try
                        {
                            if (iExportType == 13)
                            {
                                if (bDF)
                                {
                                    // Starts again from strUri, so the final name is rebuilt in
                                    // this order: translation, then special-folder lookup, then
                                    // delimiter replacement.
                                    outStr = strUri;
                                    
                                    if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                                    {
                                        string str = outStr;
                                        string strTemp = string.Empty;
                                        int index1 = 1;

                                        while (index1 != -1)
                                        {
                                            index1 = str.IndexOf(ConstantsDll.TEN);

                                            if (index1 != -1)
                                            {
                                                string str1 = str.Substring(0, index1);
                                                string strChanged = string.Empty;

                                                strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                                if (strChanged.Length > 0)
                                                {
                                                    str1 = strChanged;
                                                }

                                                if (strTemp.Length == 0)
                                                {
                                                    strTemp += str1;
                                                }
                                                else
                                                {
                                                    strTemp = strTemp + ConstantsDll.TEN + str1;
                                                }

                                                str = str.Remove(0, index1 + 1);
                                            }
                                            else
                                            {
                                                string str1 = str;
                                                string strChanged = string.Empty;

                                                strChanged = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);

                                                if (strChanged.Length > 0)
                                                {
                                                    str1 = strChanged;
                                                }

                                                if (strTemp.Length == 0)
                                                {
                                                    strTemp += str1;
                                                }
                                                else
                                                {
                                                    strTemp = strTemp + ConstantsDll.TEN + str1;
                                                }
                                            }
                                        }

                                        if (strTemp.Length > 0)
                                        {
                                            outStr = strTemp;
                                        }
                                    }

                                    // The same special-folder mapping as the other IMAP types. It
                                    // only applies to names without "/".
                                    int flag11 = 0;

                                    if (outStr.IndexOf("/") == -1)
                                    {
                                        if (outStr == "Inbox")
                                        {
                                            outStr = GetDestSpecialFolder(1, outStr);

                                            if (outStr == "NotFound")
                                            {
                                                outStr = "Inbox";
                                            }

                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("sent") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(3, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf(ConstantsDll.DF) != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(2, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("archive") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(6, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("spam") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 7 && outStr.ToLower().IndexOf("deleted") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(4, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 5 && outStr.ToLower().IndexOf("trash") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(4, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("junk") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                        else if (
                                            outStr.Length >= 4 && outStr.ToLower().IndexOf("bulk") != -1
                                            )
                                        {
                                            outStr = GetDestSpecialFolder(5, outStr);
                                            flag11 = 1;
                                        }
                                    }

                                    // The delimiter is swapped only for names that were not
                                    // mapped, because the special-folder names already come in the
                                    // destination's own form.
                                    if (flag11 == 0)
                                    {
                                        if (iSoftwareFlag == 1)
                                        {
                                            outStr = outStr.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                        }
                                        else
                                        {
                                            outStr = outStr.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
                                        }

                                        // Holds the plain name before any namespace prefix, so the
                                        // last fallback can retry from it.
                                        string outStr123 = outStr;

                                        if (iSoftwareFlag == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }

                                        bool bFolderExist1 = false;

                                        try
                                        {
                                            if (iSoftwareFlag == 1)
                                            {
                                                bFolderExist1 = ExamineDestFolderMailBee(outStr);
                                            }
                                            else
                                            {
                                                bFolderExist1 = ExamineDestFolderImap(outStr);
                                            }
                                        }
                                        catch (Exception exDestFolderExist)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDestFolderExist);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.027");
                                        }

                                        if (!bFolderExist1)
                                        {
                                            // A folder still missing after creation is retried
                                            // under PrefixImapNamespace. If that call returns 1,
                                            // the plain name with ConstantsDll.TWO in front is
                                            // tried as the final form.
                                            outStr = PrefixImapNamespace(outStr);

                                            if (iSoftwareFlag == 1)
                                            {
                                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind) == 1)
                                                {
                                                    outStr = ConstantsDll.TWO + outStr123;
                                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                                }
                                            }
                                            else
                                            {
                                                if (Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest) == 1)
                                                {
                                                    outStr = ConstantsDll.TWO + outStr123;
                                                    Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without bDF, the name under the run root is created with the
                                    // usual single retry behind ConstantsDll.TWO.
                                    if (iSoftwareFlag == 1)
                                    {
                                        if (Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind) == 1)
                                        {
                                            outStr = ConstantsDll.TWO + outStr;
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref outStr, objMailBeeDest, ind);
                                        }
                                    }
                                    else
                                    {
                                        if (Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest) == 1)
                                        {
                                            outStr = ConstantsDll.TWO + outStr;
                                            Constants.class1Obj.CreateIMAPFolder(ref outStr, imapClientDest);
                                        }
                                    }
                                }
                            }

                            IMAPDestPath = outStr;
                        }
                        catch (Exception exCreateIMAPFolderB)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateIMAPFolderB);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.028");
                        }
                    }
                    else if (iExportType == 9)
                    {
                        // Type 9 gives each folder its own new directory under DFP, named with
                        // ConstantsDll.THREEONE and the folder path.
                        try
                        {
                            string outStr1 = "";
                            outStr1 = DFP + ConstantsDll.THREEONE + strUri;
                            int outIndex = 1;
                            string tempOutStr = outStr1;

                            // Picks the first free directory name: the base first, then the base
                            // with NINE and 1, then 2, and so on. A second export of the same
                            // folder name never merges into the first.
                            while (Directory.Exists(outStr1))
                            {
                                outStr1 = tempOutStr + ConstantsDll.NINE + outIndex.ToString();
                                outIndex++;
                            }

                            Directory.CreateDirectory(outStr1);
                            // Kept as the folder's output directory and stored in
                            // inputListFinOLMFolderInfo below. Each message XML is written inside
                            // it.
                            OLMDestPath = outStr1;
                        }
                        catch (Exception exCreateOLMFile)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateOLMFile);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.029");
                        }
                    }
                    else if (iExportType == 24)
                    {
						// Type 24 changes files on the server and writes nothing locally, so only
						// the column caption changes here.
						this.BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
						});
					}
                    else if (iExportType == 25)
                    {
						// Type 25 writes per-folder address CSVs into DFP plus TEN plus the folder
						// path. The directory is made here; a failure is only logged.
						this.BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
						});

						string outStr1 = DFP;
                        outStr1 = outStr1 + ConstantsDll.TEN + strUri;

                        try
                        {
                            Directory.CreateDirectory(outStr1);
                        }
                        catch (Exception exCreateAttDir)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateAttDir);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.037");
                        }
                    }
                    else if (iExportType == 27)
                    {
						// Type 27 saves extracted attachments under DFP plus TEN plus the folder
						// path, so that directory is made up front.
						this.BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
						});

						string outStr1 = DFP;
                        outStr1 = outStr1 + ConstantsDll.TEN + strUri;

                        try
                        {
                            Directory.CreateDirectory(outStr1);
                        }
                        catch (Exception exCreateAttDir)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateAttDir);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.037001");
                        }
                    }
                    else if (iExportType == 16 || iExportType == 17 || iExportType == 23)
                    {
                        // Graph-based types build the destination folder path in outStr. parentFol
                        // then receives the created folder from CreateDefaultFolderOut or
                        // CreateFolderOut.
                        string outStr = strUri;

                        if (bDF)
                        {
                            string str = strUri;

                            // The admin user prefix is removed before the name mapping, then added
                            // back afterwards. The mapping therefore only sees the mailbox's own
                            // folder path.
                            if (strFolderUriSource.Length > 0)
                            {
                                if (str.StartsWith(strFolderUriSource))
                                {
                                    str = str.Substring(strFolderUriSource.Length);
                                }
                            }

                            // The checks are separate ifs run in order. Each match replaces the
                            // whole remaining path with one fixed folder name, so a path whose
                            // last segment is "Sent" becomes just "Sent Items" and its parent
                            // segments are dropped. A name ending in "spam" becomes "Junk Email".
                            if (str.ToLower().EndsWith("deleted items") || str.ToLower().EndsWith("trash"))
                            {
                                str = "Deleted Items";
                            }
                            if (str.ToLower().EndsWith("drafts") || str.ToLower().EndsWith("draft"))
                            {
                                str = "Drafts";
                            }
                            if (str.ToLower().EndsWith("sent items") || str.ToLower().EndsWith("sent")
                                || str.ToLower().EndsWith("sent mail"))
                            {
                                str = "Sent Items";
                            }
                            if (str.ToLower().EndsWith("spam"))
                            {
                                str = "Junk Email";
                            }

                            // strUri itself is rewritten here. curFolderList still holds the value
                            // inserted before this change.
                            strUri = strFolderUriSource + str;

                            outStr = strUri;

                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string str1 = outStr;
                                string strTemp = string.Empty;
                                int index1 = 1;

                                while (index1 != -1)
                                {
                                    index1 = str1.IndexOf(ConstantsDll.TEN);

                                    if (index1 != -1)
                                    {
                                        string str2 = str1.Substring(0, index1);
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str2, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str2 = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str2;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str2;
                                        }

                                        str1 = str1.Remove(0, index1 + 1);
                                    }
                                    else
                                    {
                                        string str1a = str1;
                                        string strChanged = string.Empty;

                                        strChanged = Constants.class1Obj.ReturnLanguageText(ref str1a, selectedLang);

                                        if (strChanged.Length > 0)
                                        {
                                            str1a = strChanged;
                                        }

                                        if (strTemp.Length == 0)
                                        {
                                            strTemp += str1a;
                                        }
                                        else
                                        {
                                            strTemp = strTemp + ConstantsDll.TEN + str1a;
                                        }
                                    }
                                }

                                if (strTemp.Length > 0)
                                {
                                    outStr = strTemp;
                                }
                            }
                        }
                        else
                        {
                            // Without bDF the folder goes under the run root with a literal "/"
                            // joining the two parts.
                            outStr = DFP + "/" + strUri;
                        }

                        try
                        {
                            if (bDF)
                            {
                                // bDF creates the folder among the mailbox's default folders;
                                // otherwise it is created by path under the run root. An empty
                                // parentFol makes every message of this folder fail with tag
                                // VC.1.SE053.
                                parentFol = Constants.class1Obj.CreateDefaultFolderOut(outStr);
                            }
                            else
                            {
                                parentFol = Constants.class1Obj.CreateFolderOut(outStr);
                            }

                            IMAPDestPath = outStr;
                        }
                        catch (Exception exCreateMSGraph)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateMSGraph);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.026");
                        }
                    }
                    else
                    {
                        // Every type not handled above writes into a local directory DFP plus TEN
                        // plus the folder path, made here.
                        string outStr123 = DFP;
                        outStr123 = outStr123 + ConstantsDll.TEN + strUri;

                        try
                        {
                            Directory.CreateDirectory(outStr123);
                        }
                        catch (Exception exCreateFolderPath)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateFolderPath);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.038");
                        }
                    }

                    iFileCountForDispaly++;
                    iCurConvertedEMailsPerFolder = 0;

                    // Each destination handle is inserted at iForIndex into its own list. The
                    // message loop reads it back with index12, so this Insert and that read must
                    // refer to the same folder. Skipped folders call InsertFolderExportSlot
                    // instead.
                    if (iExportType == 0)
                    {
                        Constants.class1Obj.inputListFinPSTFolderInfo.Insert(iForIndex, folderInfo_Write);
                    }

                    if (iExportType == 9)
                    {
                        Constants.class1Obj.inputListFinOLMFolderInfo.Insert(iForIndex, OLMDestPath);
                    }
                    if (iExportType == 4)
                    {
                        Constants.class1Obj.inputListFinMBOXFileInfo.Insert(iForIndex, mboxrdStorageWriter);
                    }
                    if (iExportType == 7)
                    {
                        Constants.class1Obj.inputListFinCSVFolderInfo.Insert(iForIndex, strCsvFileName);
                        Constants.class1Obj.inputListFinCSVAttFolderInfo.Insert(iForIndex, strCsvAttDir);
                    }
                    if (iExportType == 8)
                    {
                        Constants.class1Obj.inputListFinTBFileInfo.Insert(iForIndex, mboxrdStorageWriterTB);
                    }

                    // Per-folder counters start at zero and the status at ConstantsDll.FOURTWO. At
                    // the end of the folder the status is set to SEVENEIGHT, SEVENNINE or
                    // SEVENFIVE.
                    Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
                    Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
                    Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);

                    Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
                    Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");

                    try
                    {
						this.BeginInvokeOnMainThread(() =>
						{
							UpdateExportStatus();
						});
					}
                    catch (Exception exUpdateExportStatus)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateExportStatus);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.040");
                    }

                    // In admin mode the client impersonates the owner of this folder's mailbox.
                    // mailboxInfoSource is then reloaded, so RootUri below points into that user's
                    // mailbox. A failure logs the mailbox as failed and skips the folder, after
                    // its list entries were already inserted.
                    if (IsExchangeSourceSelected() && bIAmAdminFlagExSource)
                    {
                        try
                        {
                            client.ImpersonateUser(ItemChoice.SmtpAddress,
                                Constants.class1Obj.inputListAEmail[iForIndex]);
                            mailboxInfoSource = client.GetMailboxInfo(Constants.class1Obj.inputListAEmail[iForIndex]);
                        }
                        catch (Exception exSrcAdminImpersonate)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcAdminImpersonate);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE070");
                            AdminUserLogMailboxFailed(iForIndex, exSrcAdminImpersonate.GetBaseException().Message);
                            iTotFoldersSkippedCount++;
                            iFileCountForDispaly++;
                            iForIndex++;
                            continue;
                        }
                    }

                    // Messages are listed in pages of 30. Only one page of summaries is held at a
                    // time, and each message body is fetched one by one.
                    int pageSize = 30;
                    ExchangeMessagePageInfo firstPage = null;
                    ExchangeMessageInfoCollection firstPageMessages = null;
                    string folderUri = string.Empty;
                    string remainingUri = strUriSource;

                    try
                    {
                        // Folders flagged in inputListFinArchFlag are looked up from the fixed URI
                        // ConstantsDll.EIGHT; others start from the mailbox root. If the flag
                        // lookup throws, the mailbox root is used.
                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                        {
                            folderUri = ConstantsDll.EIGHT;
                        }
                        else
                        {
                            folderUri = mailboxInfoSource.RootUri;
                        }
                    }
                    catch (Exception exSrcUriSelection)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcUriSelection);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE010");
                        folderUri = mailboxInfoSource.RootUri;
                    }

                    try
                    {
                        // Walks strUriSource one segment at a time from the starting URI. For each
                        // known segment, FolderExists is asked for the child under the current
                        // folderUri. A match moves folderUri down to the child and removes that
                        // part from remainingUri.
                        ExchangeFolderInfo childFolderInfo = new ExchangeFolderInfo();
                        bool childFolderFlag = false;
                        int childFolderIndex = ConstantsDll.ZEDL;

                        while (childFolderIndex != -1)
                        {
                            if (StopFlag)
                                break;

                            // After a miss, the search continues from the slash just found instead
                            // of the start. The next candidate is then the longer name up to the
                            // following slash, which lets folder names that contain '/' be found.
                            if (childFolderFlag)
                            {
                                childFolderIndex = remainingUri.IndexOf('/', childFolderIndex + 1);
                            }
                            else
                            {
                                childFolderIndex = remainingUri.IndexOf('/', ConstantsDll.ZEDL);
                            }

                            childFolderFlag = false;
                            bool retFlag = false;

                            if (childFolderIndex != -1)
                            {
                                // The candidate name is everything before the slash found,
                                // including earlier slashes kept after a miss.
                                string remainingName = remainingUri.Substring(ConstantsDll.ZEDL, childFolderIndex);

                                try
                                {
                                    // A failed call gets one retry after ExchangeSourceReconnect,
                                    // on the fresh ClientSource. If the retry also throws, the
                                    // outer catch logs tag VC.1.SE013 and the listing uses the
                                    // folder reached so far.
                                    retFlag = client.FolderExists(folderUri, remainingName, out childFolderInfo);
                                }
                                catch (Exception exSrcFolderExistsSub)
                                {
                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcFolderExistsSub);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE011");

                                    if (ExchangeSourceReconnect())
                                    {
                                        client = ClientSource;
                                        retFlag = client.FolderExists(folderUri, remainingName, out childFolderInfo);
                                    }
                                }

                                if (retFlag)
                                {
                                    folderUri = childFolderInfo.Uri;
                                }
                                else
                                {
                                    childFolderFlag = true;
                                }

                                if (!childFolderFlag)
                                {
                                    // Removing the matched name and its slash makes the next pass
                                    // start at the following segment.
                                    remainingUri = remainingUri.Remove(ConstantsDll.ZEDL, childFolderIndex + 1);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Once no slash is left, the rest of the path is looked up as
                                    // the final folder name, and the loop ends either way.
                                    retFlag = client.FolderExists(folderUri, remainingUri, out childFolderInfo);
                                }
                                catch (Exception exSrcFolderExistsLast)
                                {
                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcFolderExistsLast);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE012");

                                    if (ExchangeSourceReconnect())
                                    {
                                        client = ClientSource;
                                        retFlag = client.FolderExists(folderUri, remainingUri, out childFolderInfo);
                                    }
                                }

                                if (retFlag)
                                {
                                    folderUri = childFolderInfo.Uri;
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception exSrcFolderNavigation)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcFolderNavigation);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE013");
                    }

                    try
                    {
                        // The first page both proves the folder can be listed and supplies its
                        // first messages. On failure the client reconnects once and tries again;
                        // if that also fails, the folder is skipped and counted.
                        firstPage = client.ListMessagesByPage(folderUri, pageSize);
                        firstPageMessages = firstPage.Items;
                    }
                    catch (Exception exSrcListAtOpen)
                    {
                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcListAtOpen);
                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE014");

                        try
                        {
                            if (ExchangeSourceReconnect())
                            {
                                client = ClientSource;
                            }

                            firstPage = client.ListMessagesByPage(folderUri, pageSize);
                            firstPageMessages = firstPage.Items;
                        }
                        catch (Exception exSrcListAfterReconnect)
                        {
                            string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exSrcListAfterReconnect);
                            LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE015");
                            iTotFoldersSkippedCount++;
                            iFileCountForDispaly++;
                            iForIndex++;
                            continue;
                        }
                    }
                    // A page without an Items collection is treated like an unreadable folder. The
                    // folder is counted as skipped and moves on without the end-of-folder log.
                    if (firstPageMessages == null)
                    {
                        iTotFoldersSkippedCount++;
                        iFileCountForDispaly++;
                        iForIndex++;
                    }
                    else
                    {
                    // Per-folder message state is reset before paging. iFailCount counts messages
                    // that got through the export steps and becomes part of the type 9 file names.
                    iTotalMessages = 0;
                    num = 0;
                    int iFailCount = 0;
                    iFlag1 = 0;
                    FailedList.Clear();
                    string subTempStr;
                    string numStr;
                    int iConnectFlag = 0;
                    int iConnectCount = 0;

                    // One pass per page. The pass ends on stop, on the product cap, or when there
                    // is no next page, and the loop exits when fetching the next page fails five
                    // times.
                    do
                    {
                        if (StopFlag) { break; }
                        if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                            {
                                if (iTotAttDeletedCount >= 20)
                                    break;
                            }
                        }
                        else
                        {
                            // Limit check for the page. It uses the old saved count, so an
                            // incremental run reaches the cap sooner.
                            if (DemoFolderLimitReached(iOldMailCount, iForIndex)) { break; }
                        }

                    // Each item is only a summary. The full message is fetched by its UniqueUri
                    // inside the loop.
                    foreach (ExchangeMessageInfo item in firstPageMessages)
                    {
                        numStr = string.Empty;
                        subTempStr = string.Empty;

                        try
                        {
                            // For types 24, 25 and 27, each message is counted as checked before
                            // any filter or failure, and the UI is told.
                            if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                            {
                                CountCheckedMessage(iForIndex);
								this.BeginInvokeOnMainThread(() =>
								{
									UpdateExportStatus();
								});
							}
                        }
                        catch { }

                        // Anything thrown in this block that is not caught inside is swallowed by
                        // the empty catch at the end of the loop body. The message is then neither
                        // counted nor logged.
                        try
                        {
                            if (StopFlag) { break; }
                            if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                            {
                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                {
                                    if (iTotAttDeletedCount >= 20)
                                        break;
                                }
                            }
                            else
                            {
                                if (DemoFolderLimitReached(iOldMailCount, iForIndex)) { break; }
                            }

                            try
                            {
                                // Records the message's subject, sender and date in "yyyy-MM-dd
                                // HH:mm" form through MailboxCsvMessage. A failure here does not
                                // stop the message.
                                subTempStr = iTotalMessages.ToString();
                                numStr = item.Subject + ConstantsDll.NINE + item.From +
                                    ConstantsDll.NINE + item.Date.ToString();
                                MailboxCsvMessage(subTempStr, item.Subject,
                                    System.Convert.ToString(item.From), item.Date.ToString("yyyy-MM-dd HH:mm"));
                            }
                            catch (Exception exSrcWriteMessageUri)
                            {
                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcWriteMessageUri);
                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE020");
                            }

                            Aspose.Email.MailMessage sourceMessage2 = null;
                            // Snapshot of the folder index. Every per-folder list below is read
                            // and updated through it.
                            int index12 = iForIndex;

                            try
                            {
                                // Fetching the full message gets one reconnect and one retry. A
                                // second failure leaves it null, which is counted as a failed
                                // message.
                                sourceMessage2 = client.FetchMessage(item.UniqueUri);
                            }
                            catch (Exception exSrcFetchMessage)
                            {
                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcFetchMessage);
                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE021");

                                try
                                {
                                    if (ExchangeSourceReconnect())
                                    {
                                        client = ClientSource;
                                        sourceMessage2 = client.FetchMessage(item.UniqueUri);
                                    }
                                }
                                catch (Exception exSrcFetchMessageAfterReconnect)
                                {
                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exSrcFetchMessageAfterReconnect);
                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE022");
                                    sourceMessage2 = null;
                                }
                            }

                            // A message that could not be fetched adds to the folder and run
                            // failure counts and to the CSV as failed. It skips iFailCount++.
                            if (sourceMessage2 == null)
                            {
                                iTotFailedEmailsCount++;

                                try
                                {
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                    MailboxCsvMessageFailed(index12);
									this.BeginInvokeOnMainThread(() =>
									{
										UpdateExportStatus();
									});
								}
                                catch (Exception exMarkFailedToConvert)
                                {
                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE023");
                                }

                                continue;
                            }

                            MapiMessage mapiMessage = null;

                            try
                            {
                                // The MAPI form is built with Unicode strings. PST, naming, CSV,
                                // PDF and XML steps use it alongside the original MailMessage.
                                mapiMessage = MapiMessage.FromMailMessage(sourceMessage2, MapiConversionOptions.UnicodeFormat);
                                if (mapiMessage == null)
                                {
                                    LogDll.WriteErrorLog(" mapiMessage is null in VC.1.185");
                                    iTotFailedEmailsCount++;

                                    try
                                    {
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                        MailboxCsvMessageFailed(index12);
									this.BeginInvokeOnMainThread(() =>
									{
										UpdateExportStatus();
									});
								}
                                    catch (Exception exMarkFailedToConvertNull)
                                    {
                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvertNull);
                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.186");
                                    }

                                    continue;
                                }
                            }
                            catch (Exception exMapiConvert)
                            {
                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMapiConvert);
                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.187");
                                iTotFailedEmailsCount++;

                                try
                                {
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                    MailboxCsvMessageFailed(index12);
									this.BeginInvokeOnMainThread(() =>
									{
										UpdateExportStatus();
									});
								}
                                catch (Exception exMarkFailedToConvertBad)
                                {
                                    strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvertBad);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.188");
                                }

                                continue;
                            }

                            // Taken from the list summary. It decides the Seen flag on IMAP
                            // upload, the read state on Graph creation, and the read flag when a
                            // changed copy is appended in type 24.
                            bool blMailRead = item.IsRead;
                            bool blResult = true;

                            // With the T3C1 filter on, the date used is DeliveryTime, or
                            // ClientSubmitTime when ConstantsDll.iDateType is 2, and
                            // CheckMessageSave decides. If the filter throws, blResult stays true
                            // and the message is exported.
                            if (T3C1)
                            {
                                try
                                {
                                    DateTime messageDate1 = mapiMessage.DeliveryTime;

                                    if (ConstantsDll.iDateType == 2)
                                    {
                                        messageDate1 = mapiMessage.ClientSubmitTime;
                                    }

                                    blResult = Constants.class1Obj.CheckMessageSave(messageDate1, sourceMessage2, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
                                }
                                catch (Exception) { }
                            }

                            // Messages rejected by the filter skip every export step and
                            // iFailCount++. They are counted neither as converted nor as failed.
                            if (blResult)
                            {
                                try
                                {
                                    // Snapshot of the running count. Type 9 uses it to make each
                                    // message's XML file name unique within the folder.
                                    int countAtt = iFailCount;

                                    // With T3C2 and T3C22 set, the body, HTML body, attachments
                                    // and linked resources are cleared on sourceMessage2 before
                                    // export. mapiMessage was converted earlier and keeps its
                                    // content.
                                    if (T3C2 && T3C22)
                                    {
                                        try
                                        {
                                            sourceMessage2.Body = "";
                                            sourceMessage2.HtmlBody = "";
                                        }
                                        catch (Exception exRemoveBody)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveBody);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.181");
                                        }

                                        try
                                        {
                                            if (sourceMessage2.Attachments != null && sourceMessage2.Attachments.Count > 0)
                                            {
                                                sourceMessage2.Attachments.Clear();
                                            }
                                        }
                                        catch (Exception exRemoveAtt)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveAtt);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.182");
                                        }

                                        try
                                        {
                                            if (sourceMessage2.LinkedResources != null && sourceMessage2.LinkedResources.Count > 0)
                                            {
                                                sourceMessage2.LinkedResources.Clear();
                                            }
                                        }
                                        catch (Exception exRemoveLinkResources)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveLinkResources);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.183");
                                        }
                                    }

                                    // Type 0 adds the MAPI message to this folder's PST folder,
                                    // read back from the list by index12.
                                    if (iExportType == 0)
                                    {
                                        try
                                        {
                                            Constants.class1Obj.inputListFinPSTFolderInfo[index12].AddMessage(mapiMessage);
                                        }
                                        catch (Exception exIsPSTFileHang)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exIsPSTFileHang);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.189");

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                MailboxCsvMessageFailed(index12);
                                                iTotFailedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exMarkFailedToConvertBig)
                                            {
                                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvertBig);
                                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.190");
                                            }

                                            // When converted plus failed reaches the folder total,
                                            // the folder is marked SEVENFIVE, its log is written
                                            // on a new BackgroundWorker through UpdateLog, and the
                                            // overall bar is moved to this folder's end.
                                            if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]
                                                + Constants.class1Obj.FailedEMailsPerFolderCountList[index12]
                                                >= Constants.class1Obj.TotEMailsPerFolderCountList[index12])
                                            {
                                                LogDll.WriteErrorLog(
                                                "1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :"
                                                + Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12].ToString()
                                                + "Constants.class1Obj.FailedEMailsPerFolderCountList[index]"
                                                + Constants.class1Obj.FailedEMailsPerFolderCountList[index12].ToString()
                                                + "TotEMailsPerFolderCountList[index]"
                                                + Constants.class1Obj.TotEMailsPerFolderCountList[index12].ToString());

                                                Constants.class1Obj.ExportedStatusList[index12] = ConstantsDll.SEVENFIVE;
                                                ThreadParam ThreadParam2 = new ThreadParam("", index12, 0);
                                                BackgroundWorker BackgroundWorker2 = new BackgroundWorker();
                                                BackgroundWorker2.DoWork += new DoWorkEventHandler(UpdateLog);
                                                BackgroundWorker2.RunWorkerAsync(ThreadParam2);
                                                // The overall bar is a fixed step per folder. With a
                                                // ProgressValue of 10, finishing the third folder
                                                // (index12 2) sets Progress to 30.
                                                Progress = ProgressValue * (index12 + 1);
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateProgressBar();
												});
											}
                                            else
                                            {
                                                try
                                                {
                                                    // Not finished yet: only the in-folder bar moves,
                                                    // based on the converted count for this folder.
                                                    IntermediateProgress = ComputeIntermediateProgress(index12,
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]);
													this.BeginInvokeOnMainThread(() =>
													{
														UpdateIntermediateProgressBar();
													});
												}
                                                catch (Exception exUpdateIntermediateProgressBarPST)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exUpdateIntermediateProgressBarPST);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.191");
                                                }

                                                // Under product type TWOFIVE, a folder whose
                                                // converted plus failed count reaches 25 is closed
                                                // out the same way as a finished folder.
                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                {
                                                    if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]
                                                        + Constants.class1Obj.FailedEMailsPerFolderCountList[index12] >= 25)
                                                    {
                                                        Constants.class1Obj.ExportedStatusList[index12] = ConstantsDll.SEVENFIVE;
                                                        ThreadParam ThreadParam2 = new ThreadParam("", index12, 0);
                                                        BackgroundWorker BackgroundWorker2 = new BackgroundWorker();
                                                        BackgroundWorker2.DoWork += new DoWorkEventHandler(UpdateLog);
                                                        BackgroundWorker2.RunWorkerAsync(ThreadParam2);
                                                        Progress = ProgressValue * (index12 + 1);
														this.BeginInvokeOnMainThread(() =>
														{
															UpdateProgressBar();
														});
													}
                                                }
                                            }

                                            continue;
                                        }

                                        // Counts toward the folder and the run, then posts the
                                        // status refresh.
                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                            iTotConvertedEmailsCount++;
											this.BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
                                        catch (Exception exConvertStatusNonVisualPST)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exConvertStatusNonVisualPST);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.192");
                                        }
                                    }
                                    else if (iExportType == 1 || iExportType == 2)
                                    {
                                        // Types 1 and 2 save each message as its own file. The
                                        // naming rule SelectedNamingCon and the current converted
                                        // count choose the base name.
                                        string fName1 = string.Empty;

                                        try
                                        {
                                            // If naming fails, iCurConvertedEMailsPerFolder is
                                            // used as the name. That value was set to 0 when this
                                            // folder started.
                                            fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                        }
                                        catch (Exception exGetAppropriateSavingName)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.193");
                                            fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                        }

                                        string filePath1 = string.Empty;
                                        string subDirPath1 = "";

                                        // MakeUniqueEmlOrEmlxPath picks a free path under DFP and
                                        // the folder's path, and may also return a subdirectory
                                        // for the file. The export type decides which form is
                                        // built.
                                        Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref filePath1, DFP, curFolderList[index12], fName1, index12, ref subDirPath1, iExportType);

                                        try
                                        {
                                            Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref sourceMessage2, filePath1, subDirPath1);
                                        }
                                        catch (Exception ExportCompleteMessageLocalSaving)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, ExportCompleteMessageLocalSaving);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.194");

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                MailboxCsvMessageFailed(index12);
                                                iTotFailedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exMarkFailedToConvert)
                                            {
                                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.195");
                                            }

                                            continue;
                                        }

                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                            iTotConvertedEmailsCount++;
											this.BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
                                        catch (Exception exConvertStatusNonVisual)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exConvertStatusNonVisual);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.196");
                                        }
                                    }
                                    else if (iExportType == 3)
                                    {
                                        // Type 3 saves each message as a separate file, named and
                                        // placed by the same rules as types 1 and 2 but through
                                        // the MSG path builder.
                                        string fName1 = string.Empty;
                                        string filePath1 = string.Empty;

                                        try
                                        {
                                            fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                        }
                                        catch (Exception exGetAppropriateSavingName)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.197");
                                            fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                        }

                                        Constants.class1Obj.MakeUniqueMsgPath(ref filePath1, DFP, curFolderList[index12], fName1, iCurConvertedEMailsPerFolder);

                                        try
                                        {
                                            Constants.class1Obj.SaveMessageAsMsg(ref sourceMessage2, filePath1);
                                        }
                                        catch (Exception exSaveTXTFileFromEmailMessageObject)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveTXTFileFromEmailMessageObject);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.198");

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                MailboxCsvMessageFailed(index12);
                                                iTotFailedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exMarkFailedToConvert)
                                            {
                                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.199");
                                            }

                                            continue;
                                        }

                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                            iTotConvertedEmailsCount++;
											this.BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
                                        catch (Exception exUpdateConvertStatusTXT)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusTXT);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.200");
                                        }
                                    }
                                    else if (iExportType == 4)
                                    {
                                        // Type 4 writes into the MBOX writer opened for this
                                        // folder and stored at index12.
                                        try
                                        {
                                            (Constants.class1Obj.inputListFinMBOXFileInfo[index12]).WriteMessage(sourceMessage2);
                                        }
                                        catch (Exception exMBOXWriteFile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMBOXWriteFile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.201");

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                MailboxCsvMessageFailed(index12);
                                                iTotFailedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exMarkFailedToConvertE)
                                            {
                                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvertE);
                                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.202");
                                            }

                                            continue;
                                        }

                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                            iTotConvertedEmailsCount++;
											this.BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
                                        catch (Exception exUpdateConvertStatusMBOX)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusMBOX);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.203");
                                        }
                                    }
                                    else if (iExportType == 5 || iExportType == 6)
                                    {
                                        if (iExportType == 6)
                                        {
                                            // Type 6 saves each message in MHTML form at a unique
                                            // path built by MakeUniqueEmlPath.
                                            string fName1 = string.Empty;
                                            string filePath1 = string.Empty;

                                            try
                                            {
                                                fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                            }
                                            catch (Exception exGetAppropriateSavingName)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.204");
                                                fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                            }

                                            Constants.class1Obj.MakeUniqueEmlPath(ref filePath1, DFP, fName1, curFolderList[index12], iCurConvertedEMailsPerFolder);

                                            try
                                            {
                                                Constants.class1Obj.SaveMessageAsMhtml(sourceMessage2, filePath1);
                                            }
                                            catch (Exception exSaveTXTMailMessageObjectToFile)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveTXTMailMessageObjectToFile);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.205");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
													this.BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.206");
                                                }

                                                continue;
                                            }

                                            try
                                            {
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                iTotConvertedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exUpdateConvertStatusOFT)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusOFT);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.208");
                                            }
                                        }
                                        else
                                        {
                                            // Type 5 saves the message as HTML and then adds its
                                            // header and attachments to the same file. The message
                                            // is counted converted before that second step, so a
                                            // failure there is logged with tag VC.1.213 but keeps
                                            // the converted count.
                                            try
                                            {
                                                string fName1 = string.Empty;
                                                string filePath1 = string.Empty;
                                                string fName1Dup = string.Empty;
                                                string fName2 = string.Empty;

                                                try
                                                {
                                                    fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                                }
                                                catch (Exception exGetAppropriateSavingName)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.209");
                                                    fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                                }

                                                // GenerateUniqueAttachmentPath receives DFP in
                                                // fName1Dup and may change it through ref. filePath1
                                                // receives the HTML file path.
                                                fName1Dup = DFP;
                                                Constants.class1Obj.GenerateUniqueAttachmentPath(ref fName1Dup, ref filePath1, DFP, fName1, curFolderList[index12], iCurConvertedEMailsPerFolder);
                                                fName2 = filePath1;

                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsHtml(sourceMessage2, filePath1);
                                                }
                                                catch (Exception exSaveEMLMailMessageObjectToFile)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveEMLMailMessageObjectToFile);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.210");

                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                        MailboxCsvMessageFailed(index12);
                                                        iTotFailedEmailsCount++;
														this.BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
                                                    catch (Exception exMarkFailedToConvert)
                                                    {
                                                        string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.211");
                                                    }

                                                    continue;
                                                }

                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                    iTotConvertedEmailsCount++;
													this.BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
                                                catch (Exception exUpdateConvertStatusEML)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusEML);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.212");
                                                }

                                                File.ReadAllBytes(fName2);
                                                Constants.class1Obj.AddHeaderAndAttachmentsToHtml(fName2, mapiMessage, sourceMessage2, fName1Dup);
                                            }
                                            catch (Exception exExportFullCompleteMPSTMessageForParticularFolder)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exExportFullCompleteMPSTMessageForParticularFolder);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.213");
                                            }
                                        }
                                    }
                                    else if (iExportType == 7)
                                    {
                                        // Type 7 appends one row per message to the folder's CSV
                                        // file. The header text strContentsDll is written first
                                        // whenever the file does not exist yet.
                                        try
                                        {
                                            if (!File.Exists(strCsvFileName))
                                            {
                                                string metaData = Constants.class1Obj.strContentsDll;
                                                File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index12], metaData, Encoding.UTF8);
                                            }
                                        }
                                        catch (Exception exCreateCSVFormat)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exCreateCSVFormat);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.214");
                                        }

                                        string dataToWrite = string.Empty;

                                        try
                                        {
                                            // The row also depends on the folder's attachment
                                            // directory. If building the row fails, dataToWrite
                                            // stays empty and the append below still runs.
                                            dataToWrite = Constants.class1Obj.GetCSVStringFromEmail(mapiMessage, sourceMessage2, Constants.class1Obj.inputListFinCSVAttFolderInfo[index12]);
                                        }
                                        catch (Exception exGetCSVStringFromEmail)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetCSVStringFromEmail);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.215");
                                        }

                                        try
                                        {
                                            // ConstantsDll.FOUR is written before each row to
                                            // separate it from the previous content, then the row
                                            // itself.
                                            File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index12], ConstantsDll.FOUR);
                                            File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index12], dataToWrite);
                                        }
                                        catch (Exception exWriteToCSVFile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exWriteToCSVFile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.216");

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                MailboxCsvMessageFailed(index12);
                                                iTotFailedEmailsCount++;
												this.BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
                                            catch (Exception exMarkFailedToConvert)
                                            {
                                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.217");
                                            }

                                            continue;
                                        }

                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                            iTotConvertedEmailsCount++;
											this.BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
                                        catch (Exception exUpdateConvertStatusCSV)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusCSV);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.218");
                                        }
                                    }
                                    else if (iExportType == 12)
                                    {
                                        // Type 12 saves the message as HTML at a prepared path,
                                        // then ExportMessage makes the PDF from it using the
                                        // converter created before the loop.
                                        string fName1 = string.Empty;
                                        string strSavingName = string.Empty;
                                        string filePath1 = string.Empty;
                                        string s12345 = "";

                                        try
                                        {
                                            try
                                            {
                                                strSavingName = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                            }
                                            catch (Exception exGetAppropriateSavingName)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.219");
                                                strSavingName = (iCurConvertedEMailsPerFolder).ToString();
                                            }

                                            // Fills the output name, the HTML path and s12345
                                            // through ref. All three are passed on to
                                            // ExportMessage.
                                            Constants.class1Obj.PreparePdfExportPaths(ref fName1, ref filePath1, strSavingName, DFP, curFolderList[index12], ref s12345, index12);

                                            string fName1Dup = filePath1;

                                            try
                                            {
                                                // The body encoding is forced to UTF-8 before saving
                                                // the intermediate HTML.
                                                sourceMessage2.BodyEncoding = Encoding.UTF8;
                                                sourceMessage2.Save(fName1Dup, SaveOptions.DefaultHtml);
                                            }
                                            catch (Exception exConvertToHTMLFile)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exConvertToHTMLFile);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.220");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(
                                                        " " + strErrorLogText2 + " in VC.1.221");
                                                }

                                                continue;
                                            }

                                            try
                                            {
                                                mapiMessage.DeliveryTime.ToString();
                                            }
                                            catch (Exception dfg)
                                            {
                                                sourceMessage2.Date.ToString();
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, dfg);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.222");
                                            }

                                            // Only a result of 0 counts the message as converted.
                                            // Any other result is counted neither converted nor
                                            // failed here.
                                            int iPDFRetValue = Constants.class1Obj.ExportMessage(fName1, mapiMessage, sourceMessage2, fName1Dup, s12345, bPDFFlag);

                                            try
                                            {
                                                if (iPDFRetValue == 0)
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                    iTotConvertedEmailsCount++;
                                                }

                                                this.BeginInvokeOnMainThread(() =>
                                                {
                                                    UpdateExportStatus();
                                                });
                                            }
                                            catch (Exception exUpdateConvertCount)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertCount);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.228");
                                            }
                                        }
                                        catch (Exception exWriteToPDFDoc)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exWriteToPDFDoc);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.229");
                                        }
                                    }
                                    else if (iExportType == 8)
                                    {
                                        // Type 8 writes into the writer opened for this folder's
                                        // last path segment and stored at index12.
                                        try
                                        {
                                            try
                                            {
                                                Constants.class1Obj.inputListFinTBFileInfo[index12].WriteMessage(sourceMessage2);

                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                    iTotConvertedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exUpdateConvertStatusTB)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusTB);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.230");
                                                }
                                            }
                                            catch (Exception exTBWriteFile)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exTBWriteFile);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.231");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.232");
                                                }
                                            }
                                        }
                                        catch (Exception exMozillaThunderbirdMessageExport)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMozillaThunderbirdMessageExport);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.233");
                                        }
                                    }
                                    else if (iExportType == 13 || iExportType == 14 || iExportType == 15
                                        || iExportType == 18 || iExportType == 19 || iExportType == 22
                                        || iExportType == 26 || iExportType == 28)
                                    {
                                        // IMAP-style types upload each message to IMAPDestPath on
                                        // the destination server. Each message gets a content
                                        // check, a connection check, and an upload loop that keeps
                                        // retrying until it succeeds or is given up.
                                        try
                                        {
                                            bool retBool = false;

                                            try
                                            {
                                                // When IsMessageNearlyEmpty returns false, the
                                                // message is counted as failed and SaveMessage is
                                                // attempted for it. Any error from that save is
                                                // ignored.
                                                retBool = Constants.class1Obj.IsMessageNearlyEmpty(sourceMessage2);

                                                if (!retBool)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
									                try { SaveMessage(sourceMessage2); } catch { }
                                                }
                                            }
                                            catch (Exception exSaveTOMimeKit)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveTOMimeKit);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE040");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exSaveTOMimeKitFailedCase)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exSaveTOMimeKitFailedCase);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE041");
                                                }
                                            }

                                            if (retBool)
                                            {
                                                // The destination must be usable. Type 14 with Gmail
                                                // OAuth needs GmailOAuthHelper.IsLoggedIn, an
                                                // Exchange destination needs ExchangeSrv.IsSignedIn,
                                                // and otherwise objMailBeeDest must exist. A failed
                                                // check counts the message as failed and skips the
                                                // upload.
                                                bool lbflg = true;

                                                if (iExportType == 14 && ConstantsDll.bGmailOAuthDest)
                                                {
                                                    if (!GmailOAuthHelper.IsLoggedIn)
                                                    {
                                                        lbflg = false;
                                                        LogDll.WriteErrorLog(" Gmail OAuth destination is not signed in in VC.1.SE045");
                                                    }
                                                }
                                                else if (ConstantsDll.bExchangeDest)
                                                {
                                                    if (!ExchangeSrv.IsSignedIn)
                                                    {
                                                        lbflg = false;
                                                        LogDll.WriteErrorLog(" Exchange destination is not signed in in VC.1.SE058");
                                                    }
                                                }
                                                else if (objMailBeeDest == null)
                                                {
                                                    lbflg = false;
                                                    LogDll.WriteErrorLog(" IMAP destination is not connected in VC.1.SE046");
                                                }

                                                if (lbflg == false)
                                                {
                                                    retBool = false;

                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                        MailboxCsvMessageFailed(index12);
                                                        iTotFailedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception exMarkExportFailing)
                                                    {
                                                        string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkExportFailing);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE047");
                                                    }
                                                }
                                            }

                                            // Each pass tries one upload. Success breaks out. A
                                            // failure asks AppendFailedReconnect what to do: 1
                                            // gives up on this message and counts it as failed,
                                            // and any other answer except 2 tries the same message
                                            // again.
                                            while (true)
                                            {
                                                try
                                                {
                                                    // A skip request is turned into a stop request. The
                                                    // current message is still handled, and the loops
                                                    // stop at their next StopFlag check.
                                                    if (SkipFile)
                                                    {
                                                        StopFlag = true;
                                                    }

                                                    if (!retBool)
                                                    {
                                                        break;
                                                    }

                                                    // The Seen flag string is sent only for messages
                                                    // already read at the source. For unread ones it is
                                                    // emptied, so they stay unread at the destination.
                                                    string strMsgIsRead = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);

                                                    if (!blMailRead)
                                                    {
                                                        strMsgIsRead = "";
                                                    }

                                                    // One fixed temp file is reused for every message.
                                                    // It is deleted first so that each save starts from
                                                    // an empty file.
                                                    if (System.IO.File.Exists(tempPath + ConstantsDll.SEVENSIX))
                                                    {
                                                        System.IO.File.Delete(tempPath + ConstantsDll.SEVENSIX);
                                                    }

                                                    MailBee.Mime.MailMessage mbMessage = new MailBee.Mime.MailMessage();
                                                    sourceMessage2.Save(tempPath + ConstantsDll.SEVENSIX, SaveOptions.DefaultEml);
                                                    mbMessage.LoadMessage(tempPath + ConstantsDll.SEVENSIX);
                                                    // Uploads the MailBee copy to the folder path given
                                                    // by ImapUploadPath, with the read flag and the
                                                    // message's own date.
                                                    UploadDestMessage(mbMessage,
                                                        ImapUploadPath(IMAPDestPath),
                                                        strMsgIsRead, mbMessage.Date);

                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                        iTotConvertedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception exUpdateConvertStatus)
                                                    {
                                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatus);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE042");
                                                    }

                                                    break;
                                                }
                                                catch (Exception exWriteMessage)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exWriteMessage);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE043");

                                                    IMAPAppendAlertReturnFlag = 2;

                                                    IMAPAppendAlertReturnFlag = AppendFailedReconnect();

                                                    // Waits as long as the field stays at 2.
                                                    while (IMAPAppendAlertReturnFlag == 2) { }

                                                    if (IMAPAppendAlertReturnFlag == 1)
                                                    {
                                                        iTotFailedEmailsCount++;
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                        MailboxCsvMessageFailed(index12);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exMboxWriteFile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exMboxWriteFile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE044");
                                        }
                                    }
                                    else if (iExportType == 16 || iExportType == 17 || iExportType == 23)
                                    {
                                        // Graph-based types create each message in the folder held
                                        // by parentFol, as a draft when the folder was detected as
                                        // drafts.
                                        try
                                        {
                                            bool retBool = false;

                                            try
                                            {
                                                retBool = Constants.class1Obj.IsMessageNearlyEmpty(sourceMessage2);

                                                if (!retBool)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
									                try { SaveMessage(sourceMessage2); } catch { }
                                                }
                                            }
                                            catch (Exception exConvertToMimeKit)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exConvertToMimeKit);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE051");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exSaveTOMimeKitSuccess)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exSaveTOMimeKitSuccess);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE052");
                                                }
                                            }

                                            if (retBool)
                                            {
                                                // Without a destination folder there is nowhere to
                                                // create the message, so each message of this folder
                                                // is counted as failed.
                                                if (string.IsNullOrEmpty(parentFol))
                                                {
                                                    retBool = false;
                                                    LogDll.WriteErrorLog(" Graph destination folder id is empty in VC.1.SE053");

                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                        MailboxCsvMessageFailed(index12);
                                                        iTotFailedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception exMarkGraphFailing)
                                                    {
                                                        string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkGraphFailing);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE054");
                                                    }
                                                }
                                            }

                                            try
                                            {
                                                if (SkipFile)
                                                {
                                                    StopFlag = true;
                                                }

                                                if (retBool)
                                                {
                                                    Message messageStatus = null;

                                                    if (bDraftFolder)
                                                    {
                                                        // The async Graph call runs on the thread pool, and
                                                        // this worker blocks until it finishes.
                                                        // GetAwaiter().GetResult() throws the original
                                                        // exception rather than an AggregateException.
                                                        messageStatus = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(sourceMessage2, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                    }
                                                    else
                                                    {
                                                        messageStatus = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(sourceMessage2, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                    }

                                                    // A null result while ConstantsDll.NetNotAvl is set
                                                    // waits in RetryUntilNetworkRestoredAsync. If the
                                                    // user's answer NetNotAvlRes is 2 the run stops;
                                                    // otherwise the same create is tried once more.
                                                    if (messageStatus == null && ConstantsDll.NetNotAvl)
                                                    {
                                                        if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                        {
                                                            if (NetNotAvlRes == 2)
                                                            {
                                                                StopFlag = true;
                                                            }
                                                            else
                                                            {
                                                                if (bDraftFolder)
                                                                {
                                                                    messageStatus = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(sourceMessage2, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                }
                                                                else
                                                                {
                                                                    messageStatus = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(sourceMessage2, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Only a created message counts as converted. A null
                                                    // result counts as failed and the message is also
                                                    // passed to SaveMessage.
                                                    if (messageStatus != null)
                                                    {
                                                        try
                                                        {
                                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                            iTotConvertedEmailsCount++;
                                                            this.BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                        }
                                                        catch (Exception exUpdateConvertStatusGraph)
                                                        {
                                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusGraph);
                                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE055");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                        MailboxCsvMessageFailed(index12);
                                                        iTotFailedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
									                    try { SaveMessage(sourceMessage2); } catch { }
                                                    }
                                                }
                                            }
                                            catch (Exception exWriteMessageMSGraph)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exWriteMessageMSGraph);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE056");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch { }
                                            }
                                        }
                                        catch (Exception exIsMSGraphExport)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exIsMSGraphExport);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE057");
                                        }
                                    }
                                    else if (iExportType == 24)
                                    {
                                        // Type 24 removes chosen attachments from messages on the
                                        // source server. It appends a changed copy to the same
                                        // folder and moves the original to Deleted Items.
                                        MapiMessage mapiMessage1 = null;
                                        bool attFlag = true;
                                        bool attFlag1 = true;

                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (iTotAttDeletedCount >= 20)
                                                break;
                                        }

                                        try
                                        {
                                            // The message is converted to MAPI again here, after
                                            // the optional content stripping, to read attachment
                                            // details. If this fails, mapiMessage1 stays null.
                                            mapiMessage1 = MapiMessage.FromMailMessage(sourceMessage2, MapiConversionOptions.UnicodeFormat);
                                        }
                                        catch (Exception exAttDelConvert)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exAttDelConvert);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE060");
                                        }

                                        List<string> temp1 = new List<string>();

                                        try
                                        {
                                            // Collects the names of the attachments to remove.
                                            // Inline attachments are never removed.
                                            foreach (MapiAttachment mapiAttachment1 in mapiMessage1.Attachments)
                                            {
                                                try
                                                {
                                                    if (Constants.class1Obj.IsInlineAttachment(mapiAttachment1, mapiMessage1))
                                                        continue;

                                                    bool attcheckflag = false;

                                                    attFlag = true;
                                                    attFlag1 = true;

                                                    // An attachment whose MimeTag equals
                                                    // ConstantsDll.SIXONE is given the extension
                                                    // ConstantsDll.SIXTWO, whatever its file name says.
                                                    if ((mapiAttachment1.MimeTag == ConstantsDll.SIXONE))
                                                    {
                                                        attcheckflag = true;
                                                    }

                                                    string tempStr333 = string.Empty;

                                                    // The name used to match attachments later is the
                                                    // first non-null of LongFileName, DisplayName and
                                                    // FileName. It stays empty if all three are null.
                                                    if (mapiAttachment1.LongFileName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.LongFileName;
                                                    }
                                                    else if (mapiAttachment1.DisplayName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.DisplayName;
                                                    }
                                                    else if (mapiAttachment1.FileName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.FileName;
                                                    }

                                                    string attExt = mapiAttachment1.Extension;

                                                    try
                                                    {
                                                        attExt = attExt.ToLower();
                                                    }
                                                    catch
                                                    {
                                                        // If Extension is null, ToLower throws and the
                                                        // extension is taken from the name after its last
                                                        // '.'. This fallback keeps the dot and the original
                                                        // case, so "Report.PDF" yields ".PDF".
                                                        attExt = string.Empty;
                                                        int foundIndex = tempStr333.ToString().LastIndexOf('.');
                                                        if (foundIndex != -1)
                                                        {
                                                            attExt = tempStr333.ToString().Substring(foundIndex);
                                                        }
                                                    }

                                                    if (attcheckflag)
                                                    {
                                                        attExt = ConstantsDll.SIXTWO;
                                                    }

                                                    // With bFilter5 off, every non-inline attachment is
                                                    // queued. With it on, bFilter6 keeps only extensions
                                                    // in FilterExt, and bFilter7 keeps only those
                                                    // IsAttachmentTooLarge accepts against
                                                    // dTab3AttSizeCheckDouble1.
                                                    if (bFilter5)
                                                    {
                                                        if (bFilter6)
                                                        {
                                                            attFlag = false;

                                                            foreach (string strExt in FilterExt)
                                                            {
                                                                if (attExt == strExt)
                                                                {
                                                                    attFlag = true;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        if (bFilter7 & attFlag)
                                                        {
                                                            try
                                                            {
                                                                attFlag1 = false;
                                                                attFlag1 = Constants.class1Obj.IsAttachmentTooLarge(mapiAttachment1, dTab3AttSizeCheckDouble1);
                                                            }
                                                            catch (Exception exFilterAttachmentDelete)
                                                            {
                                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exFilterAttachmentDelete);
                                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE061");
                                                            }
                                                        }

                                                        // With bFilter8 set, the attachment is first saved
                                                        // under DFP and the folder path. If that save fails,
                                                        // attFlag becomes false and the attachment stays on
                                                        // the message.
                                                        if (bFilter8 & attFlag & attFlag1)
                                                        {
                                                            attFlag = Constants.class1Obj.SaveMapiAttachmentToFolder(DFP, strUri, tempStr333, mapiAttachment1);
                                                        }
                                                    }

                                                    if (attFlag & attFlag1)
                                                    {
                                                        temp1.Add(tempStr333);
                                                    }
                                                }
                                                catch (Exception exRemoveListedAtt)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveListedAtt);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE062");
                                                }
                                            }
                                        }
                                        catch (Exception exRemoveListedAttWhile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveListedAttWhile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE063");
                                        }

                                        // Removal only starts when at least one name was
                                        // collected. Nothing on the server changes for messages
                                        // with no match.
                                        if (temp1.Count != 0)
                                        {
                                            bool attDelFlagX = false;

                                            // Drop every attachment whose name is in the removal list
                                            try
                                            {
                                                // Walks backwards so RemoveAt does not shift
                                                // attachments that have not been checked yet. Every
                                                // attachment whose Name is in the list is removed,
                                                // including several that share one name.
                                                for (int rmIndex = sourceMessage2.Attachments.Count - 1; rmIndex >= 0; rmIndex--)
                                                {
                                                    string n = sourceMessage2.Attachments[rmIndex].Name;
                                                    if (n != null && temp1.Contains(n))
                                                    {
                                                        sourceMessage2.Attachments.RemoveAt(rmIndex);
                                                        attDelFlagX = true;
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                    }
                                                }
                                            }
                                            catch (Exception exSrcStripLoop)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcStripLoop);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE064");
                                            }

                                            if (attDelFlagX)
                                            {
                                                try
                                                {
                                                    // The stripped message is converted again and
                                                    // appended to the same source folder with the
                                                    // original read state.
                                                    MapiMessage newMapiMessageX = MapiMessage.FromMailMessage(sourceMessage2, MapiConversionOptions.UnicodeFormat);
                                                    if (!string.IsNullOrEmpty(client.AppendMessage(folderUri, newMapiMessageX, blMailRead)))
                                                    {
                                                        // Only remove the original once the replacement
                                                        // has landed; otherwise leave it unchanged
                                                        client.DeleteItem(item.UniqueUri, DeletionOptions.MoveToDeletedItems);
                                                        // nCounter is cumulative for the folder, so the
                                                        // entry always holds the folder's running total
                                                        // rather than this message's count.
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        iTotAttDeletedEmailsCount++;
														this.BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
                                                    else
                                                    {
                                                        LogDll.WriteErrorLog(" Exchange accepted no uri for the stripped copy, original left alone in VC.1.SE065");
                                                    }
                                                }
                                                catch (Exception exSrcDeleteMessageAtt)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcDeleteMessageAtt);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE066");
                                                }
                                            }
                                        }

                                        // Under product type TWOFIVE, reaching 20 removed
                                        // attachments in the run ends the message loop.
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (iTotAttDeletedCount >= 20)
                                                break;
                                        }
                                    }
                                    else if (iExportType == 25)
                                    {
                                        // Type 25 collects addresses from From, To, Cc, Bcc and
                                        // the body into CSV files. nCounter and
                                        // iTotAttDeletedCount count addresses written, so the cap
                                        // of 20 applies to addresses.
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (iTotAttDeletedCount >= 20)
                                                break;
                                        }

                                        // With iExtractAttFlag at 1, only messages that carry
                                        // attachments are scanned for addresses.
                                        if (iExtractAttFlag == 1)
                                        {
                                            if (sourceMessage2.Attachments == null || sourceMessage2.Attachments.Count <= 0)
                                            {
                                                continue;
                                            }
                                        }

                                        if (sourceMessage2.From != null && !String.IsNullOrEmpty(sourceMessage2.From.Address))
                                        {
                                            try
                                            {
                                                // With iSingleCsv at 1, every address goes to one
                                                // file, filePathExportEmail and fileNameExportEmail,
                                                // and is skipped if it is in any of the five lists.
                                                // Otherwise each role has its own CSV in the
                                                // folder's directory and is checked only against its
                                                // own list.
                                                if (iSingleCsv == 1)
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(sourceMessage2.From.Address)
                                                        && !Constants.class1Obj.FindFileInToFList(sourceMessage2.From.Address)
                                                        && !Constants.class1Obj.FindFileInCcFList(sourceMessage2.From.Address)
                                                        && !Constants.class1Obj.FindFileInBccFList(sourceMessage2.From.Address)
                                                        && !Constants.class1Obj.FindFileInBodyFList(sourceMessage2.From.Address))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, sourceMessage2.From);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.FromListF.Add(sourceMessage2.From.Address);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(sourceMessage2.From.Address))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(tempDestPathForAtt + ConstantsDll.TEN + curFolderList[index12], "From.csv", sourceMessage2.From);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.FromListF.Add(sourceMessage2.From.Address);
                                                    }
                                                }
                                            }
                                            catch (Exception exFrom)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exFrom);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.161");
                                            }
                                        }

                                        try
                                        {
                                            // Recipients are matched by the MailAddress ToString
                                            // text, while the sender uses its Address property.
                                            foreach (Aspose.Email.MailAddress fw2 in sourceMessage2.To)
                                            {
                                                if (iSingleCsv == 1)
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInToFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInCcFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBccFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBodyFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.ToListF.Add(fw2.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Constants.class1Obj.FindFileInToFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(tempDestPathForAtt + ConstantsDll.TEN + curFolderList[index12], "To.csv", fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.ToListF.Add(fw2.ToString());
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exToList)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exToList);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.162");
                                        }

                                        try
                                        {
                                            foreach (Aspose.Email.MailAddress fw2 in sourceMessage2.CC)
                                            {
                                                if (iSingleCsv == 1)
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInToFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInCcFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBccFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBodyFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.CcListF.Add(fw2.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Constants.class1Obj.FindFileInCcFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(tempDestPathForAtt + ConstantsDll.TEN + curFolderList[index12], "Cc.csv", fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.CcListF.Add(fw2.ToString());
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exToList)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exToList);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.164");
                                        }

                                        try
                                        {
                                            foreach (Aspose.Email.MailAddress fw2 in sourceMessage2.Bcc)
                                            {
                                                if (iSingleCsv == 1)
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInToFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInCcFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBccFList(fw2.ToString())
                                                        && !Constants.class1Obj.FindFileInBodyFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.BccListF.Add(fw2.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Constants.class1Obj.FindFileInBccFList(fw2.ToString()))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(tempDestPathForAtt + ConstantsDll.TEN + curFolderList[index12], "Bcc.csv", fw2);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.BccListF.Add(fw2.ToString());
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exToList)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exToList);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.165");
                                        }

                                        try
                                        {
                                            // GetEmailFromMessageBody adds the addresses found in
                                            // the plain body to BodyList. The whole list is then
                                            // checked, including addresses left from earlier
                                            // messages of this folder.
                                            Constants.class1Obj.GetEmailFromMessageBody(sourceMessage2.Body);

                                            foreach (string strFoundEMailBodyText in Constants.class1Obj.BodyList)
                                            {
                                                if (iSingleCsv == 1)
                                                {
                                                    if (!Constants.class1Obj.FindFileInFromFList(strFoundEMailBodyText)
                                                        && !Constants.class1Obj.FindFileInToFList(strFoundEMailBodyText)
                                                        && !Constants.class1Obj.FindFileInCcFList(strFoundEMailBodyText)
                                                        && !Constants.class1Obj.FindFileInBccFList(strFoundEMailBodyText)
                                                        && !Constants.class1Obj.FindFileInBodyFList(strFoundEMailBodyText))
                                                    {
                                                        Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, (Aspose.Email.MailAddress)strFoundEMailBodyText);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.BodyListF.Add(strFoundEMailBodyText);
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Constants.class1Obj.FindFileInBodyFList(strFoundEMailBodyText))
                                                    {
                                                        Constants.class1Obj.writeEmailAddrFromBody(tempDestPathForAtt + ConstantsDll.TEN + curFolderList[index12], "Body.csv", strFoundEMailBodyText);
                                                        nCounter++;
                                                        iTotAttDeletedCount++;
                                                        Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                        Constants.class1Obj.BodyListF.Add(strFoundEMailBodyText);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exBody)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exBody);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.166");
                                        }
                                    }
                                    else if (iExportType == 27)
                                    {
                                        // Type 27 saves non-inline, non-empty attachments to DFP
                                        // and the folder path. It uses the same extension and size
                                        // filters as type 24, but does not change the source
                                        // message.
                                        MapiMessage mapiMessage1 = null;
                                        bool attFlag = true;
                                        bool attFlag1 = true;

                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (iTotAttDeletedCount >= 20)
                                                break;
                                        }

                                        if (iExtractAttFlag == 1)
                                        {
                                            if (sourceMessage2.Attachments == null || sourceMessage2.Attachments.Count <= 0)
                                            {
                                                continue;
                                            }
                                        }

                                        try
                                        {
                                            mapiMessage1 = MapiMessage.FromMailMessage(sourceMessage2, MapiConversionOptions.UnicodeFormat);
                                        }
                                        catch (Exception exAttExtConvert)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exAttExtConvert);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.152");
                                        }

                                        try
                                        {
                                            foreach (MapiAttachment mapiAttachment1 in mapiMessage1.Attachments)
                                            {
                                                try
                                                {
                                                    if (Constants.class1Obj.IsInlineAttachment(mapiAttachment1, mapiMessage1))
                                                        continue;

                                                    // Attachments with no data are skipped before any
                                                    // filter, so they are neither saved nor counted.
                                                    if (mapiAttachment1.BinaryData.Count() == 0)
                                                        continue;

                                                    bool attcheckflag = false;

                                                    attFlag = true;
                                                    attFlag1 = true;

                                                    if ((mapiAttachment1.MimeTag == ConstantsDll.SIXONE))
                                                    {
                                                        attcheckflag = true;
                                                    }

                                                    string tempStr333 = string.Empty;

                                                    if (mapiAttachment1.LongFileName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.LongFileName;
                                                    }
                                                    else if (mapiAttachment1.DisplayName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.DisplayName;
                                                    }
                                                    else if (mapiAttachment1.FileName != null)
                                                    {
                                                        tempStr333 = mapiAttachment1.FileName;
                                                    }

                                                    string attExt = mapiAttachment1.Extension;

                                                    try
                                                    {
                                                        attExt = attExt.ToLower();
                                                    }
                                                    catch
                                                    {
                                                        attExt = string.Empty;
                                                        int foundIndex = tempStr333.ToString().LastIndexOf('.');
                                                        if (foundIndex != -1)
                                                        {
                                                            attExt = tempStr333.ToString().Substring(foundIndex);
                                                        }
                                                    }

                                                    if (attcheckflag)
                                                    {
                                                        attExt = ConstantsDll.SIXTWO;
                                                    }

                                                    if (bFilter5)
                                                    {
                                                        if (bFilter6)
                                                        {
                                                            attFlag = false;
                                                            foreach (string strExt in FilterExt)
                                                            {
                                                                if (attExt == strExt)
                                                                {
                                                                    attFlag = true;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        if (bFilter7 & attFlag)
                                                        {
                                                            try
                                                            {
                                                                attFlag1 = false;
                                                                attFlag1 = Constants.class1Obj.IsAttachmentTooLarge(mapiAttachment1, dTab3AttSizeCheckDouble1);
                                                            }
                                                            catch (Exception exFilterAttachmentExtract)
                                                            {
                                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exFilterAttachmentExtract);
                                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.153");
                                                            }
                                                        }

                                                        if (attFlag & attFlag1)
                                                        {
                                                            // GetAttName builds the saved file name from the
                                                            // message, the attachment name and iattNameIndex.
                                                            // Only a successful save counts toward the folder
                                                            // and run totals.
                                                            string finalAttName = Constants.class1Obj.GetAttName(mapiMessage1, sourceMessage2, tempStr333, 0, iattNameIndex);

                                                            if (Constants.class1Obj.SaveMapiAttachmentToFolder(DFP, strUri, finalAttName, mapiAttachment1))
                                                            {
                                                                nCounter++;
                                                                iTotAttDeletedCount++;
                                                                Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                                iTotAttDeletedEmailsCount++;

                                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                                {
                                                                    // Under product type TWOFIVE, 20 saved attachments
                                                                    // in the run end this message's attachment loop. The
                                                                    // checks further up end the message and folder
                                                                    // loops.
                                                                    if (iTotAttDeletedCount >= 20)
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        string finalAttName = Constants.class1Obj.GetAttName(mapiMessage1, sourceMessage2, tempStr333, 0, iattNameIndex);

                                                        if (Constants.class1Obj.SaveMapiAttachmentToFolder(DFP, strUri, finalAttName, mapiAttachment1))
                                                        {
                                                            nCounter++;
                                                            iTotAttDeletedCount++;
                                                            Constants.class1Obj.DeletedAttPerFolderCountList[index12] = nCounter;
                                                            iTotAttDeletedEmailsCount++;

                                                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                            {
                                                                if (iTotAttDeletedCount >= 20)
                                                                    break;
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception exRemoveListedAtt)
                                                {
                                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveListedAtt);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.154");
                                                }
                                            }
                                        }
                                        catch (Exception exRemoveListedAttWhile)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exRemoveListedAttWhile);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.155");
                                        }
                                    }
                                    else if (iExportType == 10)
                                    {
                                        // Type 10 saves the message as an intermediate HTML file,
                                        // converts it to text with ConvertMessageToTxt, and
                                        // deletes the HTML afterwards.
                                        try
                                        {
                                            string fName1 = string.Empty;
                                            string filePath1 = string.Empty;
                                            string fName1Dup = string.Empty;
                                            string fName2 = string.Empty;

                                            try
                                            {
                                                fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                            }
                                            catch (Exception exGetAppropriateSavingName)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.241");
                                                fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                            }

                                            fName1Dup = DFP;
                                            Constants.class1Obj.GenerateUniqueAttachmentPath(ref fName1Dup, ref filePath1, DFP, fName1, curFolderList[index12], iCurConvertedEMailsPerFolder);
                                            fName2 = filePath1;

                                            // A failed HTML save is counted as failed, but there
                                            // is no continue here, so the conversion below still
                                            // runs.
                                            try
                                            {
                                                Constants.class1Obj.SaveMessageAsHtml(sourceMessage2, filePath1);
                                            }
                                            catch (Exception exSaveEMLMailMessageObjectToFile)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveEMLMailMessageObjectToFile);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.242");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.243");
                                                }
                                            }

                                            string strTempIncrementVariable = "";
                                            // MakeTxtPath derives the text output path from the
                                            // HTML path and returns it through ref.
                                            Constants.class1Obj.MakeTxtPath(ref strTempIncrementVariable, filePath1);

                                            int iPDFRetValue = Constants.class1Obj.ConvertMessageToTxt(mapiMessage, fName1Dup, sourceMessage2, fName2, strTempIncrementVariable);

                                            try
                                            {
                                                // A result of 0 means converted. Any other result
                                                // counts the message as failed.
                                                if (iPDFRetValue == 0)
                                                {
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                        iTotConvertedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception exUpdateConvertStatus)
                                                    {
                                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatus);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.244");
                                                    }
                                                }
                                                else
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                            }
                                            catch (Exception exUpdateConvertStatusPDF)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusPDF);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.245");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.246");
                                                }
                                            }

                                            // The intermediate HTML is removed whatever the
                                            // conversion result was. Only the converted output
                                            // stays.
                                            if (System.IO.File.Exists(fName2))
                                            {
                                                System.IO.File.Delete(fName2);
                                            }
                                        }
                                        catch (Exception exFullAttachmentExportMessage)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exFullAttachmentExportMessage);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.247");
                                        }
                                    }
                                    else if (iExportType == 11)
                                    {
                                        // Type 11 follows the same HTML-then-convert steps as type
                                        // 10. The output path comes from MakeDocPath and the
                                        // conversion from ConvertMessageToDoc.
                                        try
                                        {
                                            string fName1 = string.Empty;
                                            string filePath1 = string.Empty;
                                            string fName1Dup = string.Empty;
                                            string fName2 = string.Empty;

                                            try
                                            {
                                                fName1 = Constants.class1Obj.GetSavingName(mapiMessage, sourceMessage2, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12], SelectedNamingCon);
                                            }
                                            catch (Exception exGetAppropriateSavingName)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exGetAppropriateSavingName);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.248");
                                                fName1 = (iCurConvertedEMailsPerFolder).ToString();
                                            }

                                            fName1Dup = DFP;
                                            Constants.class1Obj.GenerateUniqueAttachmentPath(ref fName1Dup, ref filePath1, DFP, fName1, curFolderList[index12], iCurConvertedEMailsPerFolder);
                                            fName2 = filePath1;

                                            try
                                            {
                                                Constants.class1Obj.SaveMessageAsHtml(sourceMessage2, filePath1);
                                            }
                                            catch (Exception exSaveEMLMailMessageObjectToFile)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSaveEMLMailMessageObjectToFile);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.294");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.250");
                                                }
                                            }

                                            string dsgsg1 = "";
                                            Constants.class1Obj.MakeDocPath(ref dsgsg1, filePath1);

                                            int iPDFRetValue = Constants.class1Obj.ConvertMessageToDoc(mapiMessage, fName1Dup, sourceMessage2, fName2, dsgsg1);

                                            try
                                            {
                                                if (iPDFRetValue == 0)
                                                {
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                        iTotConvertedEmailsCount++;
                                                        this.BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception exUpdateConvertStatus)
                                                    {
                                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatus);
                                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.251");
                                                    }
                                                }
                                                else
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                            }
                                            catch (Exception exUpdateConvertStatusPDF)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatusPDF);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.252");

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[index12]++;
                                                    MailboxCsvMessageFailed(index12);
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception exMarkFailedToConvert)
                                                {
                                                    string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exMarkFailedToConvert);
                                                    LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.253");
                                                }
                                            }

                                            if (System.IO.File.Exists(fName2))
                                            {
                                                System.IO.File.Delete(fName2);
                                            }
                                        }
                                        catch (Exception exAttachmentExportMessage)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exAttachmentExportMessage);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.254");
                                        }
                                    }
                                    else if (iExportType == 9)
                                    {
                                        // Type 9 writes one XML file per message into the folder's
                                        // directory created during setup.
                                        try
                                        {
                                            // The file name is FIVENINE, then the snapshot of
                                            // iFailCount, then SIXTY. Messages that passed the
                                            // filter therefore get increasing numbers within the
                                            // folder.
                                            string outStr1 = Constants.class1Obj.inputListFinOLMFolderInfo[index12] + ConstantsDll.TEN +
                                                ConstantsDll.FIVENINE + countAtt.ToString() + ConstantsDll.SIXTY;

                                            Constants.class1Obj.CreateXMLFile(sourceMessage2, mapiMessage, outStr1, Constants.class1Obj.inputListFinOLMFolderInfo[index12], DFP);

                                            try
                                            {
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]++;
                                                iTotConvertedEmailsCount++;
                                                this.BeginInvokeOnMainThread(() =>
                                                {
                                                    UpdateExportStatus();
                                                });
                                            }
                                            catch (Exception exUpdateConvertStatus)
                                            {
                                                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateConvertStatus);
                                                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.255");
                                            }
                                        }
                                        catch (Exception exExportXMLFromMessage)
                                        {
                                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exExportXMLFromMessage);
                                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.256");
                                        }
                                    }

                                    // After every message that passed the filter, the in-folder
                                    // bar is recomputed from the folder's converted count.
                                    try
                                    {
                                        IntermediateProgress = ComputeIntermediateProgress(index12,
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index12]);
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateIntermediateProgressBar();
                                        });
                                    }
                                    catch (Exception exUpdateIntermediateProgressBar)
                                    {
                                        string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exUpdateIntermediateProgressBar);
                                        LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.257");
                                    }

                                    // Leaves the message loop as soon as a stop is requested. The
                                    // page loop checks the flag again right after.
                                    if (StopFlag)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception exAddMessageDataToPSTFile)
                                {
                                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exAddMessageDataToPSTFile);
                                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.258");
                                }

                                // Reached only by messages that passed the filter and were not
                                // skipped by a continue. It advances the number used in type 9
                                // file names.
                                iFailCount++;
                            }
                        }
                        catch
                        {
                        }
                    } // end of message loop

                    // Paging ends on stop, on the product cap, or when there is no next page. In
                    // these cases iFlag1 keeps its last value for the status step below.
                    if (StopFlag || DemoFolderLimitReached(iOldMailCount, iForIndex) || firstPage == null || firstPage.NextPage == null)
                        break;

                    iConnectCount = 0;
                    iConnectFlag = 0;
                    iFlag1 = 0;

                    // Fetching the next page gets up to five tries, with a reconnect after each
                    // failure. A success sets iFlag1 to 1 and keeps paging.
                    while (iConnectCount < 5)
                    {
                        // The offset is read before the try, so each retry asks for the same page.
                        int nextPageInIndex = firstPage.NextPage.PageOffset;

                        try
                        {
                            firstPage.NextPage.PageOffset = nextPageInIndex;
                            firstPage = client.ListMessagesByPage(folderUri, firstPage.NextPage);
                            firstPageMessages = firstPage.Items;
                            iFlag1 = 1;
                            break;
                        }
                        catch (Exception exSrcListNextPage)
                        {
                            string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exSrcListNextPage);
                            LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.SE031");
                            // iFlag1 at 2 records that the next page could not be read. The folder
                            // then ends with status SEVENNINE instead of SEVENFIVE.
                            iFlag1 = 2;
                            iConnectCount += 1;

                            try
                            {
                                if (ExchangeSourceReconnect())
                                {
                                    client = ClientSource;
                                }
                            }
                            catch (Exception exSrcNextPageReconnect)
                            {
                                string strErrorLogText2 = string.Format(ConstantsDll.TWELVE, exSrcNextPageReconnect);
                                LogDll.WriteErrorLog(" " + strErrorLogText2 + " in VC.1.SE032");
                            }

                            // After five failures iConnectFlag becomes 1, and the do-while ends
                            // without the remaining pages.
                            if (iConnectCount >= 5)
                            {
                                iConnectFlag = 1;
                            }
                        }
                    }

                    } while (iConnectFlag != 1); // end of the with-next-page loop

                    // Type 20 uploads the staged files after each folder. It first waits for a
                    // running upload to finish, but only for a bounded time.
                    if (iExportType == 20)
                    {
                        int iWaitCount = 0;
                        // Polls bIsThreadRunning with sleeps of ConstantsDll.FIHUDL. It gives up
                        // after ONTHDL plus one sleeps, so a stuck upload cannot hold the worker
                        // forever.
                        while (bIsThreadRunning)
                        {
                            if (iWaitCount > ConstantsDll.ONTHDL)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(ConstantsDll.FIHUDL);
                            iWaitCount++;
                        }

                        // Marks this as the last upload request before the DropBoxImplDll upload
                        // starts.
                        ConstantsDll.iLastUpload = 1;
                        DropBoxImplDll.StartDropBoxSaving();
                        Constants.nSObject = this;

                        // Files matching ConstantsDll.SEVENSEVEN in the staging directory are
                        // renamed by cutting their last seven characters. If none were renamed,
                        // the whole directory is deleted.
                        IEnumerable<string> txtFiles = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
                        int fileCount = 0;

                        foreach (string currentFile in txtFiles)
                        {
                            if (File.Exists(currentFile))
                            {
                                string fName1 = currentFile;
                                fName1 = currentFile.Remove(currentFile.Length - 7);
                                File.Move(currentFile, fName1);
                                fileCount++;
                            }
                        }

                        if (fileCount == 0)
                        {
                            Directory.Delete(ConstantsDll.PathForDropBox, true);
                        }
                    }
                    else if (iExportType == 21)
                    {
                        // Type 21 follows the same wait, upload and rename steps as type 20, using
                        // GoogleDriveAPIV3Dll.upload.
                        int iWaitCount = 0;
                        while (bIsThreadRunning)
                        {
                            if (iWaitCount > ConstantsDll.ONTHDL)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(ConstantsDll.FIHUDL);
                            iWaitCount++;
                        }

                        ConstantsDll.iLastUpload = 1;
                        GoogleDriveAPIV3Dll.upload();
                        Constants.nSObject = this;

                        IEnumerable<string> txtFiles = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
                        int fileCount = 0;

                        foreach (string currentFile in txtFiles)
                        {
                            if (File.Exists(currentFile))
                            {
                                string fName1 = currentFile;
                                fName1 = currentFile.Remove(currentFile.Length - 7);
                                File.Move(currentFile, fName1);
                                fileCount++;
                            }
                        }

                        if (fileCount == 0)
                        {
                            Directory.Delete(ConstantsDll.PathForDropBox, true);
                        }
                    }

                    // update folder backup status
                    if (StopFlag)
                    {
                        // Status precedence: a stop wins, then a next page that could not be read,
                        // and otherwise the folder is finished.
                        Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT;
                    }
                    else if (iFlag1 == 2)
                    {
                        Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
                    }
                    else
                    {
                        Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE;
                    }

                    // Moves the overall bar to the end of this folder, one ProgressValue step per
                    // folder.
                    Progress = ProgressValue * (iForIndex + 1);
					this.BeginInvokeOnMainThread(() =>
					{
						UpdateProgressBar();
					});
					// Writes the folder's log block: its name, counts, failed ids and total
					// messages.
					AdminUserLogFolderStart(iForIndex);
                    LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);

                    if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                    {
                        // SettleCheckedMessage pairs with the CountCheckedMessage calls made per
                        // message in the loop, before the per-folder count is logged.
                        SettleCheckedMessage();
                        LogDll.WriteLog(ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
                    }
                    else
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
                    }

                    LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex].ToString());

                    if (FailedListR.Count > 0)
                    {
                        string StrTemp7 = "Message ids: ";

                        foreach (int i12 in FailedListR)
                        {
                            StrTemp7 = StrTemp7 + ", " + i12.ToString();
                        }

                        // "Message ids: " is 13 characters long, so a longer string means at least
                        // one id was appended.
                        if (StrTemp7.Length > 13)
                        {
                            LogDll.WriteLog(ConstantsDll.TENFOURSEVEN);
                            LogDll.WriteLog("Folder : " + strFolderUri);
                            LogDll.WriteLog(StrTemp7);
                        }
                    }

                    // The ids are joined as "3, 8, 12", with no separator before the first one.
                    if (NewFailedList.Count > 0)
                    {
                        string strTemp7 = "";

                        foreach (int i12 in NewFailedList)
                        {
                            if (strTemp7.Length < 1)
                            {
                                strTemp7 = i12.ToString();
                            }
                            else
                            {
                                strTemp7 = strTemp7 + ", " + i12.ToString();
                            }
                        }

                        LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strTemp7);
                    }

                    if (FailedList.Count > 0)
                    {
                        string strTemp7 = "";

                        foreach (int i12 in NewFailedList)
                        {
                            if (strTemp7.Length < 1)
                            {
                                strTemp7 = i12.ToString();
                            }
                            else
                            {
                                strTemp7 = strTemp7 + ", " + i12.ToString();
                            }
                        }

                        LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strTemp7);
                    }

                    // Logs the folder's total message count from TotEMailsPerFolderCountList.
                    LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex].ToString());

                    // The per-folder item count is logged under a different label for each of
                    // types 24, 25 and 27.
                    if (iExportType == 24)
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTSIX + nCounter.ToString());
                    }

                    if (iExportType == 25)
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + nCounter.ToString());
                    }

                    if (iExportType == 27)
                    {
                        LogDll.WriteLog(ConstantsDll.ONEONETWO + nCounter.ToString());
                    }

                    LogDll.WriteLog(ConstantsDll.SIX);
                    LogDll.WriteLog(ConstantsDll.FOUR);
                    // false marks the folder as processed rather than skipped. The empty-folder
                    // skip above passes true.
                    AdminUserLogFolderEnd(iForIndex, false);

                    // Advances to the next folder. This is the only increment on the normal path,
                    // matching the ones on every skip path.
                    iCurMsgFilesCount++;
                    iForIndex++;
                    }
                } // end of folder loop
                try
                {
                    // Resets the source connection and disposes the MailBee destination once all
                    // folders are done. A failure here is logged and does not stop completion.
                    ExchangeSourceReset();

                    if (objMailBeeDest != null)
                    {
                        objMailBeeDest.Dispose();
                    }
                }
                catch (Exception exDisconnectA)
                {
                    string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDisconnectA);
                    LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.271");
                }

                // Set before MainThreadCompleteProc is posted, so it is already true when that
                // runs on the main thread.
                bMainThreadComplete = true;

				this.BeginInvokeOnMainThread(() =>
				{
					MainThreadCompleteProc();
				});

				this.BeginInvokeOnMainThread(() =>
				{
					EnableStartBackupButton();
				});
			}
            catch (Exception exDivide)
            {
                // Any exception that escapes the setup or the folder loop ends the run here. Only
                // the start button is re-enabled; MainThreadCompleteProc is not posted and
                // bMainThreadComplete is not set.
                string strErrorLogText1 = string.Format(ConstantsDll.TWELVE, exDivide);
                LogDll.WriteErrorLog(" " + strErrorLogText1 + " in VC.1.272");

				this.BeginInvokeOnMainThread(() =>
				{
					EnableStartBackupButton();
				});
			}
        } // end of the export thread
		}
}

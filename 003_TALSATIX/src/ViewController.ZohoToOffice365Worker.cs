/*
 * Exports the folders listed in Constants.class1Obj.inputListFin one after another on a background
 * worker thread. For each folder it prepares a destination folder, pages through a JSON message
 * listing, downloads each message's raw content and parses it with Aspose.Email and MailBee. It
 * then optionally filters and strips the message, and for export types 16, 17 and 23 uploads it as
 * a Microsoft Graph message. Per-folder results live in parallel lists on Constants.class1Obj
 * indexed by iForIndex, so every skip, continue and loop end must keep iForIndex in step with the
 * folder being processed. All UI work is queued onto the main thread with BeginInvokeOnMainThread,
 * while StopFlag and the message caps applied when ConstantsDll.strProdTypeG equals
 * ConstantsDll.TWOFIVE end the loops early. The run ends by queuing MainThreadCompleteProc and
 * re-enabling the start button; if an exception escapes, it logs the error and only re-enables the
 * button.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Runs on the BackgroundWorker's thread, so it never touches AppKit controls directly.
        /// Each UI change is posted with BeginInvokeOnMainThread, which returns at once, so the
        /// display can lag slightly behind the counters it shows.
        /// </summary>
        private void bkThreadTab4Next_DoWorkSZTO(object sender, System.ComponentModel.DoWorkEventArgs eArgs)
        {
            Int32 iTabIndex = 10;
            string strLogPath = System.IO.Path.GetTempPath();

            // The product details start empty and the architecture flag starts false, so if the
            // probe below throws, the log report still receives an empty version and false.
            string strProdVersion = string.Empty;
            string strProdName = string.Empty;
            string strProdLic = string.Empty;
            string strProdEdd = string.Empty;
            bool blIsCompatibleArchitecture = false;
            // The empty catch swallows any failure of either probe. A throw from
            // IsAppleSiliconHardware also skips GetMcInfoSw, leaving all four product strings
            // empty.
            try
            {
                blIsCompatibleArchitecture = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref strProdVersion, ref strProdName, ref strProdLic, ref strProdEdd);
            }
            catch { }
            // A failing log report is only recorded as VC.BSZTO.001, and the export still goes
            // ahead.
            try
            {
                BeginSavingLogReport(strProdVersion, blIsCompatibleArchitecture);
            }
            catch (Exception ex)
            {
                // Every catch in this method builds its message the same way: it formats the
                // exception with ConstantsDll.TWELVE and appends a distinct tag from VC.BSZTO.001
                // to VC.BSZTO.024. Each error-log line therefore points back to exactly one catch
                // site.
                string strException = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.001");
            }
            try
            {
                // The run header in the log is the export type text from GetExportTypeString
                // followed by ConstantsDll.FOUR. It is written before ThreadInitializaion and
                // before the state resets below.
                string strExportType = Constants.class1Obj.GetExportTypeString(iExportType);
                LogDll.WriteLog(ConstantsDll.THREE + strExportType);
                LogDll.WriteLog(ConstantsDll.FOUR);
                ThreadInitializaion();

                // These ConstantsDll statics outlive a single run, so the progress index,
                // last-upload marker and upload list are reset before any folder is touched.
                // Without this, a second run would start from the previous run's values.
                ConstantsDll.iFileIndexForProgress = 0;
                ConstantsDll.iLastUpload = 0;
                ConstantsDll.lUploadFiles.Clear();
                // The timestamp uses hyphens and an underscore rather than colons and spaces,
                // giving day, abbreviated month and year, then hour-minute-second. It names the
                // root output folder and is also stored as RootPathForDropBox.
                string strRootDate = System.DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
                ConstantsDll.strDestRoot = strDestFilePathTab3;
                string parentFol = string.Empty;
                // A timestamped root folder is created, and DFP replaced, only when bDF is false;
                // with bDF set, DFP keeps whatever value it already had. Export type 16 and types
                // 17 and 23 run identical setup, each building DFP as PRODUCTROOTDIR + NINE +
                // timestamp and passing it to CreateFolderOut.
                if (!bDF)
                {
                    if (iExportType == 17 || iExportType == 23)
                    {
                        string strUserMailBoxName = strRootDate;
                        DFP =  ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strUserMailBoxName;
                        parentFol = Constants.class1Obj.CreateFolderOut(DFP);
                    }
                    if (iExportType == 16)
                    {
                        string strUserMailBoxName = strRootDate;
                        DFP =  ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strUserMailBoxName;
                        parentFol = Constants.class1Obj.CreateFolderOut(DFP);
                    }
                }

                // Per-run counters start at zero. iForIndex in particular is the index shared by
                // inputListFin, inputListFinFID and every per-folder count list, and it is
                // advanced by hand inside the loop.
                iForIndex = 0;
                IntermediateProgress = 0;
                iCurMsgFilesCount = 0;
                iFileCountForDispaly = 0;
                iCurThreadCount = 0;
                // The button is disabled asynchronously on the main thread and the worker does not
                // wait for it, so folder processing may already have begun when the button greys
                // out.
                this.BeginInvokeOnMainThread(() =>
                {
                    DisableStartBackupButton();
                });
                string MasterPath = DFP;
                // DFP and the timestamp are copied into ConstantsDll for use outside this method;
                // with bDF set, this is the older DFP value.
                ConstantsDll.PathForDropBox = DFP;
                ConstantsDll.RootPathForDropBox = strRootDate;
                // The address and body lists are emptied once before the first folder. This keeps
                // an earlier run's entries out of the first folder even when iSingleCsv is 1 and
                // the per-folder clearing below is skipped.
                Constants.class1Obj.FromListF.Clear();
                Constants.class1Obj.ToListF.Clear();
                Constants.class1Obj.CcListF.Clear();
                Constants.class1Obj.BccListF.Clear();
                Constants.class1Obj.BodyList.Clear();
                Constants.class1Obj.BodyListF.Clear();
                // Only export type 12 gets a PDF converter, created once per run before the folder
                // loop rather than once per folder.
                if (iExportType == 12)
                {
                    Constants.class1Obj.CreatePdfConverter();
                }

                // Each iteration must leave iForIndex one higher than it found it; both the
                // empty-folder skip and the normal end of the loop body increment it. The two
                // breaks leave iForIndex at the folder where work stopped.
                foreach (var FolName in Constants.class1Obj.inputListFin)
                {
                    // blIsDfs marks folders whose lowercased name ends with ConstantsDll.DF (last
                    // five characters) or ConstantsDll.DFS (last six). Uploads from such folders
                    // go through CreateMessageMSGraphInDraft instead of CreateMessageMSGraph. The
                    // length guards keep Substring from throwing: a four-character name skips both
                    // tests, and a five-character name can match only the five-character suffix.
                    bool blIsDfs = false;
                    if (FolName.Length >= 5)
                    {
                        if (FolName.Substring(FolName.Length - 5).ToLower() == ConstantsDll.DF)
                        {
                            blIsDfs = true;
                        }
                        else if (FolName.Length >= 6 && FolName.Substring(FolName.Length - 6).ToLower() == ConstantsDll.DFS)
                        {
                            blIsDfs = true;
                        }
                    }
                    // When iSingleCsv is 1, the From, To, Cc, Bcc and BodyListF lists carry over
                    // from folder to folder; otherwise they restart for each folder. BodyList and
                    // BodyListSource are cleared for every folder either way.
                    if (iSingleCsv != 1)
                    {
                        Constants.class1Obj.FromListF.Clear();
                        Constants.class1Obj.ToListF.Clear();
                        Constants.class1Obj.CcListF.Clear();
                        Constants.class1Obj.BccListF.Clear();
                        Constants.class1Obj.BodyListF.Clear();
                    }
                    Constants.class1Obj.BodyList.Clear();
                    Constants.class1Obj.BodyListSource.Clear();
                    AdminSingleCsvBeginFolder(iForIndex);
                    // The first character of each entry is dropped before use, so an entry such as
                    // "/Inbox" becomes "Inbox". An empty entry makes Remove throw, which ends the
                    // run through the outer catch.
                    string FolderName = FolName.Remove(0, 1);
                    string fileExtenType = string.Empty;
                    string strConFile = string.Empty;
                    ConstantsDll.iFileIndexForProgress = 0;
                    string t1 = selectedSource + ConstantsDll.TWOFOUR + Tab1SourceEmail + ConstantsDll.TWOFOUR + FolderName;

                    // A stop requested during the previous folder ends the folder loop here,
                    // before any state for this folder is written.
                    if (StopFlag)
                    {
                        break;
                    }
                    try
                    {
                        // When strProdTypeG equals TWOFIVE, a folder entry that already shows 25
                        // converted messages ends the whole folder loop. The index may not exist
                        // yet in ConvertedEMailsPerFolderCountList, because this folder's entry is
                        // inserted further down; the empty catch treats that out-of-range read as
                        // the cap not being reached.
                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                        {
                            break;
                        }
                    }
                    catch { }

                    // Folders whose total count is 0 are skipped unless EmptyFolderFlag is set.
                    // The skip still reserves an export slot, writes the folder's log block and
                    // counts the folder as skipped and displayed. It must advance iForIndex
                    // itself, because the continue bypasses the increment at the end of the loop.
                    if (!EmptyFolderFlag &&  Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
                    {
                        Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                        LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                        // For an empty folder, export types 24, 25 and 27 get a different
                        // explanatory log line from all other types.
                        if (iExportType == 24 || iExportType == 25 || iExportType == 27 )
                        {
                            LogDll.WriteLog(ConstantsDll.ONEONETHREE);
                        }
                        else
                        {
                            LogDll.WriteLog(ConstantsDll.FOURNINE);
                        }
                        LogDll.WriteLog(ConstantsDll.FIFTY);
                        LogDll.WriteLog(ConstantsDll.FIVEONE);
                        LogDll.WriteLog(ConstantsDll.FOUR);
                        iTotFoldersSkippedCount++;
                        iFileCountForDispaly++;
                        iForIndex++;
                        continue;
                    }

                    // Column captions are switched on the main thread before this folder's
                    // messages are read.
                    this.BeginInvokeOnMainThread(() =>
                    {
                        ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
                    });
                    // Per-folder destination for export types 17 and 23. With bDF set, well-known
                    // folder names are mapped by suffix, ignoring case, and the whole path is
                    // replaced by the mapped name: "Work/Old Trash" becomes "Deleted Items" and
                    // "Outbox/Sent Mail" becomes "Sent Items". The tests run in sequence on the
                    // already-mapped name, but none of the four target names matches a later
                    // suffix, so at most one mapping applies.
                    if (iExportType == 17 || iExportType == 23)
                    {
                        string strUserMailBoxName = FolderName;
                        
                        if(bDF)
                        {
                            if (FolderName.ToLower().EndsWith("deleted items") ||
                                FolderName.ToLower().EndsWith("trash"))
                            {
                                FolderName = "Deleted Items";
                            }

                            if (FolderName.ToLower().EndsWith("drafts") ||
                                FolderName.ToLower().EndsWith("draft"))
                            {
                                FolderName = "Drafts";
                            }

                            if (FolderName.ToLower().EndsWith("sent items") ||
                                FolderName.ToLower().EndsWith("sent") ||
                                FolderName.ToLower().EndsWith("sent mail"))
                            {
                                FolderName = "Sent Items";
                            }

                            if (FolderName.ToLower().EndsWith("spam"))
                            {
                                FolderName = "Junk Email";
                            }
                            
                            strUserMailBoxName = FolderName;
                            // Translation is optional and runs only when ChangeLangFlag is set and
                            // selectedLang differs from NINEONE. The name is split on
                            // ConstantsDll.TEN, each segment goes through ReturnLanguageText, and
                            // the segments are rejoined with TEN. A segment whose translation
                            // comes back empty keeps its own text. iSrc starts at 1 only so that
                            // the loop is entered.
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string strSrc = strUserMailBoxName;
                                string strSend = string.Empty;
                                Int32 iSrc = 1;
                                while (iSrc != -1)
                                {
                                    // Trace for "A" + TEN + "B": the first pass finds the
                                    // separator, emits "A" or its translation, and removes "A"
                                    // plus the single character after it. The second pass finds no
                                    // separator, appends TEN and "B", and sets iSrc to -1, which
                                    // ends the loop.
                                    iSrc = strSrc.IndexOf(ConstantsDll.TEN);
                                    if (iSrc != -1)
                                    {
                                        string intFolder = strSrc.Substring(0, iSrc);
                                        String strLangTran = string.Empty;
                                        strLangTran = Constants.class1Obj.ReturnLanguageText(ref intFolder, selectedLang);
                                        if (strLangTran.Length > 0)
                                        {
                                            intFolder = strLangTran;
                                        }
                                        if (strSend.Length == 0)
                                        {
                                            strSend += intFolder;
                                        }
                                        else
                                        {
                                            strSend = strSend + ConstantsDll.TEN + intFolder;
                                        }
                                        strSrc = strSrc.Remove(0, iSrc + 1);
                                    }
                                    else
                                    {
                                        string intFolder = strSrc;
                                        String strLangTran = string.Empty;
                                        strLangTran = Constants.class1Obj.ReturnLanguageText(ref intFolder, selectedLang);
                                        if (strLangTran.Length > 0)
                                        {
                                            intFolder = strLangTran;
                                        }
                                        if (strSend.Length == 0)
                                        {
                                            strSend += intFolder;
                                        }
                                        else
                                        {
                                            strSend = strSend + ConstantsDll.TEN + intFolder;
                                        }
                                    }
                                }
                                // The rebuilt path replaces the name only if something was built,
                                // so an empty result leaves the mapped name in place.
                                if (strSend.Length > 0)
                                {
                                    strUserMailBoxName = strSend;
                                }
                            }
                        }
                        else
                        {
                            // Without bDF, the folder is created under the run's root folder, for
                            // example DFP + "/Inbox", keeping the source folder's own name.
                            strUserMailBoxName = DFP + "/" + FolderName;
                        }

                        // CreateDefaultFolderOut is used for mapped names and CreateFolderOut for
                        // paths under DFP. The returned parentFol is the parent passed to every
                        // upload in this folder. If creation throws, the error is logged as
                        // VC.BSZTO.002, IMAPDestPath is left unchanged and parentFol keeps its
                        // earlier value.
                        try
                        {
                            if(bDF)
                            {
                                parentFol = Constants.class1Obj.CreateDefaultFolderOut(strUserMailBoxName);
                            }
                            else
                            {
                                parentFol = Constants.class1Obj.CreateFolderOut(strUserMailBoxName);
                            }

                            IMAPDestPath = strUserMailBoxName;
                        }
                        catch (Exception ex)
                        {
                            string strException = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.002");
                        }
                    }

                    // Export type 16 repeats the same mapping, translation and folder creation as
                    // types 17 and 23, but logs creation failures as VC.BSZTO.003.
                    if (iExportType == 16)
                    {
                        string strUserMailBoxName = FolderName;

                        if(bDF)
                        {
                            if (FolderName.ToLower().EndsWith("deleted items") ||
                                FolderName.ToLower().EndsWith("trash"))
                            {
                                FolderName = "Deleted Items";
                            }

                            if (FolderName.ToLower().EndsWith("drafts") ||
                                FolderName.ToLower().EndsWith("draft"))
                            {
                                FolderName = "Drafts";
                            }

                            if (FolderName.ToLower().EndsWith("sent items") ||
                                FolderName.ToLower().EndsWith("sent") ||
                                FolderName.ToLower().EndsWith("sent mail"))
                            {
                                FolderName = "Sent Items";
                            }

                            if (FolderName.ToLower().EndsWith("spam"))
                            {
                                FolderName = "Junk Email";
                            }
                            
                            strUserMailBoxName = FolderName;
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string strSrc = strUserMailBoxName;
                                string strSend = string.Empty;
                                Int32 iSrc = 1;

                                while (iSrc != -1)
                                {
                                    iSrc = strSrc.IndexOf(ConstantsDll.TEN);
                                    if (iSrc != -1)
                                    {
                                        string intFolder = strSrc.Substring(0, iSrc);
                                        String strLangTran = string.Empty;
                                        strLangTran = Constants.class1Obj.ReturnLanguageText(ref intFolder, selectedLang);
                                        if (strLangTran.Length > 0)
                                        {
                                            intFolder = strLangTran;
                                        }
                                        if (strSend.Length == 0)
                                        {
                                            strSend += intFolder;
                                        }
                                        else
                                        {
                                            strSend = strSend + ConstantsDll.TEN + intFolder;
                                        }
                                        strSrc = strSrc.Remove(0, iSrc + 1);
                                    }
                                    else
                                    {
                                        string intFolder = strSrc;
                                        String strLangTran = string.Empty;
                                        strLangTran = Constants.class1Obj.ReturnLanguageText(ref intFolder, selectedLang);
                                        if (strLangTran.Length > 0)
                                        {
                                            intFolder = strLangTran;
                                        }
                                        if (strSend.Length == 0)
                                        {
                                            strSend += intFolder;
                                        }
                                        else
                                        {
                                            strSend = strSend + ConstantsDll.TEN + intFolder;
                                        }
                                    }
                                }
                                if (strSend.Length > 0)
                                {
                                    strUserMailBoxName = strSend;
                                }
                            }
                        }
                        else
                        {
                            strUserMailBoxName = DFP + "/" + FolderName;
                        }

                        try
                        {
                            if(bDF)
                            {
                                parentFol = Constants.class1Obj.CreateDefaultFolderOut(strUserMailBoxName);
                            }
                            else
                            {
                                parentFol = Constants.class1Obj.CreateFolderOut(strUserMailBoxName);
                            }

                            IMAPDestPath = strUserMailBoxName;
                        }
                        catch (Exception ex)
                        {
                            string strException = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.003");
                        }
                    }

                    // The folder now counts toward the displayed total, and the per-folder
                    // converted counter restarts at zero.
                    iFileCountForDispaly++;
                    iCurConvertedEMailsPerFolder = 0;
                    try
                    {
                        // Zero entries are inserted at iForIndex so the per-folder lists line up
                        // with inputListFin; inserting at an index equal to a list's Count
                        // appends. An index beyond Count throws, and the empty catch ignores it.
                        // The status entry starts as ConstantsDll.FOURTWO until the folder
                        // finishes.
                        Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
                        Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
                        Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
                        Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");
                        Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
                    }
                    catch (Exception)
                    { }

                    try
                    {
                        this.BeginInvokeOnMainThread(() =>
                        {
                            UpdateExportStatus();
                        });
                    }
                    catch (Exception ex)
                    {
                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.004");
                    }
                    // Per-folder paging state: ConstantsDll.start begins at 1 and moves forward by
                    // each page's record count, and ms counts every record across all pages for
                    // the progress bar. iFlag1 feeds the folder's final status.
                    iTotalMessages = 0;
                    num = 0;
                    Int32 iFailedMessagesCount = 0;
                    iFlag1 = 0;
                    ConstantsDll.start = 1;
                    Int32 ms = 0;

                    // One pass per page of the listing. If pagesize were 200 and a folder held 450
                    // messages, pages of 200, 200 and 50 records would move start from 1 to 201,
                    // 401 and 451, and the short 50-record page would end the loop. A folder whose
                    // count is an exact multiple of pagesize needs one further listing call, which
                    // ends the loop once it returns fewer than pagesize records.
                    while (true)
                    {
                        // StopFlag and the record cap are checked again at the top of each page,
                        // so a stop ends paging without another listing call.
                        if (StopFlag)
                        {
                            break;
                        }
                        try
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                            {
                                break;
                            }
                        }
                        catch { }
                        // The async listing call runs on the thread pool and is waited for
                        // synchronously, blocking this worker thread until the JSON text arrives.
                        // A null or empty result is logged as VC.BSZTO.005 and ends paging for
                        // this folder only; the folder still gets its status and summary.
                        var sclist = Task.Run(() => Constants.class1Obj.ListMessagesDAsync(ConstantsDll.acId, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
                        if (string.IsNullOrEmpty(sclist))
                        {
                            LogDll.WriteErrorLog("sclist is empty VC.BSZTO.005");
                            break;
                        }
                        // The listing must be a JSON object with a "data" array whose items carry
                        // "messageId". Malformed JSON, a missing "data" or a missing "messageId"
                        // throws outside any inner catch and ends the whole run through the outer
                        // catch. The using declaration disposes the parsed document at the end of
                        // each page pass.
                        using var sdoc = System.Text.Json.JsonDocument.Parse(sclist);
                        var data = sdoc.RootElement;
                        data = data.GetProperty("data");
                        var records = data.EnumerateArray();
                        Int32 iCurMessageCount = 0;
                        foreach (var record in records)
                        {
                            // Each record's read flag defaults to "0", and only a "status" value
                            // of exactly "1" later marks the uploaded message as read. A missing
                            // or non-string status is ignored by the empty catch.
                            string strIsRead = "0";
                            if (StopFlag)
                            {
                                break;
                            }
                            try
                            {
                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                                {
                                    break;
                                }
                            }
                            catch { }
                            // Both counters move before any download, so failed and filtered
                            // records still count. iCurMessageCount decides paging for this page,
                            // and ms drives the folder's progress calculation.
                            iCurMessageCount++;
                            ms++;
                            data = record.GetProperty("messageId");
                            string mId = data.GetString();
                            try
                            {
                                data = record.GetProperty("status");
                                strIsRead = data.GetString();
                            }
                            catch { }
                            string strOriginalData = string.Empty;
                            Aspose.Email.MailMessage mailMessage = new Aspose.Email.MailMessage();
                            try
                            {
                                // A download that throws or returns null adds one to both the
                                // run's and the folder's failure counts, refreshes the status view
                                // and moves to the next record without calling SaveMessage.
                                strOriginalData = Task.Run(() => Constants.class1Obj.DownloadOriginalMessageAsync(ConstantsDll.acId, mId)).GetAwaiter().GetResult();
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.006");
                                iTotFailedEmailsCount++;
                                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                continue;
                            }
                            if (strOriginalData == null)
                            {
                                iTotFailedEmailsCount++;
                                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                continue;
                            }
                            // The downloaded text is re-encoded as UTF-8 and wrapped in a stream
                            // for the parsers; the same byte array is later handed to MailBee.
                            byte[] array = System.Text.Encoding.UTF8.GetBytes(strOriginalData);
                            if (array == null)
                            {
                                iTotFailedEmailsCount++;
                                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                continue;
                            }
                            MemoryStream MailStram = new MemoryStream(array);
                            if (MailStram == null)
                            {
                                iTotFailedEmailsCount++;
                                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                continue;
                            }

                            try
                            {
                                // The Aspose MailMessage parse is required: if it throws, the
                                // record is counted as a failure (VC.BSZTO.007) and nothing more
                                // is attempted for it.
                                mailMessage = Aspose.Email.MailMessage.Load(MailStram);
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.007");
                                iTotFailedEmailsCount++;
                                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                continue;
                            }

                            Aspose.Email.Mapi.MapiMessage mapiMessage = new Aspose.Email.Mapi.MapiMessage();

                            try
                            {
                                // A MAPI form is needed next. The code first tries loading it
                                // straight from the stream and, if that throws, builds it from the
                                // parsed MailMessage with default MapiConversionOptions. Only when
                                // both fail is the record counted as failed, its MailMessage saved
                                // through SaveMessage and its subject recorded.
                                mapiMessage = Aspose.Email.Mapi.MapiMessage.Load(MailStram);
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.008");
                                try
                                {
                                    Aspose.Email.Mapi.MapiConversionOptions conversionOptions = new Aspose.Email.Mapi.MapiConversionOptions();
                                    mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage, conversionOptions);
                                }
                                catch (Exception ex1)
                                {
                                    string strException1 = string.Format(ConstantsDll.TWELVE, ex1);
                                    LogDll.WriteErrorLog(" " + strException1 + " in VC.BSZTO.009");
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    this.BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    try
                                    {
                                        SaveMessage(mailMessage);
                                        // Failed subjects for a folder are kept in one string
                                        // joined by PRODUCTROOTDIR. A first failure "A" is stored
                                        // as "A"; a second failure "B" makes it "A" +
                                        // PRODUCTROOTDIR + "B". If SaveMessage throws, the empty
                                        // catch also skips recording the subject.
                                        if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                        }
                                        else
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                        }
                                    }
                                    catch { }
                                    continue;
                                }

                            }

                            // The MailBee parse of the raw bytes is optional: a failure is logged
                            // as VC.BSZTO.010 and the record carries on with the Aspose objects.
                            MailBee.Mime.MailMessage mailMessageMailBee = new MailBee.Mime.MailMessage();

                            try
                            {
                                mailMessageMailBee.LoadMessage(array);
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.010");
                            }

                            try
                            {
                                if (StopFlag)
                                {
                                    break;
                                }

                                // The early-exit cap depends on the export type, and both caps
                                // apply only when strProdTypeG equals TWOFIVE. For types 24, 25
                                // and 27 the cap is 20 on the run's iTotAttDeletedCount; for all
                                // other types it is 25 converted messages in the current folder.
                                // These breaks leave only the record loop.
                                if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                                {
                                    if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    catch { }
                                }

                                // iTempForIndex holds the same value as iForIndex, which does not
                                // change while a folder's records are processed, so the counters
                                // below may use either one.
                                Int32 iTempForIndex = iForIndex;
                                // A null MAPI message is handled like a parse failure: it is
                                // counted, saved through SaveMessage and its subject recorded.
                                if (mapiMessage == null)
                                {
                                    iTotFailedEmailsCount++;
                                    try
                                    {
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateExportStatus();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.011");
                                    }
                                    try
                                    {
                                        SaveMessage(mailMessage);
                                        if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                        }
                                        else
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                        }
                                    }
                                    catch { }
                                    continue;
                                }
                                MemoryStream MailStram1 = new MemoryStream();
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateExportStatus();
                                });
                                // Filtering applies only when T3C1 is set. The date tested is the
                                // delivery time, or the client submit time when
                                // ConstantsDll.iDateType is 2, and CheckMessageSave combines it
                                // with the other filter settings. If the check throws, the flag
                                // stays true and the message is exported anyway. A message
                                // rejected by the filter is counted neither as converted nor as
                                // failed; only the progress update runs for it.
                                bool blCheckMessageSaveFlag = true;
                                if (T3C1 == true)
                                {
                                    try
                                    {
                                        DateTime dtCurMessageTime = mapiMessage.DeliveryTime;
                                        if(ConstantsDll.iDateType == 2)
                                        {
                                            dtCurMessageTime = mapiMessage.ClientSubmitTime;
                                        }
                                        blCheckMessageSaveFlag = Constants.class1Obj.CheckMessageSave(dtCurMessageTime, mailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
                                    }
                                    catch
                                    { }
                                }
                                if (blCheckMessageSaveFlag == true)
                                {
                                    try
                                    {
                                        // UTF-8 is set as the body encoding on every message that
                                        // passes the filter, before any stripping or upload.
                                        mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                                        // When T3C2 and T3C22 are both set, the text and HTML
                                        // bodies, attachments and linked resources are removed
                                        // before upload. Each removal has its own catch, so a
                                        // failure while clearing attachments still lets linked
                                        // resources be cleared.
                                        if (T3C2 == true && T3C22 == true)
                                        {
                                            mailMessage.Body = "";
                                            mailMessage.HtmlBody = "";

                                            try
                                            {
                                                if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
                                                {
                                                    mailMessage.Attachments.Clear();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.012");
                                            }
                                            try
                                            {
                                                if (mailMessage.LinkedResources != null && mailMessage.LinkedResources.Count > 0)
                                                {
                                                    mailMessage.LinkedResources.Clear();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.013");
                                            }
                                        }

                                        // Upload path for export type 16. IsMessageNearlyEmpty
                                        // must return true for the message to be uploaded; false
                                        // sends it straight to the failure path (counted, saved,
                                        // subject recorded) without any Graph call.
                                        if (iExportType == 16)
                                        {
                                            try
                                            {
                                                bool iCreateFoldFlag = false;
                                                iCreateFoldFlag = Constants.class1Obj.IsMessageNearlyEmpty(mailMessage);
                                                if (iCreateFoldFlag == false)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]++;
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    try
                                                    {
                                                        SaveMessage(mailMessage);
                                                    }
                                                    catch { }
                                                    if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                    {
                                                        Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                                    }
                                                    else
                                                    {
                                                        Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                                    }
                                                    continue;
                                                }
                                                Microsoft.Graph.Models.Message message = null;
                                                try
                                                {
                                                    // SkipFile is turned into StopFlag before the
                                                    // upload, so the current message is still uploaded
                                                    // and the loops end at the StopFlag check after the
                                                    // progress update.
                                                    if (SkipFile == true)
                                                    {
                                                        StopFlag = true;
                                                    }
                                                    if (iCreateFoldFlag == true)
                                                    {
                                                        bool blMailRead = false;
                                                        if (strIsRead == "1")
                                                        {
                                                            blMailRead = true;
                                                        }
                                                        // Messages from folders flagged by blIsDfs are
                                                        // created with CreateMessageMSGraphInDraft and all
                                                        // others with CreateMessageMSGraph. Both receive the
                                                        // read flag and parentFol, and both run
                                                        // synchronously on the thread pool.
                                                        if (blIsDfs)
                                                        {
                                                            message = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                        }
                                                        else
                                                        {
                                                            message = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                        }
                                                        // A null result while ConstantsDll.NetNotAvl is set
                                                        // waits in RetryUntilNetworkRestoredAsync. If that
                                                        // returns true and NetNotAvlRes is 2, the run is
                                                        // stopped without a retry; with any other
                                                        // NetNotAvlRes the upload is tried exactly once
                                                        // more. A null result with the network flag clear
                                                        // gets no retry.
                                                        if (message == null)
                                                        {
                                                            if (ConstantsDll.NetNotAvl)
                                                            {
                                                                if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                                {
                                                                    if (NetNotAvlRes == 2)
                                                                    {
                                                                        StopFlag = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (blIsDfs)
                                                                        {
                                                                            message = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }
                                                                        else
                                                                        {
                                                                            message = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Only a non-null Graph message counts as converted,
                                                        // raising both the folder's total and the run's
                                                        // total.
                                                        if (message != null)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex]++;
                                                                iTotConvertedEmailsCount++;
                                                                this.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateExportStatus();
                                                                });
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.014");
                                                            }
                                                        }
                                                    }

                                                    
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.015");
                                                }
                                                // Every way of ending without a message lands here:
                                                // a null return, a stop chosen instead of a retry,
                                                // or an exception logged as VC.BSZTO.015. Each is
                                                // counted as a failure, with the message saved and
                                                // its subject recorded.
                                                if (message == null)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]++;
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    try
                                                    {
                                                        SaveMessage(mailMessage);
                                                        if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                        {
                                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.016");
                                            }
                                        }

                                        // Export types 17 and 23 follow the same steps as type 16,
                                        // using their own result variable and log tags
                                        // VC.BSZTO.017 to VC.BSZTO.019.
                                        if (iExportType == 17 || iExportType == 23)
                                        {
                                            try
                                            {
                                                bool iCreateFoldFlag = false;
                                                iCreateFoldFlag = Constants.class1Obj.IsMessageNearlyEmpty(mailMessage);
                                                if (iCreateFoldFlag == false)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]++;
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    try
                                                    {
                                                        SaveMessage(mailMessage);
                                                    }
                                                    catch { }
                                                    if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                    {
                                                        Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                                    }
                                                    else
                                                    {
                                                        Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                                    }
                                                    continue;
                                                }
                                                Microsoft.Graph.Models.Message message1 = null;
                                                try
                                                {
                                                    if (SkipFile == true)
                                                    {
                                                        StopFlag = true;
                                                    }
                                                    if (iCreateFoldFlag == true)
                                                    {
                                                        bool blMailRead = false;
                                                        if (strIsRead == "1")
                                                        {
                                                            blMailRead = true;
                                                        }
                                                        if (blIsDfs)
                                                        {
                                                            message1 = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                        }
                                                        else
                                                        {
                                                            message1 = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                        }
                                                        if (message1 == null)
                                                        {
                                                            if (ConstantsDll.NetNotAvl)
                                                            {
                                                                if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                                {
                                                                    if (NetNotAvlRes == 2)
                                                                    {
                                                                        StopFlag = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (blIsDfs)
                                                                        {
                                                                            message1 = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }
                                                                        else
                                                                        {
                                                                            message1 = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (message1 != null)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex]++;
                                                                iTotConvertedEmailsCount++;
                                                                this.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateExportStatus();
                                                                });
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.017");
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.018");
                                                }
                                                if (message1 == null)
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]++;
                                                    iTotFailedEmailsCount++;
                                                    this.BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    try
                                                    {
                                                        SaveMessage(mailMessage);
                                                        if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                        {
                                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = mailMessage.Subject;
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + mailMessage.Subject;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.019");
                                            }
                                        }

                                        try
                                        {
                                            // After each message that passed the filter, progress
                                            // is recomputed from the folder index and the folder's
                                            // running record count ms, and the bar is redrawn on
                                            // the main thread.
                                            IntermediateProgress = ComputeIntermediateProgress(iTempForIndex, ms);
                                            this.BeginInvokeOnMainThread(() =>
                                            {
                                                UpdateIntermediateProgressBar();
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            string strException = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.020");
                                        }

                                        // This break, inside the record loop, is where a stop
                                        // raised by SkipFile or by the network retry takes effect
                                        // for the current page.
                                        if(StopFlag)
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.021");
                                    }
                                    iFailedMessagesCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.022");
                            }

                            try
                            {
                                // Every record that reaches this point refreshes the bar,
                                // including filtered ones, so exported messages update it twice.
                                // Records that left earlier through continue or break skip this
                                // step.
                                IntermediateProgress = ComputeIntermediateProgress(iForIndex, ms);
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    UpdateIntermediateProgressBar();
                                });
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.023");
                            }
                        }
                        // After a page, a stop or the cap ends paging. Otherwise start moves past
                        // the records just seen, and a page shorter than pagesize is taken as the
                        // last one. iFlag1 is reset before each further page.
                        if (StopFlag)
                        {
                            break;
                        }
                        try
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                            {
                                break;
                            }
                        }
                        catch { }
                        ConstantsDll.start += iCurMessageCount;
                        if (iCurMessageCount < ConstantsDll.pagesize)
                        {
                            break;
                        }
                        iFlag1 = 0;
                    }
                    // Folder status is ConstantsDll.SEVENEIGHT when stopped, SEVENNINE when iFlag1
                    // is 2, and SEVENFIVE otherwise. A folder cut short by a cap does not set
                    // StopFlag, so it gets SEVENFIVE or SEVENNINE rather than the stopped status.
                    if (StopFlag)
                    {
                        Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT;
                    }
                    else
                    {
                        if (iFlag1 == 2)
                        {
                            Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
                        }
                        else
                        {
                            Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE;
                        }
                    }

                    // Overall progress is ProgressValue times the number of folders reached. If
                    // ProgressValue were 25, finishing the fourth folder (index 3) would set
                    // Progress to 100. Stopped folders still reach this line.
                    this.Progress = ProgressValue * (iForIndex + 1);
                    this.BeginInvokeOnMainThread(() =>
                    {
                        UpdateProgressBar();
                    });
                    // The per-folder log summary lists the folder name, converted and failed
                    // counts, any failed subjects numbered from 1, and the folder's original
                    // total. The split uses the same PRODUCTROOTDIR joiner that built the string,
                    // so "A" + PRODUCTROOTDIR + "B" logs as "1 : A" and "2 : B".
                    LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                    LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
                    LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]);
                    if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length > 0)
                    {
                        string[] strAr = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Split(ConstantsDll.PRODUCTROOTDIR);
                        LogDll.WriteLog("Failed Messages : ");
                        Int32 jSeq = 1;
                        foreach (var strA in strAr)
                        {
                            LogDll.WriteLog(jSeq.ToString() + " : " + strA);
                            jSeq++;
                        }
                        LogDll.WriteLog("\n");
                    }
                    LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex]);
                    LogDll.WriteLog(ConstantsDll.SIX);
                    LogDll.WriteLog(ConstantsDll.FOUR);
                    // Advancing iForIndex here keeps it aligned with the next entry in
                    // inputListFin and in every per-folder list.
                    iCurMsgFilesCount++;
                    iForIndex++;
                }
                // Reached after all folders, a stop or a cap. bMainThreadComplete is set before
                // the completion routine is queued, and the two main-thread calls run in the order
                // they are queued.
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
            catch (Exception ex)
            {
                // An exception escaping the folder loop, for example from JSON parsing or an empty
                // folder entry, is logged as VC.BSZTO.024. The start button is re-enabled, but
                // bMainThreadComplete is not set here and MainThreadCompleteProc is not queued.
                string strException = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + strException + " in VC.BSZTO.024");
                this.BeginInvokeOnMainThread(() =>
                {
                    EnableStartBackupButton();
                });
                return;
            }


        }
    
    }
}

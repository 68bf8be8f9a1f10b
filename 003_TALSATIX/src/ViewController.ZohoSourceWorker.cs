using System;
using System.Collections.Generic;
using System.Threading;
using Aspose.Email;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Mapi;
using Foundation;
using AppKit;
using CoreGraphics;
using System.ComponentModel;
using System.IO;
using Aspose.Email.Clients.Imap;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MailBee.ImapMail;
using System.Text.Json;
using System.Text;
using System.Net.Http;
using System.Reflection;
using NReco.Csv;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {

      /// <summary>
      /// BackgroundWorker body for one export run. It prepares the destination once, then walks
      /// every selected folder in inputListFin. For each folder it pages through the messages from
      /// the source account, converts each message to the chosen export type, and keeps the
      /// per-folder counters and UI status in step. All UI work is queued with
      /// BeginInvokeOnMainThread because this code runs off the main thread.
      /// </summary>
      private void bkThreadTab4Next_DoWorkSZ(object sender, DoWorkEventArgs eArgs)
        {
            //  this code runs in a  Back Ground WOrker thread 

            string strTemp1 = ConstantsDll.TEN;

            // ind is never changed in this method. It selects the MailBee destination calls and
            // makes tempind equal to iForIndex.
            int ind = 1;

            string strTempFolder = Path.GetTempPath();
            string strIsAppSiliconHW = string.Empty;
            string strMCModel = string.Empty;
            string strMCMake = string.Empty;
            string strMCSerialNo = string.Empty;
            string strProcType = string.Empty;
            bool bIsAppleSiliconHW = false;

            try
            {
                // Hardware details are best effort; on failure, empty strings and false are passed
                // on to the report.
                bIsAppleSiliconHW = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref strIsAppSiliconHW, ref strMCModel, ref strMCMake, ref strMCSerialNo);
            }
            catch
            {

            }
            //  save the Log record for Report
            try
            {
                // A failure to start the log report does not stop the export.
                BeginSavingLogReport(strIsAppSiliconHW, bIsAppleSiliconHW);
            }
            catch (Exception ex)
            {
                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.001");
            }

            try
            {
                string strExportTypeString = Constants.class1Obj.GetExportTypeString(iExportType);
                LogDll.WriteLog(ConstantsDll.THREE + strExportTypeString);
                LogDll.WriteLog(ConstantsDll.FOUR);

                ThreadInitializaion();

                ConstantsDll.iFileIndexForProgress = 0; // index for file number under one name

                // Upload state must start clear for each run; if bIsThreadRunning were still true,
                // no batch upload would start.
                ConstantsDll.iLastUpload = 0;
                ConstantsDll.lUploadFiles.Clear();
                iUploadCount = 0;
                bIsThreadRunning = false;

                // One timestamp per run is reused for the PST name, the destination root folders,
                // the TB directory and RootPathForDropBox, so all outputs of a run carry the same
                // stamp. The dd-MMM-yyyy_HH-mm-ss format has one-second resolution.
                string now = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
                PersonalStorage personalStorage = null;
                folderInfo_Write = null;
                Aspose.Email.Storage.Pst.FolderInfo folderInfo = null;

                #region  PST destination creation
                //  destination is a pst file
                ConstantsDll.strDestRoot = strDestFilePathTab3;
                // PST export writes one PST file for the whole run, and each source folder becomes
                // a folder inside it.
                if (iExportType == ConstantsDll.IEXPORTTYPE_MSG)
                {
                    string fNowForPST = now;
                    string strPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNowForPST + ConstantsDll.ELEVEN;
                    int exIndex1 = 1;
                    // If the name is already taken, ConstantsDll.NINE plus a counter is added,
                    // trying 1, 2, 3 and so on until no file exists. The first candidate is base +
                    // NINE + "1" + ELEVEN. This matters because the timestamp only changes once
                    // per second.
                    while (File.Exists(strPath))
                    {
                        strPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNowForPST + ConstantsDll.NINE + exIndex1.ToString() + ConstantsDll.ELEVEN;
                        exIndex1++;
                    }

                    try
                    {
                        int ires1 = Constants.class1Obj.CreatePstFile(ref personalStorage, strPath, ref folderInfo_Write, fNowForPST);
                        // A return of 1 ends the worker immediately. Unlike the exception path
                        // below, no UI callback is queued.
                        if (ires1 == 1)
                        {
                            return;
                        }

                        folderInfo = folderInfo_Write;
                    }
                    catch (Exception ex)
                    {
                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.002");
                        BeginInvokeOnMainThread(() =>
                        {
                            OnExportCompleteInCaseOfError();
                        });
                        return;

                    }
                }
                #endregion

                if (!bDF)
                {
                    #region  Prepare for the Destination folders existing for IMAP export
                    // For IMAP-type destinations without bDF, one timestamped root folder is
                    // created on the server, and every source folder is nested under it.
                    if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OFFICE365 || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_GOOGLEWORKSPACE || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_YAHOOEMAIL || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OUTLOOKCOM || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ICLOUDMAIL)
                    {
                        string fNow1 = now;
                        // The destination root is PRODUCTROOTDIR + NINE + the run timestamp.
                        // CreateIMAPFolderMailBee takes it by ref and may change it.
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNow1;

                        try
                        {
                            // iCloud gets the bare timestamp as its root name, and nothing is
                            // created at this point.
                            if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ICLOUDMAIL)
                            {
                                DFP = fNow1;
                            }
                            else if (ind == 1)
                            {
                                // The run root is created on the destination through MailBee. A
                                // return of 1 leads to one more attempt with ConstantsDll.TWO in
                                // front, and DFP keeps that prefixed name whatever the second call
                                // returns.
                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
                                }
                            }
                            else if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
                            {
                                DFP = ConstantsDll.TWO + DFP;
                                Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
                            }
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.003");
                        }
                    }
                    else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ARUBAEMAIL || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_EARTHLINKEMAIL)
                    {
                        string fNowForMsgBee = now;
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNowForMsgBee;
                        try
                        {
                            if (ind == 1)
                            {
                                if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
                                {
                                    DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + now; ;
                                }
                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
                                }
                            }
                            else
                            {
                                if (imapClientDest.Delimiter == ConstantsDll.THIRTEEN) // see if "/"
                                {
                                    DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + now; ;
                                }
                                if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
                                {
                                    DFP = ConstantsDll.TWO + DFP;
                                    Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.004");
                        }
                    }
                    #endregion
                }
                #region  MBOX destination creation
                MboxrdStorageWriter mboxrdStorageWriter1 = null;
                //  destination is a mbox file
                if (iExportType == ConstantsDll.IEXPORTTYPE_MBOXTB)
                {
                    string fNowForMBOX = now;
                    string tbPath = Constants.class1Obj.FindThunderbirdPath();
                    // When FindThunderbirdPath answers ConstantsDll.TWOTHREE, DFP becomes the base
                    // for the run directory.
                    if (tbPath == ConstantsDll.TWOTHREE) // Destination is not TB
                    {
                        tbPath = DFP;
                    }

                    try
                    {
                        // flag12 = 1 marks that no base path was found. The per-folder TB code
                        // then roots folders at DFP instead of TBPP.
                        if (tbPath.Length > 0)
                        {
                            //  add in the destination path
                            TBPP = tbPath;
                            if (TBPP.Length <= 0)
                            {
                                flag12 = 1;
                            }
                            else
                            {
                                string strTBRoot = TBPP;
                                // TBPP becomes base + TEN + PRODUCTROOTDIR + NINE + timestamp +
                                // FOURTEEN. DFP and the display path follow it, so the per-folder
                                // paths are built under this directory.
                                TBPP = TBPP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNowForMBOX + ConstantsDll.FOURTEEN;
                                strDestFilePathForDisplay = TBPP;
                                DFP = TBPP;
                                try
                                {
                                    Directory.CreateDirectory(TBPP);
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.005");
                                }
                                if (Directory.Exists(TBPP))
                                {
                                    try
                                    {
                                        // The run-level mbox file sits beside the directory, at
                                        // the same path without the FOURTEEN suffix. This matches
                                        // the file-plus-directory pairs built per folder.
                                        string strTBFile = strTBRoot + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + fNowForMBOX;
                                        try
                                        {
                                            mboxrdStorageWriter1 = new MboxrdStorageWriter(new FileStream(strTBFile, FileMode.Create, FileAccess.Write), false);
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.006");
                                            if (mboxrdStorageWriter1 != null)
                                            {
                                                mboxrdStorageWriter1.Dispose();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.007");
                                    }
                                }
                            }
                        }
                        else
                        {
                            flag12 = 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.008");
                    }
                }


                // The shared writer and stream start empty. OpenMboxWriter fills them by ref for
                // each folder, and each folder's writer is then kept in inputListFinMBOXFileInfo.
                mboxrdStorageWriter = null;
                writeStream = null;
                #endregion

                iForIndex = 0;
                IntermediateProgress = 0;
                iCurMsgFilesCount = 0;
                iFileCountForDispaly = 0;
                iCurThreadCount = 0;

                ImapClient emailClient = null;
                Imap objIcl = null;

                // Start stays disabled for the whole run; only the completion or error callbacks
                // queued at the end re-enable it.
                BeginInvokeOnMainThread(() =>
                {
                    DisableStartBackupButton();
                });

                // PathForDropBoxWork keeps DFP as it stands now; each folder's address files are
                // written under it.
                String PathForDropBoxWork = DFP;
                ConstantsDll.PathForDropBox = DFP;
                ConstantsDll.RootPathForDropBox = now;
                // The address lists used for duplicate checks start empty for every run.
                Constants.class1Obj.FromListF.Clear();
                Constants.class1Obj.ToListF.Clear();
                Constants.class1Obj.CcListF.Clear();
                Constants.class1Obj.BccListF.Clear();
                Constants.class1Obj.BodyList.Clear();
                Constants.class1Obj.BodyListF.Clear();

                // The PDF converter is created only for IEXPORTTYPE_G.
                if (iExportType == ConstantsDll.IEXPORTTYPE_G)
                {
                    Constants.class1Obj.CreatePdfConverter();
                }

                #region  process folders seleced for export
                foreach (string strTemp50 in Constants.class1Obj.inputListFin)
                {
                    FailedDate.Clear();
                    FailedSub.Clear();

                    // Unless one CSV is written for the whole run (iSingleCsv == 1), the address
                    // lists used for duplicate checks are cleared per folder, so an address can
                    // appear once in each folder's files. With a single CSV the lists build up
                    // across all folders.
                    if (iSingleCsv != 1)
                    {
                        Constants.class1Obj.FromListF.Clear();
                        Constants.class1Obj.ToListF.Clear();
                        Constants.class1Obj.CcListF.Clear();
                        Constants.class1Obj.BccListF.Clear();
                        Constants.class1Obj.BodyListF.Clear();
                    }
                    // BodyList and BodyListSource are cleared for every folder in both modes.
                    Constants.class1Obj.BodyList.Clear();
                    Constants.class1Obj.BodyListSource.Clear();

                    AdminSingleCsvBeginFolder(iForIndex);

                    // The first character of the inputListFin entry is dropped to get the folder
                    // name. An empty entry throws here and ends the run through the outermost
                    // catch.
                    string strFName = strTemp50.Remove(0, 1);
                    int iTotAttRemovedInFolder = 0;
                    string strPath10 = string.Empty;
                    string strTemp3 = string.Empty;
                    ConstantsDll.iFileIndexForProgress = 0; // reset the index of filename

                    #region Extracting Emails from a folder
                    FailedList.Clear();

                    // ind1 is not changed after this, so every ind1 == 1 test in this folder's
                    // code selects the MailBee client.
                    int ind1 = 1;


                    // A stop before this folder leaves the loop without reserving a slot for it or
                    // logging it.
                    if (StopFlag)
                    {
                        break;

                    }
                    // Folder-level cap check. The empty catch lets a missing per-folder entry for
                    // this index count as under the limit.
                    if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                    {
                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                        {
                            if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                            {
                                if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= ConstantsDll.ATTACHMENTCOUNT25)
                                {
                                    break;
                                }
                            }

                        }
                        catch
                        {
                        }

                    }



                    curFolder = strFName;
                    // Inserted before any skip, so curFolderList[iForIndex] names this folder.
                    // Per-message code reads it through tempind.
                    curFolderList.Insert(iForIndex, strFName);

                    // A folder with no messages is skipped unless EmptyFolderFlag is set. It still
                    // gets a slot through InsertFolderExportSlot and its log block, and both
                    // iFileCountForDispaly and iForIndex advance. iForIndex keeps matching the
                    // folder's position in inputListFin, which the log lines index by.
                    if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
                    {
                        Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                        LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                        if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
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
                    // Column headers are switched per folder; the attachment export types switch
                    // them again below.
                    BeginInvokeOnMainThread(() =>
                    {
                        ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
                    });

                    // OpenOrCreatePstFolderPath moves folderInfo_Write through ref, so it is reset
                    // to the PST root before each folder.
                    folderInfo_Write = folderInfo;

                    #region  PST folder creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MSG)
                    {
                        try
                        {
                            // A non-zero result means the PST folder could not be opened or
                            // created. The folder is skipped with its slot reserved and reason
                            // ConstantsDll.FIVETWOTWO recorded.
                            if (Constants.class1Obj.OpenOrCreatePstFolderPath(strFName, ref folderInfo_Write) != 0)
                            {
                                Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                                SkipFolderSetupFailed(iForIndex, ConstantsDll.FIVETWOTWO);
                                iForIndex++;
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.012");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            SkipFolderSetupFailed(iForIndex, ConstantsDll.FIVETWOTWO);
                            iForIndex++;
                            continue;
                        }
                    }
                    #endregion

                    #region MBOX folder creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MBOX)
                    {

                        string strPath11 = string.Empty;

                        try
                        {
                            Constants.class1Obj.PrepareMboxFilePath(ref strPath11, strFName, DFP);
                            // Each folder gets its own mbox file. A return of 1 skips the folder
                            // with reason FIVETHREETHREE.
                            if (Constants.class1Obj.OpenMboxWriter(ref writeStream, strPath11, ref mboxrdStorageWriter) == 1)
                            {
                                Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                                SkipFolderSetupFailed(iForIndex, ConstantsDll.FIVETHREETHREE);
                                iForIndex++;
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.013");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            SkipFolderSetupFailed(iForIndex, ConstantsDll.FIVETHREETHREE);
                            iForIndex++;
                            continue;
                        }
                    }
                    #endregion

                    #region  CSV folder creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_CSV)
                    {
                        try
                        {
                            // A failure here is only logged; the folder is still processed with
                            // whatever strCsvFileName and strCsvAttDir hold.
                            Constants.class1Obj.PrepareCsvPaths(ref strCsvFileName, ref strCsvAttDir, strFName, DFP);
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.014");
                        }
                    }
                    #endregion

                    #region MBOX for TB destination folder creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MBOXTB)
                    {
                        string tbNPath1 = ConstantsDll.TWOTHREE;
                        bool bTBSkipFolder = false;

                        try
                        {
                            if (flag12 == 1)
                            {
                                tbNPath1 = DFP;
                            }
                            else
                            {
                                tbNPath1 = TBPP;
                            }

                            string tbPath1 = tbNPath1;

                            // Create the folder structure
                            string tbPath2 = string.Empty;
                            string[] subDir = Constants.class1Obj.getSubDirInfo(strFName);

                            if (subDir != null)
                            {
                                // Builds the TB layout one path segment at a time. For segments A
                                // then B under root R, it creates the directory R + TEN + A +
                                // FOURTEEN and the empty file R + TEN + A. It then creates the
                                // directory R + TEN + A + FOURTEEN + TEN + B + FOURTEEN. For the
                                // last segment it opens the mbox file R + TEN + A + FOURTEEN + TEN
                                // + B through OpenThunderbirdMboxWriter.
                                for (int i = 0; i < subDir.Length; i++)
                                {
                                    string direc = subDir[i];

                                    tbPath2 = tbPath1;
                                    tbPath1 = tbPath1 + ConstantsDll.TEN + direc + ConstantsDll.FOURTEEN;
                                    if (!Directory.Exists(tbPath1))
                                    {
                                        Directory.CreateDirectory(tbPath1);
                                    }
                                    if (Directory.Exists(tbPath1))
                                    {
                                        try
                                        {
                                            string abc = tbPath2 + ConstantsDll.TEN + direc;

                                            // A level whose file already exists is left untouched,
                                            // whether it is the last segment or an earlier one.
                                            if (File.Exists(abc) == false)
                                            {
                                                if (i == subDir.Length - 1)
                                                {
                                                    //the file will be created only last folder in the heirarchy, others will be treated as folders not a file by TB
                                                    try
                                                    {
                                                        int ires1 = Constants.class1Obj.OpenThunderbirdMboxWriter(ref writeStreamTB, abc, ref mboxrdStorageWriterTB);
                                                        // A return of 1 means the writer could not be
                                                        // opened. iForIndex and the display count are
                                                        // advanced here, and bTBSkipFolder tells the code
                                                        // after the loop to record the slot and skip the
                                                        // folder.
                                                        if (ires1 == 1)
                                                        {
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
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.017");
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
                                                    // Intermediate levels only need the file to exist,
                                                    // so the stream is closed at once.
                                                    FileStream test1 = File.Create(abc);
                                                    test1.Close();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.018");
                                            iForIndex++;
                                            iFileCountForDispaly++;
                                            bTBSkipFolder = true;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.019");
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
                            iForIndex++;
                            iFileCountForDispaly++;
                            continue;
                        }

                        if (bTBSkipFolder)
                        {
                            // iForIndex was already advanced inside the hierarchy loop, so this
                            // folder's slot is iForIndex - 1.
                            Constants.class1Obj.InsertFolderExportSlot(iForIndex - 1, iExportType);
                            continue;
                        }
                    }
                    #endregion

                    #region Destination folder on IMAP server creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OFFICE365 || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_GOOGLEWORKSPACE || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_YAHOOEMAIL || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OUTLOOKCOM || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ICLOUDMAIL)
                    {
                        string NamespaceName = strFName;

                        if (bDF)
                        {
                            NamespaceName = strFName;

                            // Translation runs only when ChangeLangFlag is on and the selected
                            // language differs from ConstantsDll.NINEONE.
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string strTempFolderForLang = NamespaceName;
                                string strTempFolderForLangRes = String.Empty;
                                int iForIndex12 = 1;
                                // Translates the folder path one segment at a time, splitting on
                                // ConstantsDll.TEN and joining with it again. A segment without a
                                // translation is kept as it is. Example: for segments A, B, C
                                // where only B has a translation B', the result is A + TEN + B' +
                                // TEN + C. The last segment is handled in the else branch, where
                                // IndexOf returned -1, and that value also ends the loop.
                                while (iForIndex12 != -1)
                                {
                                    iForIndex12 = strTempFolderForLang.IndexOf(ConstantsDll.TEN);
                                    if (iForIndex12 != -1)
                                    {
                                        string strTempFolderForLangOne = strTempFolderForLang.Substring(0, iForIndex12);
                                        string strTempFolderForLangOneT = string.Empty;

                                        strTempFolderForLangOneT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangOne, selectedLang);
                                        if (strTempFolderForLangOneT.Length > 0) //if translation is found
                                        {
                                            strTempFolderForLangOne = strTempFolderForLangOneT;
                                        }

                                        if (strTempFolderForLangRes.Length == 0)
                                        {
                                            strTempFolderForLangRes += strTempFolderForLangOne;
                                        }
                                        else
                                        {
                                            strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangOne;
                                        }


                                        strTempFolderForLang = strTempFolderForLang.Remove(0, iForIndex12 + 1);
                                    }
                                    else
                                    {
                                        string strTempFolderForLangSplit = strTempFolderForLang;
                                        string strTempFolderForLangSplitT = string.Empty;
                                        strTempFolderForLangSplitT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangSplit, selectedLang);
                                        if (strTempFolderForLangSplitT.Length > 0) //if translation is found
                                        {
                                            strTempFolderForLangSplit = strTempFolderForLangSplitT;
                                        }

                                        if (strTempFolderForLangRes.Length == 0)
                                        {
                                            strTempFolderForLangRes += strTempFolderForLangSplit;
                                        }
                                        else
                                        {
                                            strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangSplit;
                                        }
                                    }

                                }
                                // An empty result keeps the untranslated name.
                                if (strTempFolderForLangRes.Length > 0)
                                {
                                    NamespaceName = strTempFolderForLangRes;
                                }
                            }

                        }
                        else
                        {
                            // Without bDF every folder nests under the run's root DFP, as DFP +
                            // destination delimiter + folder name. With bDF the source folder name
                            // is used directly.
                            NamespaceName = DFP;
                            string strFldr = strFName;
                            int intRem = -1;
                            // Only a name that begins with ConstantsDll.TWO loses its first six
                            // characters. A match later in the name leaves it unchanged.
                            intRem = strFName.IndexOf(ConstantsDll.TWO);
                            if (intRem != -1)
                            {
                                if (intRem == 0)
                                {
                                    strFldr = strFName.Remove(0, 6);
                                }
                            }

                            if (ind1 == 1)
                            {
                                NamespaceName = NamespaceName + Constants.class1Obj.MailBeeDelimeterDest + strFldr;
                            }
                            else
                            {
                                NamespaceName = NamespaceName + imapClientDest.Delimiter + strFldr;
                            }
                        }

                        try
                        {
                            if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ICLOUDMAIL)
                            {
                                NamespaceName.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
                                // iCloud folder names are capped at 20 characters, and a longer
                                // name is cut to 20. If a folder with that name already exists on
                                // the destination, candidates made of the first 17 characters plus
                                // ConstantsDll.NINE and a counter are tried, from 1 up to ONHUDL -
                                // 1. The first free candidate is created.
                                if (NamespaceName.Length > 20)
                                {
                                    NamespaceName = NamespaceName.Substring(0, 20);
                                    bool flag11 = false;
                                    try
                                    {
                                        if (ind1 == 1)
                                        {
                                            flag11 = ExamineDestFolderMailBee(NamespaceName);
                                        }
                                        else
                                        {
                                            flag11 = ExamineDestFolderImap(NamespaceName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.020");
                                    }
                                    if (flag11) //if this folder exists then create a new one
                                    {
                                        // Only the first free candidate is created. If every
                                        // counter up to ONHUDL - 1 is taken, nothing is created
                                        // and NamespaceName stays at the 20-character cut.
                                        for (int iExIndex1 = 1; iExIndex1 < ConstantsDll.ONHUDL; iExIndex1++)
                                        {
                                            string strExinde = NamespaceName.Substring(0, 17);
                                            // Example: a 25-character name whose 20-character cut
                                            // is taken becomes its first 17 characters + NINE +
                                            // "1". From counter 10 on, the suffix is one character
                                            // longer.
                                            strExinde = strExinde + ConstantsDll.NINE + iExIndex1.ToString();
                                            if (ind1 == 1)
                                            {
                                                flag11 = ExamineDestFolderMailBee(strExinde);
                                            }
                                            else
                                            {
                                                flag11 = ExamineDestFolderImap(strExinde);
                                            }

                                            if (!flag11)
                                            {
                                                if (ind1 == 1)
                                                {
                                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref strExinde, objMailBeeDest, ind);
                                                }
                                                else
                                                {
                                                    Constants.class1Obj.CreateIMAPFolder(ref strExinde, imapClientDest);
                                                }
                                                NamespaceName = strExinde;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ind1 == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }
                                    }
                                }

                            }
                            else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_EARTHLINKEMAIL)
                            {
                                if (bDF)
                                {
                                    string strTempFolderForLang1 = string.Empty;
                                    // For EARTHLINK with bDF, the separators in the source path
                                    // are replaced with the destination delimiter before the
                                    // folder is created.
                                    NamespaceName = strFName;
                                    if (ind1 == 1)
                                    {
                                        NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                    }
                                    else
                                    {
                                        NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
                                    }

                                    // The converted name is copied before CreateIMAPFolderMailBee
                                    // can rewrite NamespaceName through ref. The retry with the
                                    // ConstantsDll.TWO prefix is built from this copy.
                                    string oneNamespaceN = NamespaceName;

                                    if (ind1 == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                    }

                                    bool flag11 = false;
                                    try
                                    {
                                        if (ind1 == 1)
                                        {
                                            flag11 = ExamineDestFolderMailBee(NamespaceName);
                                        }
                                        else
                                        {
                                            flag11 = ExamineDestFolderImap(NamespaceName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.021");
                                    }

                                    if (!flag11)
                                    {
                                        // If the folder cannot be examined after creation, it is
                                        // created under the PrefixImapNamespace form. If that
                                        // returns 1, ConstantsDll.TWO in front of the unprefixed
                                        // name is tried once.
                                        NamespaceName = PrefixImapNamespace(NamespaceName);

                                        if (ind1 == 1)
                                        {
                                            if (Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind) == 1)
                                            {
                                                // The retry is built from the name as it stood
                                                // before the failed call, not from the prefixed
                                                // form.
                                                NamespaceName = ConstantsDll.TWO + oneNamespaceN;
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                            }
                                        }
                                        else
                                        {
                                            if (Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest) == 1)
                                            {
                                                NamespaceName = ConstantsDll.TWO + oneNamespaceN;
                                                Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // Without bDF the whole nested name is created. A return of 1
                                    // adds ConstantsDll.TWO in front of the full name for one more
                                    // attempt.
                                    if (ind1 == 1)
                                    {
                                        NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                        if (Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind) == 1)
                                        {
                                            NamespaceName = ConstantsDll.TWO + NamespaceName;
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }

                                    }
                                    else
                                    {
                                        if (Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest) == 1)
                                        {
                                            NamespaceName = ConstantsDll.TWO + NamespaceName;
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }
                                    }
                                }
                            }
                            else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_GOOGLEWORKSPACE)
                            {
                                if (bDF)
                                {

                                    int iresgmail1 = 0;
                                    // Names containing ConstantsDll.BACKL are not mapped and go
                                    // straight to creation.
                                    if (NamespaceName.IndexOf(ConstantsDll.BACKL) == -1)
                                    {
                                        // Top-level names (those without ConstantsDll.BACKL) are
                                        // mapped onto fixed destination names in this order, and
                                        // the first match wins. The order is: an exact INBOX, then
                                        // names containing FIFTYSIXONE, DF, FIFTYFIVETWO, STSPAM,
                                        // FIFTYSIX, ZNINEJUNK and STFOURZNINEBULK. The name is
                                        // lower-cased before each search. The length guards only
                                        // keep short names from being tested. A mapped name is not
                                        // created; iresgmail1 = 1 skips the creation step.
                                        if (NamespaceName == ConstantsDll.INBOX)
                                        {
                                            NamespaceName = ConstantsDll.GMAILINBOX;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIXONE) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSENT;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.DF) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILDRAFTS;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYFIVETWO) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILTRASH;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STSPAM) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIX) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILTRASH;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.ZNINEJUNK) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STFOURZNINEBULK) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        // This test is separate from the chain above and compares
                                        // the exact name after any mapping.
                                        if (NamespaceName == ConstantsDll.IMPORTANT1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILIMPORTANT;
                                            iresgmail1 = 1;
                                        }

                                    }
                                    // An unmapped name is created and then checked with an examine
                                    // call. If the folder still cannot be examined, it is created
                                    // again under PrefixGmailNamespace's form of the name. An
                                    // examine that throws leaves flag11 false and also leads to
                                    // the prefixed attempt.
                                    if (iresgmail1 == 0)
                                    {
                                        if (ind1 == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }

                                        bool flag11 = false;
                                        try
                                        {
                                            if (ind1 == 1)
                                            {
                                                flag11 = ExamineDestFolderMailBee(NamespaceName);
                                            }
                                            else
                                            {
                                                flag11 = ExamineDestFolderImap(NamespaceName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.022");
                                        }

                                        if (!flag11)
                                        {
                                            NamespaceName = PrefixGmailNamespace(NamespaceName);

                                            if (ind1 == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (ind1 == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                    }
                                }
                            }
                            else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_YAHOOEMAIL)
                            {
                                if (bDF)
                                {
                                    // Uses the same mapping table, GMAIL destination names and
                                    // fallback as the Google Workspace branch.
                                    int iresgmail1 = 0;
                                    if (NamespaceName.IndexOf(ConstantsDll.BACKL) == -1)
                                    {
                                        if (NamespaceName == ConstantsDll.INBOX)
                                        {
                                            NamespaceName = ConstantsDll.GMAILINBOX;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIXONE) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSENT;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.DF) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILDRAFTS;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYFIVETWO) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILTRASH;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STSPAM) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIX) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILTRASH;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.ZNINEJUNK) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STFOURZNINEBULK) != -1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILSPAM;
                                            iresgmail1 = 1;
                                        }
                                        if (NamespaceName == ConstantsDll.IMPORTANT1)
                                        {
                                            NamespaceName = ConstantsDll.GMAILIMPORTANT;
                                            iresgmail1 = 1;
                                        }

                                    }
                                    if (iresgmail1 == 0)
                                    {
                                        if (ind1 == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }

                                        bool flag11 = false;
                                        try
                                        {
                                            if (ind1 == 1)
                                            {
                                                flag11 = ExamineDestFolderMailBee(NamespaceName);
                                            }
                                            else
                                            {
                                                flag11 = ExamineDestFolderImap(NamespaceName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.023");
                                        }

                                        if (!flag11)
                                        {
                                            NamespaceName = PrefixGmailNamespace(NamespaceName);

                                            if (ind1 == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (ind1 == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                    }
                                }
                            }
                            else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OUTLOOKCOM)
                            {
                                if (bDF)
                                {
                                    int iresgmail1 = 0;
                                    if (NamespaceName.IndexOf(ConstantsDll.BACKL) == -1)
                                    {
                                        if (NamespaceName == ConstantsDll.INBOX)
                                        {
                                            NamespaceName = GetDestSpecialFolder(1, NamespaceName);
                                            // GetDestSpecialFolder may answer ConstantsDll.INF for
                                            // the inbox. That answer is replaced by the plain
                                            // INBOX name.
                                            if (NamespaceName == ConstantsDll.INF)
                                            {
                                                NamespaceName = ConstantsDll.INBOX;
                                            }
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIXONE) != -1)
                                        {
                                            // The codes passed to GetDestSpecialFolder group the
                                            // names as follows: FIFTYSIXONE uses 3, DF uses 2,
                                            // HUGENINETWOTHREE uses 6, and STSPAM, ZNINEJUNK and
                                            // STFOURZNINEBULK use 5. FIFTYSIX and FIFTYFIVETWO
                                            // share 4.
                                            NamespaceName = GetDestSpecialFolder(3, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.DF) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(2, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.HUGENINETWOTHREE) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(6, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STSPAM) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIX) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(4, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYFIVETWO) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(4, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.ZNINEJUNK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STFOURZNINEBULK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }

                                    }
                                    if (iresgmail1 == 0)
                                    {
                                        if (ind1 == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }

                                        bool flag11 = false;
                                        try
                                        {
                                            if (ind1 == 1)
                                            {
                                                flag11 = ExamineDestFolderMailBee(NamespaceName);
                                            }
                                            else
                                            {
                                                flag11 = ExamineDestFolderImap(NamespaceName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.025");
                                        }

                                        if (!flag11)
                                        {
                                            // If the folder cannot be examined after creation, it
                                            // is created once more under the PrefixImapNamespace
                                            // form, with no further fallback.
                                            NamespaceName = PrefixImapNamespace(NamespaceName);

                                            if (ind1 == 1)
                                            {
                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                            }
                                            else
                                            {
                                                Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    if (ind1 == 1)
                                    {
                                        Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                    }
                                    else
                                    {
                                        Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                    }
                                }
                            }

                            // IMAPDestPath is the target of every upload in this folder. It is set
                            // only when the whole block above completes; if the block throws, the
                            // value from the previous folder remains.
                            IMAPDestPath = NamespaceName;
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.026");
                        }

                    }//end if IMAP
                    #endregion

                    #region Destination folder on MAILBEE IMAP server creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MONGODB)
                    {
                        string NamespaceName = strFName;

                        string strDelim = String.Empty;

                        if (bDF)
                        {
                            NamespaceName = strFName;
                            if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                            {
                                string strTempFolderForLang = NamespaceName;
                                string strTempFolderForLangRes = String.Empty;
                                int iForIndex12 = 1;
                                while (iForIndex12 != -1)
                                {
                                    iForIndex12 = strTempFolderForLang.IndexOf(ConstantsDll.TEN);
                                    if (iForIndex12 != -1)
                                    {
                                        string strTempFolderForLangOne = strTempFolderForLang.Substring(0, iForIndex12);
                                        string strTempFolderForLangOneT = string.Empty;

                                        strTempFolderForLangOneT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangOne, selectedLang);
                                        if (strTempFolderForLangOneT.Length > 0) //if translation is found
                                        {
                                            strTempFolderForLangOne = strTempFolderForLangOneT;
                                        }

                                        if (strTempFolderForLangRes.Length == 0)
                                        {
                                            strTempFolderForLangRes += strTempFolderForLangOne;
                                        }
                                        else
                                        {
                                            strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangOne;
                                        }


                                        strTempFolderForLang = strTempFolderForLang.Remove(0, iForIndex12 + 1);
                                    }
                                    else
                                    {
                                        string strTempFolderForLangSplit = strTempFolderForLang;
                                        string strTempFolderForLangSplitT = string.Empty;
                                        strTempFolderForLangSplitT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangSplit, selectedLang);
                                        if (strTempFolderForLangSplitT.Length > 0) //if translation is found
                                        {
                                            strTempFolderForLangSplit = strTempFolderForLangSplitT;
                                        }

                                        if (strTempFolderForLangRes.Length == 0)
                                        {
                                            strTempFolderForLangRes += strTempFolderForLangSplit;
                                        }
                                        else
                                        {
                                            strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangSplit;
                                        }
                                    }

                                }
                                if (strTempFolderForLangRes.Length > 0)
                                {
                                    NamespaceName = strTempFolderForLangRes;
                                }
                            }
                            if (ind1 == 1)
                            {
                                NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                strDelim = Constants.class1Obj.MailBeeDelimeterDest;
                            }
                            else
                            {
                                NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
                                strDelim = imapClientDest.Delimiter;
                            }
                        }
                        else
                        {
                            NamespaceName = DFP;
                            string strFldr = strFName;
                            int intRem = -1;
                            intRem = strFName.IndexOf(ConstantsDll.TWO);
                            if (intRem != -1)
                            {
                                if (intRem == 0)
                                {
                                    strFldr = strFName.Remove(0, 6);
                                }
                            }


                            if (ind1 == 1)
                            {
                                NamespaceName = NamespaceName + Constants.class1Obj.MailBeeDelimeterDest + strFldr;
                                // With the MailBee client, the separators inside DFP and the
                                // folder name are also converted to the destination delimiter.
                                NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                            }
                            else
                            {
                                NamespaceName = NamespaceName + imapClientDest.Delimiter + strFldr;
                            }
                        }

                        try
                        {
                            if (iExportType == ConstantsDll.IEXPORTTYPE_MONGODB)
                            {
                                if (bDF)
                                {
                                    // For MONGODB with bDF, the name is rebuilt here from strFName
                                    // and translated again, replacing what the block above
                                    // produced. Only strDelim from that block is still used below.
                                    NamespaceName = strFName;
                                    if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
                                    {
                                        string strTempFolderForLang = NamespaceName;
                                        string strTempFolderForLangRes = String.Empty;
                                        int iForIndex12 = 1;
                                        while (iForIndex12 != -1)
                                        {
                                            iForIndex12 = strTempFolderForLang.IndexOf(ConstantsDll.TEN);
                                            if (iForIndex12 != -1)
                                            {
                                                string strTempFolderForLangOne = strTempFolderForLang.Substring(0, iForIndex12);
                                                string strTempFolderForLangOneT = string.Empty;

                                                strTempFolderForLangOneT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangOne, selectedLang);
                                                if (strTempFolderForLangOneT.Length > 0) //if translation is found
                                                {
                                                    strTempFolderForLangOne = strTempFolderForLangOneT;
                                                }

                                                if (strTempFolderForLangRes.Length == 0)
                                                {
                                                    strTempFolderForLangRes += strTempFolderForLangOne;
                                                }
                                                else
                                                {
                                                    strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangOne;
                                                }


                                                strTempFolderForLang = strTempFolderForLang.Remove(0, iForIndex12 + 1);
                                            }
                                            else
                                            {
                                                string strTempFolderForLangSplit = strTempFolderForLang;
                                                string strTempFolderForLangSplitT = string.Empty;
                                                strTempFolderForLangSplitT = Constants.class1Obj.ReturnLanguageText(ref strTempFolderForLangSplit, selectedLang);
                                                if (strTempFolderForLangSplitT.Length > 0) //if translation is found
                                                {
                                                    strTempFolderForLangSplit = strTempFolderForLangSplitT;
                                                }

                                                if (strTempFolderForLangRes.Length == 0)
                                                {
                                                    strTempFolderForLangRes += strTempFolderForLangSplit;
                                                }
                                                else
                                                {
                                                    strTempFolderForLangRes = strTempFolderForLangRes + ConstantsDll.TEN + strTempFolderForLangSplit;
                                                }
                                            }

                                        }
                                        if (strTempFolderForLangRes.Length > 0)
                                        {
                                            NamespaceName = strTempFolderForLangRes;
                                        }
                                    }

                                    int iresgmail1 = 0;
                                    // Only names without the destination delimiter strDelim are
                                    // mapped to special folders. The same codes as the Outlook
                                    // branch apply.
                                    if (NamespaceName.IndexOf(strDelim) == -1)
                                    {
                                        if (NamespaceName == ConstantsDll.INBOX)
                                        {
                                            NamespaceName = GetDestSpecialFolder(1, NamespaceName);
                                            if (NamespaceName == ConstantsDll.INF)
                                            {
                                                NamespaceName = ConstantsDll.INBOX;
                                            }
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIXONE) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(3, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.DF) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(2, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.HUGENINETWOTHREE) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(6, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STSPAM) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.ZNINEJUNK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STFOURZNINEBULK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 7 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYSIX) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(4, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 5 && NamespaceName.ToLower().IndexOf(ConstantsDll.FIFTYFIVETWO) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(4, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.ZNINEJUNK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }
                                        else if (NamespaceName.Length >= 4 && NamespaceName.ToLower().IndexOf(ConstantsDll.STFOURZNINEBULK) != -1)
                                        {
                                            NamespaceName = GetDestSpecialFolder(5, NamespaceName);
                                            iresgmail1 = 1;
                                        }

                                    }
                                    if (iresgmail1 == 0)
                                    {
                                        if (ind1 == 1)
                                        {
                                            NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                        }
                                        else
                                        {
                                            NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
                                        }

                                        // Kept as the base for the ConstantsDll.TWO retry in case
                                        // the prefixed creation returns 1.
                                        string oneNamespaceN = NamespaceName;

                                        if (ind1 == 1)
                                        {
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }
                                        else
                                        {
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }

                                        bool flag11 = false;
                                        try
                                        {
                                            if (ind1 == 1)
                                            {
                                                // When the name does not begin with INBOXSMALL, the
                                                // folder is examined under ConstantsDll.INBOXONEDOT
                                                // + name. The test lower-cases the first five
                                                // characters, or the whole name if it is shorter.
                                                // The upload code for this export type applies the
                                                // same prefix.
                                                if (ind == 1)
                                                {
                                                    String InboxStr1 = NamespaceName;
                                                    if (InboxStr1.Length >= 5)
                                                    {
                                                        InboxStr1 = NamespaceName.Substring(0, 5);
                                                    }

                                                    if (InboxStr1.ToLower() == ConstantsDll.INBOXSMALL)
                                                    {
                                                        flag11 = ExamineDestFolderMailBee(NamespaceName);
                                                    }
                                                    else
                                                    {
                                                        flag11 = ExamineDestFolderMailBee(ConstantsDll.INBOXONEDOT + NamespaceName);
                                                    }
                                                }
                                                else
                                                {
                                                    flag11 = ExamineDestFolderMailBee(NamespaceName);
                                                }
                                            }
                                            else
                                            {
                                                flag11 = ExamineDestFolderImap(NamespaceName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.027");
                                        }

                                        if (!flag11)
                                        {
                                            NamespaceName = PrefixImapNamespace(NamespaceName);

                                            if (ind1 == 1)
                                            {
                                                if (Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind) == 1)
                                                {
                                                    NamespaceName = ConstantsDll.TWO + oneNamespaceN;
                                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                                }
                                            }
                                            else
                                            {
                                                if (Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest) == 1)
                                                {
                                                    NamespaceName = ConstantsDll.TWO + oneNamespaceN;
                                                    Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // Without bDF the name already includes DFP. On a return of 1,
                                    // ConstantsDll.TWO is added in front of the whole name and
                                    // creation is tried once more.
                                    if (ind1 == 1)
                                    {
                                        NamespaceName = NamespaceName.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
                                        if (Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind) == 1)
                                        {
                                            NamespaceName = ConstantsDll.TWO + NamespaceName;
                                            Constants.class1Obj.CreateIMAPFolderMailBee(ref NamespaceName, objMailBeeDest, ind);
                                        }

                                    }
                                    else
                                    {
                                        if (Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest) == 1)
                                        {
                                            NamespaceName = ConstantsDll.TWO + NamespaceName;
                                            Constants.class1Obj.CreateIMAPFolder(ref NamespaceName, imapClientDest);
                                        }
                                    }
                                }
                            }

                            IMAPDestPath = NamespaceName;
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.028");
                        }

                    }
                    #endregion

                    #region  OLM folder creation
                    if (iExportType == ConstantsDll.IEXPORTTYPE_OLM)
                    {
                        try
                        {
                            string strPath11 = string.Empty;
                            // OLM output is one directory per folder, DFP + THREEONE + folder
                            // name, made unique below. The message XML files go inside it.
                            strPath11 = DFP + ConstantsDll.THREEONE + strFName;

                            int exindex1 = 1;
                            string strPathOrg11 = strPath11;
                            // Same counter scheme for the OLM directory: name + NINE + 1, then 2,
                            // and so on until no directory of that name exists.
                            while (Directory.Exists(strPath11))
                            {
                                strPath11 = strPathOrg11 + ConstantsDll.NINE + exindex1.ToString();
                                exindex1++;
                            }

                            Directory.CreateDirectory(strPath11);
                            OLMDestPath = strPath11;
                        }

                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.029");
                        }
                    }
                    #endregion

                    #region MSG  folder creation for A
                    if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT)
                    {
                        BeginInvokeOnMainThread(() =>
                        {
                            ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
                        });
                    }
                    #endregion

                    #region MSG  folder creation for  OFF365 A
                    else if (iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH)
                    {
                        BeginInvokeOnMainThread(() =>
                        {
                            ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
                        });
                        // Per-folder directory under DFP; the address files for this folder are
                        // written here.
                        string strPath10ForMsg = DFP;
                        strPath10ForMsg = strPath10ForMsg + ConstantsDll.TEN + strFName;
                        try
                        {
                            Directory.CreateDirectory(strPath10ForMsg);
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.037");
                        }
                    }
                    #endregion

                  
                    else if (iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                    {
                        BeginInvokeOnMainThread(() =>
                        {
                            ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
                        });
                        string strPath10ForMsg = DFP;
                        strPath10ForMsg = strPath10ForMsg + ConstantsDll.TEN + strFName;

                        try
                        {
                            Directory.CreateDirectory(strPath10ForMsg);
                        }
                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.037001");
                        }
                    }

                    // MSG folder creation for other exports
                    else
                    {
                        // Every other export type also gets the local directory DFP + TEN + folder
                        // name. A failure here is only logged.
                        string strPath10ForMsg = DFP;
                        strPath10ForMsg = strPath10ForMsg + ConstantsDll.TEN + strFName;
                        try
                        {
                            Directory.CreateDirectory(strPath10ForMsg);
                        }

                        catch (Exception ex)
                        {
                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.038");
                        }
                    }
                    #endregion

                    // Counted only for folders that reached processing; skipped folders count it
                    // in their own paths.
                    iFileCountForDispaly++;

                    iCurConvertedEMailsPerFolder = 0;
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MSG)
                    {
                        // The per-folder destination (PST folder, OLM directory, mbox writer, CSV
                        // paths or TB writer) is stored at iForIndex. Per-message code finds it
                        // through tempind, which equals iForIndex.
                        Constants.class1Obj.inputListFinPSTFolderInfo.Insert(iForIndex, folderInfo_Write);
                    }
                    if (iExportType == ConstantsDll.IEXPORTTYPE_OLM)
                    {
                        Constants.class1Obj.inputListFinOLMFolderInfo.Insert(iForIndex, OLMDestPath);
                    }
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MBOX)
                    {
                        Constants.class1Obj.inputListFinMBOXFileInfo.Insert(iForIndex, mboxrdStorageWriter);
                    }

                    if (iExportType == ConstantsDll.IEXPORTTYPE_CSV)
                    {
                        Constants.class1Obj.inputListFinCSVFolderInfo.Insert(iForIndex, strCsvFileName);
                        Constants.class1Obj.inputListFinCSVAttFolderInfo.Insert(iForIndex, strCsvAttDir);
                    }
                    if (iExportType == ConstantsDll.IEXPORTTYPE_MBOXTB)
                    {
                        Constants.class1Obj.inputListFinTBFileInfo.Insert(iForIndex, mboxrdStorageWriterTB);
                    }

                    // Per-folder counters start at zero and the status at FOURTWO.
                    // FailedFilesNamesPerFolderList starts empty, so the first failed subject is
                    // stored without a separator.
                    Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
                    Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
                    Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
                    Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
                    Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");


                    try
                    {
                        BeginInvokeOnMainThread(() =>
                        {
                            UpdateExportStatus();
                        });
                    }
                    catch (Exception ex)
                    {
                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.040");
                    }

                    // Per-folder paging state is reset; start = 1 requests the first page of the
                    // new folder.
                    iTotalMessages = 0;
                    num = 0;


                    int iCntForMessages = 0;
                    iFlag1 = 0;

                    int iForPageIndex = 0;
                    ConstantsDll.start = 1;

                    #region  Start of PageSize loop
                    while (true)
                    {
                        // StopFlag is honoured at folder, page and message level. A stop during a
                        // folder still runs that folder's end-of-folder code (status SEVENEIGHT
                        // and the log lines). The next folder iteration then leaves the loop.
                        if (StopFlag)
                        {
                            break;
                        }
                        // Under the TWOFIVE product type the caps are rechecked at every loop
                        // level, because each break only leaves the loop it sits in. The
                        // attachment exports stop at ATTACHMENTCOUNT20 total deletions for the
                        // run. All other exports stop at ATTACHMENTCOUNT25 converted messages per
                        // folder.
                        if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                            {
                                if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                {
                                    if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= ConstantsDll.ATTACHMENTCOUNT25)
                                    {
                                        break;
                                    }
                                }

                            }
                            catch
                            {
                            }

                        }



                        int iForLn1 = 0;
                        List<string> retListMsg = new List<string>();
                        List<Int32> retListLen = new List<Int32>();


                        // Task.Run starts the async listing on the thread pool, and GetResult
                        // blocks this worker thread until the page arrives, so the call never has
                        // to resume on the blocked thread. iForIndex is a field read when the
                        // lambda runs; the immediate wait means it cannot change before that.
                        var tsk = Task.Run(() => Constants.class1Obj.ListMessagesDAsync(ConstantsDll.acId, Constants.inputListFinFID[iForIndex])).GetAwaiter();
                        var str = tsk.GetResult();

                        // A null or empty reply ends paging for this folder without counting a
                        // failure. The folder is then finished and marked as usual.
                        if (String.IsNullOrEmpty(str))
                        {
                            break;
                        }
                        var respJson = JsonDocument.Parse(str);

                        try
                        {
                            JsonElement root2 = respJson.RootElement;
                            // The reply must contain a data array. If it does not, GetProperty
                            // throws. This try has only a finally, and nothing between here and
                            // the outermost catch of the method handles the exception. The run
                            // then ends with only the start button re-enabled.
                            root2 = root2.GetProperty("data");
                            var arrayObj = root2.EnumerateArray();
                            int iForIndexMessages = 0;
                            foreach (JsonElement item in arrayObj)
                            {
                                // The read status defaults to "0" when the item has none; only "1"
                                // later marks an uploaded message as seen.
                                string ps = "0";

                                if (StopFlag)
                                {
                                    break;
                                }
                                if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                                {
                                    if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                    {
                                        if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= ConstantsDll.ATTACHMENTCOUNT25)
                                            {
                                                break;
                                            }
                                        }

                                    }
                                    catch
                                    {
                                    }

                                }




                                // Counts the items taken from this page; the count drives the next
                                // start position and the last-page test.
                                iForIndexMessages++;

                                // A message entry without this property throws out of the page in
                                // the same way a missing data array does.
                                root2 = item.GetProperty(ConstantsDll.ONEMESSAGEID);

                                string mId = root2.GetString();
                                try
                                {
                                    // A missing or non-string status is ignored, and the default
                                    // is kept.
                                    root2 = item.GetProperty(ConstantsDll.STATUS);
                                    ps = root2.GetString();
                                }
                                catch (Exception ex)
                                {
                                }


                                #region Downloading of Message
                                string messageString = String.Empty;
                                Aspose.Email.MailMessage macEmailMessage = new Aspose.Email.MailMessage();
                                try
                                {
                                    // Same blocking pattern as the page listing. A throw counts
                                    // the message as failed and moves on to the next item.
                                    var messaget1 = Task.Run(() => Constants.class1Obj.DownloadOriginalMessageAsync(ConstantsDll.acId, mId)).GetAwaiter();
                                    messageString = messaget1.GetResult();
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.045045087");
                                    iTotFailedEmailsCount++;
                                    // Failure bookkeeping used throughout: the folder counter,
                                    // then the run counter, then a queued status refresh.
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    continue;
                                }




                                // A null body from the download counts as a failed message.
                                if (messageString == null)
                                {
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    continue;

                                }

                                //  treat as an Aspose MailMessage
                                byte[] AMstrData = UTF8Encoding.UTF8.GetBytes(messageString);

                                if (AMstrData == null)
                                {
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    continue;

                                }

                                // One stream over the UTF-8 bytes of the downloaded text feeds
                                // both Aspose loaders; MailBee reads the byte array directly.
                                Stream AMMessageData = new MemoryStream(AMstrData);
                                if (AMMessageData == null)
                                {
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    continue;
                                }


                                try
                                {
                                    // A message that Aspose cannot parse is failed without passing
                                    // a copy to SaveMessage.
                                    macEmailMessage = Aspose.Email.MailMessage.Load(AMMessageData);
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.045045087");
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });

                                    continue;
                                }

                                Aspose.Email.Mapi.MapiMessage amMessage = new MapiMessage();

                                // if the message is Unicode then from data will be the correct one else we will create message with from stream
                                try
                                {
                                    amMessage = MapiMessage.Load(AMMessageData);
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.0450087");
                                    try
                                    {
                                        Aspose.Email.Mapi.MapiConversionOptions options = new MapiConversionOptions();
                                        // Fallback when the raw bytes do not load as a
                                        // MapiMessage: the parsed MailMessage is converted
                                        // instead. Only when both fail is the message counted
                                        // failed, with a copy passed to SaveMessage and its
                                        // subject recorded.
                                        amMessage = MapiMessage.FromMailMessage(macEmailMessage, options);
                                    }
                                    catch (Exception exe)
                                    {
                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.0290087");
                                        iTotFailedEmailsCount++;
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateExportStatus();
                                        });
                                        try
                                        {
                                            SaveMessage(macEmailMessage);
                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                            {
                                                // Failed subjects build one string per folder,
                                                // joined with PRODUCTROOTDIR. After "A" and "B" fail
                                                // it holds A + PRODUCTROOTDIR + B.
                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                            }
                                            else
                                            {
                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        continue;
                                    }
                                }


                                MailBee.Mime.MailMessage emlDest = new MailBee.Mime.MailMessage();
                                try
                                {
                                    // emlDest is read only by the IMAP and MONGODB uploads, yet a
                                    // parse failure here fails the message for every export type.
                                    emlDest.LoadMessage(AMstrData);
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.042009");
                                    iTotFailedEmailsCount++;
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });
                                    try
                                    {
                                        SaveMessage(macEmailMessage);
                                        if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                        }
                                        else
                                        {
                                            Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    continue;
                                }

                                String objSManualMsg1400 = String.Empty;
                                String objSManualMsg1401 = String.Empty;
                                #endregion

                                #region  Messages Extractions Start
                                try
                                {

                                    // These counts rise before the stop and cap checks, so a
                                    // message broken out of here still counts in iTotalMessages
                                    // and iTotMsgTotFolder.
                                    iTotalMessages++;
                                    iTotMsgTotFolder++;
                                    iCntForMessages++;
                                    if (StopFlag)
                                    {
                                        break;
                                    }
                                    if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                                    {
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                        {
                                            if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                            {
                                                if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= ConstantsDll.ATTACHMENTCOUNT25)
                                                {
                                                    break;
                                                }
                                            }

                                        }
                                        catch
                                        {
                                        }

                                    }



                                    // amMessage is null only if a load or conversion returned null
                                    // without throwing.
                                    if (amMessage == null)
                                    {
                                        iTotFailedEmailsCount++;
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateExportStatus();
                                        });
                                        try
                                        {
                                            SaveMessage(macEmailMessage);
                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                            {
                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                            }
                                            else
                                            {
                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        continue;
                                    }

                                    // tempind is the folder slot for all per-message bookkeeping;
                                    // with ind fixed at 1 it is iForIndex.
                                    int tempind = 0;
                                    if (ind == 1)
                                    {
                                        tempind = iForIndex;
                                    }

                                    int tempindex10 = iForIndex;
                                    int tempindex11 = iForPageIndex;



                                    MemoryStream ms = new MemoryStream();

                                    BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateExportStatus();
                                    });

                                    #region    Checking message conditions
                                    bool T3bool1 = true;
                                    if (T3C1)
                                    {
                                        try
                                        {
                                            // The filter date is DeliveryTime, unless the sent
                                            // date (ConstantsDll.SENTDATE) was chosen, in which
                                            // case ClientSubmitTime is used.
                                            DateTime msgDate = amMessage.DeliveryTime;
                                            if (ConstantsDll.iDateType == ConstantsDll.SENTDATE)
                                            {
                                                msgDate = amMessage.ClientSubmitTime;
                                            }

                                            // T3bool1 starts true, so a CheckMessageSave call that
                                            // throws lets the message through; only a false return
                                            // excludes it. An excluded message adds to neither the
                                            // converted nor the failed count.
                                            T3bool1 = Constants.class1Obj.CheckMessageSave(msgDate, macEmailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                    #endregion

                                    if (T3bool1)
                                    {
                                        try
                                        {
                                            try
                                            {
                                                // Set before any save so that text written from
                                                // macEmailMessage uses UTF-8. A failure here is only
                                                // logged.
                                                macEmailMessage.BodyEncoding = Encoding.UTF8;
                                            }
                                            catch (Exception ex)
                                            {
                                                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.055");
                                            }

                                            // With T3C2 and T3C22 set, the body, HTML body,
                                            // attachments and linked resources are removed from
                                            // macEmailMessage before saving. amMessage and emlDest
                                            // were built earlier from the raw bytes and are
                                            // separate objects, so exports that write them do not
                                            // see this step.
                                            if (T3C2 && T3C22)
                                            {
                                                try
                                                {
                                                    macEmailMessage.Body = "";
                                                    macEmailMessage.HtmlBody = "";
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.056");
                                                }


                                                try
                                                {
                                                    if (macEmailMessage.Attachments != null && macEmailMessage.Attachments.Count > 0)
                                                    {
                                                        macEmailMessage.Attachments.Clear();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.057");
                                                }
                                                try
                                                {
                                                    if (macEmailMessage.LinkedResources != null && macEmailMessage.LinkedResources.Count > 0)
                                                    {
                                                        macEmailMessage.LinkedResources.Clear();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.058");
                                                }
                                            }

                                            if (iExportType == ConstantsDll.IEXPORTTYPE_MSG)
                                            {
                                                try
                                                {
                                                    // Adds the message to the PST folder reserved for
                                                    // this folder index.
                                                    Constants.class1Obj.inputListFinPSTFolderInfo[tempind].AddMessage(amMessage);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.065");
                                                    // Failure bookkeeping has its own try, so the
                                                    // completion check after it still runs if the
                                                    // bookkeeping throws.
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }

                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.066");
                                                    }

                                                    // Once converted plus failed reaches the folder
                                                    // total, the folder is marked done (SEVENFIVE) and
                                                    // UpdateLog runs on its own BackgroundWorker so this
                                                    // loop is not held up. The main bar then jumps to
                                                    // this folder's share. Example: a total of 10 with 6
                                                    // converted and 4 failed reaches 10.
                                                    if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind] + Constants.class1Obj.FailedEMailsPerFolderCountList[tempind] >= (Constants.class1Obj.TotEMailsPerFolderCountList[tempind]))
                                                    {
                                                        LogDll.WriteErrorLog("1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :" + Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind] + "Constants.class1Obj.FailedEMailsPerFolderCountList[index]" + Constants.class1Obj.FailedEMailsPerFolderCountList[tempind] + "TotEMailsPerFolderCountList[index]" + Constants.class1Obj.TotEMailsPerFolderCountList[tempind]);
                                                        Constants.class1Obj.ExportedStatusList[tempind] = ConstantsDll.SEVENFIVE;
                                                        ThreadParam Params = new ThreadParam(ConstantsDll.FFNC, tempind, 0);
                                                        BackgroundWorker bk = new BackgroundWorker();
                                                        bk.DoWork += UpdateLog;
                                                        bk.RunWorkerAsync(Params);
                                                        // Progress is cumulative per folder: with
                                                        // ProgressValue 20, finishing the folder at index 2
                                                        // sets 20 * 3 = 60.
                                                        this.Progress = ProgressValue * (tempind + 1);
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateProgressBar();
                                                        });
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // Otherwise only the intermediate bar moves. A
                                                            // failure computing it is logged and does not touch
                                                            // the counts.
                                                            IntermediateProgress = ComputeIntermediateProgress(tempind, iTotMsgTotalCount);
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateIntermediateProgressBar();
                                                            });
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.068");
                                                        }

                                                        // Under the TWOFIVE product type the folder is also
                                                        // treated as done once converted plus failed reaches
                                                        // ATTACHMENTCOUNT25, the same cap the loops above
                                                        // stop at.
                                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                        {
                                                            if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind] + Constants.class1Obj.FailedEMailsPerFolderCountList[tempind] >= ConstantsDll.ATTACHMENTCOUNT25)
                                                            {
                                                                Constants.class1Obj.ExportedStatusList[tempind] = ConstantsDll.SEVENFIVE;
                                                                ThreadParam Params = new ThreadParam(ConstantsDll.FFNC, tempind, 0);
                                                                BackgroundWorker bk = new BackgroundWorker();
                                                                bk.DoWork += UpdateLog;
                                                                bk.RunWorkerAsync(Params);
                                                                this.Progress = ProgressValue * (tempind + 1);
                                                                BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateProgressBar();
                                                                });
                                                            }
                                                        }
                                                    }
                                                }

                                                try
                                                {
                                                    // The continue here skips the shared progress update
                                                    // and StopFlag check at the end of the message
                                                    // block.
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    continue;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.070");
                                                    continue;
                                                }
                                            }

                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_RTF || iExportType == ConstantsDll.IEXPORTTYPE_HTML || iExportType == ConstantsDll.IEXPORTTYPE_DROPBOX || iExportType == ConstantsDll.IEXPORTTYPE_G_DRIVEBACKUP)
                                            {
                                                String fileSaveName = String.Empty;
                                                String fileWithoutExtension = String.Empty;
                                                try
                                                {
                                                    // If naming throws, iCurConvertedEMailsPerFolder as
                                                    // text becomes the name, and the unique-path helper
                                                    // builds the file path from it.
                                                    fileSaveName = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.071");
                                                    fileSaveName = iCurConvertedEMailsPerFolder.ToString();
                                                }

                                                String dummy = "";
                                                // dummy receives a second value from
                                                // MakeUniqueEmlOrEmlxPath and is passed on to the
                                                // save call.
                                                Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref fileWithoutExtension, DFP, curFolderList[tempind], fileSaveName, tempind, ref dummy, iExportType);

                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref macEmailMessage, fileWithoutExtension, dummy);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.072");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.073");
                                                    }
                                                    continue;
                                                }
                                                try
                                                {
                                                    // RTF and HTML count as converted once saved.
                                                    // DROPBOX and G_DRIVEBACKUP add to iUploadCount
                                                    // instead and do not advance the converted counters
                                                    // here.
                                                    if (iExportType == ConstantsDll.IEXPORTTYPE_RTF || iExportType == ConstantsDll.IEXPORTTYPE_HTML)
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                    }
                                                    else
                                                    {
                                                        iUploadCount++;
                                                    }
                                                    // Uploads run in batches. After NINETEUPLOAD saved
                                                    // messages, and only while no upload thread is
                                                    // running, every file matching FOURSEVEN under DFP
                                                    // is listed into lUploadFiles and handed to a new
                                                    // upload thread. While a thread is busy,
                                                    // iUploadCount keeps rising. The next batch starts
                                                    // with the first message after bIsThreadRunning has
                                                    // been cleared.
                                                    if (iUploadCount >= ConstantsDll.NINETEUPLOAD)
                                                    {
                                                        if (!bIsThreadRunning)
                                                        {
                                                            if (iExportType == ConstantsDll.IEXPORTTYPE_DROPBOX)
                                                            {
                                                                // The list is rebuilt from the whole tree each time,
                                                                // not only from files added since the last batch.
                                                                // iLastUpload is 0 for batches and is set to 1 only
                                                                // before the final upload at folder end.
                                                                ConstantsDll.lUploadFiles.Clear();
                                                                ConstantsDll.iLastUpload = 0;
                                                                foreach (string fileName in System.IO.Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, System.IO.SearchOption.AllDirectories))
                                                                {
                                                                    ConstantsDll.lUploadFiles.Add(fileName);
                                                                }

                                                                // The flag is raised before the thread starts, so
                                                                // the next message cannot start a second uploader.
                                                                // Nothing in this method clears it after the start.
                                                                bIsThreadRunning = true;
                                                                Thread thread = new Thread(ThreadDPUpload);
                                                                thread.Start();
                                                                iUploadCount = 0;
                                                            }
                                                            if (iExportType == ConstantsDll.IEXPORTTYPE_G_DRIVEBACKUP)
                                                            {
                                                                ConstantsDll.lUploadFiles.Clear();
                                                                ConstantsDll.iLastUpload = 0;
                                                                foreach (string fileName in System.IO.Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, System.IO.SearchOption.AllDirectories))
                                                                {
                                                                    ConstantsDll.lUploadFiles.Add(fileName);
                                                                }

                                                                bIsThreadRunning = true;
                                                                Thread thread = new Thread(ThreadGDUpload);
                                                                thread.Start();
                                                                iUploadCount = 0;
                                                            }



                                                        }
                                                    }
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    continue;

                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.074");
                                                    continue;
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_TXT)
                                            {

                                                String fileSaveNames = String.Empty;
                                                String fileSaveNameTxt = String.Empty;
                                                try
                                                {
                                                    fileSaveNames = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.075");
                                                    fileSaveNames = iCurConvertedEMailsPerFolder.ToString();
                                                }
                                                Constants.class1Obj.MakeUniqueMsgPath(ref fileSaveNameTxt, DFP, curFolderList[tempind], fileSaveNames, iCurConvertedEMailsPerFolder);

                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsMsg(ref macEmailMessage, fileSaveNameTxt);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.076");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.077");
                                                    }

                                                }
                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    continue;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.078");
                                                    continue;
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_MBOX)
                                            {
                                                // For mbox at least one add has to be done in case of failure to create a file with one error log entry
                                                try
                                                {
                                                    Constants.class1Obj.inputListFinMBOXFileInfo[tempind].WriteMessage(macEmailMessage);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.080");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.081");
                                                    }
                                                }
                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    continue;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.082");
                                                    continue;
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_EMLAPPLE || iExportType == ConstantsDll.IEXPORTTYPE_EMLOUTLOOK)
                                            {
                                                String fileNames = String.Empty;
                                                String fileName = String.Empty;

                                                // EMLOUTLOOK writes MHTML through
                                                // SaveMessageAsMhtml, and EMLAPPLE takes the HTML
                                                // path in the else branch. Neither ends in continue,
                                                // so both fall through to the shared progress
                                                // update.
                                                if (iExportType == ConstantsDll.IEXPORTTYPE_EMLOUTLOOK)
                                                {
                                                    try
                                                    {
                                                        fileNames = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.083");
                                                        fileNames = iCurConvertedEMailsPerFolder.ToString();
                                                    }
                                                    Constants.class1Obj.MakeUniqueEmlPath(ref fileName, DFP, fileNames, curFolderList[tempind], iCurConvertedEMailsPerFolder);

                                                    try
                                                    {
                                                        Constants.class1Obj.SaveMessageAsMhtml(macEmailMessage, fileName);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.084");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.085");
                                                        }


                                                    }
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.086");
                                                    }

                                                }

                                                else
                                                {


                                                    String fileSaveNames = String.Empty;
                                                    String fileSaveEmlPath = String.Empty;
                                                    String fileSaveEmlLastPath = String.Empty;
                                                    try
                                                    {
                                                        fileSaveNames = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.087");
                                                        fileSaveNames = iCurConvertedEMailsPerFolder.ToString();
                                                    }
                                                    fileSaveEmlPath = DFP;
                                                    Constants.class1Obj.GenerateUniqueAttachmentPath(ref fileSaveEmlPath, ref fileSaveEmlLastPath, DFP, fileSaveNames, curFolderList[tempind], iCurConvertedEMailsPerFolder);
                                                    String fileSaveEmlPathLatest = fileSaveEmlLastPath;

                                                    try
                                                    {
                                                        Constants.class1Obj.SaveMessageAsHtml(macEmailMessage, fileSaveEmlLastPath);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.088");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.089");
                                                        }

                                                    }
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.090");
                                                    }
                                                    //  we have to check for encoding specific OLM and EMLX exports
                                                    Byte[] nstrDataMM = System.IO.File.ReadAllBytes(fileSaveEmlPathLatest);

                                                    // Works on the HTML file saved just above. If that
                                                    // save failed, the exception from reading the file
                                                    // is caught by the handler for the whole message,
                                                    // after the converted count has already been raised.
                                                    Constants.class1Obj.AddHeaderAndAttachmentsToHtml(fileSaveEmlPathLatest, amMessage, macEmailMessage, fileSaveEmlPath);
                                                  

                                                }
                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_CSV)
                                            {
                                                try
                                                {
                                                    // The header is written only when this folder's CSV
                                                    // file does not exist yet, so a run into an existing
                                                    // file appends rows without a second header.
                                                    if (!System.IO.File.Exists(strCsvFileName))
                                                    {
                                                        string strHeader = Constants.class1Obj.strContentsDll;
                                                        System.IO.File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[tempind], strHeader, Encoding.UTF8);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.092");
                                                }


                                                string strRow = string.Empty;
                                                try
                                                {
                                                    // If building the row throws, strRow stays empty and
                                                    // an empty row is still appended.
                                                    strRow = Constants.class1Obj.GetCSVStringFromEmail(amMessage, macEmailMessage, Constants.class1Obj.inputListFinCSVAttFolderInfo[tempind]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.093");
                                                }
                                                try
                                                {
                                                    // ConstantsDll.FOUR is appended before each row. A
                                                    // failure in either append fails the message.
                                                    System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[tempind], ConstantsDll.FOUR);
                                                    System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[tempind], strRow);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.094");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.095");
                                                    }

                                                }

                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                    continue;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.097");
                                                    continue;
                                                }
                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_MHTML)
                                            {
                                                String fnameHtml = String.Empty;
                                                String fileNameForHtml = String.Empty;
                                                String strHtmlSavePath = String.Empty;
                                                String dummy = "";

                                                try
                                                {
                                                    fnameHtml = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.098");
                                                    fnameHtml = iCurConvertedEMailsPerFolder.ToString();
                                                }
                                                Constants.class1Obj.PreparePdfExportPaths(ref strHtmlSavePath, ref fileNameForHtml, fnameHtml, DFP, curFolderList[tempind], ref dummy, tempind);

                                                String displayFilePath = fileNameForHtml;

                                                try
                                                {
                                                    macEmailMessage.BodyEncoding = Encoding.UTF8;
                                                    // The file written here is the input for
                                                    // ExportMessage below; its path serves as both the
                                                    // display path and the save target.
                                                    macEmailMessage.Save(displayFilePath, SaveOptions.DefaultHtml);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.099");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        // After the failure is recorded, the message is
                                                        // skipped and ExportMessage is not attempted.
                                                        continue;
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.100");
                                                    }

                                                }
                                                int res9 = 1;

                                                try
                                                {
                                                    amMessage.DeliveryTime.ToString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    macEmailMessage.Date.ToString();
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.101");
                                                }


                                                res9 = Constants.class1Obj.ExportMessage(strHtmlSavePath, amMessage, macEmailMessage, displayFilePath, dummy, bPDFFlag);

                                                try
                                                {
                                                    // Only a result of 0 from ExportMessage counts as
                                                    // converted; any other value adds to neither count.
                                                    if (res9 == 0)
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                    }
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.107");
                                                }

                                                continue;
                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_MBOXTB)
                                            {
                                                try
                                                {
                                                    // The TB writer opened for this folder index
                                                    // receives the message. Success and failure are
                                                    // counted in separate branches.
                                                    Constants.class1Obj.inputListFinTBFileInfo[tempind].WriteMessage(macEmailMessage);
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.109");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.110");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    catch (Exception exe)
                                                    {
                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.111");
                                                    }

                                                }
                                                continue;
                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_IMAP || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OFFICE365 || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_GOOGLEWORKSPACE || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_YAHOOEMAIL || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_OUTLOOKCOM || iExportType == ConstantsDll.IEXPORTTYPE_IMAP_ICLOUDMAIL)
                                            {

                                                #region    IMAP uploading of data
                                                Boolean bflagForIMAP = true;
                                                try
                                                {
                                                    string strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.None);

                                                    // The message is stored as seen only when the source
                                                    // status ps is "1". Any other value, including the
                                                    // default "0" when the status is missing, stores it
                                                    // with no system flags.
                                                    if (ps == "1")
                                                    {
                                                        strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
                                                    }
                                                    else
                                                    {
                                                        strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.None);
                                                    }
                                                    try
                                                    {
                                                        bflagForIMAP = UploadDestMessage(emlDest, this.IMAPDestPath, strReqestType, emlDest.Date);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // The message is marked failed before any retry, so
                                                        // a retry that throws leaves it counted as failed.
                                                        bflagForIMAP = false;
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.113");
                                                        // Errors whose text contains AUTHFAILED, FIVEFOUR to
                                                        // FIVESEVEN or ConnectionDroppedText are treated as
                                                        // a lost session. The destination is logged in again
                                                        // with Tab2MailBeeLoginRe and the upload retried
                                                        // once. A login result of 1 fails the message
                                                        // without a retry.
                                                        if (strExp.IndexOf(ConstantsDll.AUTHFAILED) != -1 || strExp.IndexOf(ConstantsDll.FIVEFOUR) != -1 || strExp.IndexOf(ConstantsDll.FIVEFIVE) != -1 || strExp.IndexOf(ConstantsDll.FIVESIX) != -1 || strExp.IndexOf(ConstantsDll.FIVESEVEN) != -1 || strExp.IndexOf(ConnectionDroppedText) != -1)
                                                        {
                                                            try
                                                            {
                                                                // If Disconnect throws, the reference is not
                                                                // cleared; Tab2MailBeeLoginRe runs next in either
                                                                // case.
                                                                objMailBeeDest.Disconnect();
                                                                objMailBeeDest = null;
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            int ires1 = Tab2MailBeeLoginRe();
                                                            if (ires1 == 1)
                                                            {
                                                                bflagForIMAP = false;
                                                            }
                                                            else
                                                            {
                                                                try
                                                                {
                                                                    bflagForIMAP = UploadDestMessage(emlDest, this.IMAPDestPath, strReqestType, emlDest.Date);
                                                                }
                                                                catch (Exception ex1)
                                                                {
                                                                    string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                    LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.114");
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // FIVEEIGHT or FIVEEIGHTONE in the error leads to
                                                            // creating the destination folder again.
                                                            // CreateIMAPFolderMailBee takes IMAPDestPath by ref
                                                            // and may rewrite it before the single retry.
                                                            if (strExp.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || strExp.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
                                                            {
                                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref this.IMAPDestPath, objMailBeeDest, ind);
                                                                try
                                                                {
                                                                    bflagForIMAP = UploadDestMessage(emlDest, this.IMAPDestPath, strReqestType, emlDest.Date);
                                                                }
                                                                catch (Exception ex1)
                                                                {
                                                                    string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                    LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.115");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //to remove all attachments
                                                                try
                                                                {
                                                                    // Any other error leads to one retry without
                                                                    // attachments. The file names are copied to a list
                                                                    // first, because removing from emlDest.Attachments
                                                                    // while enumerating it would change the collection
                                                                    // mid-loop.
                                                                    List<String> attlist = new List<string>();
                                                                    foreach (MailBee.Mime.Attachment item123 in emlDest.Attachments)
                                                                    {
                                                                        attlist.Add(item123.Filename);
                                                                    }
                                                                    foreach (string ati1 in attlist)
                                                                    {
                                                                        emlDest.Attachments.Remove(ati1);
                                                                    }

                                                                }
                                                                catch (Exception ex1)
                                                                {
                                                                    string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                    LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.116");
                                                                }
                                                                try
                                                                {
                                                                    bflagForIMAP = UploadDestMessage(emlDest, this.IMAPDestPath, strReqestType, emlDest.Date);
                                                                }
                                                                catch (Exception ex1)
                                                                {
                                                                    string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                    LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.117");
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The outcome of the last attempt decides the count,
                                                    // so each message in this branch adds either one
                                                    // failure or one conversion.
                                                    if (!bflagForIMAP)
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        try
                                                        {
                                                            SaveMessage(macEmailMessage);
                                                            if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                            }
                                                            else
                                                            {
                                                                Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                    }
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.119");
                                                }
                                                #endregion
                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_MONGODB)
                                            {
                                                #region    MongoDB MONOG of data
                                                Boolean bflagForIMAP = true;

                                                try
                                                {

                                                    string NamespaceName = this.IMAPDestPath;

                                                    // Same rule as at folder creation: a destination not
                                                    // starting with INBOXSMALL is addressed as
                                                    // INBOXONEDOT + IMAPDestPath, so the examine and the
                                                    // upload use the same name.
                                                    if (ind == 1)
                                                    {
                                                        String InboxStr1 = IMAPDestPath;
                                                        if (InboxStr1.Length >= 5)
                                                        {
                                                            InboxStr1 = IMAPDestPath.Substring(0, 5);
                                                        }
                                                        if (InboxStr1.ToLower() != ConstantsDll.INBOXSMALL)
                                                        {
                                                            NamespaceName = ConstantsDll.INBOXONEDOT + IMAPDestPath;
                                                        }
                                                    }

                                                    try
                                                    {
                                                        String strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.None);

                                                        if (ps == "1")
                                                        {
                                                            strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
                                                        }
                                                        else
                                                        {
                                                            strReqestType = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.None);
                                                        }
                                                        try
                                                        {

                                                            bflagForIMAP = UploadDestMessage(emlDest, NamespaceName, strReqestType, emlDest.Date);


                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            bflagForIMAP = false;
                                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.121");
                                                            // Same retry rules as the IMAP branch, with the
                                                            // inbox-prefixed NamespaceName as the upload target.
                                                            if (strExp.IndexOf(ConstantsDll.AUTHFAILED) != -1 || strExp.IndexOf(ConstantsDll.FIVEFOUR) != -1 || strExp.IndexOf(ConstantsDll.FIVEFIVE) != -1 || strExp.IndexOf(ConstantsDll.FIVESIX) != -1 || strExp.IndexOf(ConstantsDll.FIVESEVEN) != -1 || strExp.IndexOf(ConnectionDroppedText) != -1)
                                                            {
                                                                try
                                                                {
                                                                    objMailBeeDest.Disconnect();
                                                                    objMailBeeDest = null;
                                                                }
                                                                catch
                                                                {
                                                                }

                                                                int ires1 = Tab2MailBeeLoginRe();
                                                                {
                                                                    if (ires1 == 1)
                                                                    {
                                                                        bflagForIMAP = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        try
                                                                        {
                                                                            bflagForIMAP = UploadDestMessage(emlDest, NamespaceName, strReqestType, emlDest.Date);
                                                                        }
                                                                        catch (Exception ex1)
                                                                        {
                                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.122");
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (strExp.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || strExp.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
                                                                {
                                                                    // Folder creation works on IMAPDestPath, while the
                                                                    // retry still uploads to the NamespaceName computed
                                                                    // above.
                                                                    Constants.class1Obj.CreateIMAPFolderMailBee(ref this.IMAPDestPath, objMailBeeDest, ind);
                                                                    try
                                                                    {
                                                                        bflagForIMAP = UploadDestMessage(emlDest, NamespaceName, strReqestType, emlDest.Date);
                                                                    }
                                                                    catch (Exception ex1)
                                                                    {
                                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.123");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //to remove all attachments
                                                                    try
                                                                    {
                                                                        List<String> attlist1 = new List<string>();
                                                                        foreach (MailBee.Mime.Attachment item123 in emlDest.Attachments)
                                                                        {
                                                                            attlist1.Add(item123.Filename);
                                                                        }
                                                                        foreach (string ati1 in attlist1)
                                                                        {
                                                                            emlDest.Attachments.Remove(ati1);
                                                                        }

                                                                    }
                                                                    catch (Exception ex1)
                                                                    {
                                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.124");
                                                                    }
                                                                    try
                                                                    {
                                                                        bflagForIMAP = UploadDestMessage(emlDest, NamespaceName, strReqestType, emlDest.Date);
                                                                    }
                                                                    catch (Exception ex1)
                                                                    {
                                                                        string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.125");
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (!bflagForIMAP)
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                            iTotConvertedEmailsCount++;
                                                        }
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.127");
                                                    }

                                                }
                                                catch (Exception ex)
                                                {

                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.128");
                                                }
                                                #endregion

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_EML)
                                            {
                                                #region    EML save to destination
                                                try
                                                {
                                                    String fileSaveNames = String.Empty;
                                                    String fileSaveEmlPath = String.Empty;
                                                    String fileSaveEmlLastPath = String.Empty;
                                                    try
                                                    {
                                                        fileSaveNames = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.130");
                                                        fileSaveNames = iCurConvertedEMailsPerFolder.ToString();
                                                    }
                                                    fileSaveEmlPath = DFP;
                                                    Constants.class1Obj.GenerateUniqueAttachmentPath(ref fileSaveEmlPath, ref fileSaveEmlLastPath, DFP, fileSaveNames, curFolderList[tempind], iCurConvertedEMailsPerFolder);
                                                    String fileSaveEmlPathLatest = fileSaveEmlLastPath;

                                                    try
                                                    {
                                                        Constants.class1Obj.SaveMessageAsHtml(macEmailMessage, fileSaveEmlLastPath);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.131");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.132");
                                                        }
                                                    }
                                                    String strDTemp = fileSaveEmlPathLatest;

                                                    String strUploadName = "";
                                                    Constants.class1Obj.MakeTxtPath(ref strUploadName, fileSaveEmlLastPath);
                                                    int iUploadRes = Constants.class1Obj.ConvertMessageToTxt(amMessage, fileSaveEmlPath, macEmailMessage, fileSaveEmlPathLatest, strUploadName);
                                                    try
                                                    {
                                                        if (iUploadRes == 0)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                                iTotConvertedEmailsCount++;
                                                                BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateExportStatus();
                                                                });
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.133");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.134");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.135");
                                                        }
                                                    }

                                                    // The HTML written by SaveMessageAsHtml is only an
                                                    // intermediate for ConvertMessageToTxt. It is
                                                    // deleted afterwards whether or not the conversion
                                                    // succeeded.
                                                    if (System.IO.File.Exists(strDTemp))
                                                    {
                                                        System.IO.File.Delete(strDTemp);
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.137");
                                                }
                                                #endregion

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_GOOGLE_WORKSPACE)
                                            {
                                                #region    G  save to destination
                                                try
                                                {
                                                    String fileSaveNames = String.Empty;
                                                    String fileSaveEmlPath = String.Empty;
                                                    String fileSaveEmlLastPath = String.Empty;
                                                    try
                                                    {
                                                        fileSaveNames = Constants.class1Obj.GetSavingName(amMessage, macEmailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind], SelectedNamingCon);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.140");
                                                        fileSaveNames = iCurConvertedEMailsPerFolder.ToString();
                                                    }
                                                    fileSaveEmlPath = DFP;
                                                    Constants.class1Obj.GenerateUniqueAttachmentPath(ref fileSaveEmlPath, ref fileSaveEmlLastPath, DFP, fileSaveNames, curFolderList[tempind], iCurConvertedEMailsPerFolder);
                                                    String fileSaveEmlPathLatest = fileSaveEmlLastPath;

                                                    try
                                                    {
                                                        Constants.class1Obj.SaveMessageAsHtml(macEmailMessage, fileSaveEmlLastPath);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.141");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.142");
                                                        }

                                                    }
                                                    String strDTemp = fileSaveEmlPathLatest;

                                                    String strUploadName = "";
                                                    Constants.class1Obj.MakeDocPath(ref strUploadName, fileSaveEmlLastPath);
                                                    // Same flow as the EML branch, with the output
                                                    // produced by ConvertMessageToDoc.
                                                    int iUploadRes = Constants.class1Obj.ConvertMessageToDoc(amMessage, fileSaveEmlPath, macEmailMessage, strDTemp, strUploadName);
                                                    try
                                                    {
                                                        if (iUploadRes == 0)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                                iTotConvertedEmailsCount++;
                                                                BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateExportStatus();
                                                                });
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.143");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            try
                                                            {
                                                                SaveMessage(macEmailMessage);
                                                                if (Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = macEmailMessage.Subject;
                                                                }
                                                                else
                                                                {
                                                                    Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] = Constants.class1Obj.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + macEmailMessage.Subject;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.144");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[tempind]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                        }
                                                        catch (Exception exe)
                                                        {
                                                            string strExp1 = string.Format(ConstantsDll.TWELVE, exe);
                                                            LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.145");
                                                        }
                                                    }

                                                    // The intermediate HTML is removed whatever the
                                                    // conversion returned.
                                                    if (System.IO.File.Exists(strDTemp))
                                                    {
                                                        System.IO.File.Delete(strDTemp);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.146");
                                                }
                                                #endregion

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_OLM)
                                            {
                                                // Create the XML file for export
                                                try
                                                {
                                                    string fileSaveContentFilePath = Constants.class1Obj.inputListFinOLMFolderInfo[tempind] + ConstantsDll.TEN + ConstantsDll.FIVENINE + tempindex10.ToString() + ConstantsDll.SIXTY;
                                                    // A failure in CreateXMLFile is logged, and neither
                                                    // count advances for this message.
                                                    Constants.class1Obj.CreateXMLFile(macEmailMessage, amMessage, fileSaveContentFilePath, Constants.class1Obj.inputListFinOLMFolderInfo[tempind], DFP);
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[tempind]++;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.150");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.151");
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT)
                                            {
                                                MapiMessage macEmailMessage1 = null;
                                                bool bReturn10 = true;
                                                Boolean bMsgCheck1 = true;
                                                System.Runtime.CompilerServices.TaskAwaiter<bool> tskNet;
                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                {
                                                    if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                                    {
                                                        break;
                                                    }
                                                }


                                                try
                                                {
                                                    // The message is counted as checked before its
                                                    // attachment list is requested, so a message whose
                                                    // listing fails still counts.
                                                    CountCheckedMessage(tempind);
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch
                                                {

                                                }
                                                Microsoft.Graph.Models.AttachmentCollectionResponse mAttachments = null;
                                                List<String> lAttList = new List<string>();
                                                
                                                var tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mId)).GetAwaiter();
                                                mAttachments = tsk1.GetResult();
                                                


                                                // A null list is retried once after
                                                // RetryUntilNetworkRestoredAsync, and only when
                                                // ConstantsDll.NetNotAvl is set. If NetNotAvlRes is
                                                // 2, StopFlag is set instead, and the current
                                                // message is still finished.
                                                if (mAttachments == null)
                                                {
                                                    if (ConstantsDll.NetNotAvl)
                                                    {
                                                        tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();
                                                      
                                                        if (tskNet.GetResult())
                                                        {
                                                            if (NetNotAvlRes == 2)
                                                            {
                                                                StopFlag = true;
                                                            }
                                                            else
                                                            {
                                                                tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mId)).GetAwaiter();
                                                                mAttachments = tsk1.GetResult();
                                                            }
                                                        }

                                                    }

                                                }


                                                if (mAttachments != null)
                                                {
                                                    do
                                                    {
                                                        if (mAttachments.Value == null)
                                                        {
                                                      
                                                            break;
                                                        }
                                                        for (int iMIndex = 0; iMIndex < mAttachments.Value.Count; iMIndex++)
                                                        {
                                                            Microsoft.Graph.Models.Attachment att = (Microsoft.Graph.Models.Attachment)mAttachments.Value[iMIndex];
                                                            // This starts false only when the attachment filter
                                                            // and the save option are both on. In every other
                                                            // case the attachment counts as already handled and
                                                            // may be deleted without a copy.
                                                            Boolean bAttSaved = !(bFilter5 && bFilter8);


                                                            var boolR = (bool)att.IsInline;

                                                            // Inline attachments are never saved or queued for
                                                            // deletion.
                                                            if (!boolR)
                                                            {

                                                                Boolean bTemp3 = false;


                                                                Int32 LocTemp1 = -1;
                                                                // The extension is the part after the last
                                                                // ConstantsDll.DOT; a name without it gets an empty
                                                                // extension. The comparison with FilterExt is
                                                                // ordinal, so case must match exactly.
                                                                LocTemp1 = att.Name.LastIndexOf(ConstantsDll.DOT);
                                                                String strFileExtension = String.Empty;
                                                                if (LocTemp1 != -1)
                                                                {
                                                                    strFileExtension = att.Name.Substring(LocTemp1 + 1);
                                                                }

                                                                // A content type equal to ConstantsDll.SIXONE
                                                                // replaces the name-based extension with
                                                                // ConstantsDll.SIXTWO before filtering.
                                                                if (att.ContentType == ConstantsDll.SIXONE)
                                                                {
                                                                    bTemp3 = true;
                                                                }

                                                                if (bTemp3)
                                                                {
                                                                    strFileExtension = ConstantsDll.SIXTWO;
                                                                }

                                                                if (bFilter5) //if attachment filter is set
                                                                {
                                                                    if (bFilter6) //if file type filter is set
                                                                    {
                                                                        // With the type filter on, an attachment passes only
                                                                        // if its extension equals an entry of FilterExt
                                                                        // exactly.
                                                                        bReturn10 = false;
                                                                        foreach (string strTemp11 in FilterExt)
                                                                        {
                                                                            if (strFileExtension == strTemp11)
                                                                            {
                                                                                bReturn10 = true;
                                                                                break;
                                                                            }
                                                                        }

                                                                    }


                                                                    if (bFilter7) //if file size filter is set
                                                                    {
                                                                        try
                                                                        {
                                                                            // bMsgCheck1 is cleared before the size test, so a
                                                                            // null Size (the cast throws) or a throwing check
                                                                            // rejects the attachment.
                                                                            bMsgCheck1 = false;
                                                                            bMsgCheck1 = Constants.class1Obj.IsSizeOverAttachmentLimit((Int32)att.Size, dTab3AttSizeCheckDouble1); //true if size within range
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.153");
                                                                        }
                                                                    }

                                                                    if (bFilter8) //save this attachmenr as it matches the filters
                                                                    {
                                                                        Microsoft.Graph.Models.Attachment att1 = null;
                                                                        // The attachment body is downloaded only when both
                                                                        // filters passed.
                                                                        if (bReturn10 && bMsgCheck1)
                                                                        {
                                                                            var tskAtt = Task.Run(() => Constants.class1Obj.AttGetAttachments(mId, att.Id)).GetAwaiter();
                                                                            att1 = tskAtt.GetResult();
                                                                            
                                                                            if (att1 == null)
                                                                            {
                                                                                if (ConstantsDll.NetNotAvl)
                                                                                {
                                                                                    tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                                                    if (tskNet.GetResult())
                                                                                    {
                                                                                        if (NetNotAvlRes == 2)
                                                                                        {
                                                                                            StopFlag = true;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            tskAtt = Task.Run(() => Constants.class1Obj.AttGetAttachments(mId, att.Id)).GetAwaiter();
                                                                                            att1 = tskAtt.GetResult();
                                                                                        }
                                                                                    }

                                                                                }

                                                                            }


                                                                            // If the download is still null after the retry,
                                                                            // nothing is saved and bAttSaved keeps its start
                                                                            // value.
                                                                            if (att1 != null)
                                                                            {
                                                                                Microsoft.Graph.Models.FileAttachment at1 = att1 as Microsoft.Graph.Models.FileAttachment;

                                                                                string strFileName12 = Constants.class1Obj.GetAttName(macEmailMessage1, macEmailMessage, att.Name,iForIndex, iattNameIndex);

                                                                                bAttSaved = Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, curFolder, strFileName12, at1);


                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                                // An id is queued for deletion only when the
                                                                // attachment passed the type and size checks and
                                                                // bAttSaved is true. With bFilter5 and bFilter8 both
                                                                // set, bAttSaved becomes true only from a successful
                                                                // SaveGraphAttachmentToFolder. An attachment whose
                                                                // download or save failed therefore stays in the
                                                                // mailbox. With either flag off nothing is saved,
                                                                // and every matching attachment is queued.
                                                                if (bMsgCheck1 && bReturn10 && bAttSaved)
                                                                {
                                                                    lAttList.Add(att.Id);
                                                                }
                                                            }
                                                        }





                                                        // Pages follow OdataNextLink; an empty link ends the
                                                        // listing.
                                                        if (String.IsNullOrEmpty(mAttachments.OdataNextLink))
                                                        {
                                                            break;
                                                        }

                                                        else
                                                        {
                                                            // Kept in its own variable because mAttachments
                                                            // becomes null on a failed fetch, and the retry
                                                            // still needs the page whose next link is followed.
                                                            var prevAttachments = mAttachments;
                                                            tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mId, prevAttachments)).GetAwaiter();
                                                            mAttachments = tsk1.GetResult();
                                                            if (mAttachments == null)
                                                            {
                                                                if (ConstantsDll.NetNotAvl)
                                                                {
                                                                    tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                                    if (tskNet.GetResult())
                                                                    {
                                                                        if (NetNotAvlRes == 2)
                                                                        {
                                                                            StopFlag = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mId, prevAttachments)).GetAwaiter();
                                                                            mAttachments = tsk1.GetResult();
                                                                        }
                                                                    }

                                                                }

                                                            }
                                                            // A page that cannot be fetched ends the listing.
                                                            // Ids queued from earlier pages are still deleted
                                                            // below.
                                                            if (mAttachments == null)
                                                            {
                                                                break; // no more attachs
                                                            }
                                                        }
                                                        
                                                    }
                                                    while (true);
                                                }
                                                int iTotAtt = 0;
                                                

                                                // Deletion runs only after every page of the
                                                // attachment list has been read, with one Graph call
                                                // per queued id. A false result is retried once
                                                // after the network wait. An attachment that still
                                                // fails is skipped and not counted.
                                                while (iTotAtt < lAttList.Count)
                                                {
                                                 

                                                    try
                                                    {
                                                        // The lambda captures the variable iTotAtt, not its
                                                        // value. Blocking on GetResult before iTotAtt is
                                                        // advanced keeps the index fixed while the call
                                                        // runs.
                                                        var tskDel = Task.Run(() => Constants.class1Obj.markGraphMessageDel(mId, lAttList[iTotAtt])).GetAwaiter();
                                                        var resT = tskDel.GetResult();
                                                        
                                                        if (!resT)
                                                        {
                                                            if (ConstantsDll.NetNotAvl)
                                                            {
                                                                tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                                if (tskNet.GetResult())
                                                                {
                                                                    if (NetNotAvlRes == 2)
                                                                    {
                                                                        StopFlag = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        tskDel = Task.Run(() => Constants.class1Obj.markGraphMessageDel(mId, lAttList[iTotAtt])).GetAwaiter();
                                                                        resT = tskDel.GetResult();
                                                                    }
                                                                }

                                                            }

                                                        }
                                                     
                                                        
                                                        if (resT)
                                                        {
                                                            // Only confirmed deletions advance the folder and
                                                            // run totals. DeletedAttPerFolderCountList receives
                                                            // the running per-folder total, not an increment.
                                                            iTotAttRemovedInFolder++;
                                                            iTotAttDeletedCount++;
                                                            Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;

                                                        }
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        // Under the TWOFIVE product type, deletion stops
                                                        // once the run total reaches ATTACHMENTCOUNT20, and
                                                        // the remaining queued ids are left in place.
                                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                        {
                                                            if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                                            {
                                                                break;
                                                            }
                                                        } 

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" "+ strExp + " in VC.1.156");
                                                    }
                                                    iTotAtt++;
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH)
                                            {
                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                {
                                                    if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                                    {
                                                        break;
                                                    }
                                                }

                                                // With iExtractAttFlag == 1, only messages that have
                                                // attachments are scanned for addresses. Others are
                                                // skipped before CountCheckedMessage.
                                                if (iExtractAttFlag == 1)
                                                {
                                                    if (!((macEmailMessage.Attachments != null && macEmailMessage.Attachments.Count > 0)))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                CountCheckedMessage(tempind);
                                                if (macEmailMessage.From != null)
                                                {
                                                    if (!String.IsNullOrEmpty(macEmailMessage.From.Address))
                                                    {
                                                        try
                                                        {
                                                            // In single-CSV mode an address is written once per
                                                            // run: it must be absent from all five lists (From,
                                                            // To, Cc, Bcc and Body). The attachment counters are
                                                            // reused here to count written addresses.
                                                            if (iSingleCsv == 1)
                                                            {
                                                                if (!Constants.class1Obj.FindFileInFromFList(macEmailMessage.From.Address))
                                                                {
                                                                    if (!Constants.class1Obj.FindFileInToFList(macEmailMessage.From.Address))
                                                                    {
                                                                        if (!Constants.class1Obj.FindFileInCcFList(macEmailMessage.From.Address))
                                                                        {
                                                                            if (!Constants.class1Obj.FindFileInBccFList(macEmailMessage.From.Address))
                                                                            {
                                                                                if (!Constants.class1Obj.FindFileInBodyFList(macEmailMessage.From.Address))
                                                                                {
                                                                                    Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, macEmailMessage.From);
                                                                                    iTotAttRemovedInFolder++;
                                                                                    iTotAttDeletedCount++;
                                                                                    Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                    Constants.class1Obj.FromListF.Add(macEmailMessage.From.Address);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Per-folder mode writes each kind of address to its
                                                                // own file in the folder's directory under
                                                                // PathForDropBoxWork. Duplicates are checked only
                                                                // within the matching list, so an address can appear
                                                                // in both the From and To files.
                                                                if (!Constants.class1Obj.FindFileInFromFList(macEmailMessage.From.Address))
                                                                {
                                                                    Constants.class1Obj.writeEmailAddr(PathForDropBoxWork + ConstantsDll.TEN + curFolderList[tempind], ConstantsDll.FROMCSV, macEmailMessage.From);
                                                                    iTotAttRemovedInFolder++;
                                                                    iTotAttDeletedCount++;
                                                                    Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                    Constants.class1Obj.FromListF.Add(macEmailMessage.From.Address);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.161");
                                                        }
                                                    }
                                                }
                                                try
                                                {
                                                    MailAddressCollection mergedColl = new MailAddressCollection();
                                                    // Recipients are keyed on addTo.ToString(), while
                                                    // the sender is keyed on its Address property.
                                                    foreach (MailAddress addTo in macEmailMessage.To)
                                                    {
                                                        if (iSingleCsv == 1)
                                                        {
                                                            if (!Constants.class1Obj.FindFileInFromFList(addTo.ToString()))
                                                            {
                                                                if (!Constants.class1Obj.FindFileInToFList(addTo.ToString()))
                                                                {
                                                                    if (!Constants.class1Obj.FindFileInCcFList(addTo.ToString()))
                                                                    {
                                                                        if (!Constants.class1Obj.FindFileInBccFList(addTo.ToString()))
                                                                        {
                                                                            if (!Constants.class1Obj.FindFileInBodyFList(addTo.ToString()))
                                                                            {
                                                                                Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, addTo);
                                                                                iTotAttRemovedInFolder++;
                                                                                iTotAttDeletedCount++;
                                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                Constants.class1Obj.ToListF.Add(addTo.ToString());
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (!Constants.class1Obj.FindFileInToFList(addTo.ToString()))
                                                            {
                                                                Constants.class1Obj.writeEmailAddr(PathForDropBoxWork + ConstantsDll.TEN + curFolderList[tempind], ConstantsDll.TOCSV, addTo);
                                                                iTotAttRemovedInFolder++;
                                                                iTotAttDeletedCount++;
                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                Constants.class1Obj.ToListF.Add(addTo.ToString());
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.162");
                                                }
                                                try
                                                {
                                                    MailAddressCollection mergedColl = new MailAddressCollection();
                                                    foreach (MailAddress addTo in macEmailMessage.CC)
                                                    {
                                                        if (iSingleCsv == 1)
                                                        {
                                                            if (!Constants.class1Obj.FindFileInFromFList(addTo.ToString()))
                                                            {
                                                                if (!Constants.class1Obj.FindFileInToFList(addTo.ToString()))
                                                                {
                                                                    if (!Constants.class1Obj.FindFileInCcFList(addTo.ToString()))
                                                                    {
                                                                        if (!Constants.class1Obj.FindFileInBccFList(addTo.ToString()))
                                                                        {
                                                                            if (!Constants.class1Obj.FindFileInBodyFList(addTo.ToString()))
                                                                            {
                                                                                Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, addTo);
                                                                                iTotAttRemovedInFolder++;
                                                                                iTotAttDeletedCount++;
                                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                Constants.class1Obj.CcListF.Add(addTo.ToString());
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (!Constants.class1Obj.FindFileInCcFList(addTo.ToString()))
                                                            {
                                                                Constants.class1Obj.writeEmailAddr(PathForDropBoxWork + ConstantsDll.TEN + curFolderList[tempind], ConstantsDll.CCCSV, addTo);
                                                                iTotAttRemovedInFolder++;
                                                                iTotAttDeletedCount++;
                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                Constants.class1Obj.CcListF.Add(addTo.ToString());
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.164");
                                                }
                                                try
                                                {
                                                    MailAddressCollection mergedColl = new MailAddressCollection();
                                                    foreach (MailAddress addTo in macEmailMessage.Bcc)
                                                    {
                                                        if (iSingleCsv == 1)
                                                        {
                                                            if (!Constants.class1Obj.FindFileInFromFList(addTo.ToString()))
                                                            {
                                                                if (!Constants.class1Obj.FindFileInToFList(addTo.ToString()))
                                                                {
                                                                    if (!Constants.class1Obj.FindFileInCcFList(addTo.ToString()))
                                                                    {
                                                                        if (!Constants.class1Obj.FindFileInBccFList(addTo.ToString()))
                                                                        {
                                                                            if (!Constants.class1Obj.FindFileInBodyFList(addTo.ToString()))
                                                                            {
                                                                                Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, addTo);
                                                                                iTotAttRemovedInFolder++;
                                                                                iTotAttDeletedCount++;
                                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                Constants.class1Obj.BccListF.Add(addTo.ToString());
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (!Constants.class1Obj.FindFileInBccFList(addTo.ToString()))
                                                            {
                                                                Constants.class1Obj.writeEmailAddr(PathForDropBoxWork + ConstantsDll.TEN + curFolderList[tempind], ConstantsDll.BCCCSV, addTo);
                                                                iTotAttRemovedInFolder++;
                                                                iTotAttDeletedCount++;
                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                Constants.class1Obj.BccListF.Add(addTo.ToString());
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.165");
                                                }
                                                try
                                                {
                                                    // BodyList is cleared per folder, not per message,
                                                    // before this loop reads it.
                                                    Constants.class1Obj.GetEmailFromMessageBody(macEmailMessage.Body);
                                                    foreach (string sFullAddress in Constants.class1Obj.BodyList)
                                                    {
                                                        if (iSingleCsv == 1)
                                                        {
                                                            if (!Constants.class1Obj.FindFileInFromFList(sFullAddress))
                                                            {
                                                                if (!Constants.class1Obj.FindFileInToFList(sFullAddress))
                                                                {
                                                                    if (!Constants.class1Obj.FindFileInCcFList(sFullAddress))
                                                                    {
                                                                        if (!Constants.class1Obj.FindFileInBccFList(sFullAddress))
                                                                        {
                                                                            if (!Constants.class1Obj.FindFileInBodyFList(sFullAddress))
                                                                            {
                                                                                Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, (MailAddress)sFullAddress);
                                                                                iTotAttRemovedInFolder++;
                                                                                iTotAttDeletedCount++;
                                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                Constants.class1Obj.BodyListF.Add(sFullAddress);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Body addresses go through writeEmailAddrFromBody,
                                                            // which takes the raw string rather than a
                                                            // MailAddress.
                                                            if (!Constants.class1Obj.FindFileInBodyFList(sFullAddress))
                                                            {
                                                                Constants.class1Obj.writeEmailAddrFromBody(PathForDropBoxWork + ConstantsDll.TEN + curFolderList[tempind], ConstantsDll.BODYCSV, sFullAddress);
                                                                iTotAttRemovedInFolder++;
                                                                iTotAttDeletedCount++;
                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                Constants.class1Obj.BodyListF.Add(sFullAddress);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.166");
                                                }

                                            }
                                            else if (iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                                            {
                                                // Saves matching attachments without deleting them;
                                                // the deletion counters here count saved files.
                                                MapiMessage macEmailMessage1 = null;
                                                bool bReturn10 = true;
                                                bool bMsgCheck1 = true;
                                                System.Runtime.CompilerServices.TaskAwaiter<bool> tskNet;
                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                {
                                                    if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                                    {
                                                        break;
                                                    }
                                                }


                                                try
                                                {
                                                    CountCheckedMessage(tempind);
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch
                                                {
                                                }
                                                
                                                Microsoft.Graph.Models.AttachmentCollectionResponse mAttachments = null;
                                                
                                                var tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mId)).GetAwaiter();
                                                mAttachments = tsk1.GetResult();
                                                

                                                if (mAttachments == null)
                                                {
                                                    if (ConstantsDll.NetNotAvl)
                                                    {
                                                        tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                        

                                                        if (tskNet.GetResult())
                                                        {
                                                            if (NetNotAvlRes == 2)
                                                            {
                                                                StopFlag = true;
                                                            }
                                                            else
                                                            {
                                                                tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mId)).GetAwaiter();
                                                                mAttachments = tsk1.GetResult();
                                                            }
                                                        }

                                                    }

                                                }



                                                if (mAttachments != null)
                                                {
                                                    do
                                                    {
                                                        if (mAttachments.Value == null)
                                                        {
                                                      
                                                            break;
                                                        }
                                                        for (int iMIndex = 0; iMIndex < mAttachments.Value.Count; iMIndex++)
                                                        {
                                                            Microsoft.Graph.Models.Attachment att= (Microsoft.Graph.Models.Attachment)mAttachments.Value[iMIndex];



                                                            var boolR = (bool)att.IsInline;

                                                            if (!boolR)
                                                            {

                                                                Boolean bTemp3 = false;


                                                                Int32 LocTemp1 = -1;
                                                                LocTemp1 = att.Name.LastIndexOf(ConstantsDll.DOT);
                                                                String strFileExtension = String.Empty;
                                                                if (LocTemp1 != -1)
                                                                {
                                                                    strFileExtension = att.Name.Substring(LocTemp1 + 1);
                                                                }

                                                                if (att.ContentType == ConstantsDll.SIXONE)
                                                                {
                                                                    bTemp3 = true;
                                                                }

                                                                if (bTemp3)
                                                                {
                                                                    strFileExtension = ConstantsDll.SIXTWO;
                                                                }

                                                                if (bFilter5) //if attachment filter is set
                                                                {
                                                                    if (bFilter6) //if file type filter is set
                                                                    {
                                                                        bReturn10 = false;
                                                                        foreach (string strTemp11 in FilterExt)
                                                                        {
                                                                            if (strFileExtension == strTemp11)
                                                                            {
                                                                                bReturn10 = true;
                                                                                break;
                                                                            }
                                                                        }

                                                                    }


                                                                    if (bFilter7) //if file size filter is set
                                                                    {
                                                                        try
                                                                        {
                                                                            bMsgCheck1 = false;
                                                                            bMsgCheck1 = Constants.class1Obj.IsSizeOverAttachmentLimit((Int32)att.Size, dTab3AttSizeCheckDouble1); //true if size within range
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.153");
                                                                        }
                                                                    }






                                                                }

                                                                // Unlike the ATTACHMENT branch, saving here depends
                                                                // on bFilter8 alone, even when bFilter5 is off.
                                                                if (bFilter8) //save this attachmenr as it matches the filters
                                                                {
                                                                    Microsoft.Graph.Models.Attachment att1 = null;
                                                                    if (bReturn10 && bMsgCheck1)
                                                                    {
                                                                        var tskAtt = Task.Run(() => Constants.class1Obj.AttGetAttachments(mId, att.Id)).GetAwaiter();
                                                                        att1 = tskAtt.GetResult();
                                                                       
                                                                        if (att1 == null)
                                                                        {
                                                                            if (ConstantsDll.NetNotAvl)
                                                                            {
                                                                                tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                                                if (tskNet.GetResult())
                                                                                {
                                                                                    if (NetNotAvlRes == 2)
                                                                                    {
                                                                                        StopFlag = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        tskAtt = Task.Run(() => Constants.class1Obj.AttGetAttachments(mId, att.Id)).GetAwaiter();
                                                                                        att1 = tskAtt.GetResult();
                                                                                    }
                                                                                }

                                                                            }

                                                                        }


                                                                        if (att1 != null)
                                                                        {
                                                                            Microsoft.Graph.Models.FileAttachment at1 = att1 as Microsoft.Graph.Models.FileAttachment;

                                                                            string strFileName12 = Constants.class1Obj.GetAttName(macEmailMessage1, macEmailMessage, att.Name,iForIndex, iattNameIndex);

                                                                            // Each successful save adds to the folder and run
                                                                            // counters and to iTotAttDeletedEmailsCount.
                                                                            if (Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, curFolder, strFileName12, at1))
                                                                            {


                                                                                iTotAttRemovedInFolder++;
                                                                                iTotAttDeletedCount++;
                                                                                Constants.class1Obj.DeletedAttPerFolderCountList[tempind] = iTotAttRemovedInFolder;
                                                                                iTotAttDeletedEmailsCount++;
                                                                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                                                                {
                                                                                    if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                                                                    {
                                                                                        // This break leaves only the loop over the current
                                                                                        // page's attachments.
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }


                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }


                                                        if (String.IsNullOrEmpty(mAttachments.OdataNextLink))
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            var prevAttachments = mAttachments;
                                                            tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mId, prevAttachments)).GetAwaiter();
                                                            mAttachments = tsk1.GetResult();
                                                            if (mAttachments == null)
                                                            {
                                                                if (ConstantsDll.NetNotAvl)
                                                                {
                                                                    tskNet = RetryUntilNetworkRestoredAsync().GetAwaiter();

                                                                    if (tskNet.GetResult())
                                                                    {
                                                                        if (NetNotAvlRes == 2)
                                                                        {
                                                                            StopFlag = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            tsk1 = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mId, prevAttachments)).GetAwaiter();
                                                                            mAttachments = tsk1.GetResult();
                                                                        }
                                                                    }

                                                                }

                                                            }
                                                            if (mAttachments == null)
                                                            {
                                                                break; // no more attachs
                                                            }
                                                        }
                                                      
                                                    }
                                                    while (true);
                                                }

                                            }

                                            try
                                            {
                                                // DROPBOX and G_DRIVEBACKUP leave the intermediate
                                                // bar untouched here.
                                                if (iExportType != ConstantsDll.IEXPORTTYPE_DROPBOX && iExportType != ConstantsDll.IEXPORTTYPE_G_DRIVEBACKUP)
                                                {
                                                    IntermediateProgress = ComputeIntermediateProgress(tempind, iTotMsgTotalCount);
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateIntermediateProgressBar();
                                                    });
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.169");
                                            }
                                            // A stop requested while this message was handled ends
                                            // the page after it.
                                            if (StopFlag)
                                            {
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" "+ strExp + " in VC.1.170");
                                        }
                                        iCntForMessages++;
                                    }
                                    iForLn1++;
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.171");
                                    try
                                    {
                                        string strExp1 = String.Empty;
                                        strExp1 = ConstantsDll.SEVENTHREE + iTotalMessages.ToString();
                                        if (objSManualMsg1400.Length > 0)
                                        {
                                            strExp1 = strExp1 + ConstantsDll.SEVENFOUR + ind.ToString() + ConstantsDll.LEFTPARAOWP + objSManualMsg1400 + ConstantsDll.TENTWOEIGHT;
                                        }
                                        if (objSManualMsg1401.Length > 0)
                                        {
                                            strExp1 = strExp1 + ConstantsDll.SEVENFOUR + ind.ToString() + ConstantsDll.LEFTPARAOWP + objSManualMsg1401 + ConstantsDll.TENTWOEIGHT;
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        string strExp1 = string.Format(ConstantsDll.TWELVE, ex1);
                                        LogDll.WriteErrorLog(" "+ strExp1 + " in VC.1.172");
                                    }

                                }
                                #endregion

                                #region Progress Bar
                                // Reached only by messages whose branch did not continue and by
                                // messages excluded by the filters. It advances the intermediate
                                // bar for the folder at iForIndex.
                                try
                                {
                                    if (iExportType != ConstantsDll.IEXPORTTYPE_DROPBOX && iExportType != ConstantsDll.IEXPORTTYPE_G_DRIVEBACKUP)
                                    {
                                        IntermediateProgress = ComputeIntermediateProgress(iForIndex, iTotMsgTotalCount);
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateIntermediateProgressBar();
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.173");
                                }
                                #endregion
                            }

                            if (StopFlag)
                            {
                                break;
                            }
                            // The cap is checked again after each page, so a cap reached mid-page
                            // also stops paging.
                            if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                            {
                                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                {
                                    if (iTotAttDeletedCount >= ConstantsDll.ATTACHMENTCOUNT20)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                                    {
                                        if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= ConstantsDll.ATTACHMENTCOUNT25)
                                        {
                                            break;
                                        }
                                    }
                                }
                                catch
                                {

                                }

                            }
                            // start is the position of the next page. Example with pagesize 200
                            // and 450 messages: requests start at 1, 201 and 401, and the third
                            // page returns 50 items, which ends the loop. A folder of exactly 400
                            // messages needs a third request starting at 401, which comes back
                            // empty.
                            ConstantsDll.start += iForIndexMessages;
                            // A page with fewer than pagesize items is taken as the last one, and
                            // the server is not asked again.
                            if (iForIndexMessages < ConstantsDll.pagesize)
                                break;
                            iFlag1 = 0;
                        }
                        finally
                        {
                            // JsonDocument rents pooled memory. Every JsonElement taken from
                            // respJson, including item and root2, is invalid after this Dispose,
                            // so all reads from the page must happen inside the try.
                            respJson.Dispose();
                        }


                    } //  end of PageSize while
                    #endregion

                    #region  Upload of files to DROPBOX or GOOGLEDRIVE
                    if (iExportType == ConstantsDll.IEXPORTTYPE_DROPBOX)
                    {
                        //until the uploads are complete we cannot cntinue
                        int iplus11 = 0;

                        // Waits for a running batch upload for at most ONTHDL + 1 sleeps of FIHUDL
                        // each. After that the final upload starts even if the thread is still
                        // running.
                        while (bIsThreadRunning)
                        {
                            if (iplus11 > ConstantsDll.ONTHDL)
                            {
                                break;
                            }
                            Thread.Sleep(ConstantsDll.FIHUDL);
                            iplus11++;
                        }

                        // iLastUpload = 1 is set before the final StartDropBoxSaving call; batch
                        // uploads during the folder use 0.
                        ConstantsDll.iLastUpload = 1;
                        DropBoxImplDll.StartDropBoxSaving();

                        Constants.nSObject = this;

                        // Only files matching ConstantsDll.SEVENSEVEN directly in PathForDropBox
                        // are handled next; subdirectories are not searched.
                        System.Collections.Generic.IEnumerable<string> fileList = System.IO.Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);

                        int ifilecnt1dp2 = 0;
                        foreach (string currentFile in fileList)
                        {
                            if (System.IO.File.Exists(currentFile))
                            {
                                string fileNameDropBox = currentFile;
                                // Each matched name loses its last seven characters, and the file
                                // is renamed to the result. If a file with that name already
                                // exists, File.Move throws, and the run ends through the outermost
                                // catch.
                                fileNameDropBox = currentFile.Remove(currentFile.Length - 7);
                                System.IO.File.Move(currentFile, fileNameDropBox);
                                ifilecnt1dp2++;
                            }
                        }

                        // When no file matched, PathForDropBox is deleted with everything under
                        // it.
                        if (ifilecnt1dp2 == 0)
                        {
                            System.IO.Directory.Delete(ConstantsDll.PathForDropBox, true);
                        }

                    }

                    if (iExportType == ConstantsDll.IEXPORTTYPE_G_DRIVEBACKUP)
                    {
                        int iplus11 = 0;

                        while (bIsThreadRunning)
                        {
                            if (iplus11 > ConstantsDll.ONTHDL)
                            {
                                break;
                            }
                            Thread.Sleep(ConstantsDll.FIHUDL);
                            iplus11++;
                        }

                        ConstantsDll.iLastUpload = 1;

                        // Same sequence as the Dropbox block, with GoogleDriveAPIV3Dll.upload as
                        // the final upload.
                        GoogleDriveAPIV3Dll.upload();

                        Constants.nSObject = this;

                        System.Collections.Generic.IEnumerable<string> fileList = System.IO.Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);

                        int ifilecnt1gd2 = 0;
                        foreach (string currentFile in fileList)
                        {
                            if (System.IO.File.Exists(currentFile))
                            {
                                string fileNameG = currentFile;
                                fileNameG = currentFile.Remove(currentFile.Length - 7);
                                System.IO.File.Move(currentFile, fileNameG);
                                ifilecnt1gd2++;
                            }
                        }


                        if (ifilecnt1gd2 == 0)
                        {
                            System.IO.Directory.Delete(ConstantsDll.PathForDropBox, true);
                        }
                    }


                    #endregion


                    if (StopFlag)
                    {
                        //stopped in between the Export operation
                        Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT;

                    }
                    else
                    {
                        if (iFlag1 == 2)
                        {
                            //No messages to export
                            Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
                        }
                        else
                        {
                            //Export Successfull
                            Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE;
                        }
                    }


                    // The main bar after each folder is ProgressValue times the number of folders
                    // done, e.g. 25 * (3 + 1) = 100 after the folder at index 3.
                    Progress = ProgressValue * (iForIndex + 1);
                    BeginInvokeOnMainThread(() =>
                    {
                        UpdateProgressBar();
                    });
                    LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);

                    if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT || iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH || iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                    {
                        // Called once per folder for the attachment export types, after all
                        // CountCheckedMessage calls for that folder.
                        SettleCheckedMessage();
                        LogDll.WriteLog(ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
                    }
                    else
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
                    }
                    LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex].ToString());
                    try
                    {
                        // FailedSub and FailedDate are paired by index. Each line is written in
                        // its own try, so a shorter FailedDate list does not stop the subject
                        // lines.
                        if (FailedSub.Count > 1)
                        {
                            LogDll.WriteLog(ConstantsDll.FIRSTFAIL);
                            int indextab3Sub = 0;
                            foreach (string i3sub1 in FailedSub)
                            {
                                try
                                {
                                    LogDll.WriteLog(ConstantsDll.SECSTRFAIL + FailedSub[indextab3Sub]);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    LogDll.WriteLog(ConstantsDll.THIRSTRFAIL + FailedDate[indextab3Sub]);
                                }
                                catch
                                {
                                }
                                LogDll.WriteLog(ConstantsDll.FTHSTRFAIL);
                                indextab3Sub++;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Indices are appended to ConstantsDll.HSTRFAIL with ConstantsDll.SFOURZERO
                    // between them. Indices 3 and 8 give HSTRFAIL + SFOURZERO + 3 + SFOURZERO + 8.
                    if (NewFailedList.Count > 0)
                    {
                        string lastfailnumbers = ConstantsDll.HSTRFAIL;
                        foreach (int newfailindexwrite in NewFailedList)
                        {
                            if (lastfailnumbers.Length < 1)
                            {
                                lastfailnumbers = newfailindexwrite.ToString();
                            }
                            else
                            {
                                lastfailnumbers = lastfailnumbers + ConstantsDll.SFOURZERO + newfailindexwrite.ToString();
                            }
                        }
                        LogDll.WriteLog(ConstantsDll.EIGHTFOUR + lastfailnumbers);
                    }
                    if (iLibFlag == ConstantsDll.DOTNETMAILKIT && FailedList.Count > 0)
                    {
                        string lastfailnumbers = ConstantsDll.HSTRFAIL;
                        foreach (int newfailindexwrite in NewFailedList)
                        {
                            if (lastfailnumbers.Length < 1)
                            {
                                lastfailnumbers = newfailindexwrite.ToString();
                            }
                            else
                            {
                                lastfailnumbers = lastfailnumbers + ConstantsDll.SFOURZERO + newfailindexwrite.ToString();
                            }
                        }
                        LogDll.WriteLog(ConstantsDll.EIGHTFOUR + lastfailnumbers);
                    }
                    LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex].ToString());
                    if (iExportType == ConstantsDll.IEXPORTTYPE_ATTACHMENT)
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTSIX + iTotAttRemovedInFolder.ToString());
                    }
                    if (iExportType == ConstantsDll.IEXPORTTYPE_OFFICE365_ATTACH)
                    {
                        LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + iTotAttRemovedInFolder.ToString());
                    }
                    if (iExportType == ConstantsDll.IEXPORTTYPE_G_ATTACH)
                    {
                        LogDll.WriteLog(ConstantsDll.TENNINTEEN + iTotAttRemovedInFolder.ToString());
                    }
                    LogDll.WriteLog(ConstantsDll.SIX);
                    LogDll.WriteLog(ConstantsDll.FOUR);
                    // for the Progress bar
                    iCurMsgFilesCount++;


                    // Advanced last, so every per-folder list entry written above used this
                    // folder's index.
                    iForIndex++;
                }
                #endregion


                // Runs once after all folders. Errors here are only logged, so the completion
                // callbacks below are still queued.
                try
                {
                    if (iLibFlag == ConstantsDll.DOTNETMAILBEE)
                    {
                        if (objIcl != null)
                        {
                            objIcl.Disconnect();
                        }
                    }
                    if (iLibFlag == ConstantsDll.DOTNETMAILKIT)
                    {
                        if (emailClient != null)
                        {
                            emailClient.Dispose();
                        }
                    }
                   
                    if (objMailBeeDest != null)
                    {
                        objMailBeeDest.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    string strExp = string.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" "+ strExp + " in VC.1.271");
                }

                // bMainThreadComplete is set before the completion callbacks are queued. Both
                // callbacks are queued on the main thread in this order, so MainThreadCompleteProc
                // runs before EnableStartBackupButton.
                bMainThreadComplete = true;
                BeginInvokeOnMainThread(() =>
                {
                    MainThreadCompleteProc();
                });
                BeginInvokeOnMainThread(() =>
                {
                    EnableStartBackupButton();
                });
            }
            catch (Exception ex)
            {
                // Any exception that escapes the folder loop lands here. It is logged and the
                // start button re-enabled, but MainThreadCompleteProc is not queued and
                // bMainThreadComplete keeps its current value.
                string strExp = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" "+ strExp + " in VC.1.272");

                BeginInvokeOnMainThread(() =>
                {
                    EnableStartBackupButton();
                });
            }
        }
    }
}

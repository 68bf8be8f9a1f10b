/*
 * Copies the folders listed in Constants.class1Obj.inputListFin out of an Exchange or Office 365
 * mailbox, reached through an Aspose EWS client, into the destination chosen by iExportType, and
 * runs on a background worker thread. For each folder it resolves the slash-separated path to an
 * EWS folder URI and lists items page by page. From the first page it decides whether the folder
 * holds tasks, appointments, contacts or mail, and sends each item down the matching branch:
 * Microsoft Graph message creation, contact or calendar creation, MSG or ICS files, or CSV rows.
 * Per-folder results live in parallel lists on Constants.class1Obj that are all indexed by
 * iForIndex, so that counter advances once on every path that moves on to the next folder. UI work
 * is posted with BeginInvokeOnMainThread, and ToFileNamePart turns a subject into a file name for
 * the desktop EML fallback used when Graph creation keeps throwing.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using NReco.Csv;
using System.Net.Http;
using System.Collections;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Handles a BackgroundWorker DoWork event, so it runs off the main thread and every UI
        /// call goes through BeginInvokeOnMainThread. The work sits in an outer try whose catch
        /// still queues MainThreadCompleteProc, re-enables the start button and shows the X button,
        /// so an exception that no inner handler catches ends the whole run instead of leaving the
        /// UI locked.
        /// </summary>
        private void bkThreadTab4Next_DoWorkSourceOffice365TO(object sender, DoWorkEventArgs eArgs)
        {

            // These four strings and the Apple silicon flag start with defaults so that, if
            // hardware detection throws and the empty catch swallows it, BeginSavingLogReport
            // still receives non-null values.
            string strManufacturer = string.Empty;
            string strModel = string.Empty;
            string strFamily = string.Empty;
            string strBinary = string.Empty;
            bool actualAppleSiliconStatus = false;
            try
            {
                // Detection is best effort: a failure here leaves actualAppleSiliconStatus false
                // and the strings empty, and the export carries on regardless.
                actualAppleSiliconStatus = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref strManufacturer, ref strModel, ref strFamily, ref strBinary);
            }
            catch
            {
            }

            try
            {
                // Writes the opening of the log report from the manufacturer string and the
                // silicon flag; a failure is logged with the code VC.3.001 and does not stop the
                // export.
                BeginSavingLogReport(strManufacturer, actualAppleSiliconStatus);
            }
            catch (Exception ex)
            {
                string msg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + msg + " in VC.3.001");
            }

            // flag1 chooses how the non-default destination path is joined in the folder loop: 1
            // joins the parts with MailBeeDelimeterDest, while the other branch joins them mostly
            // with ConstantsDll.TEN. It is set to 1 here and not reassigned in this method.
            int flag1 = 1;

            // The destination delimiter is fixed before any destination path is built, so every
            // path joined with MailBeeDelimeterDest in the folder loop uses forward slashes.
            Constants.class1Obj.MailBeeDelimeterDest = "/";

            try
            {

                // The export type label is only written to the log; the numeric iExportType is
                // what drives every branch below.
                string ExportTypeLabel = Constants.class1Obj.GetExportTypeString(iExportType);

                LogDll.WriteLog(ConstantsDll.THREE + ExportTypeLabel);
                LogDll.WriteLog(ConstantsDll.FOUR);

                // Client stays null unless one of the source branches below connects. If
                // selectedSource matches none of NINETEEN, TWENTY or FO, later calls on it throw
                // into their own catch blocks.
                IEWSClient Client = null;

                ThreadInitializaion();

                // Progress and upload bookkeeping in ConstantsDll and in the instance fields is
                // reset before any folder is touched. A second run from the same view therefore
                // does not inherit counts or queued upload files from the first.
                ConstantsDll.iFileIndexForProgress = ConstantsDll.ZEDL;
                ConstantsDll.iLastUpload = ConstantsDll.ZEDL;
                ConstantsDll.lUploadFiles.Clear();
                iUploadCount = ConstantsDll.ZEDL;
                bIsThreadRunning = false;

                // The format gives the day, the abbreviated month name and the year, then hours,
                // minutes and seconds separated by hyphens. It contains no colons or slashes, so
                // the value can be used inside folder names.
                string timeStamp = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");

                folderInfo_Write = null;
                FolderInfo fio = null;

                ConstantsDll.strDestRoot = strDestFilePathTab3;

                string rootTimeStamp = timeStamp;

                // For types 17 and 23 the destination root DFP is PRODUCTROOTDIR, then
                // ConstantsDll.NINE, then the timestamp, so each run writes under its own root.
                if (iExportType == 17 || iExportType == 23)
                {
                    DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + rootTimeStamp;
                }

                string parentFol = string.Empty;
                // When bDF is false the timestamped root is also created through CreateFolderOut,
                // and its return value is kept in parentFol. Mail folders later replace parentFol
                // with the folder they create, and parentFol is passed as the parent to the Graph
                // message calls.
                if (!bDF)
                {

                    if (iExportType == 17 || iExportType == 23)
                    {
                        DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + rootTimeStamp;
                        parentFol = Constants.class1Obj.CreateFolderOut(DFP); ;
                    }
                }

                // Run-wide counters for the folder index, the intermediate progress bar, the
                // display count and the thread count start at zero. From here on iForIndex indexes
                // every per-folder list.
                iForIndex = ConstantsDll.ZEDL;
                IntermediateProgress = ConstantsDll.ZEDL;
                iCurMsgFilesCount = ConstantsDll.ZEDL;
                iFileCountForDispaly = ConstantsDll.ZEDL;
                iCurThreadCount = ConstantsDll.ZEDL;
                // These two locals are declared null for the disconnect-and-dispose step that
                // follows the folder loop.
                ImapClient IC = null;
                MailBee.ImapMail.Imap ii = null;

                try
                {

                    // Opens the source EWS client. NINETEEN and TWENTY connect with URI, user
                    // name, password and domain. FO connects with credentialsSource when it is
                    // non-null and otherwise with the email and password, each against its own URI
                    // field.
                    if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
                    {
                        Client = EWSClient.GetEWSClient(strExchangeURIName, strMailUserName, Tab1SourcePass, strExchangeDomainName);
                    }
                    else if (selectedSource == ConstantsDll.FO)
                    {

                        if (credentialsSource != null)
                        {
                            try
                            {
                                Client = EWSClient.GetEWSClient(strOffice365URINameSource, credentialsSource);
                            }
                            catch (Exception ex)
                            {
                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + msg + " in VC.3.010");
                                // The second test looks for "401" anywhere in the message, so it
                                // also covers the first. Any such failure refreshes through
                                // RefreshOffice365SourceToken and reconnects once. That retry is
                                // not wrapped, so a second failure reaches the outer catch, which
                                // shows the connection alert and returns. Failures without 401 are
                                // only logged, and Client then stays null.
                                if (ex.Message.IndexOf("The request failed with HTTP status 401", ConstantsDll.ZEDL) != -1 || ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                {
                                    RefreshOffice365SourceToken(ref Client, "");
                                    Client = EWSClient.GetEWSClient(strOffice365URINameSource, credentialsSource);
                                }
                            }

                        }
                        else
                        {

                            try
                            {
                                Client = EWSClient.GetEWSClient(strOffice365URIName, Tab1SourceEmail, Tab1SourcePass);
                            }
                            catch (Exception ex)
                            {
                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + msg + " in VC.3.011");
                                // This is the same single refresh-and-reconnect as in the
                                // credentialsSource branch, here with the email and password
                                // against strOffice365URIName.
                                if (ex.Message.IndexOf("The request failed with HTTP status 401", ConstantsDll.ZEDL) != -1 || ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                {
                                    RefreshOffice365SourceToken(ref Client, "");
                                    Client = EWSClient.GetEWSClient(strOffice365URIName, Tab1SourceEmail, Tab1SourcePass);
                                }
                            }

                        }

                    }
                }
                catch (Exception ex)
                {

                    // Reached when connecting throws outside the inner handlers or when a
                    // reconnect retry fails. Connection1AlertResponse is reset to zero before the
                    // alert is queued. The method returns before the start button is disabled and
                    // before any folder has been processed.
                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + msg + " in VC.3.012");

                    Connection1AlertResponse = ConstantsDll.ZEDL;
                    BeginInvokeOnMainThread(() =>
                    {
                        Connection1Alert1();
                    });

                    return;
                }

                // The start button is disabled only after a connection has been made, so a failed
                // connection leaves it usable.
                BeginInvokeOnMainThread(() =>
                {
                    DisableStartBackupButton();
                });


                // DFPTemp keeps the run root because the admin branch appends the mailbox address
                // to DFP. DFP is restored from it at the start of each folder so those addresses
                // do not pile up across folders.
                String DFPTemp = DFP;

                // The upload steps for types 20 and 21 enumerate PathForDropBox, so it has to hold
                // the run root before any folder is written.
                ConstantsDll.PathForDropBox = DFP;
                ConstantsDll.RootPathForDropBox = rootTimeStamp;


                // The recipient and body lists are emptied once before the loop. Inside the loop
                // they are emptied again per folder unless iSingleCsv is 1.
                Constants.class1Obj.FromListF.Clear();
                Constants.class1Obj.ToListF.Clear();
                Constants.class1Obj.CcListF.Clear();
                Constants.class1Obj.BccListF.Clear();
                Constants.class1Obj.BodyList.Clear();
                Constants.class1Obj.BodyListF.Clear();

                // For type 12 the PDF converter is created once here, before any folder, rather
                // than once per message.
                if (iExportType == 12)
                {
                    Constants.class1Obj.CreatePdfConverter();
                }

                // Walks the selected folder paths in order. iForIndex, not the foreach, indexes
                // the parallel lists: inputListAEmail, inputListFinArchFlag,
                // TotEMailsPerFolderCountList and the per-folder result lists. Every path that
                // moves on to the next folder increments it once, and every path that stops early
                // uses break.
                foreach (string currentCont in Constants.class1Obj.inputListFin)
                {
                    string mbx;

                    string folderFullName = currentCont;

                    // att marks paths whose last five characters equal ConstantsDll.DF, or whose
                    // last six equal ConstantsDll.DFS, compared after ToLower. It later selects
                    // CreateMessageMSGraphInDraft over CreateMessageMSGraph. The length guards
                    // keep Substring from throwing: a four-character path is never marked, and a
                    // five-character path is compared as a whole.
                    var att = false;
                    if (currentCont.Length >= 5)
                    {
                        if (currentCont.Substring(currentCont.Length - 5).ToLower() == ConstantsDll.DF)
                        {
                            att = true;
                        }
                        else if (currentCont.Length >= 6 && currentCont.Substring(currentCont.Length - 6).ToLower() == ConstantsDll.DFS)
                        {
                            att = true;
                        }
                    }

                    // When iSingleCsv is 1 the From, To, Cc, Bcc and BodyListF lists keep growing
                    // across folders; otherwise they hold one folder's data. BodyList and
                    // BodyListSource are emptied for every folder either way.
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

                    int curMsgCount = ConstantsDll.ZEDL;

                    DFP = DFPTemp;

                    ConstantsDll.iFileIndexForProgress = ConstantsDll.ZEDL;

                    // FailedList collects MsgNum1 for messages of this folder that could not be
                    // fetched, so it is emptied per folder.
                    FailedList.Clear();

                    int iTries = 1;

                    // A stop request breaks out of the folder loop before the next folder is
                    // touched and goes straight to the cleanup after the loop.
                    if (StopFlag) break;

                    // This limit check is repeated throughout the loop, but only applies when
                    // strProdTypeG equals TWOFIVE. Types 24 and 25 stop once iTotAttDeletedCount
                    // reaches 20. Other types stop once this folder's converted count reaches 25.
                    if (iExportType == 24 || iExportType == 25)
                    {
                        if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
                        {
                            break;
                        }
                    }
                    else
                    {
                        // At this point the folder's slot in ConvertedEMailsPerFolderCountList may
                        // not be inserted yet, so the index can be out of range. The empty catch
                        // absorbs that and the folder goes ahead.
                        try
                        {
                            if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                            {
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // In admin mode the client impersonates the mailbox at
                    // inputListAEmail[iForIndex], and mailboxInfoSource is reloaded for it. The
                    // RootUri used to resolve the folder path then belongs to that mailbox and not
                    // to the signed-in one.
                    if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
                    {
                        Client.ImpersonateUser(ItemChoice.SmtpAddress, Constants.class1Obj.inputListAEmail[iForIndex]);
                        mailboxInfoSource = Client.GetMailboxInfo(Constants.class1Obj.inputListAEmail[iForIndex]);

                    }

                    curFolder = currentCont;

                    // Inserting at iForIndex keeps curFolderList aligned with inputListFin.
                    curFolderList.Insert(iForIndex, currentCont);

                    ExchangeMessagePageInfo pageInfoEx2 = null;
                    ExchangeMessageInfoCollection messageInfoCollection = null;

                    // The first page asks for 30 items; the fallback after a failed listing asks
                    // for fewer.
                    int fetchCount = 30;

                    // exchangeFolderInfo is only handed by reference to RefreshOfficeToken in the
                    // type 16 error paths below.
                    ExchangeFolderInfo exchangeFolderInfo = new ExchangeFolderInfo();

                    // A folder whose total item count is zero is not opened.
                    // InsertFolderExportSlot inserts its per-folder slots, the folder name is
                    // logged (with the mailbox in admin mode), and the skipped, display and index
                    // counters advance so the parallel lists stay aligned.
                    if (Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == ConstantsDll.ZEDL)
                    {

                        Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);


                        if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
                        {
                            LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListAEmail[iForIndex] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[iForIndex]);
                        }
                        else
                        {
                            LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                        }

                        LogDll.WriteLog(ConstantsDll.FOURNINE);
                        LogDll.WriteLog(ConstantsDll.FIFTY);
                        LogDll.WriteLog(ConstantsDll.FIVEONE);
                        LogDll.WriteLog(ConstantsDll.FOUR);
                        iTotFoldersSkippedCount++;
                        iFileCountForDispaly++;
                        iForIndex++;
                    }
                    else
                    {


                        string maiFolderPath = folderFullName;

                        // Renames a result column on the main thread. The lambda is queued and
                        // runs later, not before the next statement.
                        BeginInvokeOnMainThread(() =>
                        {
                            ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
                        });

                        folderInfo_Write = fio;

                        string DirPathUrl;
                        // Archive-flagged folders are resolved starting from ConstantsDll.EIGHT.
                        // Other folders start from the source mailbox RootUri, which in admin mode
                        // was just reloaded for the impersonated mailbox.
                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                        {
                            DirPathUrl = ConstantsDll.EIGHT;
                        }
                        else
                        {
                            DirPathUrl = mailboxInfoSource.RootUri;
                        }
                        String DirPath = folderFullName;

                        // Resolves the slash-separated path one level at a time, replacing
                        // DirPathUrl with each found folder's Uri. For "Inbox/Projects/Alpha",
                        // "Inbox" is found under the root and DirPath becomes "Projects/Alpha".
                        // Then "Projects" is found and DirPath becomes "Alpha". The last piece is
                        // looked up without a slash and ends the loop. If a piece is not found,
                        // DirPath is kept and the search moves past that slash, so
                        // "Inbox/Projects" is tried as one name and folder names containing '/'
                        // can resolve.
                        try
                        {

                            ExchangeFolderInfo folderInfo = new ExchangeFolderInfo();
                            int x = ConstantsDll.ZEDL;

                            bool fndFlag = false;

                            x = ConstantsDll.ZEDL;

                            while (x != -1)
                            {
                                // After a miss fndFlag is true, and the search continues past the
                                // previous slash instead of from the start. This widens the
                                // candidate name by one more segment.
                                if (fndFlag)
                                {
                                    x = DirPath.IndexOf('/', x + 1);
                                }
                                else
                                {
                                    x = DirPath.IndexOf('/', ConstantsDll.ZEDL);
                                }
                                fndFlag = false;
                                bool bolresult = false;
                                if (x != -1)
                                {
                                    // subFolder is the text before the slash just found: the next
                                    // single level, or after a miss the widened multi-segment
                                    // name.
                                    string subFolder = DirPath.Substring(ConstantsDll.ZEDL, x);

                                    try
                                    {
                                        // A lookup failure refreshes the source token and retries
                                        // once. If the retry throws too, the catch around the
                                        // whole walk logs VC.3.016, and DirPathUrl keeps the
                                        // deepest URI resolved so far.
                                        bolresult = Client.FolderExists(DirPathUrl, subFolder, out folderInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.014");
                                        RefreshOffice365SourceToken(ref Client, "");
                                        bolresult = Client.FolderExists(DirPathUrl, subFolder, out folderInfo);
                                    }

                                    if (bolresult)
                                    {
                                        DirPathUrl = folderInfo.Uri;
                                    }
                                    else
                                    {
                                        fndFlag = true;
                                    }
                                    // Only a found segment is cut from DirPath, together with its
                                    // trailing slash, so the next lookup is relative to the folder
                                    // just resolved.
                                    if (!fndFlag)
                                    {
                                        DirPath = DirPath.Remove(ConstantsDll.ZEDL, x + 1);
                                    }

                                }
                                else
                                {
                                    try
                                    {
                                        bolresult = Client.FolderExists(DirPathUrl, DirPath, out folderInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.015");
                                        RefreshOffice365SourceToken(ref Client, "");
                                        bolresult = Client.FolderExists(DirPathUrl, DirPath, out folderInfo);
                                    }
                                    // If the final lookup fails, DirPathUrl keeps the last
                                    // resolved parent and the listing below runs against it.
                                    if (!bolresult)
                                    {
                                        break;
                                    }

                                    DirPathUrl = folderInfo.Uri;
                                    break;
                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + msg + " in VC.3.016");
                        }

                        // Lists the first page of the resolved folder. messageInfoCollection holds
                        // the page currently being processed, and pageInfoEx2 is the cursor whose
                        // NextPage drives the paging loop.
                        try
                        {
                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, fetchCount);
                            messageInfoCollection = pageInfoEx2.Items;
                        }
                        catch (Exception ex)
                        {
                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + msg + " in VC.3.017");

                            // For FO sources the token is refreshed when Client is null or when
                            // the message mentions 401. Other sources retry without a refresh.
                            if (selectedSource == ConstantsDll.FO)
                            {
                                if (Client == null)
                                {
                                    RefreshOffice365SourceToken(ref Client, "");
                                }
                                if (ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                {
                                    RefreshOffice365SourceToken(ref Client, "");
                                }
                            }

                            try
                            {
                                // Retries with a smaller page. pageInfoEx2 was set to null for
                                // this folder, so when the listing call itself threw it is still
                                // null and the retry asks for a single item. Only a non-null page
                                // with TotalCount below 30 would use TotalCount instead.
                                if (pageInfoEx2 != null && pageInfoEx2.TotalCount < fetchCount)
                                {
                                    fetchCount = pageInfoEx2.TotalCount;
                                }
                                else
                                {
                                    fetchCount = 1;
                                }

                                pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, fetchCount);
                                messageInfoCollection = pageInfoEx2.Items;
                            }
                            catch (Exception ex2)
                            {
                                // If even the small retry fails, the folder counts as skipped, and
                                // the display and index counters advance before the loop moves on.
                                string msg2 = String.Format(ConstantsDll.TWELVE, ex2);
                                LogDll.WriteErrorLog(" " + msg2 + " in VC.3.018");
                                iTotFoldersSkippedCount++;
                                iFileCountForDispaly++;
                                iForIndex++;
                                continue;
                            }
                        }


                        // The folder kind is decided from the first page. Each test sits in its
                        // own try because an empty page makes messageInfoCollection[0] throw; the
                        // empty catches swallow that, so an empty folder falls through as a mail
                        // folder. A folder counts as contacts when the first item's URI is in
                        // uriContactsList or when any item on the page is a contact.
                        Boolean bContactFolder = false;
                        Boolean bCalFolder = false;
                        Boolean bTaskFolder = false;

                        try
                        {
                            if (Array.IndexOf(uriContactsList, messageInfoCollection[ConstantsDll.ZEDL].UniqueUri) > -1)
                            {
                                bContactFolder = true;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (!bContactFolder)
                            {

                                foreach (var tmpmi1 in messageInfoCollection)
                                {
                                    if (tmpmi1.MessageInfoType == MessageInfoType.Contact)
                                    {
                                        bContactFolder = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }

                        // Calendars and tasks are recognised from the first item only: its URI is
                        // in uriCalendarList or uriTaskList, or its MessageInfoType is Appointment
                        // or Task. The paging loop checks the flags in the order task, calendar,
                        // contact, then mail, so a folder marked both ways goes down the task
                        // branch.
                        try
                        {
                            if (Array.IndexOf(uriCalendarList, messageInfoCollection[ConstantsDll.ZEDL].UniqueUri) > -1)
                            {
                                bCalFolder = true;
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (!bCalFolder && messageInfoCollection[ConstantsDll.ZEDL].MessageInfoType == MessageInfoType.Appointment)
                            {
                                bCalFolder = true;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (Array.IndexOf(uriTaskList, messageInfoCollection[ConstantsDll.ZEDL].UniqueUri) > -1)
                            {
                                bTaskFolder = true;
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (!bTaskFolder && messageInfoCollection[ConstantsDll.ZEDL].MessageInfoType == MessageInfoType.Task)
                            {
                                bTaskFolder = true;
                            }
                        }
                        catch
                        {
                        }
                        // mbx will hold the destination contact or calendar folder id returned by
                        // the lookup or create calls; it stays empty for task and mail folders.
                        mbx = "";

                        // bDefCont is set only for a contact folder whose name is exactly
                        // "Contacts". It sends contacts to the default folder instead of a
                        // looked-up one.
                        Boolean bDefCont = false;

                        // Destination naming applies to types 17 and 23 only; for other types
                        // folderFullName stays the source path. Contact, calendar and task folders
                        // lose a leading "Calendar/", "Contacts/" or "Tasks/" (9, 9 and 6
                        // characters), so "Calendar/Team" becomes "Team", while "Calendar" alone
                        // is kept.
                        if (iExportType == 17 || iExportType == 23)
                        {
                            if (bContactFolder || bCalFolder || bTaskFolder)
                            {
                                if (bCalFolder)
                                {
                                    folderFullName = currentCont;

                                    if (folderFullName.IndexOf("Calendar/", 0) != -1)
                                    {
                                        folderFullName = folderFullName.Remove(0, 9);
                                    }
                                }


                                if (bContactFolder)
                                {
                                    folderFullName = currentCont;

                                    if (folderFullName.IndexOf("Contacts/", 0) != -1)
                                    {
                                        folderFullName = folderFullName.Remove(0, 9);
                                    }

                                }

                                if (bTaskFolder)
                                {
                                    folderFullName = currentCont;

                                    if (folderFullName.IndexOf("Tasks/", 0) != -1)
                                    {
                                        folderFullName = folderFullName.Remove(0, 6);
                                    }

                                }


                            }
                            else if (bDF)
                            {
                                // With bDF the source layout is reused directly, except that
                                // archive-flagged folders get ConstantsDll.NINEEIGHT in front.
                                if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                                {
                                    folderFullName = ConstantsDll.NINEEIGHT + currentCont;
                                }
                                else
                                {
                                    folderFullName = currentCont;
                                }
                            }
                            else
                            {
                                // Otherwise the destination name is built under the run root. With
                                // flag1 at 1 the parts are joined with MailBeeDelimeterDest,
                                // giving DFP/mailbox/folder in admin mode and DFP/folder
                                // otherwise. For archive-flagged folders, ConstantsDll.TENTWOSIX
                                // is inserted before the folder.
                                folderFullName = DFP;
                                if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
                                {
                                    if (flag1 == 1)
                                    {
                                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                                        {
                                            folderFullName = folderFullName + Constants.class1Obj.MailBeeDelimeterDest + Constants.class1Obj.inputListAEmail[iForIndex] + Constants.class1Obj.MailBeeDelimeterDest + ConstantsDll.TENTWOSIX + Constants.class1Obj.MailBeeDelimeterDest + currentCont;

                                        }
                                        else
                                        {

                                            folderFullName = folderFullName + Constants.class1Obj.MailBeeDelimeterDest + Constants.class1Obj.inputListAEmail[iForIndex] + Constants.class1Obj.MailBeeDelimeterDest + currentCont;
                                        }


                                        // DFP itself is extended with the mailbox address here, so
                                        // later paths that start from DFP include it. DFP is
                                        // restored from DFPTemp at the start of the next folder.
                                        DFP = DFP + Constants.class1Obj.MailBeeDelimeterDest + Constants.class1Obj.inputListAEmail[iForIndex];

                                    }
                                    else
                                    {
                                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                                        {
                                            folderFullName = folderFullName + ConstantsDll.TEN + Constants.class1Obj.inputListAEmail[iForIndex] + "/" + ConstantsDll.NINEEIGHT + currentCont;
                                        }
                                        else
                                        {
                                            folderFullName = folderFullName + ConstantsDll.TEN + Constants.class1Obj.inputListAEmail[iForIndex] + ConstantsDll.TEN + currentCont;
                                        }

                                        DFP = DFP + ConstantsDll.TEN + Constants.class1Obj.inputListAEmail[iForIndex];
                                    }

                                }
                                else
                                {
                                    if (flag1 == 1)
                                    {

                                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                                        {
                                            folderFullName = folderFullName + Constants.class1Obj.MailBeeDelimeterDest + ConstantsDll.TENTWOSIX + Constants.class1Obj.MailBeeDelimeterDest + currentCont;
                                        }
                                        else
                                        {
                                            folderFullName = folderFullName + Constants.class1Obj.MailBeeDelimeterDest + currentCont;
                                        }
                                    }
                                    else
                                    {
                                        if (Constants.class1Obj.inputListFinArchFlag[iForIndex] == 1)
                                        {
                                            folderFullName = folderFullName + "/" + ConstantsDll.NINEEIGHT + currentCont;
                                        }
                                        else
                                        {
                                            folderFullName = folderFullName + ConstantsDll.TEN + currentCont;
                                        }
                                    }
                                }

                            }

                            // Creates or finds the destination container. The inner catch logs
                            // VC.3.036, and whatever was set before a failure (mbx, parentFol) is
                            // what the item branches then use.
                            try
                            {

                                if (iExportType == 17 || iExportType == 23)
                                {

                                    try
                                    {
                                        if (bContactFolder)
                                        {
                                            mbx = "";
                                            if (folderFullName == "Contacts")
                                            {
                                                bDefCont = true;
                                            }
                                            else
                                            {
                                                mbx = "";
                                                // The async lookup runs on the thread pool, and this
                                                // worker thread blocks on GetResult until it
                                                // finishes. If the id is empty while
                                                // ConstantsDll.NetNotAvl is set, the code waits in
                                                // RetryUntilNetworkRestoredAsync. If that returns
                                                // true, NetNotAvlRes of 2 stops the run and any
                                                // other value repeats the lookup once.
                                                var taskFindContFolder = Task.Run(() => Constants.class1Obj.GetContactFolderId(folderFullName));
                                                mbx = taskFindContFolder.GetAwaiter().GetResult();


                                                if (mbx.Length <= 0 && ConstantsDll.NetNotAvl)
                                                {
                                                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                    {
                                                        if (NetNotAvlRes == 2)
                                                        {
                                                            StopFlag = true;
                                                        }
                                                        else
                                                        {
                                                            taskFindContFolder = Task.Run(() => Constants.class1Obj.GetContactFolderId(folderFullName));
                                                            mbx = taskFindContFolder.GetAwaiter().GetResult();
                                                        }
                                                    }
                                                }

                                                // If no folder was found it is created, with the
                                                // same single wait-and-retry when the network is
                                                // reported unavailable. An mbx that is still empty
                                                // after all this is passed to CreateSingleContact as
                                                // it is.
                                                if (mbx.Length <= 0)
                                                {
                                                    var taskCreateContFolder = Task.Run(() => Constants.class1Obj.CreateContactFolder(folderFullName));
                                                    mbx = taskCreateContFolder.GetAwaiter().GetResult();
                                                    if (mbx.Length <= 0 && ConstantsDll.NetNotAvl)
                                                    {
                                                        if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                        {
                                                            if (NetNotAvlRes == 2)
                                                            {
                                                                StopFlag = true;
                                                            }
                                                            else
                                                            {
                                                                taskCreateContFolder = Task.Run(() => Constants.class1Obj.CreateContactFolder(folderFullName));
                                                                mbx = taskCreateContFolder.GetAwaiter().GetResult();
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else if (bCalFolder)
                                        {

                                            mbx = "";
                                            // The calendar lookup is synchronous, unlike the
                                            // contact lookup. Creation is run through Task.Run and
                                            // blocked on, and both follow the same wait-and-retry
                                            // rule as contacts.
                                            mbx = Constants.class1Obj.FindCalendarFolderAspose(folderFullName);
                                            if (mbx.Length <= 0 && ConstantsDll.NetNotAvl)
                                            {
                                                if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                {
                                                    if (NetNotAvlRes == 2)
                                                    {
                                                        StopFlag = true;
                                                    }
                                                    else
                                                    {
                                                        mbx = Constants.class1Obj.FindCalendarFolderAspose(folderFullName);
                                                    }
                                                }
                                            }

                                            if (mbx.Length <= 0)
                                            {
                                                var taskCreateCalFolder = Task.Run(() => Constants.class1Obj.CreateCandendarFolderAspose(folderFullName));
                                                mbx = taskCreateCalFolder.GetAwaiter().GetResult();
                                                if (mbx.Length <= 0 && ConstantsDll.NetNotAvl)
                                                {
                                                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                    {
                                                        if (NetNotAvlRes == 2)
                                                        {
                                                            StopFlag = true;
                                                        }
                                                        else
                                                        {
                                                            taskCreateCalFolder = Task.Run(() => Constants.class1Obj.CreateCandendarFolderAspose(folderFullName));
                                                            mbx = taskCreateCalFolder.GetAwaiter().GetResult();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (!bTaskFolder)
                                        {


                                            // Mail folders, meaning those that are neither
                                            // contact, calendar nor task folders, are created on
                                            // the destination. The returned id in parentFol is the
                                            // parent for every message of this folder. bDF selects
                                            // CreateDefaultFolderOut, which receives the
                                            // default-layout name built above. Task folders get no
                                            // container.
                                            if (bDF)
                                            {
                                                parentFol = Constants.class1Obj.CreateDefaultFolderOut(folderFullName);
                                            }
                                            else
                                            {
                                                parentFol = Constants.class1Obj.CreateFolderOut(folderFullName);
                                            }

                                            IMAPDestPath = DFP + ConstantsDll.TEN + folderFullName;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.036");
                                    }

                                }
                                // IMAPDestPath ends up as folderFullName whatever happened above.
                                // It names the desktop subfolder where messages are saved as EML
                                // after repeated Graph failures.
                                IMAPDestPath = folderFullName;
                            }
                            catch (Exception ex)
                            {
                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + msg + " in VC.3.038");

                            }




                        }
                        // Counts the folder for display before its per-folder slots are inserted.
                        iFileCountForDispaly++;

                        iCurConvertedEMailsPerFolder = ConstantsDll.ZEDL;

                        // The writer or path for this folder's destination is recorded at
                        // iForIndex in the list for its export type. Later code can then look it
                        // up by index, as the CSV branch does with inputListFinCSVFolderInfo.
                        if (iExportType == ConstantsDll.ZEDL)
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

                        // Per-folder result slots are inserted at iForIndex: zero deleted,
                        // converted and failed counts, status ConstantsDll.FOURTWO and an empty
                        // failed-file name. From here ConvertedEMailsPerFolderCountList[iForIndex]
                        // exists, so the limit checks inside the paging loop index a real slot.
                        Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, ConstantsDll.ZEDL);
                        Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, ConstantsDll.ZEDL);
                        Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, ConstantsDll.ZEDL);
                        Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
                        Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");



                        try
                        {
                            // The status view is refreshed on the main thread so the new row
                            // appears before any items are copied.
                            BeginInvokeOnMainThread(() =>
                            {
                                UpdateExportStatus();
                            });
                        }
                        catch (Exception ex)
                        {
                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + msg + " in VC.3.044");
                        }

                        // iTotalMessages, num and iFlag1 start at zero for this folder. An iFlag1
                        // of 2 later marks the folder with status SEVENNINE.
                        iTotalMessages = ConstantsDll.ZEDL;

                        num = ConstantsDll.ZEDL;
                        int j = ConstantsDll.ZEDL;
                        iFlag1 = ConstantsDll.ZEDL;


                        // Paging loop: each pass handles the current page in the branch for the
                        // folder kind, then fetches the next page. It ends only through break: no
                        // NextPage, StopFlag, the item limit, or, in the task, contact and mail
                        // branches, a listing failure on a non-FO source.
                        do
                        {
                            if (bTaskFolder)
                            {

                                // Each task is fetched on its own: FetchMapiTasks receives a
                                // one-element list and element 0 is taken. A null task or a fetch
                                // error skips to the next item without counting a failure.
                                foreach (ExchangeMessageInfo itemTask in messageInfoCollection)
                                {
                                    try
                                    {
                                        MapiTask mailMessage = null;

                                        try
                                        {

                                            IEnumerable<string> uris1 = new[] { itemTask.UniqueUri };
                                            mailMessage = Client.FetchMapiTasks(uris1)[ConstantsDll.ZEDL];
                                            if (mailMessage == null)
                                            {
                                                continue;
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.045");
                                            continue;
                                        }

                                        // StopFlag and the limit check break only this foreach;
                                        // the same checks after the page break the paging loop.
                                        if (StopFlag) break;


                                        if (iExportType == 24 || iExportType == 25)
                                        {
                                            if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                            catch
                                            {
                                            }
                                        }

                                        // iJ copies iForIndex for the counters and for the
                                        // status-update lambdas queued below.
                                        int iJ = iForIndex;
                                        if (mailMessage != null)
                                        {

                                            // For types 17 and 23 a fetched task is counted as
                                            // converted and the status is refreshed; nothing else
                                            // is done with it in this branch.
                                            if (iExportType == 17 || iExportType == 23)
                                            {
                                                try
                                                {
                                                    try
                                                    {

                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.050");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.051");
                                                }
                                            }
                                            else
                                            {

                                                String attachmentFilename = string.Empty;

                                                // For other types each task is saved as MSG under
                                                // DFP joined with folderFullName, and the directory
                                                // is created first if missing. The file name is
                                                // "Tasks_" followed by num and ConstantsDll.SIXTWO.
                                                // An error in Save reaches the empty catch around
                                                // the item and is not counted as failed.
                                                String attachmentsPath = DFP + ConstantsDll.TEN + folderFullName;

                                                try
                                                {
                                                    if (!Directory.Exists(attachmentsPath))
                                                    {
                                                        Directory.CreateDirectory(attachmentsPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                attachmentFilename = attachmentsPath + ConstantsDll.TEN + "Tasks_" + num + ConstantsDll.SIXTWO;
                                                mailMessage.Save(attachmentFilename, TaskSaveFormat.Msg);

                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.052");
                                                }

                                            }
                                        }

                                    }
                                    catch
                                    {
                                    }
                                }
                                // These page-level checks break the paging loop, ending the
                                // folder.
                                if (StopFlag) break;

                                if (iExportType == 24 || iExportType == 25)
                                {
                                    if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                    catch
                                    {
                                    }
                                }


                                // No NextPage means the last page has been handled. The offset is
                                // saved so a retry after a failure can restart at the same place.
                                if (pageInfoEx2.NextPage == null)
                                { break; }
                                int saveOffset1 = pageInfoEx2.NextPage.PageOffset;

                                try
                                {
                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                    messageInfoCollection = pageInfoEx2.Items;
                                }
                                catch (Exception ex)
                                {
                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.053");

                                    // On an FO source, a 401 failure refreshes the token and asks
                                    // for the same offset again. Other failures move the offset
                                    // forward by one and retry, skipping that position: if offset
                                    // 60 fails without a 401, the retry starts at 61. These
                                    // retries are not wrapped, so a second failure escapes to the
                                    // outermost catch and ends the run. Non-FO sources end the
                                    // folder.
                                    if (selectedSource == ConstantsDll.FO)
                                    {
                                        if (pageInfoEx2 == null)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                        if (Client == null)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }

                                        if (ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                        else
                                        {
                                            pageInfoEx2.NextPage.PageOffset += 1;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }


                            }
                            else if (bCalFolder)
                            {

                                // Calendar pages. iStart numbers the combined ICS file currently
                                // being filled, and listAppt records the combined files written on
                                // this page. Both are recreated for every page.
                                try
                                {
                                    int iStart = ConstantsDll.ZEDL;

                                    List<string> listAppt = new List<string>();
                                    foreach (ExchangeMessageInfo itemAppt in messageInfoCollection)
                                    {
                                        try
                                        {
                                            Aspose.Email.Calendar.Appointment apptItem = null;
                                            try
                                            {
                                                // Each appointment is fetched by URI; a null result
                                                // or an error skips it without counting a failure.
                                                apptItem = Client.FetchAppointment(itemAppt.UniqueUri);
                                                if (apptItem == null)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.054");
                                                continue;
                                            }

                                            if (StopFlag) break;

                                            if (iExportType == 24 || iExportType == 25)
                                            {
                                                if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                                catch
                                                {
                                                }
                                            }

                                            int iJ = iForIndex;


                                            // Conversion chain: the appointment's request is
                                            // attached as an alternate view of a temporary
                                            // MailMessage, converted to a Unicode MapiMessage, and
                                            // cast to MapiCalendar with ToMapiMessageItem. The
                                            // cast throws if the item is not a calendar, and the
                                            // catch around the item absorbs that.
                                            var mailmessageTemp = new MailMessage();

                                            mailmessageTemp.AddAlternateView(apptItem.RequestApointment());

                                            MapiMessage mapiMessage1;
                                            MapiCalendar appt;

                                            try
                                            {
                                                // Body and subject encodings are set to UTF-8 before
                                                // conversion; a failure is logged and the conversion
                                                // goes ahead.
                                                mailmessageTemp.BodyEncoding = Encoding.UTF8;
                                                mailmessageTemp.SubjectEncoding = Encoding.UTF8;
                                            }
                                            catch (Exception ex)
                                            {
                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.055");
                                            }

                                            mapiMessage1 = MapiMessage.FromMailMessage(mailmessageTemp, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                            appt = (MapiCalendar)mapiMessage1.ToMapiMessageItem();


                                            // The calendar is saved as MSG into a memory stream
                                            // and loaded back as mapiMessage1, which the
                                            // server-side branch converts next. A failure is
                                            // logged with VC.3.056, and the earlier mapiMessage1
                                            // is kept.
                                            try
                                            {
                                                var memFS = new MemoryStream();
                                                appt.Save(memFS, AppointmentSaveFormat.Msg);

                                                mapiMessage1 = MapiMessage.Load(memFS);
                                            }
                                            catch (Exception ex)
                                            {
                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.056");
                                            }

                                            if (appt != null)
                                            {

                                                // Types 16, 17, 22, 23 and 26 send the appointment
                                                // to a server calendar instead of a file, then
                                                // continue to the next item, so the CSV and ICS
                                                // branches below do not run for them.
                                                if (iExportType == 16 || iExportType == 17 || iExportType == 22 || iExportType == 23 || iExportType == 26)
                                                {
                                                    MailMessage mailMessage = null;
                                                    try
                                                    {
                                                        // ToMailMessage with ConvertAsTnef runs first. If
                                                        // it, or anything after it outside the inner
                                                        // catches, throws, the outer catch takes the
                                                        // fallback path that re-creates the appointment from
                                                        // apptItem.
                                                        mailMessage = mapiMessage1.ToMailMessage(
                                                                    new Aspose.Email.Mapi.MailConversionOptions()
                                                                    {
                                                                        ConvertAsTnef = true
                                                                    }
                                                                    );

                                                        try
                                                        {
                                                            mailMessage.BodyEncoding = Encoding.UTF8;
                                                            mailMessage.SubjectEncoding = Encoding.UTF8;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.061");
                                                        }



                                                        String attachmentTaskFile = string.Empty;

                                                        // SkipFile sets StopFlag, but the current
                                                        // appointment is still written; the loop stops at
                                                        // its next check.
                                                        if (SkipFile)
                                                        {
                                                            StopFlag = true;
                                                        }

                                                        try
                                                        {
                                                            // Creates the appointment in the destination folder
                                                            // mbx through ConstantsDll.clientTar. A failure here
                                                            // counts the item as failed and moves to the next
                                                            // one without trying the fallback.
                                                            ConstantsDll.clientTar.CreateCalendarItem(mbx, appt);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.062");
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });
                                                            continue;
                                                        }

                                                        try
                                                        {
                                                            // Reached only when CreateCalendarItem succeeded,
                                                            // since its failure continues straight to the next
                                                            // appointment.
                                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                            iTotConvertedEmailsCount++;

                                                            BeginInvokeOnMainThread(() =>
                                                            {
                                                                UpdateExportStatus();
                                                            });

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.063");
                                                        }

                                                        try
                                                        {
                                                            // this.Client is the instance member, not the local
                                                            // Client opened for the source; an error here is
                                                            // only logged.
                                                            this.Client.SetReadFlag(attachmentTaskFile, true);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.064");
                                                        }


                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Fallback after a conversion error. For type 16 a
                                                        // 401 message refreshes the target token through
                                                        // RefreshOfficeToken; other types pause five
                                                        // seconds. Then the appointment is created through
                                                        // this.Client. The first attempt uses apptItem with
                                                        // a missing organizer or empty attendee list filled
                                                        // in. If that throws, a new Appointment is built
                                                        // field by field from the MapiCalendar.
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.065");
                                                        if (iExportType == 16)
                                                        {
                                                            if (msg.IndexOf("401") != -1)
                                                            {
                                                                RefreshOfficeToken(16, strOffice365URINameTarget, ref exchangeFolderInfo, folderFullName, "", "", false, false);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Thread.Sleep(5000);
                                                        }

                                                        // defOrganizerEmail is used as organizer when there
                                                        // is none and there are no attendees, and as the
                                                        // only attendee when the attendee list is empty.
                                                        var defOrganizerEmail = "organizer@calendar.example";
                                                        try
                                                        {
                                                            var apptTemp = apptItem;
                                                            // apptTemp refers to the fetched apptItem object, so
                                                            // these assignments change that appointment itself.
                                                            if (apptTemp.Organizer == null)
                                                            {
                                                                if (apptTemp.Attendees.Count > ConstantsDll.ZEDL)
                                                                {
                                                                    apptTemp.Organizer = apptTemp.Attendees;

                                                                }
                                                                else
                                                                {
                                                                    apptTemp.Organizer = new MailAddress(defOrganizerEmail);
                                                                }
                                                            }
                                                            if (apptTemp.Attendees.Count == ConstantsDll.ZEDL)
                                                            {
                                                                apptTemp.Attendees = new Aspose.Email.MailAddressCollection();
                                                                apptTemp.Attendees.Add(defOrganizerEmail);

                                                            }

                                                            this.Client.CreateAppointment(apptTemp);

                                                            try

                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                                iTotConvertedEmailsCount++;

                                                                BeginInvokeOnMainThread(() =>
                                                                {
                                                                    UpdateExportStatus();
                                                                });

                                                            }
                                                            catch (Exception ex1)
                                                            {
                                                                var msg1 = String.Format(ConstantsDll.TWELVE, ex1);
                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.066");
                                                            }
                                                        }
                                                        catch
                                                        {


                                                            // Second fallback: recipients and appointment
                                                            // attendees are copied address by address. Each copy
                                                            // is in its own try, so one unparsable address is
                                                            // dropped rather than failing the rest. An empty
                                                            // list gets defOrganizerEmail.
                                                            try
                                                            {
                                                                MailAddressCollection mailAttendeesFrom;
                                                                MailAddressCollection mailAttendeesTo;

                                                                mailAttendeesFrom = new MailAddressCollection();
                                                                MapiRecipientCollection recipSrc = appt.Recipients;

                                                                try
                                                                {
                                                                    foreach (var item1 in recipSrc)
                                                                    {
                                                                        try
                                                                        {
                                                                            mailAttendeesFrom.Add(new MailAddress(item1.EmailAddress));
                                                                        }
                                                                        catch
                                                                        {

                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {

                                                                }

                                                                mailAttendeesTo = new MailAddressCollection();
                                                                MapiRecipientCollection recipTo = appt.Attendees.AppointmentRecipients;

                                                                try
                                                                {
                                                                    foreach (var item2 in recipTo)
                                                                    {
                                                                        try
                                                                        {
                                                                            mailAttendeesTo.Add(new MailAddress(item2.EmailAddress));
                                                                        }
                                                                        catch
                                                                        {

                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {

                                                                }

                                                                if (mailAttendeesFrom.Count == ConstantsDll.ZEDL)
                                                                {
                                                                    mailAttendeesFrom.Add(defOrganizerEmail);

                                                                }


                                                                if (mailAttendeesTo.Count == ConstantsDll.ZEDL)
                                                                {
                                                                    mailAttendeesTo.Add(defOrganizerEmail);

                                                                }

                                                                // A null location becomes a single space, and a
                                                                // blank plain-text body is replaced with BodyHtml
                                                                // before the new Appointment is created.
                                                                var locationAppt = string.Empty;

                                                                if (appt.Location == null)
                                                                {
                                                                    locationAppt = " ";
                                                                }
                                                                else
                                                                {
                                                                    locationAppt = appt.Location;
                                                                }

                                                                var appttemp2 = new Appointment(locationAppt, appt.StartDate, appt.EndDate, mailAttendeesTo, mailAttendeesTo);

                                                                appttemp2.Summary = appt.Subject;

                                                                appttemp2.Description = appt.Body;
                                                                if (appttemp2.Description.Trim() == string.Empty)
                                                                {
                                                                    appttemp2.Description = appt.BodyHtml;
                                                                }

                                                                // Recurrence is carried over by saving the
                                                                // MapiCalendar as ICS to a fixed name in the temp
                                                                // directory and loading it back as an Appointment.
                                                                // The file is deleted before saving so an old copy
                                                                // cannot be loaded, and deleted again afterwards.
                                                                // Any error here leaves the appointment without
                                                                // recurrence, and it is still created.
                                                                try
                                                                {
                                                                    if (appt.Recurrence.RecurrencePattern != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            string tmpPath = System.IO.Path.GetTempPath();

                                                                            tmpPath = tmpPath + ConstantsDll.TEN0ONE + ConstantsDll.TEN0TWO;
                                                                            if (File.Exists(tmpPath))
                                                                            {
                                                                                File.Delete(tmpPath);
                                                                            }

                                                                            appt.Save(tmpPath, AppointmentSaveFormat.Ics);

                                                                            if (File.Exists(tmpPath))
                                                                            {
                                                                                var tmpAppt = Appointment.Load(tmpPath);

                                                                                if (tmpAppt != null)
                                                                                {
                                                                                    appttemp2.Recurrence = tmpAppt.Recurrence;
                                                                                }

                                                                                File.Delete(tmpPath);

                                                                            }

                                                                        }
                                                                        catch
                                                                        {
                                                                        }

                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                }

                                                                // If creating this rebuilt appointment fails, the
                                                                // error is logged with VC.3.068 and the item is not
                                                                // counted.
                                                                this.Client.CreateAppointment(appttemp2);

                                                                try
                                                                {
                                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                                    iTotConvertedEmailsCount++;
                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });

                                                                }
                                                                catch (Exception ex1)
                                                                {
                                                                    var msg1 = String.Format(ConstantsDll.TWELVE, ex1);
                                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.067");
                                                                }


                                                            }
                                                            catch (Exception ex1)
                                                            {
                                                                var msg1 = String.Format(ConstantsDll.TWELVE, ex1);
                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.068");
                                                            }

                                                        }



                                                    }

                                                    // Ends processing of this appointment for the
                                                    // server-side export types.
                                                    continue;
                                                }

                                                // Type 7 appends one CSV row per appointment. If the
                                                // file named by strCsvFileName does not exist, it is
                                                // first created holding strContentsCalDll. Rows go
                                                // to inputListFinCSVFolderInfo[iJ], which was
                                                // recorded from strCsvFileName when this folder's
                                                // slots were inserted.
                                                if (iExportType == 7)

                                                {
                                                    string str1 = string.Empty;
                                                    try
                                                    {
                                                        if (!File.Exists(strCsvFileName))
                                                        {

                                                            var strContents = Constants.class1Obj.strContentsCalDll;


                                                            File.WriteAllText(strCsvFileName, strContents);

                                                        }

                                                        if (appt != null)
                                                        {

                                                            str1 = string.Empty;

                                                            str1 = Constants.class1Obj.GetCalendarCSVString(appt);

                                                            try
                                                            {

                                                                // ConstantsDll.FOUR is appended before each row; a
                                                                // write failure counts the appointment as failed.
                                                                File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iJ], ConstantsDll.FOUR);
                                                                File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iJ], str1);

                                                                try
                                                                {
                                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                                    iTotConvertedEmailsCount++;
                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.069");
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.070");
                                                                try
                                                                {
                                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                                    iTotFailedEmailsCount++;
                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });
                                                                }
                                                                catch (Exception ex2)
                                                                {
                                                                    string msg2 = String.Format(ConstantsDll.TWELVE, ex2);
                                                                    LogDll.WriteErrorLog(" " + msg2 + " in VC.3.071");
                                                                }
                                                            }
                                                        }


                                                    }
                                                    catch
                                                    {

                                                    }

                                                    continue;
                                                }


                                                // The remaining types collect appointments into
                                                // combined ICS files under DFP joined with
                                                // folderFullName. mapiFilename is a per-item scratch
                                                // file named from ConstantsDll.TEN0THREE, num and
                                                // TEN0TWO. attachmentTaskFile is the combined file
                                                // the item is appended to.
                                                string mapiFilename = string.Empty;
                                                {
                                                    string attachmentsPath = DFP + ConstantsDll.TEN + folderFullName;
                                                    try
                                                    {
                                                        if (!Directory.Exists(attachmentsPath))
                                                        {
                                                            Directory.CreateDirectory(attachmentsPath);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    try
                                                    {
                                                        mapiFilename = attachmentsPath + ConstantsDll.TEN + ConstantsDll.TEN0THREE + num + ConstantsDll.TEN0TWO;



                                                        String attachmentTaskFile = string.Empty;



                                                        // Choosing the combined file: while iStart is 0 the
                                                        // base name is used. After a rollover, the numbered
                                                        // name (base, ConstantsDll.NINE, iStart) is used
                                                        // when the base file exists, and iStart drops back
                                                        // to 0 when it does not.
                                                        if (iStart == ConstantsDll.ZEDL)
                                                        {
                                                            attachmentTaskFile = attachmentsPath + ConstantsDll.TEN + ConstantsDll.TEN0FOUR + ConstantsDll.TEN0TWO;
                                                        }
                                                        else
                                                        {
                                                            attachmentTaskFile = attachmentsPath + ConstantsDll.TEN + ConstantsDll.TEN0FOUR + ConstantsDll.TEN0TWO;
                                                            if (File.Exists(attachmentTaskFile))
                                                            {
                                                                attachmentTaskFile = attachmentsPath + ConstantsDll.TEN + ConstantsDll.TEN0FOUR + ConstantsDll.NINE + iStart + ConstantsDll.TEN0TWO;
                                                            }
                                                            else
                                                            {
                                                                iStart = ConstantsDll.ZEDL;
                                                            }
                                                        }

                                                        // Rollover rule: when the chosen file already holds
                                                        // at least ConstantsDll.TEN0SEVEN bytes, iStart is
                                                        // increased. The check happens before this item is
                                                        // appended, so the item still goes into the full
                                                        // file and the next item starts the numbered one.
                                                        // With iStart 0 and the base file at the limit,
                                                        // iStart becomes 1 and the next appointment goes to
                                                        // the file numbered 1.
                                                        if (File.Exists(attachmentTaskFile))
                                                        {

                                                            try
                                                            {
                                                                long lengthPst = new System.IO.FileInfo(@attachmentTaskFile).Length;

                                                                int convert_target_size = ConstantsDll.TEN0SEVEN;

                                                                try
                                                                {
                                                                    if (lengthPst >= convert_target_size)
                                                                    {
                                                                        iStart = iStart + 1;
                                                                    }

                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }

                                                        }

                                                        // listAppt holds each combined file once, so its
                                                        // closing text is appended once per page.
                                                        if (!listAppt.Contains(attachmentTaskFile))
                                                        {
                                                            listAppt.Add(attachmentTaskFile);
                                                        }

                                                        if (appt != null)
                                                        {
                                                            // The item is written as ICS to the scratch file and
                                                            // read back as UTF-8. For a new combined file only
                                                            // the ConstantsDll.TEN0SIX text is removed before
                                                            // appending. For an existing file, the text held in
                                                            // TEN0FIVE, HUNDREDTEN, TENELEVEN, TENTWELVE,
                                                            // TEN0EIGHT, TEN0NINE and TEN0SIX is removed as
                                                            // well, so only the first item of a file keeps those
                                                            // parts. The scratch file is deleted after a
                                                            // successful append.
                                                            appt.Save(mapiFilename, AppointmentSaveFormat.Ics);
                                                            try
                                                            {
                                                                var sBytes = File.ReadAllBytes(mapiFilename);
                                                                var sText = System.Text.Encoding.UTF8.GetString(sBytes);
                                                                if (!File.Exists(attachmentTaskFile))
                                                                {
                                                                    sText = sText.Replace(ConstantsDll.TEN0SIX, "");
                                                                    File.AppendAllText(attachmentTaskFile, sText);

                                                                }
                                                                else
                                                                {
                                                                    sText = sText.Replace(ConstantsDll.TEN0FIVE, "");
                                                                    sText = sText.Replace(ConstantsDll.HUNDREDTEN, "");
                                                                    sText = sText.Replace(ConstantsDll.TENELEVEN, "");
                                                                    sText = sText.Replace(ConstantsDll.TENTWELVE, "");
                                                                    sText = sText.Replace(ConstantsDll.TEN0EIGHT, "");
                                                                    sText = sText.Replace(ConstantsDll.TEN0NINE, "");
                                                                    sText = sText.Replace(ConstantsDll.TEN0SIX, "");

                                                                    File.AppendAllText(attachmentTaskFile, sText);
                                                                }

                                                                try
                                                                {
                                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                                    iTotConvertedEmailsCount++;
                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });

                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.072");
                                                                }

                                                                File.Delete(mapiFilename);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.073");
                                                            }
                                                        }


                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.074");
                                                    }



                                                }





                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Item-level catch for the calendar branch: for type
                                            // 16 a message containing 401 refreshes the target
                                            // token, and any other error drops the item silently.
                                            if (iExportType == 16)
                                            {
                                                try
                                                {
                                                    if (ex.Message.IndexOf("The request failed with HTTP status 401", ConstantsDll.ZEDL) != -1 || ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                                    {

                                                        RefreshOfficeToken(16, strOffice365URINameTarget, ref exchangeFolderInfo, folderFullName, "", "", false, false);

                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }


                                    }
                                    // Page-level stop and limit checks, as in the task branch,
                                    // leave the paging loop.
                                    if (StopFlag) break;

                                    if (iExportType == 24 || iExportType == 25)
                                    {
                                        if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                        catch
                                        {
                                        }
                                    }


                                    // When there is a next page, it is fetched with the same
                                    // offset rules as the task branch. Here the FO retries sit
                                    // inside the calendar branch's try, so their failure is caught
                                    // there and logged with VC.3.076 instead of ending the run.
                                    if (pageInfoEx2.NextPage != null)
                                    {
                                        int saveOffset1 = pageInfoEx2.NextPage.PageOffset;
                                        try
                                        {
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.075");

                                            if (selectedSource == ConstantsDll.FO)
                                            {
                                                if (pageInfoEx2 == null)
                                                {
                                                    RefreshOffice365SourceToken(ref Client, "");
                                                    pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                    messageInfoCollection = pageInfoEx2.Items;
                                                }
                                                if (Client == null)
                                                {
                                                    RefreshOffice365SourceToken(ref Client, "");
                                                    pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                    messageInfoCollection = pageInfoEx2.Items;
                                                }

                                                if (ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                                {
                                                    RefreshOffice365SourceToken(ref Client, "");
                                                    pageInfoEx2.NextPage.PageOffset = saveOffset1;
                                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                    messageInfoCollection = pageInfoEx2.Items;
                                                }
                                                else
                                                {
                                                    pageInfoEx2.NextPage.PageOffset += 1;
                                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                    messageInfoCollection = pageInfoEx2.Items;
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {

                                        // Without a next page, ConstantsDll.TENTHIRTEEN is
                                        // appended to every combined file touched on this page,
                                        // and the folder ends.
                                        if (listAppt.Count > ConstantsDll.ZEDL)
                                        {
                                            for (int k = ConstantsDll.ZEDL; k < listAppt.Count; k++)
                                            {
                                                try
                                                {
                                                    File.AppendAllText(listAppt[k], ConstantsDll.TENTHIRTEEN);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        break;
                                    }

                                    // After a next page has been fetched, the combined files of
                                    // the page just finished also get TENTHIRTEEN, so each page
                                    // closes the files it wrote to. A file written again on a
                                    // later page is then treated by the existing-file rule above.
                                    if (listAppt.Count > 0)
                                    {
                                        for (int k = ConstantsDll.ZEDL; k < listAppt.Count; k++)
                                        {
                                            try
                                            {
                                                File.AppendAllText(listAppt[k], ConstantsDll.TENTHIRTEEN);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.076");

                                }
                            }
                            else if (bContactFolder)
                            {

                                // Contacts are fetched one by one with GetContact and cast to
                                // MapiContact; a null result or an error skips the contact without
                                // counting a failure.
                                foreach (ExchangeMessageInfo itemContact in messageInfoCollection)
                                {
                                    MapiContact tmpMapi = null;
                                    try
                                    {

                                        tmpMapi = (MapiContact)Client.GetContact(itemContact.UniqueUri);
                                        if (tmpMapi == null)
                                        {
                                            continue;
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.077");
                                        continue;
                                    }
                                    // The limit check here indexes
                                    // ConvertedEMailsPerFolderCountList without a try. The slot
                                    // for this folder was inserted before paging began, so the
                                    // index exists.
                                    if (StopFlag || (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)) break;

                                    // CreateSingleContact writes to mbx, or to the default folder
                                    // when bDefCont is set, and a non-null return counts as
                                    // converted. A null return while ConstantsDll.NetNotAvl is set
                                    // waits for the network and, unless NetNotAvlRes is 2, tries
                                    // once more. A result that stays null is counted neither as
                                    // converted nor as failed.
                                    var taskCreateSingleContact = Constants.class1Obj.CreateSingleContact(tmpMapi, mbx, bDefCont);

                                    if (taskCreateSingleContact == null && ConstantsDll.NetNotAvl)
                                    {
                                        if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                        {
                                            if (NetNotAvlRes == 2)
                                            {
                                                StopFlag = true;
                                            }
                                            else
                                            {
                                                taskCreateSingleContact = Constants.class1Obj.CreateSingleContact(tmpMapi, mbx, bDefCont);
                                            }
                                        }
                                    }


                                    if (taskCreateSingleContact != null)
                                    {
                                        try
                                        {
                                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
                                            iTotConvertedEmailsCount++;

                                            BeginInvokeOnMainThread(() =>
                                            {
                                                UpdateExportStatus();
                                            });

                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.109");
                                        }
                                    }




                                }

                                if (StopFlag) break;

                                if (iExportType == 24 || iExportType == 25)
                                {
                                    if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                    catch
                                    {
                                    }
                                }

                                // Contact paging follows the same offset rules as the task branch,
                                // with the saved offset restored on a 401 retry and a non-FO
                                // failure ending the folder.
                                if (pageInfoEx2.NextPage == null)
                                {
                                    break;
                                }

                                int saveNextOffsetInfo = pageInfoEx2.NextPage.PageOffset;


                                {
                                    try
                                    {
                                        pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                        messageInfoCollection = pageInfoEx2.Items;
                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.114");

                                        if (selectedSource == ConstantsDll.FO)
                                        {
                                            if (pageInfoEx2 == null)
                                            {
                                                RefreshOffice365SourceToken(ref Client, "");
                                                pageInfoEx2.NextPage.PageOffset = saveNextOffsetInfo;
                                                pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                messageInfoCollection = pageInfoEx2.Items;
                                            }
                                            if (Client == null)
                                            {
                                                RefreshOffice365SourceToken(ref Client, "");
                                                pageInfoEx2.NextPage.PageOffset = saveNextOffsetInfo;
                                                pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                messageInfoCollection = pageInfoEx2.Items;
                                            }

                                            if (ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                            {
                                                RefreshOffice365SourceToken(ref Client, "");
                                                pageInfoEx2.NextPage.PageOffset = saveNextOffsetInfo;
                                                pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                messageInfoCollection = pageInfoEx2.Items;
                                            }
                                            else
                                            {
                                                pageInfoEx2.NextPage.PageOffset += 1;
                                                pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                                messageInfoCollection = pageInfoEx2.Items;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Mail pages. MsgNum1 is taken from iTries and is what goes into
                                // FailedList and ComputeIntermediateProgress for each message.
                                int MsgNum1 = iTries;

                                foreach (ExchangeMessageInfo itemMsgInfoEx in messageInfoCollection)
                                {

                                    string strTempMI = string.Empty;
                                    string strTempMI1 = "";

                                    try
                                    {
                                        // Checked before fetching, so a stop request or the limit
                                        // takes effect before any more network calls for this
                                        // page.
                                        if (StopFlag) break;
                                        if (iExportType == 24 || iExportType == 25)
                                        {
                                            if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                            catch
                                            {
                                            }
                                        }


                                        int iJ = iForIndex;
                                        MailMessage mailMessage = null;
                                        var mimeMessage = new MailBee.Mime.MailMessage();
                                        var messageStream = new MemoryStream();
                                        MapiMessage mapiMessage;
                                        Boolean blMailRead;
                                        try
                                        {
                                            // The message is fetched by URI. On a 401 the source
                                            // token is refreshed and the fetch is tried once more;
                                            // other errors leave mailMessage null.
                                            mailMessage = Client.FetchMessage(itemMsgInfoEx.UniqueUri);
                                        }

                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.115");
                                            // The folder path is logged after the error so a
                                            // failing fetch can be traced to its folder.
                                            LogDll.WriteErrorLog("Folder : " + currentCont);

                                            if (ex.Message.IndexOf("The request failed with HTTP status 401", ConstantsDll.ZEDL) != -1 || ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                            {
                                                RefreshOffice365SourceToken(ref Client, "");
                                                try
                                                {
                                                    mailMessage = Client.FetchMessage(itemMsgInfoEx.UniqueUri);
                                                }

                                                catch (Exception ex1)
                                                {
                                                    string msg1 = String.Format(ConstantsDll.TWELVE, ex1);
                                                    LogDll.WriteErrorLog(" " + msg1 + " in VC.3.116");
                                                }
                                            }

                                        }

                                        // A message that could not be fetched counts as failed,
                                        // and MsgNum1 is added to FailedList.
                                        if (mailMessage == null)
                                        {

                                            iTotFailedEmailsCount++;

                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                FailedList.Add(MsgNum1);
                                                BeginInvokeOnMainThread(() =>
                                                {
                                                    UpdateExportStatus();
                                                });

                                            }
                                            catch (Exception ex)
                                            {
                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.117");
                                            }


                                            continue;

                                        }


                                        mapiMessage = null;
                                        // The read state comes from the listing, not from the
                                        // fetched message. It is passed to the Graph calls and
                                        // used to clear MSGFLAG_READ on the MAPI copy.
                                        blMailRead = itemMsgInfoEx.IsRead;

                                        try
                                        {
                                            // The Unicode MapiMessage supplies DeliveryTime and
                                            // ClientSubmitTime for the filter and carries the
                                            // unread flag. A null result or an exception counts
                                            // the message as failed and moves on.
                                            mapiMessage = MapiMessage.FromMailMessage(mailMessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                            if (mapiMessage == null)
                                            {
                                                LogDll.WriteErrorLog(" mapiMessage is null in VC.3.123");
                                                iTotFailedEmailsCount++;

                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.124");
                                                }

                                                continue;
                                            }

                                            try
                                            {
                                                if (!blMailRead)
                                                {
                                                    // Clears only the read bit by masking it out of the
                                                    // current Flags; the other flags are kept.
                                                    mapiMessage.SetMessageFlags(mapiMessage.Flags & ~MapiMessageFlags.MSGFLAG_READ);
                                                }
                                            }
                                            catch
                                            {
                                            }


                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.125");
                                            iTotFailedEmailsCount++;
                                            try
                                            {
                                                Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                            }
                                            catch (Exception ex1)
                                            {
                                                string msg1 = String.Format(ConstantsDll.TWELVE, ex1);
                                                LogDll.WriteErrorLog(" " + msg1 + " in VC.3.126");
                                            }


                                            continue;
                                        }

                                        BeginInvokeOnMainThread(() =>
                                        {
                                            UpdateExportStatus();
                                        });



                                        try
                                        {



                                            strTempMI = MsgNum1.ToString();

                                            strTempMI1 = mailMessage.Subject + ConstantsDll.NINE + mailMessage.From + ConstantsDll.NINE + mailMessage.Date.ToString();

                                        }
                                        catch (Exception ex)
                                        {
                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.118");
                                        }


                                        Boolean bMsgSave = true;

                                        // Optional filter when T3C1 is set. The date checked is
                                        // DeliveryTime, or ClientSubmitTime when
                                        // ConstantsDll.iDateType is 2, and CheckMessageSave
                                        // decides from the settings passed in. If anything throws,
                                        // bMsgSave stays true and the message is exported.
                                        if (T3C1)
                                        {
                                            try
                                            {
                                                var dt = mapiMessage.DeliveryTime;
                                                if (ConstantsDll.iDateType == 2)
                                                {
                                                    dt = mapiMessage.ClientSubmitTime;
                                                }

                                                bMsgSave = Constants.class1Obj.CheckMessageSave(dt, mailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);


                                            }
                                            catch (Exception)
                                            {
                                            }

                                        }
                                        // Messages rejected by the filter skip every export step,
                                        // but still update the intermediate progress after this
                                        // block.
                                        if (bMsgSave)
                                        {

                                            try
                                            {
                                                try
                                                {

                                                    // UTF-8 body encoding is set before any export; a
                                                    // failure is logged and the message continues.
                                                    mailMessage.BodyEncoding = Encoding.UTF8;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.119");
                                                }

                                                // When both T3C2 and T3C22 are set, the body, HTML
                                                // body, attachments and linked resources are removed
                                                // before export. Each step is in its own try, so one
                                                // failure does not stop the rest.
                                                if (T3C2 && T3C22)
                                                {
                                                    try
                                                    {
                                                        mailMessage.Body = "";
                                                        mailMessage.HtmlBody = "";

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.120");
                                                    }
                                                    try
                                                    {
                                                        if (mailMessage.Attachments != null && mailMessage.Attachments.Count > ConstantsDll.ZEDL)
                                                        {
                                                            mailMessage.Attachments.Clear();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.121");
                                                    }

                                                    try
                                                    {
                                                        if (mailMessage.LinkedResources != null && mailMessage.LinkedResources.Count > ConstantsDll.ZEDL)
                                                        {
                                                            mailMessage.LinkedResources.Clear();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.122");
                                                    }
                                                }

                                                // Types 17 and 23 go to Microsoft Graph.
                                                // IsMessageNearlyEmpty is asked first. When it
                                                // returns false, the message is counted as failed,
                                                // handed to SaveMessage, and no Graph call is made.
                                                // When it throws, the message is counted as failed
                                                // and bgraphRes stays false.
                                                if (iExportType == 17 || iExportType == 23)
                                                {
                                                    try
                                                    {
                                                        try
                                                        {

                                                            Boolean bgraphRes = false;
                                                            int igraphretry;

                                                            try
                                                            {
                                                                bgraphRes = Constants.class1Obj.IsMessageNearlyEmpty(mailMessage);

                                                                if (!bgraphRes)
                                                                {
                                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                                    iTotFailedEmailsCount++;

                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });

                                                                    try
                                                                    {
                                                                        SaveMessage(mailMessage);
                                                                    }
                                                                    catch
                                                                    {
                                                                    }

                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {

                                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.180");

                                                                try
                                                                {
                                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                                    iTotFailedEmailsCount++;

                                                                    BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        UpdateExportStatus();
                                                                    });


                                                                }
                                                                catch (Exception ex2)
                                                                {
                                                                    string msg2 = String.Format(ConstantsDll.TWELVE, ex2);
                                                                    LogDll.WriteErrorLog(" " + msg2 + " in VC.3.181");


                                                                }

                                                            }


                                                            // Retry loop around the Graph call. A non-exception
                                                            // outcome, whether success or a null result, leaves
                                                            // after one attempt, while an exception is retried.
                                                            // igraphretry goes 0, 1, 2, so the third exception
                                                            // saves the message as EML on the desktop and counts
                                                            // it failed, giving three attempts in all.
                                                            igraphretry = ConstantsDll.ZEDL;

                                                            do
                                                            {


                                                                try
                                                                {

                                                                    // As in the calendar branch, SkipFile turns into a
                                                                    // stop request that the outer checks act on after
                                                                    // this message.
                                                                    if (SkipFile)
                                                                    {
                                                                        StopFlag = true;
                                                                    }

                                                                    if (bgraphRes)
                                                                    {

                                                                        Microsoft.Graph.Models.Message messageResult = null;

                                                                        if (att)
                                                                        {
                                                                            // The async Graph call runs through Task.Run, and
                                                                            // this worker thread blocks on GetResult; att picks
                                                                            // the draft variant. parentFol is the value left by
                                                                            // the folder creation step for this folder.
                                                                            messageResult = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }
                                                                        else
                                                                        {
                                                                            messageResult = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                        }

                                                                        // A null result while ConstantsDll.NetNotAvl is set
                                                                        // waits for the network; a NetNotAvlRes of 2 stops
                                                                        // the run, and otherwise the same call is made once
                                                                        // more.
                                                                        if (messageResult == null && ConstantsDll.NetNotAvl)
                                                                        {
                                                                            if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                                                            {
                                                                                if (NetNotAvlRes == 2)
                                                                                {
                                                                                    StopFlag = true;
                                                                                }
                                                                                else if (att)
                                                                                {
                                                                                    messageResult = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                                }
                                                                                else
                                                                                {
                                                                                    messageResult = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
                                                                                }
                                                                            }
                                                                        }

                                                                        if (messageResult != null)
                                                                        {
                                                                            try
                                                                            {
                                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iJ]++;
                                                                                iTotConvertedEmailsCount++;

                                                                                BeginInvokeOnMainThread(() =>
                                                                                {
                                                                                    UpdateExportStatus();
                                                                                });


                                                                                // Leaves the retry loop after a counted success.
                                                                                break;

                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.182");
                                                                            }

                                                                        }
                                                                        else
                                                                        {
                                                                            // A null result, with or without a network wait,
                                                                            // counts as failed and is not retried.
                                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                                            iTotFailedEmailsCount++;

                                                                            BeginInvokeOnMainThread(() =>
                                                                            {
                                                                                UpdateExportStatus();
                                                                            });

                                                                        }

                                                                    }
                                                                    break;
                                                                }
                                                                catch (Exception ex)
                                                                {

                                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.183");

                                                                    if (igraphretry >= 2)
                                                                    {
                                                                        string desktopPath1;

                                                                        // Fallback folder: the desktop, then PRODUCTROOTDIR,
                                                                        // PRODUCTNAMEDIR and IMAPDestPath joined with
                                                                        // ConstantsDll.TEN, created if missing.
                                                                        desktopPath1 = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                                                        desktopPath1 = desktopPath1 + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
                                                                        if (!Directory.Exists(desktopPath1))
                                                                        {
                                                                            Directory.CreateDirectory(desktopPath1);
                                                                        }

                                                                        // The subject is made usable as a file name with
                                                                        // ToFileNamePart, and ConstantsDll.FIVETHREE is
                                                                        // added. If that name exists, ConstantsDll.NINE and
                                                                        // a counter starting at 1 are inserted before the
                                                                        // extension until a free name is found. Three
                                                                        // messages with subject "Plan" get the base name,
                                                                        // then counter 1, then counter 2. A null subject
                                                                        // yields a name made of the extension alone.
                                                                        string subjectFileName = ToFileNamePart(mailMessage.Subject);
                                                                        string strFileName1 = desktopPath1 + ConstantsDll.TEN + subjectFileName + ConstantsDll.FIVETHREE;

                                                                        int item1 = 1;
                                                                        while (File.Exists(strFileName1))
                                                                        {
                                                                            strFileName1 = desktopPath1 + ConstantsDll.TEN + subjectFileName + ConstantsDll.NINE + item1 + ConstantsDll.FIVETHREE;
                                                                            item1++;
                                                                        }
                                                                        // If saving the EML throws, the exception leaves the
                                                                        // retry loop to the catch that logs VC.3.185, and
                                                                        // the message is not counted.
                                                                        mailMessage.Save(strFileName1, SaveOptions.DefaultEml);

                                                                        try
                                                                        {
                                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iJ]++;
                                                                            iTotFailedEmailsCount++;
                                                                            BeginInvokeOnMainThread(() =>
                                                                            {
                                                                                UpdateExportStatus();
                                                                            });
                                                                        }
                                                                        catch (Exception ex2)
                                                                        {
                                                                            string msg2 = String.Format(ConstantsDll.TWELVE, ex2);
                                                                            LogDll.WriteErrorLog(" " + msg2 + " in VC.3.184");
                                                                        }

                                                                        break;
                                                                    }

                                                                    igraphretry = igraphretry + 1;
                                                                }

                                                            }
                                                            while (true);


                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                            LogDll.WriteErrorLog(" " + msg + " in VC.3.185");
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.186");
                                                    }
                                                }





                                                // Except for types 20 and 21, the intermediate bar
                                                // is recomputed after each exported message from the
                                                // folder index and MsgNum1.
                                                try
                                                {
                                                    if (iExportType != 20 && iExportType != 21)
                                                    {
                                                        IntermediateProgress = ComputeIntermediateProgress(iJ, MsgNum1);
                                                        BeginInvokeOnMainThread(() =>
                                                        {
                                                            UpdateIntermediateProgressBar();
                                                        });
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.211");
                                                }

                                                if (StopFlag)
                                                {
                                                    break;
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                string msg = String.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + msg + " in VC.3.212");
                                            }
                                            j++;

                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.213");
                                    }

                                    // The intermediate progress is also recomputed after every
                                    // message, including ones that were filtered out or failed.
                                    try
                                    {
                                        if (iExportType != 20 && iExportType != 21)
                                        {
                                            IntermediateProgress = ComputeIntermediateProgress(iForIndex, MsgNum1);
                                            BeginInvokeOnMainThread(() =>
                                            {
                                                UpdateIntermediateProgressBar();
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string msg = String.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + msg + " in VC.3.215");
                                    }



                                }

                                // NewFailedList and iFlag1 are reset after each mail page, before
                                // the page-level checks.
                                NewFailedList.Clear();

                                iFlag1 = ConstantsDll.ZEDL;

                                if (StopFlag) break;

                                if (iExportType == 24 || iExportType == 25)
                                {
                                    if ((ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20))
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
                                    catch
                                    {
                                    }
                                }



                                if (pageInfoEx2 == null)
                                {
                                    RefreshOffice365SourceToken(ref Client, "");
                                }
                                // The next page is fetched with the same offset rules as the task
                                // branch; a non-FO failure ends the folder.
                                if (pageInfoEx2.NextPage == null) break;
                                int saveOffset = pageInfoEx2.NextPage.PageOffset;
                                try
                                {
                                    pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                    messageInfoCollection = pageInfoEx2.Items;
                                }
                                catch (Exception ex)
                                {
                                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + msg + " in VC.3.216");

                                    if (selectedSource == ConstantsDll.FO)
                                    {
                                        if (pageInfoEx2 == null)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                        if (Client == null)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }

                                        if (ex.Message.IndexOf("401", ConstantsDll.ZEDL) != -1)
                                        {
                                            RefreshOffice365SourceToken(ref Client, "");
                                            pageInfoEx2.NextPage.PageOffset = saveOffset;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                        else
                                        {
                                            pageInfoEx2.NextPage.PageOffset += 1;
                                            pageInfoEx2 = Client.ListMessagesByPage(DirPathUrl, pageInfoEx2.NextPage);
                                            messageInfoCollection = pageInfoEx2.Items;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }



                        } while (true);


                        // Type 20 uploads after each folder. It first waits while bIsThreadRunning
                        // is set, sleeping ConstantsDll.FIHUDL milliseconds per pass and giving up
                        // after more than ConstantsDll.ONTHDL passes. Then it sets
                        // ConstantsDll.iLastUpload to 1 and calls
                        // DropBoxImplDll.StartDropBoxSaving.
                        if (iExportType == 20)
                        {
                            int icloopdrop = ConstantsDll.ZEDL;
                            do
                            {

                                if (bIsThreadRunning)
                                {
                                    if (icloopdrop > ConstantsDll.ONTHDL)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(ConstantsDll.FIHUDL);

                                    icloopdrop++;
                                }
                                else
                                {
                                    break;
                                }

                            } while (true);

                            ConstantsDll.iLastUpload = 1;
                            DropBoxImplDll.StartDropBoxSaving();

                            Constants.nSObject = this;

                            // Files directly in PathForDropBox that match the pattern
                            // ConstantsDll.SEVENSEVEN are renamed to drop the last seven
                            // characters of their names, so a file named report plus a
                            // seven-character suffix becomes report. If no file was renamed, the
                            // whole PathForDropBox tree is deleted.
                            IEnumerable<string> fileInProgress = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);

                            int upc1 = 0;
                            foreach (string currentFile in fileInProgress)
                            {
                                if (File.Exists(currentFile))
                                {

                                    string uploadFile = currentFile;
                                    uploadFile = currentFile.Remove(currentFile.Length - 7);
                                    File.Move(currentFile, uploadFile);

                                    upc1++;
                                }
                            }

                            if (upc1 == 0)
                            {
                                Directory.Delete(ConstantsDll.PathForDropBox, true);
                            }

                        }

                        // Type 21 follows the same wait, upload and rename steps, with
                        // GoogleDriveAPIV3Dll.upload as the upload call.
                        if (iExportType == 21)
                        {
                            int icloopgdrv = ConstantsDll.ZEDL;
                            do
                            {

                                if (bIsThreadRunning)
                                {
                                    if (icloopgdrv > ConstantsDll.ONTHDL)
                                    {
                                        break;
                                    }

                                    Thread.Sleep(ConstantsDll.FIHUDL);

                                    icloopgdrv++;
                                }
                                else
                                {
                                    break;
                                }

                            } while (true);
                            ConstantsDll.iLastUpload = 1;

                            GoogleDriveAPIV3Dll.upload();

                            Constants.nSObject = this;


                            IEnumerable<string> fileInProgress = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
                            int upc1 = 0;
                            foreach (string currentFile in fileInProgress)
                            {
                                if (File.Exists(currentFile))
                                {
                                    string uploadFile = currentFile;
                                    uploadFile = currentFile.Remove(currentFile.Length - 7);
                                    File.Move(currentFile, uploadFile);

                                    upc1++;
                                }


                            }

                            if (upc1 == 0)
                            {
                                Directory.Delete(ConstantsDll.PathForDropBox, true);
                            }

                        }

                        // Folder status: a stop request gives SEVENEIGHT, an iFlag1 of 2 gives
                        // SEVENNINE, and anything else gives SEVENFIVE.
                        if (StopFlag)
                        {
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

                        // Overall progress is proportional to folders finished: with ProgressValue
                        // 10, finishing the folder at index 2 sets Progress to 30.
                        Progress = ProgressValue * (iForIndex + 1);

                        BeginInvokeOnMainThread(() =>
                        {
                            UpdateProgressBar();
                        });

                        // Closing log lines for the folder: its name, converted and failed counts,
                        // any failed message numbers, its total item count, and curMsgCount for
                        // types 24, 25 and 27. For types 24 and 25, SettleCheckedMessage runs
                        // first.
                        if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
                        {
                            LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListAEmail[iForIndex] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[iForIndex]);
                        }
                        else
                        {
                            LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
                        }

                        if (iExportType == 24 || iExportType == 25)
                        {
                            SettleCheckedMessage();

                            LogDll.WriteLog(ConstantsDll.EIGHTONE+Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
                        }
                        else
                        {
                            LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
                        }
                        LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]);


                        // Failed numbers are joined with a comma and a space, so 3, 7 and 9
                        // produce "3, 7, 9".
                        if (NewFailedList.Count > 0)
                        {
                            string strFailedMessage = "";
                            foreach (int item1 in NewFailedList)
                            {
                                if (strFailedMessage.Length < 1)
                                {
                                    strFailedMessage = item1.ToString();
                                }
                                else
                                {
                                    strFailedMessage = strFailedMessage + ", " + item1;
                                }

                            }
                            LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strFailedMessage);
                        }

                        // When iLibFlag is 2 and FailedList has entries, a second failed-message
                        // line is written, joined the same way from NewFailedList.
                        if (iLibFlag == 2)
                        {
                            if (FailedList.Count > 0)
                            {
                                string strFailedMessage = "";
                                foreach (int item1 in NewFailedList)
                                {
                                    if (strFailedMessage.Length < 1)
                                    {
                                        strFailedMessage = item1.ToString();
                                    }
                                    else
                                    {
                                        strFailedMessage = strFailedMessage + ", " + item1;
                                    }

                                }
                                LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strFailedMessage);
                            }
                        }
                        LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex]);

                        if (iExportType == 24)
                        {
                            LogDll.WriteLog(ConstantsDll.EIGHTSIX + curMsgCount);
                        }

                        if (iExportType == 25)
                        {
                            LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + curMsgCount);
                        }

                        if (iExportType == 27)
                        {
                            LogDll.WriteLog(ConstantsDll.ONEONETWO + curMsgCount);
                        }
                        LogDll.WriteLog(ConstantsDll.SIX);
                        LogDll.WriteLog(ConstantsDll.FOUR);

                        // The index advances last, after every per-folder list has been read for
                        // this folder.
                        iCurMsgFilesCount++;

                        iForIndex++;

                    }
                }

                // After the loop, iLibFlag 1 calls Disconnect and iLibFlag 2 calls Dispose on the
                // matching local when it is non-null; errors are only logged.
                try
                {
                    if (iLibFlag == 1)
                    {
                        if (ii != null)
                        {
                            ii.Disconnect();
                        }
                    }

                    if (iLibFlag == 2)
                    {
                        if (IC != null)
                        {
                            IC.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + msg + " in VC.3.218");
                }

                // bMainThreadComplete is set before the completion callbacks are queued, so it is
                // already true when they run on the main thread.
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
            catch (Exception ex2)
            {

                // Any exception not handled inside lands here and ends the run. The completion and
                // start-button callbacks are still queued, and ShowXButton is also queued, which
                // the normal ending does not do.
                string msg2 = String.Format(ConstantsDll.TWELVE, ex2);
                LogDll.WriteErrorLog(" " + msg2 + " in VC.3.219");

                BeginInvokeOnMainThread(() =>
                {
                    MainThreadCompleteProc();

                });

                BeginInvokeOnMainThread(() =>
                {
                    EnableStartBackupButton();
                });


                BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });

            }

        }

        /// <summary>
        /// Makes a subject usable as a file name by replacing every character from
        /// Path.GetInvalidFileNameChars, plus '/' and '\', with '_', keeping the length. Null or
        /// empty input is returned unchanged. On macOS the runtime list holds only the null
        /// character and '/', so Q1/Q2\notes becomes Q1_Q2_notes, while a colon is kept.
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' ? '_' : c);
            }
            return sb.ToString();
        }
    }
}

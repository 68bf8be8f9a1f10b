/*
 * Retries, one message at a time, the source IMAP messages whose UIDs are in FailedList for the
 * folder at iForIndex. It reuses the per-folder counters, export settings and output writers that
 * the main export pass fills. Each message is downloaded again through MailBee and turned into an
 * Aspose MailMessage and then a MapiMessage. It may be filtered by CheckMessageSave and is then
 * written by the branch that iExportType selects: a local file, a shared writer, a converter or an
 * IMAP upload. Messages that fail again go into FailedListR. RetryFailCountSettle runs after every
 * started message, and RetryRestoreStatus runs after the whole pass.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Http;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MailBee.Mime;
using MailBee.ImapMail;
using Google.Apis.Gmail.v1;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Aspose.Email;
using Aspose.Email.Mapi;
using Foundation;
using AppKit;
using CoreGraphics;
using NReco.Csv;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
        /// <summary>
        /// Blocks the calling thread with Thread.Sleep while it waits for answers to the
        /// connectivity alert, and posts every UI change through BeginInvokeOnMainThread, so it has
        /// to run off the main thread. If it ran on the main thread, the alert it queues could
        /// never show. The source client is passed by ref, so a reconnect inside the loop also
        /// replaces the caller's client. item is the source folder that is selected again before
        /// each message. tempIndex seeds getIndex, which only the type 9 branch puts into its file
        /// name.
        /// </summary>
        public void bkThreadTab4Next_DoWork_retry(ref Imap imapClientObjMailBee, string item, int tempIndex)
        {
            // FailedListR starts empty on each pass and collects only the messages that fail again
            // during this pass. FailedList, the input, is only read here.
            FailedListR.Clear();

            // Stays null when there is nothing to retry or the lookup below throws, and that null
            // is what RetryRestoreStatus receives in the final block.
            string strDetailsDraft = null;

            // Fixed before the loop and used as the denominator for RetryShowProgress. With three
            // failed messages the calls are 1 of 3, 2 of 3 and 3 of 3, unless a break ends the
            // loop early.
            int failedCnt = FailedList.Count;

            // Counts messages started in this pass, not messages that succeed, so it also advances
            // for messages that are skipped or fail again.
            int retryCounter = 0;



            // With an empty FailedList the folder status is not captured and nothing is logged,
            // but the loop below is still entered and simply has no items.
            if (failedCnt > 0)
            {

                try
                {
                    // Keeps the folder's status text from before the retry so the final block can
                    // hand it back to RetryRestoreStatus. An index outside ExportedStatusList only
                    // skips this and the log line, because the catch is empty.
                    strDetailsDraft = Constants.class1Obj.ExportedStatusList[iForIndex];
                    string strTemp = "Retrying " + failedCnt + " failed message(s) in folder " + item;
                    // Writes a plain progress line through the error log before any message is
                    // touched, so the log shows where the retry pass began.
                    LogDll.WriteErrorLog(strTemp);

                }
                catch { }

            }



            try
            {
                // Only the iLibFlag value 1 is handled. With any other value no message is
                // retried, and only RetryRestoreStatus runs in the final block.
                if (iLibFlag == 1)
                {
                    // i comes straight from FailedList and goes to MailBee with the UID flag set,
                    // so the list has to hold UIDs rather than sequence numbers. Every way out of
                    // an iteration passes through the inner finally: continue, break, an exception
                    // or reaching the end. So RetryFailCountSettle is called for each message that
                    // was started, including the one a break stops on.
                    foreach (int i in FailedList)
                    {
                        // The folder's failed count as it stands before this message is tried.
                        // RetryFailCountSettle gets this earlier value after the attempt, together
                        // with checkFlag.
                        int uFailCount = Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex];

                        // Turns true only once the message has passed the filter and reached the
                        // save branches. Any continue or break before that point leaves it false
                        // for RetryFailCountSettle.
                        bool checkFlag = false;
                        // The pre-increment makes the first call report 1, so the counter reads as
                        // messages started so far.
                        RetryShowProgress(++retryCounter, failedCnt);


                        try
                        {
                            try
                            {
                                #region check the Tab_Flags
                                // A set StopFlag ends the whole retry pass, not just this message.
                                // The connectivity handling below can also set it.
                                if (StopFlag)
                                {
                                    #region Break
                                    break;
                                    #endregion
                                }

                                // Two caps apply only while ConstantsDll.strProdTypeG equals
                                // ConstantsDll.TWOFIVE. For export types 24, 25 and 27 the loop
                                // stops once iTotAttDeletedCount reaches 20. For every other type
                                // it stops once the folder's converted count reaches 25. For
                                // example, a folder already at 25 converted messages ends the
                                // retry before the next download.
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
                                        // Wrapped in its own try so that an index outside
                                        // ConvertedEMailsPerFolderCountList does not stop the
                                        // retry. In that case the cap is simply not applied.
                                        if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                #endregion

                                // Every counter update and path lookup below uses this copy, so
                                // they all stay on one folder slot for the whole message.
                                int iTempForIndex = iForIndex;
                                // Refreshed from tempIndex at the start of each message. tempIndex
                                // grows by one after each message that gets through the save
                                // stage, and getIndex is only used in the type 9 file name.
                                int getIndex = tempIndex;

                                // am is the Aspose copy that the file-writing branches save. It
                                // starts null so the check after LoadMailBeeMessageAsAspose can
                                // detect a failed conversion.
                                Aspose.Email.MailMessage am = null;
                                // cm holds the message as MailBee downloads it. It is the object
                                // the IMAP upload branches send, and it supplies the sender and
                                // subject for their fallback file names.
                                MailBee.Mime.MailMessage cm = null;

                                // The message is treated as read unless the flag check below finds
                                // otherwise. If the envelope step fails and the method goes on
                                // after a connectivity wait, readflag keeps this default.
                                bool readflag = true;


                                #region check for internet connectivity
                                // If EnsureImapConnected reports false, the loop ends and the
                                // remaining failed messages are not tried in this pass.
                                if (!EnsureImapConnected(ref imapClientObjMailBee, item))
                                {
                                    break;
                                }
                                // Both are assigned only after the download and conversion steps
                                // below succeed, and every failure before that point continues to
                                // the next message.
                                MemoryStream EmailContent;
                                Aspose.Email.Mapi.MapiMessage mapiM;


                                try
                                {
                                    // The folder is selected again for every message because the
                                    // client may be a new one created by a reconnect in an earlier
                                    // iteration.
                                    imapClientObjMailBee.SelectFolder(item);

                                    // Envelopes are fetched only to read this message's flags. The
                                    // index set is the single UID in i, and reading envelopes[0]
                                    // relies on the server returning it. If the server returns
                                    // nothing, the indexing throws into the catch below.
                                    EnvelopeCollection envelopes = imapClientObjMailBee.DownloadEnvelopes(i.ToString(), true);

                                    // The raw flag text is kept in the shared field
                                    // _imapSourceFlags as well as tested right here.
                                    MessageFlagSet msgflags = envelopes[0].Flags;
                                    _imapSourceFlags = msgflags.ToString();

                                    // readflag becomes false when the flag text does not contain
                                    // ConstantsDll.FOURTHREE. The upload branches later send the
                                    // Seen flag only while readflag is true.
                                    if (msgflags.ToString().IndexOf(ConstantsDll.FOURTHREE, 0) == -1)
                                        readflag = false;
                                }
                                catch (Exception ex)
                                {
                                    // The formatted exception text is kept because the error
                                    // markers in it decide further down whether the source
                                    // connection is torn down and rebuilt.
                                    string logchage = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.048148");

                                    // Stays 0 when the first connectivity check succeeds, which
                                    // means the error was not a lost network. It becomes 1 once
                                    // the wait loop below has run at least once.
                                    int reCount = 0;
                                    // Set to true before the wait, so the test after the loop
                                    // stops the pass only if the alert handling cleared it.
                                    Connection1AlertFlag = true;

                                    try
                                    {
                                        // Each round shows the alert on the main thread and then
                                        // polls until Connection1AlertResponse reads 1. The worker
                                        // thread is blocked for the whole wait. If
                                        // Connection1AlertFlag is cleared, the wait turns into a
                                        // full stop of the pass.
                                        while (!CheckForInternetConnection1())
                                        {
                                            reCount = 1;
                                            // Reset before each alert so that a 1 left over from
                                            // an earlier alert does not end the wait at once.
                                            Connection1AlertResponse = 0;
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                Connection1Alert();
                                            });
                                            while (Connection1AlertResponse != 1)
                                            {
                                                // Sleeps for ConstantsDll.ONHUDL milliseconds
                                                // between checks instead of spinning.
                                                Thread.Sleep(ConstantsDll.ONHUDL);
                                            }
                                            // The break here only leaves the while, so the same
                                            // flag is checked again after the try to leave the
                                            // foreach as well.
                                            if (!Connection1AlertFlag)
                                            {
                                                StopFlag = true;
                                                break;
                                            }
                                        }



                                    }
                                    catch (Exception exm)
                                    {
                                        // A failure inside the wait itself is only logged. The
                                        // flag test that follows still decides whether the pass
                                        // goes on.
                                        string strException1 = string.Format(ConstantsDll.TWELVE, exm);
                                        LogDll.WriteErrorLog(" " + strException1 + " in VC.R.1.046098");
                                    }
                                    // The second test is needed because a break inside the while
                                    // cannot end the foreach.
                                    if (!Connection1AlertFlag)
                                    {
                                        StopFlag = true;
                                        break;
                                    }


                                    // The message is counted as failed and skipped here only when
                                    // the network was up from the start (reCount 0). After a wait
                                    // for connectivity (reCount 1), the method goes on to the full
                                    // download. So a message whose envelope failed only because
                                    // the network was down gets another try in the same pass.
                                    if (reCount == 0)
                                    {
                                        iTotFailedEmailsCount++;
                                        // The failed count rises by one for this retry, while
                                        // uFailCount keeps the value from before the attempt for
                                        // RetryFailCountSettle.
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                        FailedListR.Add(i);
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            UpdateExportStatus(); //Update of Failed Counts
                                        });
                                        // A reconnect follows only when the error text contains
                                        // one of ConstantsDll.FIVEFOUR, FIVEFIVE, FIVESIX or
                                        // FIVESEVEN, ConnectionDroppedText or, ignoring case, "not
                                        // yet connected to the server". Any other error keeps the
                                        // current client.
                                        if (logchage.IndexOf(ConstantsDll.FIVEFOUR) != -1 || logchage.IndexOf(ConstantsDll.FIVEFIVE) != -1 || logchage.IndexOf(ConstantsDll.FIVESIX) != -1 || logchage.IndexOf(ConstantsDll.FIVESEVEN) != -1 || logchage.IndexOf(ConnectionDroppedText) != -1 || logchage.ToLower().IndexOf("not yet connected to the server") != -1)
                                        {
                                            try
                                            {
                                                // Disconnect errors are ignored because the client
                                                // is dropped right after in any case.
                                                imapClientObjMailBee.Disconnect();
                                            }
                                            catch { }
                                            // Cleared first so that a failed login below leaves
                                            // null rather than the old, disconnected client.
                                            imapClientObjMailBee = null;
                                            try
                                            {
                                                // Logs in again with the stored source address,
                                                // password, host, port and source selection. Because
                                                // the ref parameter is passed on, the caller's
                                                // client variable sees the new connection too.
                                                Constants.class1Obj.Tab1NextThread_LoginForLib2(ref imapClientObjMailBee, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource);
                                            }
                                            catch (Exception exLogin)
                                            {
                                                string strException = string.Format(ConstantsDll.TWELVE, exLogin);
                                                LogDll.WriteErrorLog(" " + strException + " in VC.R.1.049149");
                                                // Left null when the login throws, so the next
                                                // iteration passes a null client by ref to
                                                // EnsureImapConnected.
                                                imapClientObjMailBee = null;
                                            }
                                            if (imapClientObjMailBee != null)
                                            {
                                                // Logged only when the login produced a client, so
                                                // the log tells a successful reconnect apart from a
                                                // failed one.
                                                LogDll.WriteErrorLog("Server Connected again");
                                                // The new session selects the folder right away,
                                                // before control moves on to the next message.
                                                imapClientObjMailBee.SelectFolder(item);
                                                int totcount = imapClientObjMailBee.MessageCount;
                                            }
                                        }
                                        // Skips the rest of this message. The inner finally still
                                        // calls RetryFailCountSettle for it.
                                        continue;

                                    }

                                }
                                #endregion




                                try
                                {
                                    // Downloads the full message by UID. A null result and a
                                    // thrown exception are handled separately below.
                                    cm = imapClientObjMailBee.DownloadEntireMessage(i, true);
                                    // A null result without an exception is counted as a failure
                                    // once, queued in FailedListR and skipped.
                                    if (cm == null)
                                    {
                                        iTotFailedEmailsCount++;
                                        try
                                        {
                                            // Written as an explicit add so that an index outside
                                            // the list throws into the local catch. The message is
                                            // still skipped in that case, but without being queued
                                            // in FailedListR.
                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] = Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] + 1;

                                            FailedListR.Add(i);

                                            BeginInvokeOnMainThread(delegate
                                            {
                                                UpdateExportStatus(); //Update of Failed Counts
                                            });

                                        }
                                        catch (Exception ex)
                                        {
                                            String logchage = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + logchage + " in VC.1.045");
                                        }

                                        // Moves to the next failed message. The inner finally
                                        // still runs for this one.
                                        continue;
                                    }

                                }
                                catch (Exception exm)
                                {
                                    // Download exceptions go through the same connectivity wait as
                                    // the envelope step. Here, however, the failure is counted
                                    // whether or not the network had dropped.
                                    string logchage = string.Format(ConstantsDll.TWELVE, exm);
                                    LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.047");

                                    try
                                    {

                                        // Same wait as after the envelope error: show the alert,
                                        // poll for a response of 1, and stop the pass if
                                        // Connection1AlertFlag has been cleared.
                                        while (!CheckForInternetConnection1())
                                        {
                                            Connection1AlertResponse = 0;
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                Connection1Alert();
                                            });
                                            while (Connection1AlertResponse != 1)
                                            {
                                                Thread.Sleep(ConstantsDll.ONHUDL);
                                            }
                                            if (!Connection1AlertFlag)
                                            {

                                                StopFlag = true;
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception exN)
                                    {

                                        string logchageN = string.Format(ConstantsDll.TWELVE, exN);
                                        LogDll.WriteErrorLog(" " + logchageN + " in VC.R.1.046");
                                    }
                                    // Tested outside the loop because the break inside it only
                                    // leaves the while.
                                    if (!Connection1AlertFlag)
                                    {

                                        StopFlag = true;
                                        break;
                                    }


                                    // The total failed count rises outside the try, so it goes up
                                    // even if the per-folder list update below throws.
                                    iTotFailedEmailsCount++;
                                    try
                                    {
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                        FailedListR.Add(i);
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            UpdateExportStatus(); //Update of Failed Counts
                                        });

                                    }
                                    catch (Exception exm1)
                                    {
                                        string logchage2 = string.Format(ConstantsDll.TWELVE, exm1);
                                        LogDll.WriteErrorLog(" " + logchage2 + " in VC.R.1.048");
                                    }

                                    // Same error markers, teardown, login and folder selection as
                                    // after the envelope failure, followed by a move to the next
                                    // message.
                                    if (logchage.IndexOf(ConstantsDll.FIVEFOUR) != -1 || logchage.IndexOf(ConstantsDll.FIVEFIVE) != -1 || logchage.IndexOf(ConstantsDll.FIVESIX) != -1 || logchage.IndexOf(ConstantsDll.FIVESEVEN) != -1 || logchage.IndexOf(ConnectionDroppedText) != -1 || logchage.ToLower().IndexOf("not yet connected to the server") != -1)
                                    {
                                        try
                                        {
                                            imapClientObjMailBee.Disconnect();
                                        }
                                        catch { }
                                        imapClientObjMailBee = null;
                                        try
                                        {
                                            Constants.class1Obj.Tab1NextThread_LoginForLib2(ref imapClientObjMailBee, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource);
                                        }
                                        catch (Exception exLogin)
                                        {

                                            string strException = string.Format(ConstantsDll.TWELVE, exLogin);
                                            LogDll.WriteErrorLog(" " + strException + " in VC.R.1.049");
                                            imapClientObjMailBee = null;
                                        }
                                        if (imapClientObjMailBee != null)
                                        {
                                            LogDll.WriteErrorLog("Server Connected again");
                                            imapClientObjMailBee.SelectFolder(item);
                                            int totcount = imapClientObjMailBee.MessageCount;
                                        }
                                        continue;
                                    }
                                }

                                // A new stream for each message goes to LoadMailBeeMessageAsAspose
                                // along with cm and am. The null test that follows is the only
                                // check this method makes on the result.
                                EmailContent = new MemoryStream();
                                Constants.class1Obj.LoadMailBeeMessageAsAspose(ref cm, ref am, ref EmailContent);
                                // An am left null counts as a failed message and is queued for a
                                // later retry.
                                if (am == null)
                                {
                                    iTotFailedEmailsCount++;
                                    try
                                    {
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                        FailedListR.Add(i);
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            UpdateExportStatus(); //Update of Failed Counts
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        string logchage2 = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + logchage2 + " in VC.R.1.050");
                                    }

                                    continue;
                                }



                                // Reset before the conversion, so each message starts without a
                                // MAPI copy from the previous iteration.
                                mapiM = null;
                                try
                                {
                                    // The Aspose MAPI copy is built in Unicode mode. It supplies
                                    // the dates for the filter and is passed on by several
                                    // branches, such as the per-folder add for type 0.
                                    mapiM = Aspose.Email.Mapi.MapiMessage.FromMailMessage(am, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                    // A null result and a thrown exception are handled the same
                                    // way: log, count the failure, queue i in FailedListR and skip
                                    // the message.
                                    if (mapiM == null)
                                    {
                                        LogDll.WriteErrorLog(" mapiMessage is null in VC.R.1.060");
                                        iTotFailedEmailsCount++;
                                        // Here FailedListR is updated before the guarded counter
                                        // update, so the message is queued even if that update
                                        // throws.
                                        FailedListR.Add(i);
                                        try
                                        {
                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                            BeginInvokeOnMainThread(delegate
                                            {
                                                UpdateExportStatus(); //Update of Failed Counts
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            string logchage7 = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + logchage7 + " in VC.R.1.061");
                                        }
                                        continue;
                                    }

                                }
                                catch (Exception exmapi)
                                {
                                    string logchagemapi = string.Format(ConstantsDll.TWELVE, exmapi);
                                    LogDll.WriteErrorLog(" " + logchagemapi + " in VC.R.1.062");
                                    iTotFailedEmailsCount++;
                                    FailedListR.Add(i);
                                    try
                                    {
                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                        BeginInvokeOnMainThread(delegate
                                        {
                                            UpdateExportStatus(); //Update of Failed Counts
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        string logchage9 = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + logchage9 + " in VC.R.1.063");
                                    }
                                    continue;
                                }

                                // Refreshes the status once the message is fully loaded, before
                                // any filtering or saving.
                                BeginInvokeOnMainThread(delegate
                                {
                                    UpdateExportStatus();
                                });

                                // Starts true, so the message is saved anyway when T3C1 is off or
                                // when the filter itself throws.
                                bool bGoodFlow = true;

                                #region check the CheckMessageSave
                                if (T3C1)
                                {
                                    try
                                    {
                                        DateTime dtReceivedTime;

                                        // Only iDateType 2 filters on the client submit time.
                                        // Every other value uses the delivery time.
                                        if (ConstantsDll.iDateType == 2) //Send
                                            dtReceivedTime = mapiM.ClientSubmitTime;
                                        else
                                            dtReceivedTime = mapiM.DeliveryTime;




                                        // CheckMessageSave gets the chosen date, am and the T3C1x
                                        // switches with their values (nsDate1, nsDate2,
                                        // strFromCtrl, strSubCtrl and the size value and type). A
                                        // false result skips the message. A skipped message counts
                                        // as neither converted nor failed, and checkFlag stays
                                        // false for it.
                                        bGoodFlow = Constants.class1Obj.CheckMessageSave(dtReceivedTime, am, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
                                    }
                                    catch (Exception) { }
                                }
                                #endregion
                                #region 2.10 message.save
                                // Everything from here to the end of the if runs only for messages
                                // that passed the filter. That includes the tempIndex step that
                                // gives the next message a new getIndex.
                                if (bGoodFlow)
                                {
                                    try
                                    {

                                        try
                                        {
                                            // UTF-8 body encoding is set before any branch saves
                                            // am. A failure here is logged and saving goes on with
                                            // the existing encoding.
                                            am.BodyEncoding = System.Text.Encoding.UTF8;
                                        }
                                        catch (Exception ex)
                                        {
                                            string logchage12 = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + logchage12 + " in VC.R.1.055");
                                        }
                                        // With both T3C2 and T3C22 set, am is cut down to its
                                        // headers: both body texts are emptied and attachments and
                                        // linked resources are removed. Only am is changed. mapiM
                                        // was built earlier and cm is a separate object, so
                                        // branches that write either of those keep the full
                                        // content.
                                        if (T3C2 && T3C22)
                                        {

                                            try
                                            {
                                                // Body and HtmlBody are emptied in one try, so an
                                                // error on the first leaves the second unchanged but
                                                // still lets the attachment removal run.
                                                am.Body = ""; //remove the body part
                                                am.HtmlBody = ""; //remove the body part

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage13 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage13 + " in VC.R.1.056");
                                            }

                                            try
                                            {
                                                // The null and count checks skip the Clear call on
                                                // messages that have no attachments.
                                                if (am.Attachments != null && am.Attachments.Count > 0)
                                                    am.Attachments.Clear();
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage14 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage14 + " in VC.R.1.057");
                                            }
                                            try
                                            {
                                                // Linked resources are cleared separately from
                                                // attachments, so a failure in one does not keep the
                                                // other.
                                                if (am.LinkedResources != null && am.LinkedResources.Count > 0)
                                                    am.LinkedResources.Clear();
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage15 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage15 + " in VC.R.1.058");
                                            }
                                        }

                                        // Set before the branch is chosen, so RetryFailCountSettle
                                        // sees true even when the chosen branch then fails to
                                        // write the message.
                                        checkFlag = true;
                                        // Type 0 adds mapiM to the per-folder target held in
                                        // inputListFinPSTFolderInfo, so the target for this folder
                                        // has to have been opened by the main pass.
                                        if (iExportType == 0)
                                        {
                                            #region iExportType 0
                                            try
                                            {
                                                Constants.class1Obj.inputListFinPSTFolderInfo[iTempForIndex].AddMessage(mapiM);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed add is logged, counted and queued, and
                                                // then the folder may have to be closed, which the
                                                // completion test below decides.
                                                string logchage18 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage18 + " in VC.R.1.065");
                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotFailedEmailsCount++;
                                                    FailedListR.Add(i);
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus(); //Update of Failed Counts
                                                    });
                                                }
                                                catch (Exception exm7)
                                                {
                                                    string logchage19 = string.Format(ConstantsDll.TWELVE, exm7);
                                                    LogDll.WriteErrorLog(" " + logchage19 + " in VC.R.1.066");
                                                }
                                                // After a failed add the folder may now be complete.
                                                // When converted plus failed reaches the folder's
                                                // total, for example 40 converted and 2 failed out
                                                // of 42, the folder is marked
                                                // ConstantsDll.SEVENFIVE, UpdateLog runs on a new
                                                // BackgroundWorker, and overall progress moves to
                                                // the end of this folder.
                                                if ((Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]) >= Constants.class1Obj.TotEMailsPerFolderCountList[iTempForIndex])
                                                {
                                                    // The six parts are joined without separators into
                                                    // one log line, so label and value run together in
                                                    // the log.
                                                    string[] strrr = new string[6];
                                                    strrr[0] = "1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :";
                                                    strrr[1] = Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex].ToString();
                                                    strrr[2] = "Constants.class1Obj.FailedEMailsPerFolderCountList[index]";
                                                    strrr[3] = Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex].ToString();
                                                    strrr[4] = "TotEMailsPerFolderCountList[index]";
                                                    strrr[5] = Constants.class1Obj.TotEMailsPerFolderCountList[iTempForIndex].ToString();
                                                    LogDll.WriteErrorLog(String.Concat(strrr));
                                                    // Closes the folder in ExportedStatusList.
                                                    // RetryRestoreStatus receives the status saved at
                                                    // the start of the pass, not this value.
                                                    Constants.class1Obj.ExportedStatusList[iTempForIndex] = ConstantsDll.SEVENFIVE;

                                                    // UpdateLog gets its own BackgroundWorker so that
                                                    // writing the log does not hold up the retry loop.
                                                    // The ThreadParam carries the folder index.
                                                    ThreadParam params1 = new ThreadParam("", iTempForIndex, 0);
                                                    BackgroundWorker bkWrk = new BackgroundWorker();
                                                    bkWrk.DoWork += new DoWorkEventHandler(UpdateLog);
                                                    bkWrk.RunWorkerAsync(params1);

                                                    // Overall progress is set in whole folders. With
                                                    // ProgressValue 10 and folder index 2 it becomes 10
                                                    // × 3 = 30.
                                                    Progress = ProgressValue * (iTempForIndex + 1);

                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateProgressBar();
                                                    });

                                                }
                                                else
                                                {
                                                    #region Intermediate Progress
                                                    try
                                                    {
                                                        // The folder is not yet complete, so only the
                                                        // intermediate bar moves. Its value is computed from
                                                        // the folder index and the UID i.
                                                        IntermediateProgress = ComputeIntermediateProgress(iTempForIndex, i);
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateIntermediateProgressBar();
                                                        });

                                                    }
                                                    catch (Exception exProgress)
                                                    {
                                                        String logchage31 = string.Format(ConstantsDll.TWELVE, exProgress);
                                                        LogDll.WriteErrorLog(" " + logchage31 + " in VC.R.1.068");
                                                    }
                                                    #endregion
                                                    // Under product type TWOFIVE the folder is also
                                                    // closed once converted plus failed reaches 25, the
                                                    // same cap that stops the loop at the top.
                                                    if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && (Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex]) >= 25)
                                                    {
                                                        Constants.class1Obj.ExportedStatusList[iTempForIndex] = ConstantsDll.SEVENFIVE;

                                                        ThreadParam params1 = new ThreadParam("", iTempForIndex, 0);
                                                        BackgroundWorker bkWrk = new BackgroundWorker();
                                                        bkWrk.DoWork += new DoWorkEventHandler(UpdateLog);
                                                        bkWrk.RunWorkerAsync(params1);

                                                        Progress = ProgressValue * (iTempForIndex + 1);

                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateProgressBar();
                                                        });
                                                    }
                                                }



                                                // After a failed add, continue skips both the
                                                // converted count below and the progress update at
                                                // the end of the save block.
                                                continue;
                                            }
                                            try
                                            {
                                                // Reached only after AddMessage returned without an
                                                // exception.
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                iTotConvertedEmailsCount++;
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateExportStatus();
                                                });

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage20 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage20 + " in VC.R.1.070");
                                            }



                                            #endregion

                                        }
                                        else if (iExportType == 1 || iExportType == 2 || iExportType == 20 || iExportType == 21)
                                        {
                                            #region iExportType 1, 2
                                            // Types 1 and 2 write a file for each message, and
                                            // types 20 and 21 write the same kind of file and then
                                            // collect it for upload.
                                            string uVAL1 = string.Empty;
                                            string alternatename = string.Empty;
                                            try
                                            {
                                                // GetSavingName builds the name from both message
                                                // copies, the folder's converted count and the
                                                // naming choice in SelectedNamingCon.
                                                uVAL1 = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage21 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage21 + " in VC.R.1.071");
                                                // If naming throws, the name falls back to
                                                // iCurConvertedEMailsPerFolder written as a number.
                                                uVAL1 = iCurConvertedEMailsPerFolder.ToString();
                                            }


                                            string sForward = "";
                                            // MakeUniqueEmlOrEmlxPath fills alternatename and
                                            // sForward by ref from DFP, the folder name, the
                                            // saving name, the folder index and the export type.
                                            // Both values are then handed to the save call.
                                            Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref alternatename, DFP, curFolderList[iTempForIndex], uVAL1, iTempForIndex, ref sForward, iExportType);

                                            try
                                            {
                                                // SaveMessageAsEmlOrEmlx gets am by ref along with
                                                // the export type, so the same call serves all four
                                                // types of this branch.
                                                Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref am, alternatename, sForward);

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage22 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage22 + " in VC.R.1.072");
                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotFailedEmailsCount++;
                                                    FailedListR.Add(i);
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus(); //Update of Failed Counts
                                                    });
                                                }
                                                catch (Exception exm7)
                                                {
                                                    string logchage23 = string.Format(ConstantsDll.TWELVE, exm7);
                                                    LogDll.WriteErrorLog(" " + logchage23 + " in VC.R.1.073");
                                                }
                                                // A failed save skips the counting and upload logic
                                                // below, so a failed file never adds to the upload
                                                // batch.
                                                continue;
                                            }

                                            try
                                            {
                                                // Types 1 and 2 count the file as converted at once.
                                                // Types 20 and 21 only add it to the next upload
                                                // batch, so their converted counters are not raised
                                                // here.
                                                if (iExportType == 1 || iExportType == 2)
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotConvertedEmailsCount++;
                                                }
                                                else
                                                {
                                                    iUploadCount++;
                                                }

                                                // Once ten files are waiting and no upload thread is
                                                // marked running, every file under DFP in any
                                                // subfolder that matches ConstantsDll.FOURSEVEN is
                                                // listed into ConstantsDll.lUploadFiles, iLastUpload
                                                // is reset to 0 and a new thread uploads them. For
                                                // example, the tenth saved file of type 20 starts
                                                // ThreadDPUpload and sets iUploadCount back to 0.
                                                // While bIsThreadRunning stays true, the count keeps
                                                // growing but no second thread starts.
                                                if (iUploadCount >= 10 && !bIsThreadRunning)
                                                {
                                                    #region OnlineTransfer
                                                    if (iExportType == 20)
                                                    {
                                                        // The shared list is rebuilt from the disk each time
                                                        // rather than added to, so every batch lists all
                                                        // matching files under DFP, not just the latest ten.
                                                        ConstantsDll.lUploadFiles.Clear();
                                                        ConstantsDll.iLastUpload = 0;
                                                        foreach (string file in System.IO.Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories))
                                                        {
                                                            ConstantsDll.lUploadFiles.Add(file);
                                                        }

                                                        // Set before the thread starts, so the next message
                                                        // cannot launch a second upload over the same shared
                                                        // file list.
                                                        bIsThreadRunning = true;
                                                        //Dropbox Thread
                                                        new Thread(new ThreadStart(ThreadDPUpload)).Start();

                                                        iUploadCount = 0;
                                                    }
                                                    // Type 21 builds the same file list and starts
                                                    // ThreadGDUpload instead of ThreadDPUpload.
                                                    if (iExportType == 21)
                                                    {
                                                        ConstantsDll.lUploadFiles.Clear();
                                                        ConstantsDll.iLastUpload = 0;
                                                        foreach (string file in System.IO.Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories))
                                                        {
                                                            ConstantsDll.lUploadFiles.Add(file);
                                                        }

                                                        bIsThreadRunning = true;
                                                        //Google Thread
                                                        new Thread(new ThreadStart(ThreadGDUpload)).Start();

                                                        iUploadCount = 0;
                                                    }
                                                    #endregion
                                                }

                                                // Runs after both successful saves and batch starts,
                                                // so the status reflects the new counts or the
                                                // started upload.
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateExportStatus();
                                                });

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage29 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage29 + " in VC.R.1.074");
                                            }

                                            #endregion
                                        }
                                        else if (iExportType == 3)
                                        {
                                            #region 	iExportType 3
                                            // Type 3 names the file the same way, gets its path
                                            // from MakeUniqueMsgPath and writes it with
                                            // SaveMessageAsMsg.
                                            string uVAL = string.Empty;
                                            string alternatename = string.Empty;
                                            try
                                            {
                                                uVAL = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage30 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage30 + " in VC.R.1.075");
                                                uVAL = iCurConvertedEMailsPerFolder.ToString();
                                            }

                                            // This path builder takes iCurConvertedEMailsPerFolder
                                            // in the last position, where the builder for types 1
                                            // and 2 takes the folder index and export type.
                                            Constants.class1Obj.MakeUniqueMsgPath(ref alternatename, DFP, curFolderList[iTempForIndex], uVAL, iCurConvertedEMailsPerFolder);
                                            #region 2.10.4.1.2.3.3
                                            try
                                            {
                                                Constants.class1Obj.SaveMessageAsMsg(ref am, alternatename);

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage33 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage33 + " in VC.R.1.076");
                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotFailedEmailsCount++;
                                                    FailedListR.Add(i);
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus(); //Update of Failed Counts
                                                    });
                                                }
                                                catch (Exception exm7)
                                                {
                                                    string logchage231 = string.Format(ConstantsDll.TWELVE, exm7);
                                                    LogDll.WriteErrorLog(" " + logchage231 + " in VC.R.1.077");
                                                }
                                                // A failed save is counted once and the message is
                                                // skipped, so the converted count below is raised
                                                // only after a successful write.
                                                continue;
                                            }
                                            try
                                            {
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                iTotConvertedEmailsCount++;
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateExportStatus();
                                                });
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage34 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage34 + " in VC.R.1.078");
                                            }

                                            #endregion

                                            #endregion

                                        }
                                        else if (iExportType == 4)
                                        {
                                            #region 	iExportType 4
                                            // inputListFinMBOXFileInfo holds one writer for each
                                            // folder, and it is cast to MboxStorageWriter here. A
                                            // slot holding another type throws and is counted as a
                                            // failed message, like any write error.
                                            try
                                            {
                                                ((Aspose.Email.Storage.Mbox.MboxStorageWriter)(Constants.class1Obj.inputListFinMBOXFileInfo[iTempForIndex])).WriteMessage(am);
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage35 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage35 + " in VC.R.1.080");
                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotFailedEmailsCount++;
                                                    FailedListR.Add(i);
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus(); //Update of Failed Counts
                                                    });
                                                }
                                                catch (Exception exm7)
                                                {
                                                    string logchage36 = string.Format(ConstantsDll.TWELVE, exm7);
                                                    LogDll.WriteErrorLog(" " + logchage36 + " in VC.R.1.081");
                                                }
                                                continue;
                                            }
                                            try
                                            {
                                                // Raised only after WriteMessage returned, because a
                                                // write error leaves through the continue above.
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                iTotConvertedEmailsCount++;
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateExportStatus();
                                                });
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage37 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage37 + " in VC.R.1.082");
                                            }

                                            #endregion

                                        }
                                        else if (iExportType == 5 || iExportType == 6)
                                        {
                                            #region 	iExportType 5, 6
                                            // Types 5 and 6 both name the file from GetSavingName
                                            // but build paths and save differently, so each has
                                            // its own block.
                                            if (iExportType == 6)
                                            {
                                                #region 	iExportType 6
                                                string uVAL = string.Empty;
                                                string alternatename = string.Empty;

                                                try
                                                {
                                                    uVAL = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage38 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage38 + " in VC.R.1.083");
                                                    uVAL = iCurConvertedEMailsPerFolder.ToString();
                                                }

                                                // MakeUniqueEmlPath takes the saving name before the
                                                // folder name, the reverse of the other path
                                                // builders. The path it fills is where
                                                // SaveMessageAsMhtml writes.
                                                Constants.class1Obj.MakeUniqueEmlPath(ref alternatename, DFP, uVAL, curFolderList[iTempForIndex], iCurConvertedEMailsPerFolder);

                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsMhtml(am, alternatename);

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage39 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage39 + " in VC.R.1.084");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        FailedListR.Add(i);
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus(); //Update of Failed Counts
                                                        });
                                                    }
                                                    catch (Exception exm7)
                                                    {
                                                        string logchage40 = string.Format(ConstantsDll.TWELVE, exm7);
                                                        LogDll.WriteErrorLog(" " + logchage40 + " in VC.R.1.085");
                                                    }
                                                    // A failed MHTML save counts as failed and skips the
                                                    // converted count below.
                                                    continue;
                                                }
                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus();
                                                    });

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage41 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage41 + " in VC.R.1.086");
                                                }

                                                #endregion
                                            }
                                            else
                                            {
                                                #region iExportType 5
                                                // The whole type 5 block sits inside one try. An
                                                // error after the HTML save is logged by the catch
                                                // at its end, and the converted count already made
                                                // stays as it is.
                                                try
                                                {
                                                    string uVAL = string.Empty;
                                                    string alternatename = string.Empty;
                                                    try
                                                    {
                                                        uVAL = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage42 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage42 + " in VC.R.1.087");
                                                        uVAL = iCurConvertedEMailsPerFolder.ToString();
                                                    }
                                                    // Seeded with DFP and then replaced by
                                                    // GenerateUniqueAttachmentPath through its ref
                                                    // parameter, together with alternatename.
                                                    string extractfileName = DFP;

                                                    // alternatename receives the HTML file path and
                                                    // extractfileName the location that
                                                    // AddHeaderAndAttachmentsToHtml is given further
                                                    // down.
                                                    Constants.class1Obj.GenerateUniqueAttachmentPath(ref extractfileName, ref alternatename, DFP, uVAL, curFolderList[iTempForIndex], iCurConvertedEMailsPerFolder);

                                                    string attachmentPath = alternatename;

                                                    #region 2.10.4.1.2.3.2.1.2
                                                    try
                                                    {
                                                        Constants.class1Obj.SaveMessageAsHtml(am, alternatename);

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage43 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage43 + " in VC.R.1.088");
                                                        try
                                                        {


                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                            iTotFailedEmailsCount++;
                                                            FailedListR.Add(i);
                                                            BeginInvokeOnMainThread(delegate
                                                            {
                                                                UpdateExportStatus(); //Update of Failed Counts
                                                            });
                                                        }
                                                        catch (Exception exm7)
                                                        {
                                                            string logchage44 = string.Format(ConstantsDll.TWELVE, exm7);
                                                            LogDll.WriteErrorLog(" " + logchage44 + " in VC.R.1.089");
                                                        }
                                                        continue;
                                                    }
                                                    #endregion
                                                    // The message counts as converted as soon as the
                                                    // HTML file is written. If the later header and
                                                    // attachment step throws, the outer catch only logs
                                                    // it and the count stands.
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage45 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage45 + " in VC.R.1.090");
                                                    }

                                                    #region 2.10.4.1.99
                                                    // Reading the file back throws if SaveMessageAsHtml
                                                    // left nothing at that path. Control then goes to
                                                    // the outer catch before the header step runs.
                                                    byte[] fileBuffer = System.IO.File.ReadAllBytes(attachmentPath);

                                                    // AddHeaderAndAttachmentsToHtml reworks the saved
                                                    // HTML file at attachmentPath using both message
                                                    // copies and the location from extractfileName.
                                                    Constants.class1Obj.AddHeaderAndAttachmentsToHtml(attachmentPath, mapiM, am, extractfileName);
                                                    #endregion

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage46 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage46 + " in VC.R.1.091");
                                                }

                                                #endregion
                                            }
                                            #endregion

                                        }
                                        else if (iExportType == 7)
                                        {
                                            #region iExportType 7
                                            try
                                            {

                                                // When strCsvFileName does not exist yet, the header
                                                // text from strContentsDll is written in UTF-8 to
                                                // the folder's path in inputListFinCSVFolderInfo.
                                                // WriteAllText replaces whatever that file held.
                                                if (!(System.IO.File.Exists(strCsvFileName)))
                                                {
                                                    String header = Constants.class1Obj.strContentsDll;
                                                    File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iTempForIndex], header, System.Text.Encoding.UTF8);
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage48 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage48 + " in VC.R.1.092");
                                            }
                                            // Starts empty so that a failed row build still leaves
                                            // a defined value for the append below.
                                            string anotherString = string.Empty;
                                            try
                                            {
                                                // The row is built from both message copies and the
                                                // folder's entry in inputListFinCSVAttFolderInfo. If
                                                // this throws, anotherString stays empty and the
                                                // appends below still run, so the message counts as
                                                // converted with only the separator written.
                                                anotherString = Constants.class1Obj.GetCSVStringFromEmail(mapiM, am, Constants.class1Obj.inputListFinCSVAttFolderInfo[iTempForIndex]);
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage49 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage49 + " in VC.R.1.093");
                                            }
                                            try
                                            {
                                                // ConstantsDll.FOUR is appended before every row, so
                                                // it also sits between the header and the first row.
                                                // The two appends are separate calls, so a failure
                                                // in the second counts the message as failed even
                                                // though the separator is already in the file.
                                                File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iTempForIndex], ConstantsDll.FOUR);
                                                File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iTempForIndex], anotherString);
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage50 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage50 + " in VC.R.1.094");
                                                try
                                                {
                                                    Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotFailedEmailsCount++;
                                                    FailedListR.Add(i);
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus(); //Update of Failed Counts
                                                    });
                                                }
                                                catch (Exception exm7)
                                                {
                                                    string logchage52 = string.Format(ConstantsDll.TWELVE, exm7);
                                                    LogDll.WriteErrorLog(" " + logchage52 + " in VC.R.1.095");
                                                }
                                                continue;
                                            }
                                            try
                                            {
                                                // Reached only when both appends succeeded.
                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                iTotConvertedEmailsCount++;
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateExportStatus();
                                                });
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage53 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage53 + " in VC.R.1.097");
                                            }
                                            #endregion
                                        }
                                        else if (iExportType == 12)
                                        {
                                            #region iExportType 12

                                            try
                                            {
                                                #region 2.10.4.1.2.5.1
                                                // Filled by PreparePdfExportPaths through its ref
                                                // parameter and passed to ExportMessage as the
                                                // folder to work in.
                                                string inputFolder = string.Empty;

                                                //Generating Alternate Extract File path 
                                                string uVAL1 = string.Empty;
                                                string alternatename = string.Empty;
                                                string fileName = string.Empty;

                                                try
                                                {
                                                    uVAL1 = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage54 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage54 + " in VC.R.1.098");
                                                    uVAL1 = iCurConvertedEMailsPerFolder.ToString();
                                                }
                                                // PreparePdfExportPaths fills inputFolder,
                                                // alternatename and fileName by ref from the saving
                                                // name, DFP, the folder name and the folder index.
                                                Constants.class1Obj.PreparePdfExportPaths(ref inputFolder, ref alternatename, uVAL1, DFP, curFolderList[iTempForIndex], ref fileName, iTempForIndex);

                                                #endregion
                                                string extractPath = alternatename;

                                                #region 2.10.4.1.2.5.2
                                                try
                                                {
                                                    am.BodyEncoding = System.Text.Encoding.UTF8;
                                                    // am is first saved as HTML with Aspose's
                                                    // DefaultHtml options at extractPath, and that path
                                                    // is then handed to ExportMessage. A failure here
                                                    // counts as failed and skips the export.
                                                    am.Save(extractPath, Aspose.Email.SaveOptions.DefaultHtml);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage55 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage55 + " in VC.R.1.099");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        FailedListR.Add(i);
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus(); //Update of Failed Counts
                                                        });
                                                    }
                                                    catch (Exception exm7)
                                                    {
                                                        string logchage56 = string.Format(ConstantsDll.TWELVE, exm7);
                                                        LogDll.WriteErrorLog(" " + logchage56 + " in VC.R.1.100");
                                                    }
                                                    continue;
                                                }
                                                #endregion
                                                #region 2.10.4.1.2.5.3
                                                // ExportMessage gets both paths, both message
                                                // copies, the file name and bPDFFlag. An exception
                                                // from it escapes to the catch at the end of this
                                                // branch, which only logs.
                                                int iReturnExtract = Constants.class1Obj.ExportMessage(inputFolder, mapiM, am, extractPath, fileName, bPDFFlag);
                                                #endregion

                                                #region 2.10.4.1.2.5.7
                                                try
                                                {
                                                    // Only a return of 0 counts as converted. Any other
                                                    // value leaves the counters and FailedListR
                                                    // unchanged, so the message counts as neither
                                                    // converted nor failed, though the status is still
                                                    // refreshed.
                                                    if (iReturnExtract == 0)
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotConvertedEmailsCount++;
                                                    }
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus();
                                                    });

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage63 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage63 + " in VC.R.1.107");
                                                }
                                                #endregion
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage64 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage64 + " in VC.R.1.108");
                                            }


                                            #endregion

                                        }
                                        else if (iExportType == 8)
                                        {
                                            #region iExportType 8
                                            // Type 8 writes am through the folder's writer in
                                            // inputListFinTBFileInfo, which is also cast to
                                            // MboxStorageWriter.
                                            try
                                            {
                                                try
                                                {
                                                    ((Aspose.Email.Storage.Mbox.MboxStorageWriter)Constants.class1Obj.inputListFinTBFileInfo[iTempForIndex]).WriteMessage(am);
                                                    // The converted count is raised inside the same try
                                                    // as the write and after it, so it happens only on
                                                    // success.
                                                    try
                                                    {
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage65 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage65 + " in VC.R.1.109");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // No continue follows this failure. The branch falls
                                                    // through to the progress update and the StopFlag
                                                    // test at the end of the save block.
                                                    string logchage66 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage66 + " in VC.R.1.110");
                                                    try
                                                    {
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        FailedListR.Add(i);
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus(); //Update of Failed Counts
                                                        });

                                                    }
                                                    catch (Exception exm7)
                                                    {
                                                        string logchage67 = string.Format(ConstantsDll.TWELVE, exm7);
                                                        LogDll.WriteErrorLog(" " + logchage67 + " in VC.R.1.111");
                                                    }

                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage68 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage68 + " in VC.R.1.112");
                                            }



                                            #endregion

                                        }
                                        else if (iExportType == 14 || iExportType == 15 || iExportType == 16 || iExportType == 17 || iExportType == 18 || iExportType == 19 || iExportType == 23 || iExportType == 22 || iExportType == 26 || iExportType == 28)
                                        {
                                            #region iExportType 14, 15, 16, 17, 18, 19, 23
                                            // These types upload cm to the destination IMAP folder
                                            // in this.IMAPDestPath. After an error the upload is
                                            // tried at most once more, and the fix applied before
                                            // that retry depends on the error text.
                                            try
                                            {
                                                // Set to true at the start and to false as soon as
                                                // the first upload throws. Only a successful retry
                                                // sets it back to true.
                                                bool bUploaded = true;

                                                try
                                                {

                                                    // The flag text starts as the IMAP Seen flag, is
                                                    // emptied for source messages that were not read,
                                                    // and then goes through ImapKeptFlags before the
                                                    // upload.
                                                    string sMessageFlags = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
                                                    if (readflag == false)
                                                        sMessageFlags = "";
                                                    sMessageFlags = ImapKeptFlags(sMessageFlags);
                                                    try
                                                    {
                                                        // cm, the MailBee copy, is uploaded with its own
                                                        // Date value as the message date. The body and
                                                        // attachment stripping done on am does not reach it.
                                                        UploadDestMessage(cm, this.IMAPDestPath, sMessageFlags, cm.Date);
                                                        bUploaded = true;
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        bUploaded = false;

                                                        // The formatted exception text is searched below to
                                                        // choose among a new login, creating the folder, or
                                                        // removing attachments.
                                                        string strExceptionUpl = string.Format(ConstantsDll.TWELVE, ex1);
                                                        LogDll.WriteErrorLog(" " + strExceptionUpl + " in VC.R.1.113");



                                                        // Connection-type errors ("Not yet logged in", the
                                                        // FIVEFOUR to FIVESEVEN markers or
                                                        // ConnectionDroppedText) rebuild the destination
                                                        // session and retry the upload once.
                                                        if (strExceptionUpl.IndexOf("Not yet logged in") != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVEFOUR) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVEFIVE) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVESIX) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVESEVEN) != -1 ||
                                                            strExceptionUpl.IndexOf(ConnectionDroppedText) != -1)
                                                        {
                                                            #region Re login

                                                            try
                                                            {
                                                                // If Disconnect throws, the null assignment is
                                                                // skipped, but the new login below runs either way.
                                                                objMailBeeDest.Disconnect();
                                                                objMailBeeDest = null;
                                                            }
                                                            catch { }

                                                            // Tab2MailBeeLoginRe returning 1 means the new login
                                                            // failed. Any other value is taken as success and
                                                            // leads to one more upload.
                                                            int iTmp = Tab2MailBeeLoginRe();
                                                            if (iTmp == 1)
                                                            {
                                                                #region if can't login
                                                                bUploaded = false;

                                                                #endregion
                                                            }
                                                            else
                                                            {
                                                                #region Re Upload
                                                                try
                                                                {
                                                                    // A failure of this single retry is only logged, so
                                                                    // bUploaded stays false and the failure handling
                                                                    // below takes over.
                                                                    UploadDestMessage(cm, this.IMAPDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;

                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.114");
                                                                }
                                                                #endregion
                                                            }

                                                            #endregion
                                                        }
                                                        else
                                                        {

                                                            #region mail body have some change
                                                            // Errors containing ConstantsDll.FIVEEIGHT or
                                                            // FIVEEIGHTONE lead to CreateIMAPFolderMailBee,
                                                            // which may rewrite this.IMAPDestPath through its
                                                            // ref parameter, and then to one more upload to that
                                                            // path.
                                                            if (strExceptionUpl.IndexOf(ConstantsDll.FIVEEIGHT) != -1 ||
                                                                strExceptionUpl.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
                                                            {
                                                                #region Create Folder
                                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref this.IMAPDestPath, this.objMailBeeDest, ind);

                                                                try
                                                                {
                                                                    UploadDestMessage(cm, this.IMAPDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.115");
                                                                }
                                                                #endregion
                                                            }
                                                            else
                                                            {
                                                                #region remove attachment
                                                                // Any other error is retried with the attachments
                                                                // removed from cm.
                                                                try
                                                                {
                                                                    List<string> fileNames = new List<string>();
                                                                    // Attachment names are copied to a list first,
                                                                    // because removing entries from cm.Attachments while
                                                                    // enumerating it would change the collection during
                                                                    // the loop.
                                                                    foreach (MailBee.Mime.Attachment CurrAtt in cm.Attachments)
                                                                    {
                                                                         fileNames.Add(CurrAtt.Filename);
                                                                    }
                                                                    foreach (string CurrAtfName in fileNames)
                                                                    {
                                                                        // Removal is by file name. A failure partway through
                                                                        // is logged and the upload below still runs with
                                                                        // whatever attachments remain.
                                                                        cm.Attachments.Remove(CurrAtfName);
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionAtt = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionAtt + " in VC.R.1.116");
                                                                }
                                                                try
                                                                {
                                                                    // If this retry throws too, bUploaded stays false
                                                                    // and the message goes to the failure handling
                                                                    // below.
                                                                    UploadDestMessage(cm, this.IMAPDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.117");
                                                                }
                                                                #endregion
                                                            }
                                                            #endregion
                                                        }







                                                    }

                                                    //This is a Failure Case
                                                    if (bUploaded == false)
                                                    {
                                                        // A failed upload is counted as failed, and a copy
                                                        // of am is saved as an EML file under the desktop so
                                                        // that the message content stays on disk.
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                        #region save eml for unsuccessful upload
                                                        try
                                                        {
                                                            // The desktop folder of the current user is the root
                                                            // for the saved copies of messages that could not be
                                                            // uploaded.
                                                            string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                                            // The folder is the desktop path, then
                                                            // PRODUCTROOTDIR, PRODUCTNAMEDIR and IMAPDestPath,
                                                            // each joined with ConstantsDll.TEN. It is created
                                                            // below if missing.
                                                            basePath = basePath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + this.IMAPDestPath;

                                                            if (!System.IO.Directory.Exists(basePath))
                                                            {
                                                                System.IO.Directory.CreateDirectory(basePath);
                                                            }
                                                            // The file name is "(display name) address" from
                                                            // cm's sender, then ConstantsDll.NINE, then the
                                                            // subject. Occurrences of ConstantsDll.TEN in the
                                                            // subject become NINE first, and then both parts go
                                                            // through ToFileNameComponent.
                                                            string strstrFileNamePrefix = "(" + cm.From.DisplayName + ") " + cm.From.Email;
                                                            string strstrFileNameSuffix = cm.Subject;

                                                            strstrFileNameSuffix = strstrFileNameSuffix.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
                                                            strstrFileNamePrefix = ToFileNameComponent(strstrFileNamePrefix);
                                                            strstrFileNameSuffix = ToFileNameComponent(strstrFileNameSuffix);


                                                            string saveEmlPath = basePath + ConstantsDll.TEN + strstrFileNamePrefix + ConstantsDll.NINE + strstrFileNameSuffix + ConstantsDll.FIVETHREE;
                                                            // When the name is taken, a counter follows another
                                                            // NINE, starting at 1 and rising until the path is
                                                            // free: name, then name NINE 1, then name NINE 2,
                                                            // each ending in ConstantsDll.FIVETHREE.
                                                            int i1 = 1;
                                                            while (System.IO.File.Exists(saveEmlPath))
                                                            {
                                                                saveEmlPath = basePath + ConstantsDll.TEN + strstrFileNamePrefix + ConstantsDll.NINE + strstrFileNameSuffix + ConstantsDll.NINE + i1.ToString() + ConstantsDll.FIVETHREE;
                                                                i1++;
                                                            }

                                                            // Saves am, not cm, so with T3C2 and T3C22 set the
                                                            // saved copy has no body or attachments.
                                                            am.Save(saveEmlPath, Aspose.Email.SaveOptions.DefaultEml);
                                                        }
                                                        catch (Exception exm)
                                                        {
                                                            String logchage231 = string.Format(ConstantsDll.TWELVE, exm);
                                                            LogDll.WriteErrorLog(" " + logchage231 + " in VC.R.1.118");
                                                        }
                                                        #endregion
                                                    }
                                                    else
                                                    {
                                                        // A first or retried upload that succeeded counts
                                                        // the message as converted.
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // An error in the flag setup or the counting is
                                                    // logged here without counting the message as
                                                    // failed.
                                                    string logchage70 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage70 + " in VC.R.1.119");
                                                }



                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage71 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage71 + " in VC.R.1.120");
                                            }



                                            #endregion

                                        }
                                        else if (iExportType == 13)
                                        {
                                            #region iExportType 13
                                            // Type 13 uploads the same way as the branch above,
                                            // but to strDestPath, which may gain an INBOX prefix.
                                            try
                                            {
                                                bool bUploaded = true;
                                                string strDestPath = this.IMAPDestPath;
                                                // When ind is 1, the path is placed under INBOX
                                                // unless its first five characters already read
                                                // "inbox" in any case. "Sent", which is shorter than
                                                // five characters, becomes "INBOX.Sent".
                                                // "Inbox.Work" stays as it is, and so does
                                                // "Inboxes", since only the first five characters
                                                // are compared.
                                                if (ind == 1)
                                                {
                                                    //check for INBOX status.
                                                    //For Non Imap Source, only Inbox will be "Inbox"

                                                    string strTemporary = this.IMAPDestPath;
                                                    // Paths shorter than five characters are compared
                                                    // whole, which avoids Substring throwing on a short
                                                    // path.
                                                    if (strTemporary.Length >= 5)
                                                        strTemporary = this.IMAPDestPath.Substring(0, 5);

                                                    if (strTemporary.ToLower() != "inbox")
                                                        strDestPath = "INBOX." + this.IMAPDestPath;

                                                }

                                                try
                                                {


                                                    // Same flag rule as the branch above: Seen for read
                                                    // messages, empty for unread ones, then
                                                    // ImapKeptFlags.
                                                    string sMessageFlags = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);

                                                    if (readflag == false)
                                                        sMessageFlags = "";
                                                    sMessageFlags = ImapKeptFlags(sMessageFlags);
                                                    try
                                                    {
                                                        // Every upload attempt in this branch, the first one
                                                        // and the retries, uses strDestPath.
                                                        UploadDestMessage(cm, strDestPath, sMessageFlags, cm.Date);
                                                        bUploaded = true;
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        bUploaded = false;

                                                        string strExceptionUpl = string.Format(ConstantsDll.TWELVE, ex1);
                                                        LogDll.WriteErrorLog(" " + strExceptionUpl + " in VC.R.1.121");

                                                        // Same error classes and the same single retry as
                                                        // the branch above.
                                                        if (strExceptionUpl.IndexOf("Not yet logged in") != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVEFOUR) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVEFIVE) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVESIX) != -1 ||
                                                            strExceptionUpl.IndexOf(ConstantsDll.FIVESEVEN) != -1 ||
                                                            strExceptionUpl.IndexOf(ConnectionDroppedText) != -1)
                                                        {
                                                            #region Re login

                                                            try
                                                            {
                                                                objMailBeeDest.Disconnect();
                                                                objMailBeeDest = null;
                                                            }
                                                            catch { }

                                                            // A return of 1 again means the new login failed,
                                                            // and the upload is then not retried.
                                                            int iTmp = Tab2MailBeeLoginRe();
                                                            if (iTmp == 1)
                                                            {
                                                                #region if can't login
                                                                bUploaded = false;

                                                                #endregion
                                                            }
                                                            else
                                                            {
                                                                #region Re Upload
                                                                try
                                                                {
                                                                    UploadDestMessage(cm, strDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;

                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.122");
                                                                }
                                                                #endregion
                                                            }

                                                            #endregion
                                                        }
                                                        else
                                                        {

                                                            #region mail body have some change
                                                            if (strExceptionUpl.IndexOf(ConstantsDll.FIVEEIGHT) != -1 ||
                                                                strExceptionUpl.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
                                                            {
                                                                #region Create Folder
                                                                // The folder is created from this.IMAPDestPath,
                                                                // which CreateIMAPFolderMailBee may rewrite by ref,
                                                                // and then the upload is tried once more.
                                                                Constants.class1Obj.CreateIMAPFolderMailBee(ref this.IMAPDestPath, this.objMailBeeDest, ind);
                                                                try
                                                                {
                                                                    UploadDestMessage(cm, strDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.123");
                                                                }
                                                                #endregion
                                                            }
                                                            else
                                                            {
                                                                #region remove attachment
                                                                try
                                                                {
                                                                    // As above, names are collected before any removal
                                                                    // so that the collection is not changed while it is
                                                                    // being enumerated.
                                                                    List<string> fileNames = new List<string>();
                                                                    foreach (MailBee.Mime.Attachment CurrAtt in cm.Attachments)
                                                                    {
                                                                        fileNames.Add(CurrAtt.Filename);
                                                                    }
                                                                    foreach (string CurrAtfName in fileNames)
                                                                    {
                                                                        cm.Attachments.Remove(CurrAtfName);
                                                                    }

                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionAtt = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionAtt + " in VC.R.1.124");
                                                                }
                                                                try
                                                                {
                                                                    UploadDestMessage(cm, strDestPath, sMessageFlags, cm.Date);
                                                                    bUploaded = true;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    string strExceptionUpl1 = string.Format(ConstantsDll.TWELVE, ex);
                                                                    LogDll.WriteErrorLog(" " + strExceptionUpl1 + " in VC.R.1.125");
                                                                }
                                                                #endregion
                                                            }
                                                            #endregion
                                                        }
                                                    }

                                                    if (bUploaded == false)
                                                    {
                                                        // An upload that stays failed is counted and saved
                                                        // locally in the same way as in the branch above.
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });

                                                        #region save eml for unsuccessful upload
                                                        try
                                                        {
                                                            string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                                            // The local copy goes under this.IMAPDestPath, so
                                                            // its folder does not carry the INBOX prefix that
                                                            // strDestPath may have.
                                                            basePath = basePath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + this.IMAPDestPath;

                                                            if (!System.IO.Directory.Exists(basePath))
                                                            {
                                                                System.IO.Directory.CreateDirectory(basePath);
                                                            }
                                                            string strstrFileNamePrefix = "(" + cm.From.DisplayName + ") " + cm.From.Email;
                                                            string strstrFileNameSuffix = cm.Subject;

                                                            strstrFileNameSuffix = strstrFileNameSuffix.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
                                                            strstrFileNamePrefix = ToFileNameComponent(strstrFileNamePrefix);
                                                            strstrFileNameSuffix = ToFileNameComponent(strstrFileNameSuffix);

                                                            string saveEmlPath = basePath + ConstantsDll.TEN + strstrFileNamePrefix + ConstantsDll.NINE + strstrFileNameSuffix + ConstantsDll.FIVETHREE;
                                                            int i1 = 1;
                                                            // Adds a rising number until no file with that name
                                                            // exists, as in the branch above.
                                                            while (System.IO.File.Exists(saveEmlPath))
                                                            {
                                                                saveEmlPath = basePath + ConstantsDll.TEN + strstrFileNamePrefix + ConstantsDll.NINE + strstrFileNameSuffix + ConstantsDll.NINE + i1.ToString() + ConstantsDll.FIVETHREE;
                                                                i1++;
                                                            }

                                                            am.Save(saveEmlPath, Aspose.Email.SaveOptions.DefaultEml);

                                                        }
                                                        catch (Exception exm)
                                                        {
                                                            String logchage231 = string.Format(ConstantsDll.TWELVE, exm);
                                                            LogDll.WriteErrorLog(" " + logchage231 + " in VC.R.1.126");
                                                        }
                                                        #endregion
                                                    }
                                                    else
                                                    {
                                                        // Counted as converted when either the first upload
                                                        // or one of the retries succeeded.
                                                        Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotConvertedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus();
                                                        });
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage72 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage72 + " in VC.R.1.127");
                                                }



                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage73 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage73 + " in VC.R.1.129");
                                            }



                                            #endregion

                                        }
                                        else if (iExportType == 10)
                                        {
                                            #region 	iExportType 10
                                            // Type 10 first writes the message as HTML to a unique
                                            // path and then converts that file to text. The HTML
                                            // file is removed at the end whether or not the
                                            // conversion worked.
                                            try
                                            {
                                                string extractfileName = string.Empty;

                                                string uVAL = string.Empty;
                                                try
                                                {
                                                    uVAL = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage74 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage74 + " in VC.R.1.130");
                                                    uVAL = iCurConvertedEMailsPerFolder.ToString();
                                                }

                                                string basepath = DFP;

                                                // basepath starts as DFP and extractfileName as
                                                // empty, and GenerateUniqueAttachmentPath fills both
                                                // by ref. outFilePath keeps the HTML path for the
                                                // delete at the end.
                                                Constants.class1Obj.GenerateUniqueAttachmentPath(ref basepath, ref extractfileName, DFP, uVAL, curFolderList[iTempForIndex], iCurConvertedEMailsPerFolder);


                                                String outFilePath = extractfileName;
                                                // Becomes 1 only when the HTML save fails. That
                                                // failure is already counted there, so the
                                                // conversion is skipped.
                                                int ireturn = 0;


                                                #region 2.10.4.1.2.3.2.1.2
                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsHtml(am, extractfileName);

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage75 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage75 + " in VC.R.1.131");

                                                    try
                                                    {
                                                        ireturn = 1;

                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        iTotFailedEmailsCount++;
                                                        FailedListR.Add(i);
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus(); //Update of Failed Counts
                                                        });
                                                    }
                                                    catch (Exception exm7)
                                                    {
                                                        string logchage76 = string.Format(ConstantsDll.TWELVE, exm7);
                                                        LogDll.WriteErrorLog(" " + logchage76 + " in VC.R.1.132");
                                                    }
                                                }
                                                #endregion

                                                if (ireturn==0)
                                                {
                                                    string strPostStr = "";
                                                    // MakeTxtPath fills strPostStr by ref from the HTML
                                                    // path. ConvertMessageToTxt then gets it along with
                                                    // both message copies, basepath and the HTML file.
                                                    Constants.class1Obj.MakeTxtPath(ref strPostStr, extractfileName);

                                                    int streturn = Constants.class1Obj.ConvertMessageToTxt(mapiM, basepath, am, outFilePath, strPostStr);


                                                    #region Message Count
                                                    try
                                                    {
                                                        // A return of 0 counts as converted. Any other value
                                                        // counts the message as failed and queues it in
                                                        // FailedListR.
                                                        if (streturn==0)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                                iTotConvertedEmailsCount++;
                                                                BeginInvokeOnMainThread(delegate
                                                                {
                                                                    UpdateExportStatus();
                                                                });

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string logchage77 = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + logchage77 + " in VC.R.1.133");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                            FailedListR.Add(i);
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(delegate
                                                            {
                                                                UpdateExportStatus(); //Update of Failed Counts
                                                            });
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage78 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage78 + " in VC.R.1.134");
                                                        // If counting itself throws, the message is counted
                                                        // as failed instead, so an error in the success path
                                                        // can add a failure.
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                            FailedListR.Add(i);
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(delegate
                                                            {
                                                                UpdateExportStatus(); //Update of Failed Counts
                                                            });
                                                        }
                                                        catch (Exception exm5)
                                                        {
                                                            string logchage79 = string.Format(ConstantsDll.TWELVE, exm5);
                                                            LogDll.WriteErrorLog(" " + logchage79 + " in VC.R.1.135");
                                                        }
                                                    }

                                                    #endregion
                                                }
                                                // The intermediate HTML file is removed even after a
                                                // failed save or conversion, and a failed delete is
                                                // ignored.
                                                if (System.IO.File.Exists(outFilePath))
                                                {
                                                    try
                                                    {
                                                        System.IO.File.Delete(outFilePath);
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage81 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage81 + " in VC.R.1.137");
                                            }


                                            #endregion

                                        }
                                        else if (iExportType == 11)
                                        {
                                            #region 	iExportType 11
                                            // Same steps as type 10, with MakeDocPath and
                                            // ConvertMessageToDoc instead of the text ones.
                                            try
                                            {
                                                string extractfileName = string.Empty;

                                                string uVAL = string.Empty;
                                                try
                                                {
                                                    uVAL = Constants.class1Obj.GetSavingName(mapiM, am, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex], SelectedNamingCon);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage82 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage82 + " in VC.R.1.140");
                                                    uVAL = iCurConvertedEMailsPerFolder.ToString();
                                                }

                                                string basepath = DFP;

                                                Constants.class1Obj.GenerateUniqueAttachmentPath(ref basepath, ref extractfileName, DFP, uVAL, curFolderList[iTempForIndex], iCurConvertedEMailsPerFolder);


                                                String outFilePath = extractfileName;

                                                #region 2.10.4.1.2.3.2.1.2
                                                // As in type 10, 1 marks a failed HTML save that has
                                                // already been counted, and it keeps the conversion
                                                // from running.
                                                int ireturn = 0;
                                                try
                                                {
                                                    Constants.class1Obj.SaveMessageAsHtml(am, extractfileName);

                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage83 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage83 + " in VC.R.1.141");
                                                    try
                                                    {
                                                        ireturn = 1;
                                                        Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                        FailedListR.Add(i);
                                                        iTotFailedEmailsCount++;
                                                        BeginInvokeOnMainThread(delegate
                                                        {
                                                            UpdateExportStatus(); //Update of Failed Counts
                                                        });
                                                    }
                                                    catch (Exception exm7)
                                                    {
                                                        string logchage84 = string.Format(ConstantsDll.TWELVE, exm7);
                                                        LogDll.WriteErrorLog(" " + logchage84 + " in VC.R.1.142");
                                                    }
                                                }
                                                #endregion
                                                if (ireturn==0)
                                                {
                                                    String strPostStr = "";
                                                    Constants.class1Obj.MakeDocPath(ref strPostStr, extractfileName);
                                                    //for white color font with black background

                                                    int stRet = Constants.class1Obj.ConvertMessageToDoc(mapiM, basepath, am, outFilePath, strPostStr);


                                                    #region Message Count
                                                    try
                                                    {
                                                        // stRet 0 counts as converted. Any other value
                                                        // counts as failed and queues the UID for another
                                                        // retry.
                                                        if (stRet==0)
                                                        {
                                                            try
                                                            {
                                                                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                                iTotConvertedEmailsCount++;
                                                                BeginInvokeOnMainThread(delegate
                                                                {
                                                                    UpdateExportStatus();
                                                                });

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string logchage85 = string.Format(ConstantsDll.TWELVE, ex);
                                                                LogDll.WriteErrorLog(" " + logchage85 + " in VC.R.1.143");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                            FailedListR.Add(i);
                                                            iTotFailedEmailsCount++;
                                                            BeginInvokeOnMainThread(delegate
                                                            {
                                                                UpdateExportStatus(); //Update of Failed Counts
                                                            });
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string logchage86 = string.Format(ConstantsDll.TWELVE, ex);
                                                        LogDll.WriteErrorLog(" " + logchage86 + " in VC.R.1.144");
                                                        try
                                                        {
                                                            Constants.class1Obj.FailedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                            iTotFailedEmailsCount++;
                                                            FailedListR.Add(i);
                                                            BeginInvokeOnMainThread(delegate
                                                            {
                                                                UpdateExportStatus(); //Update of Failed Counts
                                                            });
                                                        }
                                                        catch (Exception exm5)
                                                        {
                                                            string logchage87 = string.Format(ConstantsDll.TWELVE, exm5);
                                                            LogDll.WriteErrorLog(" " + logchage87 + " in VC.R.1.145");
                                                        }
                                                    }

                                                    #endregion
                                                }

                                                try
                                                {
                                                    // Deletes the intermediate HTML file whatever the
                                                    // conversion did. The try around it ignores a failed
                                                    // delete.
                                                    if (System.IO.File.Exists(outFilePath))
                                                    {
                                                        System.IO.File.Delete(outFilePath);
                                                    }
                                                }
                                                catch { }
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage88 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage88 + " in VC.R.1.146");
                                            }


                                            #endregion
                                        }
                                        else if (iExportType == 9)
                                        {
                                            #region 	iExportType 9
                                            // Type 9 writes one file per message into the folder's
                                            // entry in inputListFinOLMFolderInfo.
                                            try
                                            {
                                                // The name joins the folder path, ConstantsDll.TEN,
                                                // FIVENINE, getIndex and SIXTY. With those parts
                                                // fixed, two messages in the same folder share a
                                                // name only when getIndex repeats.
                                                string alternatename2 = Constants.class1Obj.inputListFinOLMFolderInfo[iTempForIndex] + ConstantsDll.TEN + ConstantsDll.FIVENINE + getIndex + ConstantsDll.SIXTY;
                                                // If CreateXMLFile throws, the converted count below
                                                // is skipped, but no failure is counted and the UID
                                                // is not queued.
                                                Constants.class1Obj.CreateXMLFile(am, mapiM, alternatename2, Constants.class1Obj.inputListFinOLMFolderInfo[iTempForIndex], DFP);
                                                try
                                                {
                                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[iTempForIndex] += 1;
                                                    iTotConvertedEmailsCount++;
                                                    BeginInvokeOnMainThread(delegate
                                                    {
                                                        UpdateExportStatus();
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    string logchage90 = string.Format(ConstantsDll.TWELVE, ex);
                                                    LogDll.WriteErrorLog(" " + logchage90 + " in VC.R.1.150");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string logchage91 = string.Format(ConstantsDll.TWELVE, ex);
                                                LogDll.WriteErrorLog(" " + logchage91 + " in VC.R.1.151");
                                            }



                                            #endregion

                                        }

                                        try
                                        {
                                            if (iExportType != 20 && iExportType != 21)  //in Dropbox and Google message count cannot be used. So Skip that part, as pseudo progress is also nto used there
                                            {
                                                // Moves the intermediate bar after any branch that
                                                // ran to its end, using the folder index and the
                                                // UID.
                                                IntermediateProgress = ComputeIntermediateProgress(iTempForIndex, i);
                                                BeginInvokeOnMainThread(delegate
                                                {
                                                    UpdateIntermediateProgressBar();
                                                });
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            String logchage = string.Format(ConstantsDll.TWELVE, ex);
                                            LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.169");
                                        }
                                        // StopFlag may have been set while this message was being
                                        // written, so the check here ends the pass before the next
                                        // download.
                                        if (StopFlag)
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        String logchage = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.170");
                                    }
                                    // tempIndex is a by-value parameter, so this increment only
                                    // lasts for this pass. It moves only for messages that passed
                                    // the filter and were not skipped by a continue.
                                    tempIndex++;
                                }
                                #endregion
                            }

                            catch (Exception ex)
                            {
                                // An exception that escapes the per-message steps is logged here,
                                // and the loop goes on with the next failed message.
                                String logchage = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.171");
                            }

                            try
                            {
                                // Runs for every message that ends without continue or break,
                                // including messages the filter skipped. For saved messages this
                                // is the second update of the bar.
                                if (iExportType != 20 && iExportType != 21)
                                {
                                    // Uses the iForIndex field itself rather than the per-message
                                    // copy.
                                    IntermediateProgress = ComputeIntermediateProgress(iForIndex, i);
                                    BeginInvokeOnMainThread(delegate
                                    {
                                        UpdateIntermediateProgressBar();
                                    });
                                }

                            }
                            catch (Exception ex)
                            {
                                String logchage = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + logchage + " in VC.1.173");
                            }
                        }
                        finally
                        {

                            // Runs for each started message, however the iteration ends. It gets
                            // the UID, the failed count from before the attempt and whether the
                            // save stage was reached.
                            RetryFailCountSettle(i, uFailCount, checkFlag);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes the loop ends the pass. It is logged and the start
                // button is enabled again on the main thread.
                String logchage = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + logchage + " in VC.R.1.272");

                BeginInvokeOnMainThread(delegate
                {
                    EnableStartBackupButton();
                });
            }
            finally
            {
                // Runs on every path out of the method, with the status captured at the start, or
                // null when FailedList was empty or the lookup failed.
                RetryRestoreStatus(strDetailsDraft);
            }
        }

        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars lists, and both directory
        /// separators, with ConstantsDll.NINE, keeping all other characters in order. For example,
        /// "a/b" becomes "a", NINE, "b", since '/' is the directory separator on macOS.
        /// </summary>
        private static string ToFileNameComponent(string value)
        {
            // null and empty input come back unchanged, so a caller can get null back and has to
            // be ready for it.
            if (string.IsNullOrEmpty(value))
                return value;
            // The invalid set is fetched once per call and then searched for each character.
            char[] invalid = Path.GetInvalidFileNameChars();
            // Sized to the input length, which is the result's length when NINE is a single
            // character.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // The separators are tested explicitly as well as through the invalid set, so a
                // path separator can never turn the component into a subfolder.
                if (Array.IndexOf(invalid, c) >= 0 || c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)
                    sb.Append(ConstantsDll.NINE);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
	}
}

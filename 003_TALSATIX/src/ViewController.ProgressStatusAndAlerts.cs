/*
 * Keeps the user informed while a mailbox export runs and when it ends. Worker threads report each
 * converted or failed message through the UpdateProgressBarFrom… methods. These raise per-folder
 * and total counters, then post UpdateExportStatus and UpdateIntermediateProgressBar to the main
 * thread, where the Tab4 table is rebuilt from the parallel per-folder lists in
 * Constants.class1Obj. ThreadInitializaion clears those lists and counters before a run.
 * OnExportComplete or OnExportCompleteInCaseOfError close the run by finishing the saving log,
 * resetting connections and showing modal alerts, while the remaining methods toggle spinners,
 * show alerts and log destination IMAP accounts in through MailBee.
 */
using AppKit;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients.Exchange;
using Foundation;
using System;
using System.ComponentModel;
using System.Drawing;
using MailBee.ImapMail;
using System.Threading;
using NReco.Csv;
using Microsoft.Graph;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using Google.Apis.Gmail.v1.Data;
using System.Threading.Tasks;
using System.Net.Mail;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Methods

        /// <summary>
        /// Rebuilds the Tab4 report table from scratch on every call. It reads the parallel
        /// per-folder lists in Constants.class1Obj, which share indexes: entry i of inputListFin,
        /// TotEMailsPerFolderCountList, ExportedStatusList and the count lists all describe the
        /// same folder. It then rebinds the table, scrolls to the last row and shows
        /// iCurMsgFilesCount. Because it touches AppKit views, the worker-thread callers post it
        /// through BeginInvokeOnMainThread. Exceptions are only logged, and if one comes before
        /// ReloadData the table is not reloaded.
        /// </summary>
        public void UpdateExportStatus()
        {
            try
            {
                // Clearing first keeps rows from being duplicated, since every call re-adds one
                // row per folder instead of updating rows in place.
                Tab4DataSourceObj.Tab4TableList.Clear();

                // When ConvertedEMailsPerFolderCountList.Count equals ConstantsDll.ZEDL, only the
                // entry at index ConstantsDll.ZEDL of the other lists is shown, with "0" in the
                // converted and fourth columns. Those other lists must already hold that entry, or
                // the index throws and the exception is logged.
                if (Constants.class1Obj.ConvertedEMailsPerFolderCountList.Count == ConstantsDll.ZEDL)
                {
                    // Admin-user sources label the row with inputListAEmail joined to the folder
                    // name by ConstantsDll.TEN; the other sources use inputListFinUserEmail
                    // instead.
                    if (IsAdminUserSource())
                    {
                        Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                       Constants.class1Obj.inputListAEmail[ConstantsDll.ZEDL] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[ConstantsDll.ZEDL],
                       Constants.class1Obj.TotEMailsPerFolderCountList[ConstantsDll.ZEDL].ToString(),
                      "0", "0",
                       Constants.class1Obj.ExportedStatusList[ConstantsDll.ZEDL]
                       ));
                    }
                    else
                    {
                        // The Zoho Mail source joins the user-email entry and the folder name
                        // directly, with no ConstantsDll.TEN between them; every other non-admin
                        // source inserts it.
                        if (selectedSource == "Zoho Mail")
                        {
                            Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                            Constants.class1Obj.inputListFinUserEmail[ConstantsDll.ZEDL] + Constants.class1Obj.inputListFin[ConstantsDll.ZEDL],
        Constants.class1Obj.TotEMailsPerFolderCountList[ConstantsDll.ZEDL].ToString(),
        "0", "0",
            Constants.class1Obj.ExportedStatusList[ConstantsDll.ZEDL]
            ));
                        }
                        else
                        {
                            Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                     Constants.class1Obj.inputListFinUserEmail[ConstantsDll.ZEDL] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[ConstantsDll.ZEDL],
                     Constants.class1Obj.TotEMailsPerFolderCountList[ConstantsDll.ZEDL].ToString(),
                    "0", "0",
                     Constants.class1Obj.ExportedStatusList[ConstantsDll.ZEDL]
                     ));
                        }
                    }
                }
                else
                {
                    // One row per displayed folder, up to iFileCountForDispaly. The loop bound
                    // comes from that counter, not from the list sizes, so the guards below decide
                    // whether index i can be read.
                    for (int i = ConstantsDll.ZEDL; i < iFileCountForDispaly; i++)
                    {
                        // Export types 24, 25 and 27 (attachment delete, email ID extraction and
                        // attachment extraction, per OnExportComplete) fill the fourth column from
                        // DeletedAttPerFolderCountList; all other types use
                        // FailedEMailsPerFolderCountList.
                        if (iExportType == 24 || iExportType == 25 || iExportType == 27)
                        {
                            // Every list read for row i must hold at least i + 1 entries,
                            // otherwise the row is skipped rather than throwing. For example, with
                            // iFileCountForDispaly at 3 and ExportedStatusList holding only 2
                            // entries, i = 2 fails this check and no row for it appears until its
                            // status is added.
                            if (Constants.class1Obj.inputListFin.Count >= i + 1 && Constants.class1Obj.TotEMailsPerFolderCountList.Count >= i + 1 && Constants.class1Obj.ConvertedEMailsPerFolderCountList.Count >= i + 1 && Constants.class1Obj.DeletedAttPerFolderCountList.Count >= i + 1 && Constants.class1Obj.ExportedStatusList.Count >= i + 1)
                            {
                                if (IsAdminUserSource())
                              {
                                  Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                                      Constants.class1Obj.inputListAEmail[i] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[i],
                                      Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
                                      Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
                                      Constants.class1Obj.DeletedAttPerFolderCountList[i].ToString(),
                                      Constants.class1Obj.ExportedStatusList[i]
                              ));
                              }
                              else
                              {
                                  // Same Zoho Mail rule as in the single-row case: no
                                  // ConstantsDll.TEN between the user email and the folder.
                                  if (selectedSource == "Zoho Mail")
                                  {
                                      Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                              Constants.class1Obj.inputListFinUserEmail[i] + Constants.class1Obj.inputListFin[i],
                              Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
                              Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
                              Constants.class1Obj.DeletedAttPerFolderCountList[i].ToString(),
                              Constants.class1Obj.ExportedStatusList[i]
                          ));
                                  }
                                  else
                                  {
                                      Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                             Constants.class1Obj.inputListFinUserEmail[i] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[i],
                             Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
                             Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
                             Constants.class1Obj.DeletedAttPerFolderCountList[i].ToString(),
                             Constants.class1Obj.ExportedStatusList[i]
                         ));
                                  }
                              }
                          }
                        }
                        else
                        {
                            // Same bounds rule as the attachment branch, but checked against
                            // FailedEMailsPerFolderCountList because that list supplies the fourth
                            // column here.
                            if (Constants.class1Obj.inputListFin.Count >= i + 1 && Constants.class1Obj.TotEMailsPerFolderCountList.Count >= i + 1 && Constants.class1Obj.ConvertedEMailsPerFolderCountList.Count >= i + 1 && Constants.class1Obj.FailedEMailsPerFolderCountList.Count >= i + 1 && Constants.class1Obj.ExportedStatusList.Count >= i + 1)
                            {
                                if (IsAdminUserSource())
                            {
                                Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                                    Constants.class1Obj.inputListAEmail[i] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[i],
                                    Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
                                    Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
                                    Constants.class1Obj.FailedEMailsPerFolderCountList[i].ToString(),
                                    Constants.class1Obj.ExportedStatusList[i]
                            ));
                            }
                            else
                            {
                                if (selectedSource == "Zoho Mail")
                                {
                                    Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                       Constants.class1Obj.inputListFinUserEmail[i] + Constants.class1Obj.inputListFin[i],
       Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
       Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
       Constants.class1Obj.FailedEMailsPerFolderCountList[i].ToString(),
       Constants.class1Obj.ExportedStatusList[i]
   ));
                                }
                                else
                                {
                                    Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(
                            Constants.class1Obj.inputListFinUserEmail[i] + ConstantsDll.TEN + Constants.class1Obj.inputListFin[i],
                            Constants.class1Obj.TotEMailsPerFolderCountList[i].ToString(),
                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[i].ToString(),
                            Constants.class1Obj.FailedEMailsPerFolderCountList[i].ToString(),
                            Constants.class1Obj.ExportedStatusList[i]
                        ));
                                }
                            }
                        }
                        }
                    }
                }
                // A new Tab4TableDelegate is created on each refresh and bound to the same data
                // source object, so the table always draws from the rows just rebuilt.
                Tab4Table.DataSource = Tab4DataSourceObj;
                Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                Tab4Table.ReloadData();
                // Scrolls to the newest folder row: with iFileCountForDispaly at 5 that is row 4.
                // The nint cast matches the AppKit signature.
                Tab4Table.ScrollRowToVisible((nint)(iFileCountForDispaly- 1));                      
                // The file counter shows iCurMsgFilesCount, which this method reads but never
                // changes.
                Tab4FileCount.DoubleValue = iCurMsgFilesCount;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UpdateExportStatus func");
            }
        }

        /// <summary>
        /// Copies the Progress field into the Tab4 bar; like every AppKit view update it must run
        /// on the main thread.
        /// </summary>
        public void UpdateProgressBar()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = Progress;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UpdateProgressBar func");
            }
        }

        /// <summary>
        /// Records one more converted message for the folder at iForIndex. The per-folder count and
        /// both totals are incremented on the calling thread. The table refresh and the progress
        /// update are then queued to the main thread as two separate posts, which run in the order
        /// they were queued.
        /// </summary>
        public void UpdateProgressBarFromThread1(String Message)
        {
            try
            {
                // iForIndex must be a valid index into ConvertedEMailsPerFolderCountList; if it is
                // not, the exception is logged and none of the counters below change.
                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
                iTotConvertedEmailsCount++;
                ConstantsDll.iTotCountG++;
                BeginInvokeOnMainThread(() =>
                {
                    UpdateExportStatus();
                });
                // IntermediateProgress is computed here on the calling thread from the folder
                // index and ConstantsDll.iFileIndexForProgress; only the write to the bar is
                // deferred to the main thread.
                IntermediateProgress = ComputeIntermediateProgress(iForIndex, ConstantsDll.iFileIndexForProgress);

                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });

            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UPBFT1.01");
            }
        }

        /// <summary>
        /// Same bookkeeping as UpdateProgressBarFromThread1; the two differ only in the tag used
        /// when logging an exception.
        /// </summary>
        public void UpdateProgressBarFromGDThread1(String Message)
        {
            try
            {
                Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
                iTotConvertedEmailsCount++;
                ConstantsDll.iTotCountG++;
                BeginInvokeOnMainThread(() =>
                {
                    UpdateExportStatus();
                });
                IntermediateProgress = ComputeIntermediateProgress(iForIndex, ConstantsDll.iFileIndexForProgress);

                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });

            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UPBFGDT.01");
            }
        }

        /// <summary>
        /// Failure counterpart of the method above. It increments the per-folder failed count and
        /// iTotFailedEmailsCount but leaves ConstantsDll.iTotCountG unchanged, then queues the same
        /// table and progress refreshes.
        /// </summary>
        public void UpdateFailedProgressBarFromGDThread1(NSNotification nSNotification)
        {
            try
            {
                // As with converted counts, iForIndex must index into
                // FailedEMailsPerFolderCountList, which ThreadInitializaion clears before a run.
                Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
                iTotFailedEmailsCount++;
                BeginInvokeOnMainThread(() =>
                {
                    UpdateExportStatus();
                });
                IntermediateProgress = ComputeIntermediateProgress(iForIndex, ConstantsDll.iFileIndexForProgress);

                BeginInvokeOnMainThread(() =>
                {
                    UpdateIntermediateProgressBar();
                });
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UPBFGDT.01");
            }
        }

        /// <summary>
        /// Shows the shared ConstantsDll.dProgress value rather than this controller's Progress or
        /// IntermediateProgress, so whichever code writes that static field controls the bar
        /// through this call.
        /// </summary>
        public void UpdateProgressBarFromThread2()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = ConstantsDll.dProgress;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UPBFT2.01");
            }
        }

        /// <summary>
        /// Pushes the value last computed by ComputeIntermediateProgress; the worker methods above
        /// post this to the main thread right after computing it.
        /// </summary>
        public void UpdateIntermediateProgressBar()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = IntermediateProgress;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in UpdateIntermediateProgressBar func");
            }
        }

        /// <summary>
        /// Shows strExpString in a critical modal alert. RunModal blocks until the user dismisses
        /// it, and strExpString must be set before this runs.
        /// </summary>
        public void OnExceptionRaisedInThread()
        {
            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Critical,
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = strExpString
            };
            alert.RunModal();
        }

        /// <summary>
        /// Finishes a run that ended normally or was stopped by the user. It finalizes the saving
        /// log with StopFlag, resets Exchange and source connections, re-enables the window close
        /// button, relabels StopButton as "Show Report" and fills the bar. It then shows a
        /// completion or abort alert chosen by iExportType and StopFlag, and afterwards may show a
        /// trial notice, open the saving log and open the output folder.
        /// </summary>
        public void OnExportComplete()
        {
            // SettleCheckedMessage runs before the try, so an exception from it is not logged here
            // and stops the whole completion sequence.
            SettleCheckedMessage();
            try
            {
                // StopFlag tells the log report whether the run was aborted;
                // OnExportCompleteInCaseOfError passes true instead.
                CompleteSavingLogReport(StopFlag);
                ExchangeReset();
                ExchangeSourceReset();
                ResetSourceNetworkState();
                // Re-enables the close button that HideXButton disables, so the window can be
                // closed again once the run is over.
                ShowXButton();
                // Clearing sourceLoginFlag has its own try, so a failure here is logged under its
                // own tag without skipping the alerts below.
                try
                {
                    sourceLoginFlag = false;
                }
                catch (Exception ex)
                {
                    var st = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + st + " in OEC0101");
                }

                StopButton.Title = "Show Report";
                // ConstantsDll.ONHUDL is written as the final bar value whether the run completed
                // or was aborted.
                Tab4ProgressBar.DoubleValue = (double)ConstantsDll.ONHUDL;

                string stAbort = "", stComplete = "", stTrialMSG = "";

                // Each export type gets its own abort, completion and trial text, and all of them
                // include DFP so the user sees where output went. Type 24 deletes attachments, 25
                // extracts email IDs, 27 extracts attachments, and every other value falls to the
                // generic backup wording.
                if (iExportType == 24)//email attachment delete
                {
                    stAbort = $"Email attachments deletion is aborted. Please check destination folder {DFP}";
                    stComplete = $"Email attachments deletion is completed successfully. Please check destination folder {DFP}";
                    stTrialMSG = "This will remove first 20 attachments from emails in trial edition. Purchase licensed edition for removing all attachments.";
                }
                else if (iExportType == 25)//email ids extraction
                {
                    stAbort = $"Email ID extraction process is aborted. Please check destination folder {DFP}";
                    stComplete = $"Email ID extraction process is completed successfully. Please check destination folder {DFP}";
                    stTrialMSG = "This will extract first 20 email IDs from emails in trial edition. Purchase licensed edition for extracting all email IDs.";
                }
                else if (iExportType == 27) //email attachment extraction
                {
                    stAbort = $"Email attachments extraction process is aborted. Please check destination folder {DFP}";
                    stComplete = $"Email attachments extraction process is completed successfully. Please check destination folder {DFP}";
                    stTrialMSG = "This will extract first 20 attachments from emails in trial edition. Purchase licensed edition for extracting all email attachments.";
                }
                else
                {
                    stAbort = $"Email backup conversion aborted. Please check destination folder {DFP}";
                    stComplete = $"Email backup is completed successfully. Please check destination folder {DFP}";
                    stTrialMSG = "This will convert first 25 items in trial edition. Purchase licensed edition for converting all data.";
                }
                // The connection-lost reason is prefixed only when the run was stopped and
                // _connectionLostAbort is set; a normal completion never carries it.
                if (StopFlag && _connectionLostAbort)
                {
                    stAbort = ConnectionLostReason() + " " + stAbort;
                }
                NSAlert alert = null;
                // StopFlag alone picks between the "Conversion Aborted" alert with a caution icon
                // and the "Conversion Complete" alert.
                if (StopFlag)
                {
                    alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = stAbort,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Conversion Aborted"
                    };
                }
                else
                {
                    alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = stComplete,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Conversion Complete"
                    };
                }
                // The buttons are added in order. RunModal returns a code for the button pressed,
                // kept in ifO for the log-opening check below.
                alert.AddButton("Ok");
                alert.AddButton("Cancel");
                var ifO = alert.RunModal();

                // The trial notice follows the first alert whichever button was pressed, and
                // appears only when strProdTypeG equals ConstantsDll.TWOFIVE.
                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                {
                    new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = stTrialMSG,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Trial version"
                    }.RunModal(); ;
                }
                // When the returned code equals ConstantsDll.ONTHDL, SavingLog.txt is opened. Its
                // path joins the Desktop folder, PRODUCTROOTDIR and PRODUCTNAMEDIR with
                // ConstantsDll.TEN between the parts. A failure to open it is logged and does not
                // stop the output-folder step.
                if (ifO == ConstantsDll.ONTHDL)
                {
                    var td = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    td = $"{td}{ConstantsDll.TEN}{ConstantsDll.PRODUCTROOTDIR}{ConstantsDll.TEN}{ConstantsDll.PRODUCTNAMEDIR}{ConstantsDll.TEN}SavingLog.txt";
                    try
                    {
                        System.Diagnostics.Process.Start(td);
                    }
                    catch (Exception ex)
                    {
                        var st = String.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + st + " in OEC01");
                    }
                }
                
                // The output folder is opened only for export types below 13 and for types 24, 25
                // and 27. A failure here lands in the outer catch, which only logs it.
                if (iExportType < 13 || iExportType == 24 || iExportType == 25 || iExportType == 27)
                {
                    System.Diagnostics.Process.Start(SavedOutputFolderToOpen());
                }

            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in OEC02");
            }
        }

        /// <summary>
        /// Finishes a run that stopped on an error. It always reports the log as aborted, resets
        /// Exchange state, re-enables the close button and disposes the source and destination IMAP
        /// clients. Unlike OnExportComplete, it does not call ExchangeSourceReset or
        /// ResetSourceNetworkState and does not clear sourceLoginFlag. The alert always uses the
        /// not-complete wording, with ConstantsDll.SEVENEIGHT as its title.
        /// </summary>
        public void OnExportCompleteInCaseOfError()
        {
            // As in OnExportComplete, SettleCheckedMessage runs outside the try, so its exceptions
            // are not caught here.
            SettleCheckedMessage();
            try
            {
                CompleteSavingLogReport(true);
                ExchangeReset();
                ShowXButton();
                // Each client is disposed in its own try, so a failure disposing the source client
                // still lets the destination client be disposed.
                try
                {
                    if (imapClient != null)
                    {
                        imapClient.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    var st = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + st + " in OECICOE0101");
                    
                }
                try
                {
                    if (imapClientDest != null)
                    {
                        imapClientDest.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    var st = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + st + " in OECICOE0102");
                }

                StopButton.Title = "Show Report";
                Tab4ProgressBar.DoubleValue = (double)ConstantsDll.ONHUDL;

                // Only abort and trial texts are needed because this path never reports success,
                // and no connection-lost prefix is added.
                string stAbort = "", stTrialMSG = "";

                if (iExportType == 24)//email attachment delete
                {
                    stAbort = $"Email attachments deletion is not complete due to some error. Please check destination folder {DFP}";
                    stTrialMSG = "This will remove first 20 attachments from emails in trial edition. Purchase licensed edition for removing all attachments.";
                }
                else if (iExportType == 25)//email ids extraction
                {
                    stAbort = $"Email ID extraction process is not complete due to some error. Please check destination folder {DFP}";
                    stTrialMSG = "This will extract first 20 email IDs from email messages in trial edition. Purchase licensed edition for extracting all email IDs.";
                }
                else if (iExportType == 27) // email attachments extraction
                {
                    stAbort = $"Email attachments extraction process is not complete due to some error. Please check destination folder {DFP}";
                    stTrialMSG = "This will extract first 20 email attachments from email messages in trial edition. Purchase licensed edition for extracting all email attachments.";
                }
                else
                {
                    stAbort = $"Email backup is not complete due to some error. Please check destination folder {DFP}";
                    stTrialMSG = "This will convert first 25 items in trial edition. Purchase licensed edition for converting all data.";
                }

                // One alert whatever StopFlag holds; the caution icon and the not-complete text
                // always apply.
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Informational,
                    InformativeText = stAbort,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = ConstantsDll.SEVENEIGHT
                };
                alert.AddButton("Ok");
                alert.AddButton("Cancel");
                var ifO = alert.RunModal();

                // Same trial-notice rule as in OnExportComplete.
                if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
                {
                    new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = stTrialMSG,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Trial version"
                    }.RunModal(); ;
                }
                // Same log-opening rule as OnExportComplete: only a button code equal to
                // ConstantsDll.ONTHDL opens SavingLog.txt, and a failure is logged under this
                // method's tag.
                if (ifO == ConstantsDll.ONTHDL)
                {
                    var td = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    td = $"{td}{ConstantsDll.TEN}{ConstantsDll.PRODUCTROOTDIR}{ConstantsDll.TEN}{ConstantsDll.PRODUCTNAMEDIR}{ConstantsDll.TEN}SavingLog.txt";
                    try
                    {
                        System.Diagnostics.Process.Start(td);
                    }
                    catch(Exception ex)
                    {
                        var st = String.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + st + " in OECICOE01");
                    }
                }
                
                // Besides the output folder, this path also runs "open" on strDestFilePathTab3.
                // The path is wrapped in quotes so that one containing spaces is passed as a
                // single argument.
                if (iExportType < 13 || iExportType == 24 || iExportType == 25 || iExportType == 27)
                {
                    System.Diagnostics.Process.Start(SavedOutputFolderToOpen());
                    System.Diagnostics.Process.Start("open", "\"" + strDestFilePathTab3 + "\"");
                }
                
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in OECICOE02");
            }
        }

        /// <summary>
        /// Unhides the Tab2 spinner and starts it; Tab2StopBusyCursor only stops the animation and
        /// leaves the visibility as set here.
        /// </summary>
        public void Tab2ShowBusyCursor()
        {
            Tab2WaitCursor.Hidden = false;
            Tab2WaitCursor.StartAnimation(this);
        }

        public void Tab2StopBusyCursor()
        {
            Tab2WaitCursor.StopAnimation(this);
        }

        /// <summary>
        /// ShowFirstProgressBar and HideFirstProgressBar form a pair: hiding stops the animation
        /// before hiding the bar.
        /// </summary>
        public void ShowFirstProgressBar()
        {
            FirstProgressBar.Hidden = false;
            FirstProgressBar.StartAnimation(this);
        }

        public void HideFirstProgressBar()
        {
            FirstProgressBar.StopAnimation(this);
            FirstProgressBar.Hidden = true;
        }

        /// <summary>
        /// Has the DoWorkEventArgs signature of a BackgroundWorker DoWork handler, which runs off
        /// the main thread, so the AppKit updates are posted through BeginInvokeOnMainThread.
        /// </summary>
        private void ShowTab1ProgressBar(object sender, DoWorkEventArgs e)
        {
            BeginInvokeOnMainThread(() =>
            {
                ShowTab1ProgressBar1();
            });
        }

        /// <summary>
        /// Shows and animates the Tab1 bar and sets the connecting message; HideTab1ProgressBar
        /// stops and hides the bar but leaves the message text.
        /// </summary>
        public void ShowTab1ProgressBar1()
        {
            Tab1ProgressBar.Hidden = false;
            Tab1ProgressBar.StartAnimation(this);
            Tab1ConnectionStatusText.StringValue = "Connecting. Please wait...";
        }

        public void HideTab1ProgressBar()
        {
            Tab1ProgressBar.StopAnimation(this);
            Tab1ProgressBar.Hidden = true;
        }

        /// <summary>
        /// Disables the window's standard close button. View.Window must be set, so the view has to
        /// be in a window when this runs.
        /// </summary>
        public void HideXButton()
        {
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = false;
        }

        public void ShowXButton()
        {
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = true;
        }

        /// <summary>
        /// Resets the per-run counters, flags and most per-folder lists before a new export starts.
        /// UpdateExportStatus reads these lists by shared index, so they are cleared together, and
        /// clearing after workers begin adding entries would drop those entries. inputListFin and
        /// TotEMailsPerFolderCountList are not cleared here. Errors are only logged, so a failure
        /// part-way leaves the later fields holding values from the previous run.
        /// </summary>
        public void ThreadInitializaion()
        {
            try
            {
                iFileCountForDispaly = ConstantsDll.ZEDL;
                MainThreadCompleteFlag = ConstantsDll.ZEDL;
                TotOtherCountList.Clear();
                Constants.class1Obj.ExportedStatusList.Clear();
                Constants.class1Obj.ConvertedEMailsPerFolderCountList.Clear();
                Constants.class1Obj.DeletedAttPerFolderCountList.Clear();
                Constants.class1Obj.FailedEMailsPerFolderCountList.Clear();
                Constants.class1Obj.inputListFinPSTFolderInfo.Clear();
                Constants.class1Obj.inputListFinOLMFolderInfo.Clear();
                Constants.class1Obj.inputListFinMBOXFileInfo.Clear();
                Constants.class1Obj.inputListFinCSVFolderInfo.Clear();
                Constants.class1Obj.inputListFinCSVAttFolderInfo.Clear();
                Constants.class1Obj.inputListFinTBFileInfo.Clear();
                iCurConvertedEMailsPerFolder = ConstantsDll.ZEDL;
                bMainThreadComplete = false;
                iTotConvertedEmailsCount = ConstantsDll.ZEDL;
                iTotAttDeletedEmailsCount = ConstantsDll.ZEDL;
                iTotAttDeletedCount = ConstantsDll.ZEDL;
                iTotFailedEmailsCount = ConstantsDll.ZEDL;
                iTotFoldersSkippedCount = ConstantsDll.ZEDL;
                curFolderList.Clear();
                Constants.class1Obj.FailedFilesNamesPerFolderList.Clear();
            }
            catch(Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.TI01");
            }
        }

        /// <summary>
        /// Starts a background wait for the internet connection; no dialog is shown.
        /// Connection1AlertResponse equal to 1 means the answer is ready and Connection1AlertFlag
        /// holds the WaitForInternet result. iAlertFlag marks a wait in progress, so repeated calls
        /// do not start a second task.
        /// </summary>
        public void Connection1Alert()
        {
            try
            {
                if (Connection1AlertResponse == 1)
                {
                    return;
                }
                if (iAlertFlag == 1)
                {
                    return;
                }
                iAlertFlag = 1;
                // The task runs on the thread pool, so this method returns at once; callers learn
                // the outcome by reading Connection1AlertResponse and Connection1AlertFlag.
                System.Threading.Tasks.Task.Run(() =>
                {
                    // bOut starts as true, so if WaitForInternet throws, the result is reported as
                    // true after logging.
                    bool bOut = true;
                    try
                    {
                        bOut = WaitForInternet();
                    }
                    catch (Exception ex)
                    {
                        var st = String.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + st + " in VC.C1A02");
                    }
                    // The result is stored before Connection1AlertResponse is set to 1, and
                    // iAlertFlag is cleared last, so the in-progress mark stays set until both
                    // values are written.
                    Connection1AlertFlag = bOut;
                    Connection1AlertResponse = 1;
                    iAlertFlag = ConstantsDll.ZEDL;
                });
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.C1A01");
                // If scheduling the task itself throws, the result is set to true, but
                // Connection1AlertResponse is not set here.
                Connection1AlertFlag = true;
            }
        }

        /// <summary>
        /// Shows a modal "Connection lost" warning. It shares the Connection1AlertResponse gate
        /// with Connection1Alert, and iAlert1Flag blocks a second alert while one is open. Once the
        /// user dismisses it, Connection1AlertResponse becomes 1, so neither method acts again
        /// until that field holds another value.
        /// </summary>
        public void Connection1Alert1()
        {
            try
            {
                if (Connection1AlertResponse == 1)
                {
                    return;
                }
                if (iAlert1Flag == 1)
                {
                    return;
                }
                iAlert1Flag = 1;
                NSAlert alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Server connection failure. Couldn't not connect to server.",
                    MessageText = "Connection lost"
                };
                alert.RunModal();
                Connection1AlertResponse = 1;
                iAlert1Flag = ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.C1A01");
            }
        }

        /// <summary>
        /// Shows the wrong-credentials alert, then opens a help link for the Gmail, G Suite and
        /// Yahoo sources; other sources get no link. The two steps have separate try blocks, so the
        /// link is still attempted if the alert fails.
        /// </summary>
        public void IMAPLoginAlert()
        {
            try
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Email or password is wrong. Please enter valid Email Address or Password.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.ILA01");
            }

            try
            {
                switch (selectedSource)
                {
                    // "G Suite" and "Gmail" share one help link, and both Yahoo sources share
                    // ConstantsDll.YAHOO_HELP_LINK.
                    case "G Suite": case "Gmail":
                        System.Diagnostics.Process.Start(ConstantsDll.GMAIL_HELP_LINK);
                        break;
                    case "Yahoo Mail":
                        System.Diagnostics.Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yahoo Small Business Mail":
                        System.Diagnostics.Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                }
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.ITOA02");
            }
        }

        /// <summary>
        /// Same two steps as IMAPLoginAlert, with host-address wording and the same help links per
        /// source.
        /// </summary>
        public void IMAPTimeOutAlert()
        {
            try
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please enter valid host address.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.ITOA01");
            }
            try
            {
                switch (selectedSource)
                {
                    case "G Suite": case "Gmail":
                        System.Diagnostics.Process.Start(ConstantsDll.GMAIL_HELP_LINK);
                        break;
                    case "Yahoo Mail":
                        System.Diagnostics.Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yahoo Small Business Mail":
                        System.Diagnostics.Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                }
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.ITOA02");
            }
        }

        /// <summary>
        /// A single modal alert asking the user to check the connection or the host; no help link
        /// follows.
        /// </summary>
        public void IMAPAlert()
        {
            try
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please check your internet connection or host address.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.IA01");
            }
        }

        /// <summary>
        /// Modal alert telling the user to enter the full address with its domain and to have IMAP
        /// enabled; a failure to show it is only logged.
        /// </summary>
        public void IMAPLoginError()
        {
            try
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Error in authenticating. Please enter full email address along with domain name (@yourdomain.com) and its password. Make sure its IMAP setting should be turn on.",
                    MessageText = "Authentication failed"
                };
                alert.RunModal(); ;
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.ILE01");
            }
        }
        
        public void EnableTab4BackButton()
        {

        }

        /// <summary>
        /// Modal warning that an mbox file could not be created; it carries a title but no
        /// informative text.
        /// </summary>
        public void MboxErrorAlert()
        {
            try
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Error in creating mbox file."
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.MEA01");
            }
        }

        /// <summary>
        /// Switches to the report tab. It restores the Tab1 left pane in place of Tab2's, runs
        /// EmailBackupReportsClick, then selects the tab at zero-based index 3, the fourth tab of
        /// TabView.
        /// </summary>
        public void CallTab4()
        {
            Tab2LeftPane.Hidden = true;
            Tab1LeftPane.Hidden = false;
            EmailBackupReportsClick(this);
            var item = TabView.Item(3);
            TabView.Select(item);
        }

        /// <summary>
        /// Only stops the Tab2 spinner, as Tab2StopBusyCursor does.
        /// </summary>
        public void StopTab2ProgressBar()
        {
            Tab2WaitCursor.StopAnimation(this);
        }

        /// <summary>
        /// Sets the Tab2 status line after a failed connection; ChangeTab2StatusTextSuccess sets
        /// the same field to "Connected".
        /// </summary>
        public void ChangeTab2StatusTextFailure()
        {
            Tab2WaitMessage2.StringValue = "Unable to connect.";
        }

        public void ChangeTab2StatusTextSuccess()
        {
            Tab2WaitMessage2.StringValue = "Connected";
        }


        /// <summary>
        /// Logs in to the destination IMAP server with MailBee and returns ConstantsDll.ZEDL on
        /// success or 1 on failure. Gmail OAuth and Exchange destinations return ConstantsDll.ZEDL
        /// at once, without connecting. After a successful login it counts folders whose names
        /// contain "INBOX" into ind and keeps a folder delimiter in MailBeeDelimeterDest. If the
        /// first attempt throws, it retries with only the part of IMAPEmailDest before "@" as the
        /// user name.
        /// </summary>
        public int Tab2MailBeeLoginRe()
        {
            if (ConstantsDll.bGmailOAuthDest)
            {
                return ConstantsDll.ZEDL;
            }
            if (ConstantsDll.bExchangeDest)
            {
                return ConstantsDll.ZEDL;
            }
            ind = 0;
            int port = 993;
            // int.Parse sits outside the try, so an IMAPPortDest that is not a whole number throws
            // to the caller instead of returning 1.
            port = int.Parse(IMAPPortDest);
            try
            {
                // A new client replaces objMailBeeDest on every call, and the field keeps it for
                // later use after a successful login.
                objMailBeeDest = new MailBee.ImapMail.Imap();
                // Connect or Login returning false does not throw, so those cases end at the final
                // return 1; only a failed login disconnects first.
                if (objMailBeeDest.Connect(IMAPHostDest, port))
                {
                    if (objMailBeeDest.Login(IMAPEmailDest, IMAPPassDest))
                    {
                        objMailBeeDest.Timeout = ConstantsDll.ZEDL;

                        int iCountT = 0;
                        int iSpecCount = 0;

                        // MailBeeDelimeterDest is overwritten for each folder, so the delimiter of
                        // the last folder listed is the one kept.
                        foreach (MailBee.ImapMail.Folder folder in objMailBeeDest.DownloadFolders())
                        {
                            // IndexOf matches "INBOX" anywhere in the name, so a folder path
                            // containing it also counts toward ind.
                            if (folder.Name.IndexOf("INBOX", 0) != -1)
                            {
                                ind++;
                            }
                            Constants.class1Obj.MailBeeDelimeterDest = folder.Delimiter;
                            iCountT++;
                        }
                        if (iSpecCount == iCountT)
                        {
                            ind = 1;
                        }
                        return ConstantsDll.ZEDL;
                    }
                    else
                    {
                        objMailBeeDest.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the first attempt, including one thrown by Connect or Login,
                // leads to one retry with the local part of the address.
                var st = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + st + " in VC.T2MBLR.01");
                string IMAPEmailDestU = "";
                try
                {
                    // Without an "@" there is no local part, so nothing is retried and the method
                    // returns 1 at the end.
                    int EmailSplitIndex = IMAPEmailDest.IndexOf("@");
                    if (EmailSplitIndex != -1)
                    {
                        IMAPEmailDestU = IMAPEmailDest.Substring(ConstantsDll.ZEDL, EmailSplitIndex);

                        try
                        {
                            // The earlier connection may still be open; disconnect errors are
                            // ignored so the reconnect can still run.
                            objMailBeeDest.Disconnect();
                        }
                        catch { }
                        // If this reconnect returns false, the method falls through to return 1.
                        if (objMailBeeDest.Connect(IMAPHostDest, port))
                        {
                            if (objMailBeeDest.Login(IMAPEmailDestU, IMAPPassDest))
                            {
                                int iCountT = 0;
                                int iSpecCount = 0;

                                foreach (MailBee.ImapMail.Folder folder in objMailBeeDest.DownloadFolders())
                                {
                                    if (folder.Name.IndexOf("INBOX", 0) != -1)
                                    {
                                        ind++;
                                    }

                                    Constants.class1Obj.MailBeeDelimeterDest = folder.Delimiter;
                                    iCountT++;
                                }
                                if (iSpecCount == iCountT)
                                {
                                    ind = 1;
                                }
                                return ConstantsDll.ZEDL;
                            }
                            else
                            {
                                objMailBeeDest.Disconnect();
                                return 1;
                            }
                        }
                    }
                }
                catch (Exception exa)
                {
                    var sta = String.Format(ConstantsDll.TWELVE, exa);
                    LogDll.WriteErrorLog(" " + sta + " in VC.T2MBLR.02");
                    return 1;
                }
            }
            return 1;
        }

        /// <summary>
        /// Logs in to the destination and returns the login result. Gmail OAuth destinations go
        /// through LoginGmailOAuth; export type 28 uses Tab2MailBeeLoginZReDLL and every other type
        /// uses Tab2MailBeeLoginReDLL. objMailBeeDest and ind are passed by ref, so the called
        /// method can replace the client and set ind on this controller. Unlike Tab2MailBeeLoginRe,
        /// Exchange destinations are not handled separately here.
        /// </summary>
        public int Tab2MailBeeLogin()
        {
            int iLoginType = 1;
            if (ConstantsDll.bGmailOAuthDest)
            {
                return LoginGmailOAuth();
            }
            if (iExportType == 28)
            {
                iLoginType = Constants.class1Obj.Tab2MailBeeLoginZReDLL(ref objMailBeeDest, IMAPEmailDest, IMAPPassDest, IMAPHostDest, IMAPPortDest, ref ind);
            }
            else
            {
                iLoginType = Constants.class1Obj.Tab2MailBeeLoginReDLL(ref objMailBeeDest, IMAPEmailDest, IMAPPassDest, IMAPHostDest, IMAPPortDest, ref ind);
            }
            return iLoginType;
        }

        #endregion function
    }
}

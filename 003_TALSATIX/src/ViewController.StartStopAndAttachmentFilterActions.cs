/*
 * Handles the start and stop buttons of the export wizard, and the checkboxes that turn attachment
 * and address filter fields on and off. The start handler is a two-stage state machine keyed on
 * the button title. While the title is "Next", it gathers the selected users, relabels the buttons
 * and starts a background pass that fills the folder tree. After that, it reads every option into
 * controller fields and the shared Constants/ConstantsDll lists, then validates the input. It then
 * starts one background worker: a login worker for mail-server destinations, or an export worker
 * chosen by the source. The checkbox handlers call each other so that nested controls follow the
 * state of their parent and child boxes.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using System.IO;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Events
        /// <summary>
        /// Runs on every click of the Tab 2 start button, and its button title is the stage marker,
        /// so renaming "Next" anywhere breaks the flow. Any failed check shows a modal warning and
        /// returns before a background worker is created. Controls that were re-enabled earlier in
        /// the click stay enabled after such a return.
        /// </summary>
        partial void Tab2StartBackupClick(NSObject sender)
        {
            // Batch mode skips all interactive checks and hands the whole run to the batch
            // handler.
            if (ConstantsDll.bBatchModeFlag == true)
            {
                Tab2StartBackupClickBatchMode();
                return;
            }
            // This first "Next" check only validates; the block at the second "Next" check does
            // the work, so the validation must stay before the labels are reset.
            if (Tab2StartBackup.Title == "Next")
            {
                if (IsExchangeSourceSelected() || IsGmailAdminSource())
                {
                    // The list is cleared before GetSelectedItemsAdmin fills it, so the count
                    // reflects only the users ticked in nodeTree now, not those from an earlier
                    // click.
                    Constants.class1Obj.OfficeAdminUserList.Clear();
                    GetSelectedItemsAdmin(nodeTree);
                    if (Constants.class1Obj.OfficeAdminUserList.Count <= ConstantsDll.ZEDL)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = "You have not selected any email user.",
                            MessageText = "Missing User Input",
                        };
                        alert.RunModal();
                        return;
                    }
                }
            }

            (AdminLabel as NSTextField).StringValue = "";
            (AdminCsv as NSView).Hidden = true;
            if (Tab2StartBackup.Title == "Next")
            {
                (AdminLabel as NSTextField).StringValue = "";
                // Resets the admin counter before the tree-filling worker starts.
                iOfficeAdminCount = ConstantsDll.ZEDL;

                // The destination title picks the verb shown on both the Tab 2 and Tab 3 buttons.
                // The next click no longer sees "Next", so it takes the export branch.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR)
                {
                    Tab2StartBackup.Title = "Delete";
                    Tab3StartBackup.Title = "Delete";
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFIVE)
                {
                    Tab2StartBackup.Title = "Start Extraction";
                    Tab3StartBackup.Title = "Start Extraction";
                }
                else
                {
                    Tab2StartBackup.Title = "Start Backup";
                    Tab3StartBackup.Title = "Start Backup";
                }
                // The destination combo and path field are locked while the background pass runs;
                // the Stop button is shown so the user can abort it.
                Tab2WaitCursor.StartAnimation(this);
                Tab2StartBackup.Enabled = false;
                Tab3StartBackup.Enabled = false;
                if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS == true && iOfficeAdminCount == 1)
                {
                    Tab2WaitMessage2.StringValue = "Analysing users. Please wait...";
                    Tab2Combo.Enabled = false;
                    DestPathField.Enabled = false;
                    Tab2Box1DestPathBrowseBT.Enabled = false;
                    Tab2Box1DestPathText.Enabled = false;

                }
                else
                {
                    Tab2WaitMessage2.StringValue = "Analysing folders. Please wait...";
                    Tab2Combo.Enabled = false;
                    DestPathField.Enabled = false;
                    Tab2Box1DestPathBrowseBT.Enabled = true;
                    Tab2Box1DestPathText.Enabled = true;
                }
                Tab2WaitMessage.StringValue = "";
                Tab2StopButton.Hidden = false;
                Tab2StopButton.Enabled = true;

                // The admin user list is rebuilt here for the worker. The earlier fill only ran
                // for Exchange or Gmail admin sources, so this one covers every source.
                Constants.class1Obj.OfficeAdminUserList.Clear();
                GetSelectedItemsAdmin(nodeTree);

                // Tab1NextThread_FillTreeData runs on a BackgroundWorker thread. This handler
                // returns straight away while the work continues.
                BackgroundWorker bAutoDiscover1 = new BackgroundWorker();
                bAutoDiscover1.DoWork += Tab1NextThread_FillTreeData;
                bAutoDiscover1.RunWorkerAsync();
            }
            else
            {
               
                // All per-run selection lists are emptied before GetSelectedItems repopulates
                // them, so items from an earlier run cannot carry into this export.
                Constants.class1Obj.inputListFin.Clear();
                Constants.inputListFinFID.Clear();
                Constants.class1Obj.inputListAEmail.Clear();
                Constants.class1Obj.inputListFidAd.Clear();
                Constants.class1Obj.inputListFinRoot.Clear();
                Constants.class1Obj.TotEMailsPerFolderCountList.Clear();
                Constants.class1Obj.inputListFinArchFlag.Clear();
                Constants.class1Obj.inputListFinUserEmail.Clear();
                Tab2Combo.Enabled = true;
                DestPathField.Enabled = true;
                // Each checkbox state is copied into a controller field here, so the workers read
                // a snapshot taken at click time rather than the live controls.
                if (Tab2DefaultFolder.State == NSCellStateValue.Off)
                {
                    bDF = false;
                }
                else
                {
                    bDF = true;
                }
                if (Tab2AdminRadio.State == NSCellStateValue.Off)
                {
                    bAdminFlag = false;
                }
                else
                {
                    bAdminFlag = true;
                }
                
                // If the language option is off, selectedLang falls back to ConstantsDll.NINEONE
                // instead of keeping the last popup value.
                if (ChangeLangCheck.State == NSCellStateValue.On)
                {
                    ChangeLangFlag = true;
                    selectedLang = ChangeLangPopup.SelectedItem.Title;
                }
                else
                {
                    ChangeLangFlag = false;
                    selectedLang = ConstantsDll.NINEONE;
                }
                if (Tab2Box4PCheck.State == NSCellStateValue.Off)
                {
                    exAdmin = false;
                }
                else
                {
                    exAdmin = true;

                }
                if (Tab2Box4ACheck.State == NSCellStateValue.Off)
                {
                    exCert = false;
                }
                else
                {
                    exCert = true;

                }
                // The same PDF flag handling applies to two destination titles. bPDFFlag1 is
                // written both to this controller and to the static ConstantsDll field.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOTWO)
                {
                    if (Tab2PdfCheck1.State == NSCellStateValue.On)
                    {
                        bPDFFlag = true;
                    }
                    else
                    {
                        bPDFFlag = false;
                    }
                    if (Tab2PdfCheck2.State == NSCellStateValue.On)
                    {
                        bPDFFlag1 = true;
                        ConstantsDll.bPDFFlag1 = true;
                    }
                    else
                    {
                        bPDFFlag1 = false;
                        ConstantsDll.bPDFFlag1 = false;
                    }
                }

                if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOTHREE)
                {
                    if (Tab2PdfCheck1.State == NSCellStateValue.On)
                    {
                        bPDFFlag = true;
                    }
                    else
                    {
                        bPDFFlag = false;
                    }
                    if (Tab2PdfCheck2.State == NSCellStateValue.On)
                    {
                        bPDFFlag1 = true;
                        ConstantsDll.bPDFFlag1 = true;
                    }
                    else
                    {
                        bPDFFlag1 = false;
                        ConstantsDll.bPDFFlag1 = false;
                    }
                }

                // Fills inputListFin and the parallel lists from the ticked tree nodes. The count
                // check below depends on this call coming after the clears above.
                GetSelectedItems(nodeTree);

                if (Constants.class1Obj.inputListFin.Count <= ConstantsDll.ZEDL)
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "You have not selected any files or folders.",
                        MessageText = "Missing User Input",
                    };
                    alert.RunModal();
                    return;
                }

                // iExportType is the numeric code for the chosen destination title, and every
                // numeric branch below keys on it.
                iExportType = Constants.class1Obj.GetSelectedExportType(Tab2Combo.SelectedItem.Title);

                // Only the TENTWOFOUR and ONEONEONE destinations read the attachment settings. If
                // GetAttSettings returns false, the click ends without starting any worker.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR || Tab2Combo.SelectedItem.Title == ConstantsDll.ONEONEONE)
                {
                    if (GetAttSettings() == false)
                    {
                        return;
                    }
                }

                // Destinations in this list are reached over a network login. They finish with a
                // login worker and return before the destination-path check, so they never need a
                // local path.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI || Tab2Combo.SelectedItem.Title == ConstantsDll.MG || Tab2Combo.SelectedItem.Title == ConstantsDll.SG || Tab2Combo.SelectedItem.Title == ConstantsDll.UO || Tab2Combo.SelectedItem.Title == ConstantsDll.ER || Tab2Combo.SelectedItem.Title == ConstantsDll.AY || Tab2Combo.SelectedItem.Title == ConstantsDll.FOS || Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY || Tab2Combo.SelectedItem.Title == ConstantsDll.MH || Tab2Combo.SelectedItem.Title == "Zoho Mail")
                {
                    // FOS, NINETEEN and TWENTY take their credentials from the Tab2Box4 fields.
                    // Every other title in the list uses the Tab2Box3 email, password, host and
                    // port fields.
                    if (Tab2Combo.SelectedItem.Title != ConstantsDll.FOS && Tab2Combo.SelectedItem.Title != ConstantsDll.NINETEEN && Tab2Combo.SelectedItem.Title != ConstantsDll.TWENTY)
                    {
                        if (Tab2Box3EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " email address.",
                                MessageText = "Missing Email",
                            };
                            alert.RunModal();
                            return;
                        }
                        // No password is required for UO or MH, or when
                        // ConstantsDll.bGmailOAuthDest is set.
                        if (Tab2Combo.SelectedItem.Title != ConstantsDll.UO && Tab2Combo.SelectedItem.Title != ConstantsDll.MH && !ConstantsDll.bGmailOAuthDest && Tab2Box3PassEdit.StringValue.Length == ConstantsDll.ZEDL)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " password.",
                                MessageText = "Missing Password",
                            };
                            alert.RunModal();
                            return;
                        }
                        // Host and port are only checked for the MI destination, because it is the
                        // only one here that uses the typed values instead of a built-in host
                        // constant.
                        if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI)
                        {
                            if (Tab2Box3HostEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                

                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " host.",
                                    MessageText = "Missing Host",
                                };
                                alert.RunModal();
                                return;
                            }
                            if (Tab2Box3PortEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " port.",
                                    MessageText = "Missing Port",
                                };
                                alert.RunModal();
                                return;
                            }
                        }
                        // The trimmed values are stored before the type-specific steps below,
                        // which may append a domain suffix to IMAPEmailDest.
                        IMAPEmailDest = Tab2Box3EmailEdit.StringValue.Trim();
                        IMAPPassDest = Tab2Box3PassEdit.StringValue.Trim();
                    }
                    else
                    {
                        if (Tab2Combo.SelectedItem.Title == ConstantsDll.UO || Tab2Combo.SelectedItem.Title == ConstantsDll.MH)
                        {
                            if (Tab2Box4EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " email address",
                                    MessageText = "Missing Server",
                                };
                                alert.RunModal();
                                return;
                            }
                            EWSServer = "";
                            EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
                            EWSPass = "";

                        }
                        if (Tab2Combo.SelectedItem.Title == ConstantsDll.FOS)
                        {
                            if (Tab2Box4EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " email address",
                                    MessageText = "Missing Server",
                                };
                                alert.RunModal();
                                return;
                            }
                            EWSServer = "";
                            EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
                            EWSPass = "";

                        }
                        // NINETEEN and TWENTY require login, password and server name, in that
                        // order. The first empty field stops the click with its own message.
                        if (Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                        {
                            if (Tab2Box4EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " login details",
                                    MessageText = "Missing Server",
                                };
                                alert.RunModal();
                                return;
                            }
                            if (Tab2Box4PassEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " password",
                                    MessageText = "Missing Server",
                                };
                                alert.RunModal();
                                return;
                            }
                            if (Tab2Box4ServerEdit.StringValue.Length == ConstantsDll.ZEDL)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " server name.",
                                    MessageText = "Missing Server",
                                };
                                alert.RunModal();
                                return;
                            }
                            EWSServer = Tab2Box4ServerEdit.StringValue.Trim();
                            EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
                            EWSPass = Tab2Box4PassEdit.StringValue.Trim();
                            // Runs ExchangeValidateAndCapture only for export types that
                            // ExchangeSettings classes as Exchange. A false result ends the click.
                            if (ExchangeSettings.IsExchangeExportType(iExportType) && !ExchangeValidateAndCapture())
                            {
                                return;
                            }
                        }
                    }
                    // LastIndexOf("@") == -1 means the address has no "@". For types 14 and 15, an
                    // entry "user" becomes "user" + ConstantsDll.GMAIL_ID, and the host and port
                    // come from constants.
                    if (iExportType == 14)
                    {
                        IMAPHostDest = ConstantsDll.GMAIL_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            IMAPEmailDest = IMAPEmailDest + ConstantsDll.GMAIL_ID;
                        }
                    }
                    else if (iExportType == 15)
                    {
                        IMAPHostDest = ConstantsDll.GMAIL_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            IMAPEmailDest = IMAPEmailDest + ConstantsDll.GMAIL_ID;
                        }
                    }
                    else if (iExportType == 16)
                    {
                        EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
                    }
                    else if (iExportType == 17)
                    {
                        // Unlike the Gmail, Rediff and Yahoo cases, types 17 and 23 reject an
                        // address without "@" instead of completing it. They also copy the address
                        // and password into the EWS fields used by the EWS login worker.
                        IMAPHostDest = ConstantsDll.OUTLOOK_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                InformativeText = "Please enter a valid email id",
                                MessageText = "Wrong Email Id",
                            };
                            alert.RunModal();
                            return;
                        }
                        EWSEmail = IMAPEmailDest;
                        EWSPass = Tab2Box3PassEdit.StringValue.Trim();
                    }
                    else if (iExportType == 18)
                    {
                        IMAPHostDest = ConstantsDll.REDIFF_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            IMAPEmailDest = IMAPEmailDest + ConstantsDll.REDIFF_ID;
                        }
                    }
                    else if (iExportType == 19)
                    {
                        IMAPHostDest = ConstantsDll.YAHOO_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            IMAPEmailDest = IMAPEmailDest + ConstantsDll.YAHOO_ID;
                        }
                    }
                    else if (iExportType == 13)
                    {
                        // Type 13 is the only case that takes its host and port from the user's
                        // input.
                        IMAPHostDest = Tab2Box3HostEdit.StringValue.Trim();
                        IMAPPortDest = Tab2Box3PortEdit.StringValue.Trim();
                    }
                    else if (iExportType == 23)
                    {
                        IMAPHostDest = ConstantsDll.OUTLOOK_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                        if (IMAPEmailDest.LastIndexOf("@") == -1)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                InformativeText = "Please enter a valid email id",
                                MessageText = "Wrong Email Id",
                            };
                            alert.RunModal();
                            return;
                        }
                        EWSEmail = IMAPEmailDest;
                        EWSPass = Tab2Box3PassEdit.StringValue.Trim();
                    }
                    else if (iExportType == 28)
                    {
                        IMAPHostDest = ConstantsDll.ZOHO_HOST;
                        IMAPPortDest = ConstantsDll.IMAP_PORT;
                    }
                    
                    // If GetTab3Filters throws, the exception is only logged and the login worker
                    // still starts. A false return, by contrast, ends the click.
                    try
                    {
                        if (GetTab3Filters() == false)
                        {
                            return;
                        }
                    }
                    catch (Exception ex)
                    {

                        string sErrvar = String.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + sErrvar + " in VC.T2SBC02.001");
                    }
                    Tab2WaitCursor.Hidden = false;
                    Tab2WaitCursor.StartAnimation(this);
                    // Types 22 and 26 get a message without the word "server"; the text is the
                    // only difference.
                    if (iExportType == 22 || iExportType == 26)
                    {
                        Tab2WaitMessage2.StringValue = "Connecting to " + Tab2Combo.SelectedItem.Title + ". Please wait...";
                    }
                    else
                    {
                        Tab2WaitMessage2.StringValue = "Connecting to " + Tab2Combo.SelectedItem.Title + " server. Please wait...";
                    }
                    Tab2WaitMessage.StringValue = "";
                    Tab2WaitMessage.Hidden = true;
                    Tab2StopButton.Hidden = true;

                    // Stores the chosen naming convention index. The attachment naming index is
                    // only read for export type 27.
                    SelectedNamingCon = (int)Tab2Combo2.IndexOfSelectedItem;
                    if (iExportType == 27)
                    {
                        iattNameIndex = (int)Tab2Combo21.IndexOfSelectedItem;
                    }

                    // Clears the stop request left by any earlier run before the worker starts.
                    StopFlag = false;

                    HideXButton();
                    Tab4ProgressBar.DoubleValue = ConstantsDll.ZEDL;
                    // ProgressValue is the share of the progress bar given to each selected item:
                    // ConstantsDll.ONHUDL divided by the number of entries in inputListFin.
                    ProgressValue = ConstantsDll.ONHUDL / Constants.class1Obj.inputListFin.Count;


                    BackgroundWorker bAutoDiscover = new BackgroundWorker();
                    // Types 16, 17, 22, 23 and 26 log in through EWS. Zoho to Zoho uses the Zoho
                    // login. Every other network destination uses IMAP.
                    if (iExportType == 16 || iExportType == 17 || iExportType == 23 || iExportType == 22 || iExportType == 26)
                    {
                        bAutoDiscover.DoWork += Tab2_EWSLoginThread;
                    }
                    else if (selectedSource == "Zoho Mail" && Tab2Combo.SelectedItem.Title == "Zoho Mail")
                    {
                        bAutoDiscover.DoWork += Tab2_ZohoLoginThread;
                    }
                    else
                    {
                        bAutoDiscover.DoWork += Tab2_IMAPLoginThread;
                    }
                    bAutoDiscover.RunWorkerAsync();

                    return;
                }
                // Only file-based outputs reach this point, so they are the only ones that need a
                // destination path.
                if (DestPathField.StringValue.Length == ConstantsDll.ZEDL)
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        InformativeText = "You have not selected destination path.",
                        MessageText = "Missing Path",
                    };
                    alert.RunModal();
                    return;
                }

                // Empties the Tab 4 result table and rebinds its data source and a new delegate,
                // so the table starts blank for this run.
                Tab4DataSourceObj.Tab4TableList.Clear();
                Tab4Table.DataSource = Tab4DataSourceObj;
                Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                Tab4Table.ReloadData();

                Tab4ProgressBar.DoubleValue = ConstantsDll.ZEDL;
                // ProgressValue and iExportType are worked out again here for the file-based path,
                // from the same inputs as above.
                ProgressValue = ConstantsDll.ONHUDL / Constants.class1Obj.inputListFin.Count;
                iExportType = Constants.class1Obj.GetSelectedExportType(Tab2Combo.SelectedItem.Title);
                
                SelectedNamingCon = (int)Tab2Combo2.IndexOfSelectedItem;
                if (iExportType == 27)
                {
                    iattNameIndex = (int)Tab2Combo21.IndexOfSelectedItem;
                }
                StopButton.Title = "Stop";
                EmailBackupReportsClick(this);
                StopFlag = false;

                // The timestamp uses hyphens and an underscore rather than colons. DFP is the base
                // path, then ConstantsDll.TEN, then that stamp, so each run gets its own folder
                // name.
                string strDateTime = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
                DFP = strDestFilePathTab3 + ConstantsDll.TEN + strDateTime;

                // The output folder is created only for destinations not in this list. For
                // TENTWOFOUR it is created only when bFilter8 is set, and filePathExportEmail is
                // not set in that case.
                if (Tab2Combo.SelectedItem.Title != ConstantsDll.MI && Tab2Combo.SelectedItem.Title != ConstantsDll.BT && Tab2Combo.SelectedItem.Title != ConstantsDll.MG && Tab2Combo.SelectedItem.Title != ConstantsDll.SG && Tab2Combo.SelectedItem.Title != ConstantsDll.FOS && Tab2Combo.SelectedItem.Title != "Outlook" && Tab2Combo.SelectedItem.Title != "Rediffmail" && Tab2Combo.SelectedItem.Title != "Yahoo" && Tab2Combo.SelectedItem.Title != ConstantsDll.NINETEEN && Tab2Combo.SelectedItem.Title != ConstantsDll.TWENTY && Tab2Combo.SelectedItem.Title != ConstantsDll.MH && Tab2Combo.SelectedItem.Title != "Zoho Mail")
                {
                    try
                    {
                        if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR)
                        {
                            if (bFilter8 == true)
                            {
                                Directory.CreateDirectory(DFP);
                            }
                        }
                        else
                        {
                            Directory.CreateDirectory(DFP);
                            filePathExportEmail = DFP;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the folder cannot be created, the error is logged and DFP falls back
                        // to the plain destination path, so the export writes there instead.
                        string sErrvar = String.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + sErrvar + " in VC.NextButtonClick03 func");
                        DFP = strDestFilePathTab3;
                    }
                }
                HideXButton();
                try
                {
                    // If the filters are rejected, FilterOptionsClick is called and the run ends.
                    // Any folder already created above stays on disk.
                    if (GetTab3Filters() == false)
                    {
                        FilterOptionsClick(this);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    string sErrvar = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + sErrvar + " in VC.T2SBC02");
                }
                
                BackgroundWorker bkThreadTab4Next = new BackgroundWorker();
                // The export worker is chosen by source. For an admin source matching
                // ConstantsDll.FO, the Office 365 worker is used; for a non-admin FO source, and
                // for UO and MH sources, the SO worker is used.
                if (selectedSource == ConstantsDll.FO)
                {
                    if (bIAmAdminFlagS == true)
                    {
                        bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSourceOffice365;
                    }
                    else
                    {
                        bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSO;
                    }

                }
                else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
                {
                    bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSO;
                }
                else if (selectedSource == "Zoho Mail")
                {
                    // For a Zoho Mail source, the SZ worker is attached only when iExportType is
                    // none of 16, 17, 22, 23 or 26.
                    if (iExportType != 16 && iExportType != 22 && iExportType != 26 && iExportType != 17 && iExportType != 23)
                    {
                        bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSZ;
                    }
                    
                }
                else if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
                {
                    bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSourceExchange;
                }
                else if (UseGmailApiSourceWorker())
                {
                    bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWorkSourceGmail;
                }
                else
                {
                    bkThreadTab4Next.DoWork += bkThreadTab4Next_DoWork;
                }
                bkThreadTab4Next.RunWorkerAsync();
            }
            



        }

        /// <summary>
        /// Asks for confirmation and, when the dialog returns ConstantsDll.ONTHDL, sets
        /// Tab2StopFlag to 1. Nothing in this handler stops a worker directly.
        /// </summary>
        [Action("Tab2StopButtonClick:")]
        private void Tab2StopButtonClick(NSObject sender)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "Are you sure, you want to stop ?",
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "Abort",
            };
            alert.AddButton("Ok");
            alert.AddButton("Cancel");
            if (alert.RunModal() == ConstantsDll.ONTHDL)
            {
                Tab2StopFlag = 1;
            }
        }

        /// <summary>
        /// When the attachment box is turned on, all nested controls are enabled first. Then the
        /// extension and size handlers are called, so each child control follows its own checkbox.
        /// For example, with extensions off and size on, the type boxes end up disabled and the
        /// size field enabled.
        /// </summary>
        [Action("Tab3AttCheckClick:")]
        private void Tab3AttCheckClick(NSObject sender)
        {
            if (Tab3AttCheck.State == NSCellStateValue.On)
            {
                Tab3AttExtCheck.Enabled = true;
                Tab3AttDocCheck.Enabled = true;
                Tab3AttXlsCheck.Enabled = true;
                Tab3AttPdfCheck.Enabled = true;
                Tab3AttUserDefinedExtCheck.Enabled = true;
                Tab3AttUserDefinedExtCheckEdit.Enabled = true;
                Tab3AttSaveCheck.Enabled = true;

                Tab3AttSizeCheck.Enabled = true;
                Tab3AttSizeEdit.Enabled = true;
                Tab3AttSizeLabel.Enabled = true;
                Tab3AttExtCheckClick(this);
                Tab3AttSizeCheckClick(this);
            }
            else
            {
                Tab3AttExtCheck.Enabled = false;
                Tab3AttDocCheck.Enabled = false;
                Tab3AttXlsCheck.Enabled = false;
                Tab3AttPdfCheck.Enabled = false;
                Tab3AttUserDefinedExtCheck.Enabled = false;
                Tab3AttUserDefinedExtCheckEdit.Enabled = false;
                Tab3AttSaveCheck.Enabled = false;
                Tab3AttSizeCheck.Enabled = false;
                Tab3AttSizeEdit.Enabled = false;
                Tab3AttSizeLabel.Enabled = false;
            }

            return;
        }

        /// <summary>
        /// Works the same way as the attachment handler one level down. After enabling the type
        /// boxes, it calls the user-defined handler so the free-text extension field follows its
        /// own checkbox.
        /// </summary>
        [Action("Tab3AttExtCheckClick:")]
        private void Tab3AttExtCheckClick(NSObject sender)
        {
            if (Tab3AttExtCheck.State == NSCellStateValue.On)
            {
                Tab3AttDocCheck.Enabled = true;
                Tab3AttXlsCheck.Enabled = true;
                Tab3AttPdfCheck.Enabled = true;
                Tab3AttUserDefinedExtCheck.Enabled = true;
                Tab3AttUserDefinedExtCheckEdit.Enabled = true;
                Tab3AttUserDefinedExtCheckClick(this);
            }
            else
            {
                Tab3AttDocCheck.Enabled = false;
                Tab3AttXlsCheck.Enabled = false;
                Tab3AttPdfCheck.Enabled = false;
                Tab3AttUserDefinedExtCheck.Enabled = false;
                Tab3AttUserDefinedExtCheckEdit.Enabled = false;
            }

            return;
        }

        /// <summary>
        /// Shows the attachment help text from ConstantsDll.Att_HELP. Any error while showing the
        /// alert is only logged.
        /// </summary>
        [Action("Tab3AttExtHelpClick:")]
        private void Tab3AttExtHelpClick(NSObject sender)
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Help",
                    InformativeText = ConstantsDll.Att_HELP,
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {

                string sErrvar = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + sErrvar + " in VC.T3AEHC01");
            }
        }

        /// <summary>
        /// Empty: the save checkbox has no dependent controls to update.
        /// </summary>
        [Action("Tab3AttSaveCheckClick:")]
        private void Tab3AttSaveCheckClick(NSObject sender)
        {
        }

        /// <summary>
        /// Called directly by the attachment handler as well as from the UI, so it must read only
        /// Tab3AttSizeCheck and ignore the sender.
        /// </summary>
        [Action("Tab3AttSizeCheckClick:")]
        private void Tab3AttSizeCheckClick(NSObject sender)
        {
            if (Tab3AttSizeCheck.State == NSCellStateValue.On)
            {
                Tab3AttSizeEdit.Enabled = true;
                Tab3AttSizeLabel.Enabled = true;
            }
            else
            {
                Tab3AttSizeEdit.Enabled = false;
                Tab3AttSizeLabel.Enabled = false;
            }

            return;
        }

        [Action("Tab3AttUserDefinedExtCheckClick:")]
        private void Tab3AttUserDefinedExtCheckClick(NSObject sender)
        {
            if (Tab3AttUserDefinedExtCheck.State == NSCellStateValue.On)
            {
                Tab3AttUserDefinedExtCheckEdit.Enabled = true;
            }
            else
            {
                Tab3AttUserDefinedExtCheckEdit.Enabled = false;
            }

            return;
        }

        /// <summary>
        /// The Bcc, Body and Cc handlers each enable their text field only while the matching
        /// checkbox is on.
        /// </summary>
        [Action("Tab3BccClick:")]
        private void Tab3BccClick(NSObject sender)
        {
            if (Tab3Check1BccCheck.State == NSCellStateValue.On)
            {
                Tab3Check1BccText.Enabled = true;
            }
            else
            {
                Tab3Check1BccText.Enabled = false;
            }

            return;
        }

        [Action("Tab3BodyClick:")]
        private void Tab3BodyClick(NSObject sender)
        {
            if (Tab3Check1BodyCheck.State == NSCellStateValue.On)
            {
                Tab3Check1BodyText.Enabled = true;
            }
            else
            {
                Tab3Check1BodyText.Enabled = false;
            }

            return;
        }

        [Action("Tab3CcClick:")]
        private void Tab3CcClick(NSObject sender)
        {
            if (Tab3Check1CcCheck.State == NSCellStateValue.On)
            {
                Tab3Check1CcText.Enabled = true;
            }
            else
            {
                Tab3Check1CcText.Enabled = false;
            }

            return;
        }

        /// <summary>
        /// Shows ConstantsDll.Bcc_HELP in a modal alert. Errors are logged with this handler's own
        /// tag.
        /// </summary>
        [Action("Tab3Check1BccHelpClick:")]
        private void Tab3Check1BccHelpClick(NSObject sender)
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Bcc Help",
                    InformativeText = ConstantsDll.Bcc_HELP,
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                string sErrvar = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + sErrvar + " in T3C1BHC01");
            }
        }

        #endregion
    }
}

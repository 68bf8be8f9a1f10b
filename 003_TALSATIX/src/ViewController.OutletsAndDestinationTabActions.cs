using System;
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using System.IO;
using CoreGraphics;
using System.Diagnostics;
using System.Runtime;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Outlets
        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSSecureTextField Tab2Box4PassEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2Box4PassText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2Box4PCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2Box4ServerEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2Box4ServerText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSPopUpButton Tab2Combo { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSPopUpButton Tab2Combo2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSPopUpButton Tab2Combo21 { get; set; }
        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSBox Tab2Combo2Label { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2DefaultFolder { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2FilterOptionButton { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSScrollView Tab2LeftPane { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSOutlineView Tab2OutlineView { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2PdfCheck1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2PdfCheck2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2PdfCheck2Label { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2PdfCheck3Label { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2PMailBox { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSSplitView Tab2SplitView { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2StartBackup { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab2StopButton { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSOutlineView Tab2Table { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableColumn Tab2TableColumn1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSProgressIndicator Tab2WaitCursor { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2WaitMessage { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab2WaitMessage2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTabViewItem Tab3 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttDocCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttExtCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttExtHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttPdfCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttSaveCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttSizeCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3AttSizeEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3AttSizeLabel { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttUserDefinedExtCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3AttUserDefinedExtCheckEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3AttXlsCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSBox Tab3Box1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSBox Tab3Box2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Box2DestBrowseButton { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box2DestEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box2DestText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Box2THelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSBox Tab3Box3 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSPopUpButton Tab3Box3C2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box3Text { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSBox Tab3Box4 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4EditEmail { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4EditHost { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSSecureTextField Tab3Box4EditPassword { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4EditPort { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4TeaxPass { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4Text { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4TextEmail { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4TextHost { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Box4TextPort { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1BccCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1BccHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1BccText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1BodyCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1BodyHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1BodyText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1CcCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1CcHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1CcText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSDatePicker Tab3Check1Date1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSDatePicker Tab3Check1Date2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1DateRangeCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1FromCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1FromHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1FromText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1SizeCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1SizeHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1SizeLabel { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSPopUpButton Tab3Check1SizePopup { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1SizeText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1SubCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1SubHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1SubText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1ToCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check1ToHelp { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab3Check1ToText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check21 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3Check22 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3ExtractEmailCheck { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3ExtractEmailCheck1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3IncBackup { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3SingleVCF { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSButton Tab3StartBackup { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTabViewItem Tab4 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4FileCount { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4Timer { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4DomainText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4DomainEdit { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4FileCountStatusText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4FolderCountStatusText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4ItemCountStatusText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSProgressIndicator Tab4ProgressBar { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4StatusText { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4StatusText2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTextField Tab4StatusText3 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableView Tab4Table { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableColumn Tab4TableColumn1 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableColumn Tab4TableColumn2 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableColumn Tab4TableColumn3 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTableColumn Tab4TableColumn4 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSObject TabNew { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTabView TabObj { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        NSTabView TabView { get; set; }
        #endregion

        #region Actions

        [Action("AdminCsvClick:")]
        private void AdminCsvClick(NSObject sender)
        {
            try
            {
                if (iAdminCSVButtonClickFlag == 1)
                {
                    var alert = new NSAlert()
                    { AlertStyle = NSAlertStyle.Informational, InformativeText = "User enumeration from csv is already in progress...", Icon = NSImage.ImageNamed(NSImageName.InfoTemplate), MessageText = "Info" };
                    alert.RunModal();
                }
                else
                {
                    iAdminCSVButtonClickFlag = 1;
                    string strCSVPath = "";
                    var dlg = NSOpenPanel.OpenPanel;
                    dlg.CanChooseFiles = true;
                    dlg.AllowsMultipleSelection = false;
                    dlg.CanChooseDirectories = false;
                    dlg.AllowedFileTypes = new string[] { "csv" };
                    if (dlg.RunModal() == 1)
                    {
                        Tab2WaitCursor.StartAnimation(this);
                        Tab2WaitMessage2.StringValue = "Analysing users. Please wait...";
                        Tab2Combo.Enabled = false;
                        DestPathField.Enabled = false;
                        Tab2Box1DestPathBrowseBT.Enabled = false;
                        Tab2Box1DestPathText.Enabled = false;
                        Tab2StopButton.Enabled = true;
                        Tab2StopButton.Hidden = false;
                        foreach (var fileURL in dlg.Urls)
                        {
                            strCSVPath = fileURL.Path;
                        }
                        bool bReadCSV = Constants.class1Obj.readCSV(strCSVPath);
                        if (bReadCSV == false)
                        {
                            var alert = new NSAlert()
                            { AlertStyle = NSAlertStyle.Informational, InformativeText = "Error in loading csv file.", Icon = NSImage.ImageNamed(NSImageName.InfoTemplate), MessageText = "Error" };
                            alert.RunModal();
                            iAdminCSVButtonClickFlag = ConstantsDll.ZEDL;
                            iAdminCSVButtonClickFlagG = ConstantsDll.ZEDL;
                            BeginInvokeOnMainThread(() => {
                                Tab2UIStatusUpdatePostOLMScan();
                            });

                        }
                        else
                        {
                            if (Constants.class1Obj.OfficeAdminUserList.Count > ConstantsDll.ZEDL)
                            {
                                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(AdminCSVThread);
                                worker.RunWorkerCompleted += (s, e) => {
                                    iAdminCSVButtonClickFlag = ConstantsDll.ZEDL;
                                };
                                worker.RunWorkerAsync();
                            }
                            else
                            {
                                var alert = new NSAlert()
                                { AlertStyle = NSAlertStyle.Informational, InformativeText = "Error in fetching users from csv file.", Icon = NSImage.ImageNamed(NSImageName.InfoTemplate), MessageText = "Error" };
                                alert.RunModal();
                                iAdminCSVButtonClickFlag = ConstantsDll.ZEDL;
                                iAdminCSVButtonClickFlagG = ConstantsDll.ZEDL;
                                BeginInvokeOnMainThread(() => {
                                    Tab2UIStatusUpdatePostOLMScan();
                                });
                            }
                        }
                    }
                    else
                    {
                        iAdminCSVButtonClickFlag = ConstantsDll.ZEDL;
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                string error = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + error + " in VC.ACC.01");
                iAdminCSVButtonClickFlag = ConstantsDll.ZEDL;
            }
        }

        [Action("AdminCSVHelpClick:")]
        private void AdminCSVHelpClick(NSObject sender)
        {
            try
            {
                Process.Start(ConstantsDll.ADMIN_CSV_HELP);
            }
            catch (Exception ex)
            {
                string error = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + error + " in VC.ACHC.001");
            }
            
        }

        [Action("AuthComboClick:")]
        private void AuthComboClick(NSObject sender)
        {

        }

        [Action("AuthHelpClick:")]
        private void AuthHelpClick(NSObject sender)
        {
            
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = ConstantsDll.TAB2_AUTH_HELP_TEXT,
                MessageText = "Help",
                Icon = NSImage.ImageNamed(NSImageName.InfoTemplate)
            };
            alert.RunModal();
        }

        [Action("AuthResetClick:")]
        private void AuthResetClick(NSObject sender)
        {
            DestPopupAuth.Enabled = true;
            AuthCombo.Enabled = true;
        }

        [Action("BrowseButtonClick:")]
        private void BrowseButtonClick(NSObject sender)
        {
            try
            {
                var dlg = NSOpenPanel.OpenPanel;
                dlg.CanChooseFiles = false;
                dlg.AllowsMultipleSelection = false;
                dlg.CanChooseDirectories = true;
                if (dlg.RunModal() == 1)
                {
                    string strDestFilePath = dlg.Url.Path;
                    DestPathField.StringValue = strDestFilePath;
                    strDestFilePathTab3 = strDestFilePath;
                }
            }
            catch (Exception ex)
            {
                string error = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + error + " in BrowseButtonClick func");
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "Error003: Error occured during destination folder selection. " + error + " Desktop has been set as a destination folder.",
                    Icon = NSImage.ImageNamed(NSImageName.InfoTemplate)
                };
                alert.RunModal();
                DestPathField.StringValue = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                strDestFilePathTab3 = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            }
        }

        [Action("ChangeLangCheckClick:")]
        private void ChangeLangCheckClick(NSObject sender)
        {
            if (ChangeLangCheck.State == NSCellStateValue.Off)
            {
                ChangeLangPopup.Enabled = false;
            }
            else
            {
                ChangeLangPopup.Enabled = true;
            }
        }

        [Action("DestPopupAuthClick:")]
        private void DestPopupAuthClick(NSObject sender)
        {

            if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENEIGHTEEN)
            {
                DropBoxImplDll.GetDropBoxAuth();
                if (ConstantsDll.DAccessCode != "none")
                {
                    bDropBoxAuth = true;
                    DestPopupAuth.Enabled = false;
                }
            }
            else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENSEVENTEEN)
            {
                {
                    try
                    {
                        bool bProfileExists = false;
                        string strGDProfile = "";
                        bool bManualProfileEntry = false;

                        if (AuthCombo.Count > 0)
                        {
                            if (AuthCombo.StringValue != null && AuthCombo.StringValue.Length > 0)
                            {
                                strGDProfile = AuthCombo.StringValue;
                                for (int iCnt = 0; iCnt < AuthCombo.Count; iCnt++)
                                {
                                    try
                                    {
                                        if (AuthCombo.GetItemObject(iCnt).ToString() == AuthCombo.StringValue)
                                        {
                                            bProfileExists = true;
                                            break;
                                        }
                                    }
                                    catch (Exception ext)
                                    {
                                        string error = string.Format(ConstantsDll.TWELVE, ext);
                                        LogDll.WriteErrorLog(" " + error + " in VC.DPAC01");
                                    }

                                }
                            }
                            else
                            {
                                if (AuthCombo.SelectedIndex == -1)
                                {
                                    var alert = new NSAlert()
                                    {
                                        AlertStyle = NSAlertStyle.Warning,
                                        InformativeText = ConstantsDll.TENFIFTEEN,
                                        MessageText = ConstantsDll.TENSIXTEEN,
                                        Icon = NSImage.ImageNamed(NSImageName.InfoTemplate)
                                    };
                                    alert.RunModal();
                                    try
                                    {
                                        AuthCombo.SelectItem(0);
                                    }
                                    catch (Exception ext)
                                    {
                                        string error = string.Format(ConstantsDll.TWELVE, ext);
                                        LogDll.WriteErrorLog(" " + error + " in VC.DPAC03");
                                    }
                                    return;
                                }
                                else
                                {
                                    strGDProfile = AuthCombo.GetItemObject(AuthCombo.SelectedIndex).ToString();
                                }
                            }
                        }
                        else
                        {
                            strGDProfile = AuthCombo.StringValue;
                            if (strGDProfile.Length <= 0)
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    InformativeText = "Please enter google drive profile email id.",
                                    MessageText = "Enter profile",
                                    Icon = NSImage.ImageNamed(NSImageName.InfoTemplate)
                                };
                                alert.RunModal();
                                AuthCombo.StringValue = "Enter google drive profile email id";
                                return;
                            }
                            bManualProfileEntry = true;
                        }

                        string docPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                        string tokPath = docPath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.TokFile;

                        if (Directory.Exists(tokPath))
                        {
                            var files = Directory.EnumerateFiles(tokPath, "*.*", SearchOption.TopDirectoryOnly);
                            if (strGDProfile.Length > 0) // the profile's saved token, picked or typed
                            {
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        FileInfo fi = new FileInfo(file);
                                        string fileName = fi.Name;
                                        int pos = fileName.IndexOf("___");
                                        if (pos != -1)
                                        {
                                            string strProfileName = fileName.Substring(0, pos);
                                            if (strProfileName == strGDProfile)
                                            {
                                                strProfileName = fileName.Remove(0, pos + 3);
                                                File.Move(file, tokPath + ConstantsDll.TEN + strProfileName);
                                                ConstantsDll.strSelectedGDProfile = strGDProfile;
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ext)
                                    {
                                        string error = string.Format(ConstantsDll.TWELVE, ext);
                                        LogDll.WriteErrorLog(" " + error + " in VC.DPAC04");
                                    }
                                }
                            }
                        }
                        BeginInvokeOnMainThread(() => {
                            DisableAuthButton();
                        });
                        try
                        {
                            if (GoogleDriveAPIV3Dll.GetAuth() == true)
                            {
                                bGoogleDriveAuth = true;
                                DestPopupAuth.Enabled = false;
                                if (bManualProfileEntry == true)
                                {
                                    NSString outputString = new NSString(strGDProfile);
                                    AuthCombo.Add(outputString);
                                    AuthCombo.StringValue = "";
                                }
                                else
                                {
                                    if (bProfileExists == false)
                                    {
                                        try
                                        {
                                            NSString outputString = new NSString(strGDProfile);
                                            AuthCombo.Add(outputString);
                                            AuthCombo.StringValue = "";
                                        }
                                        catch (Exception ext1)
                                        {
                                            string error = string.Format(ConstantsDll.TWELVE, ext1);
                                            LogDll.WriteErrorLog(" " + error + " in VC.DPAC02");
                                        }
                                    }
                                }
                                var files1 = Directory.EnumerateFiles(tokPath, "*.*", SearchOption.TopDirectoryOnly);
                                foreach (string file in files1)
                                {
                                    if (file.IndexOf("___") == -1)
                                    {
                                        FileInfo fi = new FileInfo(file);
                                        string newSelectedGDProfile = tokPath + ConstantsDll.TEN + strGDProfile + "___" + fi.Name;
                                        File.Move(file, newSelectedGDProfile);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    InformativeText = ConstantsDll.TENFOURTEEN,
                                    MessageText = ConstantsDll.SEVENNINE,
                                    Icon = NSImage.ImageNamed(NSImageName.InfoTemplate)
                                };
                                alert.RunModal();
                                BeginInvokeOnMainThread(() => {
                                    EnableAuthButton();
                                });
                            }
                        }
                        catch (Exception ext2)
                        {
                            string error = string.Format(ConstantsDll.TWELVE, ext2);
                            LogDll.WriteErrorLog(" " + error + " in VC.DPAC05");
                            BeginInvokeOnMainThread(() => {
                                EnableAuthButton();
                            });
                        }

                    }
                    catch (Exception ex)
                    {
                        string error = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + error + " in VC.DPAC06");
                    }
                }
            }
            BringWindowFront();
        }

        [Action("DestThrdPartyButtonClick:")]
        private void DestThrdPartyButtonClick(NSObject sender)
        {
            if (Tab2Combo.SelectedItem.Title == ConstantsDll.MG)
            {
                Process.Start(ConstantsDll.GMAIL_HELP_LINK);
            }
            if (Tab2Combo.SelectedItem.Title == "Zoho Mail")
            {
                Process.Start(ConstantsDll.ZOHO_HELP_LINK);
            }

        }

        [Action("DateTypeClick:")]
        private void DateTypeClick(NSObject sender)
        {
            if ((sender as NSButton).Tag == 1)
            {
                ConstantsDll.iDateType = 1;
            }
            else
            {
                ConstantsDll.iDateType = 2;
            }
        }

        [Action("EDateClick:")]
        private void EDateClick(NSObject sender)
        {
            if (EMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN) 
            {
                int iEYear = int.Parse(EYear.SelectedItem.Title);
                if (iEYear % 4 == 0 && iEYear % ConstantsDll.ONHUDL != 0 || iEYear % 400 == 0)
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        EDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                }
                else
                {
                    if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        EDate.SelectItem(27);
                    }
                }
            }
            if (EMonth.SelectedItem.Title == "Apr")
            {
                if (int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
            if (EMonth.SelectedItem.Title == "Jun")
            {
                if (int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
            if (EMonth.SelectedItem.Title == "Sep")
            {
                if (int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
            if (EMonth.SelectedItem.Title == "Nov")
            {
                if (int.Parse(EDate.SelectedItem.Title) > 30)
                {
                    EDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
        }

        [Action("EmailBackupReportsClick:")]
        private void EmailBackupReportsClick(NSObject sender)
        {
            SelectEmailBkSource.Bordered = true;
            StartEmailBk.Bordered = true;
            FilterOptions.Bordered = true;
            EmailBkReports.Bordered = false;
            EmailBkReports.Cell.BackgroundColor = NSColor.FromCalibratedRgb(5, 122, 236);
            Tab2LeftPane.Hidden = true;
            Tab1LeftPane.Hidden = false;
            NSTabViewItem tab = TabView.Item(3);
            TabView.Select(tab);
        }

        #endregion
    }
}

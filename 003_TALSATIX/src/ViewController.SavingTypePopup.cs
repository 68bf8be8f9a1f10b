/*
 * Reconfigures the export screen each time the user picks an output type in the Tab2Combo popup.
 * The single action handler first guards the selection. A tag-9999 header item is reverted to the
 * last valid index; any other pick has its index and represented object stored in
 * _lastValidSavingTypeIndex and _lastValidSavingTypeIndex1. It then resets the affected controls
 * to a default visibility, title and placeholder state, and compares the selected item's Title
 * against ConstantsDll constants in several independent chains, each of which shows, hides or
 * retitles the controls for that type. Along the way it clears and may set the shared
 * ConstantsDll.bBatModeIMAPFlagDest flag, chooses a destination path for strDestFilePathTab3 and
 * DestPathField, and sends any exception to LogDll instead of letting it escape.
 */
using System;
using System.Net.Http;
using AppKit;
using CoreGraphics;
using Foundation;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using MailBee.ImapMail;

using MailBee.Mime;
using NReco.Csv;
using Google.Apis.Gmail.v1;
using System.Security.Cryptography.X509Certificates;


using System.Dynamic;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Action Handlers

        /// <summary>
        /// Runs on every pick in the saving-type popup. Every later step reads
        /// Tab2Combo.SelectedItem.Title and relies on the state left by the reset block, so the
        /// reset must run before the type chains. Without it, controls shown for a previously
        /// chosen type would stay visible after switching to a type that does not use them.
        /// </summary>
        [Action("PopupExportTypeClick:")]
        private void PopupExportTypeClick(NSObject sender)
        {
            // This first try only records or restores the selection. Any exception it raises is
            // swallowed by the empty catch, so the layout reset below still runs.
            try
            {
                if (Tab2Combo != null && Tab2Combo.SelectedItem != null)
                {
                    // Tag 9999 marks a header row in the popup rather than a real saving type.
                    // Picking it moves the selection back to the index recorded on the last valid
                    // pick and returns before any layout change, so the screen keeps matching the
                    // earlier type. Example: with index 3 recorded, clicking the header at index 5
                    // reselects index 3 and leaves every control as it was.
                    if (Tab2Combo.SelectedItem.Tag == 9999)//custom header
                    {
                        Tab2Combo.SelectItem(_lastValidSavingTypeIndex);
                        return;
                    }
                    else
                    {
                        // The index is stored first and the represented object's string second. If
                        // RepresentedObject were null, ToString would throw after the index was
                        // already saved, and the empty catch would absorb the exception.
                        _lastValidSavingTypeIndex = (int)Tab2Combo.IndexOfSelectedItem;
                        _lastValidSavingTypeIndex1 = Tab2Combo.SelectedItem.RepresentedObject.ToString();
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Placeholders are cleared up front because only the NINETEEN and TWENTY types set
                // them again at the end. Every other type therefore shows empty placeholders, even
                // right after one of those two was selected.
                Tab2Box4EmailEdit.PlaceholderString = "";
                Tab4DomainEdit.PlaceholderString = "";
                Tab2Box4ServerEdit.PlaceholderString = "";

                // The defaults describe a plain file destination: the destination path row is
                // visible, and credential, authentication and filter extras are hidden.
                Tab2DefaultFolder.Hidden = false;
                Tab2Box2.Hidden = false;
                Tab2Combo2.Hidden = false;
                // Tab2Combo21 is the alternative to Tab2Combo2 inside Tab2Box2. Only the
                // TENTWOFOUR and ONEONEONE branches swap the two.
                Tab2Combo21.Hidden = true;
                Tab2Combo2Label.Hidden = false;

                Tab2Box3.Hidden = true;
                Tab2Box3EmailText.Hidden = true;
                Tab2Box3PassText.Hidden = true;
                Tab2Box3PassEdit.Hidden = true;
                Tab2Box3EmailEdit.Hidden = true;
                Tab2Box3HostText.Hidden = true;

                Tab2Box3HostEdit.Hidden = true;
                Tab2Box3PortText.Hidden = true;
                Tab2Box3PortEdit.Hidden = true;
                Tab2Box3HostHelp.Hidden = true;

                // The destination path row starts visible. Branches that ask for credentials or
                // show DestPopupAuth hide it again below.
                Tab2Box1DestPathText.Hidden = false;
                Tab2Box1DestPathEdit.Hidden = false;
                Tab2Box1DestPathHelp.Hidden = false;
                Tab2Box1DestPathBrowseBT.Hidden = false;

                DestPopupAuth.Hidden = true;//for drop & gdrive
                AuthCombo.Hidden = true;
                AuthHelp.Hidden = true;
                AuthText.Hidden = true;
                AuthReset.Hidden = true;

                // Tab2DefaultFolder is shown a few lines above and hidden again here, so its
                // effective default is hidden. The MI, account and FOS/NINETEEN/TWENTY branches
                // make it visible again.
                Tab2DefaultFolder.Hidden = true;
                Tab2AdminRadio.Hidden = true;
                Tab2AMailBox.Hidden = true;
                Tab2PMailBox.Hidden = true;

                Tab2Box4.Hidden = true;
                Tab2Box4EmailText.Hidden = true;
                Tab2Box4EmailEdit.Hidden = true;//for lotus notes and exchange
                Tab4DomainText.Hidden = true;
                Tab4DomainEdit.Hidden = true;
                Tab2Box4PassText.Hidden = true;
                Tab2Box4PassEdit.Hidden = true;
                Tab2Box4ServerText.Hidden = true;
                Tab2Box4ServerEdit.Hidden = true;

                Tab2Box4AdminCheck.Hidden = true;
                Tab2Box4ACheck.Hidden = true;//for exchange user impersonation checkbox
                Tab2Box4PCheck.Hidden = true;

                // The language popup and checkbox stay hidden unless an account branch below shows
                // them.
                ChangeLangPopup.Hidden = true;
                ChangeLangCheck.Hidden = true;

                // Attachment options default to hidden, while the Tab3Check2 group and EmptyFolder
                // default to visible. The TENTWOFOUR and ONEONEONE branches invert both sets, and
                // TENTWOFIVE hides the second set.
                Tab3AttCheck.Hidden = true;
                Tab3AttExtCheck.Hidden = true;
                Tab3AttDocCheck.Hidden = true;
                Tab3AttXlsCheck.Hidden = true;
                Tab3AttPdfCheck.Hidden = true;
                Tab3AttUserDefinedExtCheck.Hidden = true;
                Tab3AttUserDefinedExtCheckEdit.Hidden = true;
                Tab3AttSaveCheck.Hidden = true;
                Tab3AttSizeCheck.Hidden = true;
                Tab3AttSizeEdit.Hidden = true;
                Tab3AttSizeLabel.Hidden = true;
                Tab3AttExtHelp.Hidden = true;
                Tab3Check2.Hidden = false;
                Tab3Check21.Hidden = false;
                Tab3Check22.Hidden = false;
                EmptyFolder.Hidden = false;

                // The shared batch flag is cleared on every pick. It ends up true only when the MI
                // branch sets it again under its own conditions, so switching away from MI always
                // leaves it false.
                Tab2BatchModeCheck.Hidden = true;
                Tab2BatchModeCheckLabel.Hidden = true;
                ConstantsDll.bBatModeIMAPFlagDest = false;

                Tab2PdfCheck1.Hidden = true;
                Tab2PdfCheck2Label.Hidden = true;
                Tab2PdfCheck2.Hidden = true;
                Tab2PdfCheck3Label.Hidden = true;

                Tab3ExtractEmailCheck.Hidden = true;
                Tab3ExtractEmailCheck1.Hidden = true;

                DestThrdPartyButton.Hidden = true;

                // The Tab3 address, subject, body and size filters default to visible. Only the
                // TENTWOFIVE branch hides them.
                Tab3Check1FromText.Hidden = false;
                Tab3Check1FromHelp.Hidden = false;
                Tab3Check1ToText.Hidden = false;
                Tab3Check1ToHelp.Hidden = false;
                Tab3Check1CcText.Hidden = false;
                Tab3Check1CcHelp.Hidden = false;
                Tab3Check1BccText.Hidden = false;
                Tab3Check1BccHelp.Hidden = false;
                Tab3Check1SubText.Hidden = false;
                Tab3Check1SubHelp.Hidden = false;
                Tab3Check1BodyText.Hidden = false;
                Tab3Check1BodyHelp.Hidden = false;
                Tab3Check1SizeText.Hidden = false;
                Tab3Check1SizePopup.Hidden = false;
                Tab3Check1SizeLabel.Hidden = false;
                Tab3Check1SizeCheck.Hidden = false;
                Tab3Check1SizeHelp.Hidden = false;

                // The OAuth controls default to hidden. Only the MG and SG blocks near the end
                // show them.
                GmailOAuthImageButton.Hidden = true;
                GmailOAuthCheck.Hidden = true;
                GmailOAuthText.Hidden = true;


                // These are the default column names. The TENTWOFOUR, TENTWOFIVE and ONEONEONE
                // branches call ChangeColumnName again with THREETWO and their own second
                // constant, which overrides this call.
                ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);

                // Default backup wording for the buttons and the Tab3Check1 option. The delete and
                // extract branches retitle them.
                StartEmailBk.Title = "Start Email Backup";
                EmailBkReports.Title = "Email Backup Reports";
                Tab3Check1.Title = "Use advance settings for selective backup";

                // Start button titles are rewritten only while Tab2StartBackup is enabled. A
                // disabled button keeps whatever title it already had, which may be the title set
                // for a different type.
                if (Tab2StartBackup.Enabled)
                {
                    Tab2StartBackup.Title = "Start Backup";

                    Tab3StartBackup.Title = "Start Backup";
                }

                // The first chain chooses the kind of destination. A null SelectedItem throws here
                // and ends the method in the outer catch, which logs the error; controls already
                // reset keep their default state. Titles are compared with ordinary string
                // equality, which is case-sensitive, so a title that differs only in case matches
                // no branch.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.SP || Tab2Combo.SelectedItem.Title == ConstantsDll.MLO)
                {
                    // These titles only hide Tab2Box2 and otherwise keep the file-destination
                    // defaults. BT additionally gets its folder looked up in the path chain below.
                    Tab2Box2.Hidden = true;
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.SC || Tab2Combo.SelectedItem.Title == ConstantsDll.BM)
                {
                    Tab2Box2.Hidden = true;
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.BT)
                {
                    Tab2Box2.Hidden = true;
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI)
                {
                    // MI shows the full Tab2Box3 form, including host and port. The account branch
                    // that follows shows neither host nor port.
                    ChangeLangPopup.Hidden = false;
                    ChangeLangCheck.Hidden = false;

                    // State 0 is the off state of Tab2DefaultFolder. The language controls are
                    // therefore shown but disabled until that checkbox is on. The state is read
                    // once, at the moment of the pick, and is not tracked afterwards.
                    if (Tab2DefaultFolder.State == 0)
                    {
                        ChangeLangPopup.Enabled = false;
                        ChangeLangCheck.Enabled = false;
                    }
                    else
                    {
                        ChangeLangPopup.Enabled = true;
                        ChangeLangCheck.Enabled = true;
                    }

                    Tab2Box2.Hidden = true;
                    Tab2Combo2.Hidden = true;
                    Tab2Combo2Label.Hidden = true;

                    // Tab2Box3 with all its fields replaces the destination path row for this
                    // type.
                    Tab2Box3.Hidden = false;
                    Tab2Box3EmailText.Hidden = false;
                    Tab2Box3PassText.Hidden = false;
                    Tab2Box3PassEdit.Hidden = false;
                    Tab2Box3EmailEdit.Hidden = false;
                    Tab2Box3HostText.Hidden = false;

                    Tab2Box3HostEdit.Hidden = false;
                    Tab2Box3PortText.Hidden = false;
                    Tab2Box3PortEdit.Hidden = false;
                    Tab2Box3HostHelp.Hidden = false;

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathHelp.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    DestPopupAuth.Hidden = true;//for drop & gdrive

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    // The email label is set to plain "Email" here, whereas the next branch
                    // prefixes it with the item's title.
                    Tab2Box3EmailText.StringValue = "Email";

                    Tab2DefaultFolder.Hidden = false;

                    // Batch mode is offered only when ConstantsDll.bBatchModeFlag is true and
                    // strProdTypeG is not "2". In that case the shared bBatModeIMAPFlagDest flag
                    // is also turned on.
                    if (ConstantsDll.bBatchModeFlag == true && ConstantsDll.strProdTypeG != "2")
                    {
                        Tab2BatchModeCheck.Hidden = false;
                        Tab2BatchModeCheckLabel.Hidden = false;
                        ConstantsDll.bBatModeIMAPFlagDest = true;
                    }
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.MG || Tab2Combo.SelectedItem.Title == ConstantsDll.SG || Tab2Combo.SelectedItem.Title == ConstantsDll.AY
                    || Tab2Combo.SelectedItem.Title == ConstantsDll.ER || Tab2Combo.SelectedItem.Title == ConstantsDll.UO || Tab2Combo.SelectedItem.Title == ConstantsDll.MH || Tab2Combo.SelectedItem.Title == "Zoho Mail")
                {
                    // This branch uses the same language-control logic as MI. Tab2Box3 shows only
                    // the email field and, for most of these titles, the password field; host and
                    // port stay hidden.
                    ChangeLangPopup.Hidden = false;
                    ChangeLangCheck.Hidden = false;

                    if (Tab2DefaultFolder.State == 0)
                    {
                        ChangeLangPopup.Enabled = false;
                        ChangeLangCheck.Enabled = false;
                    }
                    else
                    {
                        ChangeLangPopup.Enabled = true;
                        ChangeLangCheck.Enabled = true;
                    }

                    Tab2Box2.Hidden = true;
                    Tab2Combo2.Hidden = true;
                    Tab2Combo2Label.Hidden = true;

                    Tab2Box3.Hidden = false;
                    Tab2Box3EmailText.Hidden = false;

                    // For UO and MH the password field and its label stay hidden from the reset,
                    // so only the email field is shown.
                    if (Tab2Combo.SelectedItem.Title != ConstantsDll.UO && Tab2Combo.SelectedItem.Title != ConstantsDll.MH)
                    {
                        Tab2Box3PassEdit.Hidden = false;
                        Tab2Box3PassText.Hidden = false;
                    }

                    // The label is built from the item title. For example, a title of "Work" gives
                    // the label "Work Email".
                    Tab2Box3EmailText.StringValue = Tab2Combo.SelectedItem.Title + " Email";
                    Tab2Box3EmailEdit.Hidden = false;

                    Tab2Box3HostText.Hidden = true;
                    Tab2Box3HostEdit.Hidden = true;
                    Tab2Box3PortText.Hidden = true;
                    Tab2Box3PortEdit.Hidden = true;
                    Tab2Box3HostHelp.Hidden = true;

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathHelp.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    DestPopupAuth.Hidden = true;//for drop & gdrive

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    Tab2DefaultFolder.Hidden = false;

                    // The batch controls appear under the same condition as in MI. This branch
                    // does not set bBatModeIMAPFlagDest, so the flag stays false from the reset.
                    if (ConstantsDll.bBatchModeFlag == true && ConstantsDll.strProdTypeG != "2")
                    {
                        Tab2BatchModeCheck.Hidden = false;
                        Tab2BatchModeCheckLabel.Hidden = false;
                    }
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.FOS || Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                {
                    // FOS, NINETEEN and TWENTY use Tab2Box4 instead of Tab2Box3. The Tab2Box3
                    // label text assigned below stays hidden along with the rest of that box.
                    ChangeLangPopup.Hidden = false;
                    ChangeLangCheck.Hidden = false;

                    if (Tab2DefaultFolder.State == (int)0)
                    {
                        ChangeLangPopup.Enabled = false;
                        ChangeLangCheck.Enabled = false;
                    }
                    else
                    {
                        ChangeLangPopup.Enabled = true;
                        ChangeLangCheck.Enabled = true;
                    }

                    Tab2Box2.Hidden = true;
                    Tab2Combo2.Hidden = true;
                    Tab2Combo2Label.Hidden = true;

                    Tab2Box3.Hidden = true;
                    Tab2Box3EmailText.Hidden = true;
                    Tab2Box3PassText.Hidden = true;
                    Tab2Box3EmailText.StringValue = Tab2Combo.SelectedItem.Title + " Email";
                    Tab2Box3PassEdit.Hidden = true;
                    Tab2Box3EmailEdit.Hidden = true;
                    Tab2Box3HostText.Hidden = true;
                    Tab2Box3HostEdit.Hidden = true;
                    Tab2Box3PortText.Hidden = true;
                    Tab2Box3PortEdit.Hidden = true;
                    Tab2Box3HostHelp.Hidden = true;

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathHelp.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    DestPopupAuth.Hidden = true;//for drop & gdrive

                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    Tab2AMailBox.Hidden = true;
                    Tab2PMailBox.Hidden = true;

                    // Tab2Box4 starts with only the email field. The NINETEEN and TWENTY checks
                    // add password, server and domain fields and the two mailbox checkboxes.
                    Tab2Box4.Hidden = false;
                    Tab2Box4EmailText.Hidden = false;
                    Tab2Box4EmailEdit.Hidden = false;

                    Tab2DefaultFolder.Hidden = false;

                    // These three ifs are separate rather than else-if. Because the titles differ,
                    // at most one of them applies, and they differ mainly in the email label text.
                    if (Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN)
                    {
                        Tab2Box4PassText.Hidden = false;
                        Tab2Box4PassEdit.Hidden = false;
                        Tab2Box4ServerText.Hidden = false;
                        Tab2Box4ServerEdit.Hidden = false;

                        Tab4DomainText.Hidden = false;
                        Tab4DomainEdit.Hidden = false;

                        Tab2Box4ACheck.Hidden = false;
                        Tab2Box4PCheck.Hidden = false;

                        Tab2Box4EmailText.StringValue = ConstantsDll.TENTWOONE;

                        Tab2DefaultFolder.Hidden = false;
                    }
                    if (Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                    {
                        Tab2Box4PassText.Hidden = false;
                        Tab2Box4PassEdit.Hidden = false;
                        Tab2Box4ServerText.Hidden = false;
                        Tab2Box4ServerEdit.Hidden = false;

                        Tab4DomainText.Hidden = false;
                        Tab4DomainEdit.Hidden = false;

                        Tab2Box4ACheck.Hidden = false;
                        Tab2Box4PCheck.Hidden = false;

                        Tab2Box4EmailText.StringValue = "Email Address";

                        Tab2DefaultFolder.Hidden = false;
                    }
                    if (Tab2Combo.SelectedItem.Title == ConstantsDll.FOS)
                    {
                        Tab2Box4EmailText.StringValue = ConstantsDll.FOS + " Email";
                    }
                }
                //Dropbox and Google Drive authentication
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENEIGHTEEN)//DropBox
                {
                    // DestPopupAuth is shown for this type. It is disabled while bDropBoxAuth is
                    // true and enabled otherwise. The flag is read at pick time only, so a later
                    // change to it does not update the button until the next pick.
                    DestPopupAuth.Hidden = false;

                    if (bDropBoxAuth == true)
                    {
                        DestPopupAuth.Enabled = false;
                    }
                    else
                    {
                        DestPopupAuth.Enabled = true;
                    }

                    Tab2Box2.Hidden = true;
                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathHelp.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    // The button title is TENTWENTY and the item's title constant joined by a
                    // single space. The TENSEVENTEEN branch builds its title the same way.
                    DestPopupAuth.Title = ConstantsDll.TENTWENTY + " " + ConstantsDll.TENEIGHTEEN;
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENSEVENTEEN)//GDrive
                {
                    // This mirrors the previous branch but uses bGoogleDriveAuth. It also shows
                    // AuthCombo with its help, label and reset controls, which no other branch
                    // shows.
                    Tab2Box2.Hidden = true;
                    DestPopupAuth.Hidden = false;

                    if (bGoogleDriveAuth == true)
                    {
                        DestPopupAuth.Enabled = false;
                    }
                    else
                    {
                        DestPopupAuth.Enabled = true;
                    }
                    Tab2Box1DestPathText.Hidden = true;
                    Tab2Box1DestPathEdit.Hidden = true;
                    Tab2Box1DestPathHelp.Hidden = true;
                    Tab2Box1DestPathBrowseBT.Hidden = true;

                    DestPopupAuth.Title = ConstantsDll.TENTWENTY + " " + ConstantsDll.TENSEVENTEEN;

                    AuthCombo.Hidden = false;
                    AuthHelp.Hidden = false;
                    AuthText.Hidden = false;
                    AuthReset.Hidden = false;
                }
                else
                {
                    // Any title not matched above shows Tab2Box2, which is already its reset
                    // default.
                    Tab2Box2.Hidden = false;
                }

                // The second chain sets the destination path. Only the BT title looks up a folder;
                // every other title gets the Desktop.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.BT)
                {
                    try
                    {
                        // A result equal to ConstantsDll.TWOTHREE takes the else path, which
                        // clears the field and shows a warning. Any other result becomes the
                        // destination.
                        string strThunderbirdFolder = Constants.class1Obj.FindThunderbirdPath();
                        if (strThunderbirdFolder != ConstantsDll.TWOTHREE)
                        {
                            // Both strDestFilePathTab3 and the visible DestPathField receive the
                            // found path, and the help text is hidden.
                            strDestFilePathTab3 = strThunderbirdFolder;
                            DestPathField.StringValue = strThunderbirdFolder;
                            Tab2Box1DestPathHelp.Hidden = true;
                        }
                        else
                        {
                            // Only the visible field is cleared here; strDestFilePathTab3 keeps
                            // its previous value. RunModal blocks until the user dismisses the
                            // warning, so the rest of the layout waits until then.
                            DestPathField.StringValue = "";
                            Tab2Box1DestPathHelp.Hidden = false;

                            NSAlert alert = new NSAlert
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Computer),
                                MessageText = ConstantsDll.TAB3_TB_HELP_TEXT
                            };
                            alert.RunModal();
                        }
                    }
                    catch (Exception ex)
                    {

                        // If the lookup throws, the exception is formatted with
                        // ConstantsDll.TWELVE and logged. The Desktop is then used, just as for
                        // non-BT titles.
                        string strExecptionResult3 = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + strExecptionResult3 + " in VC.FindFileInInputList func");

                        strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        DestPathField.StringValue = strDestFilePathTab3;
                    }
                }
                else
                {
                    Tab2Box1DestPathHelp.Hidden = true;
                    // The Desktop becomes the destination for every non-BT type on each pick. This
                    // overwrites any earlier path, including one the user typed in.
                    strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    DestPathField.StringValue = strDestFilePathTab3;
                }

                //selective delete attachment with alternate destination path
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR)
                {
                    // The third chain selects the operation mode. TENTWOFOUR turns the screen into
                    // attachment deletion: the attachment filters and the save-before-delete
                    // option appear, the Tab3Check2 group and EmptyFolder are hidden, and
                    // Tab2Combo21 replaces Tab2Combo2.
                    Tab3AttCheck.Hidden = false;
                    Tab3AttCheck.Title = "Use selective delete settings for deleting attachments";
                    Tab3AttExtCheck.Hidden = false;
                    Tab3AttDocCheck.Hidden = false;
                    Tab3AttXlsCheck.Hidden = false;
                    Tab3AttPdfCheck.Hidden = false;
                    Tab3AttUserDefinedExtCheck.Hidden = false;
                    Tab3AttUserDefinedExtCheckEdit.Hidden = false;
                    Tab3AttSaveCheck.Hidden = false;
                    Tab3AttSaveCheck.Title = "Save attachment before deleting";
                    Tab3AttSizeCheck.Hidden = false;
                    Tab3AttSizeEdit.Hidden = false;
                    Tab3AttSizeLabel.Hidden = false;
                    Tab3AttExtHelp.Hidden = false;
                    Tab3Check2.Hidden = true;
                    Tab3Check21.Hidden = true;
                    Tab3Check22.Hidden = true;
                    EmptyFolder.Hidden = true;
                    // Tab2Box2 is forced visible here, regardless of what the first chain decided
                    // for it.
                    Tab2Box2.Hidden = false;
                    Tab2Combo2.Hidden = true;
                    Tab2Combo21.Hidden = false;
                    Tab2DefaultFolder.Hidden = true;
                    Tab3Check1.Title = "Use advance settings for selective email attachments deletion";

                    if (Tab2StartBackup.Enabled)
                    {
                        Tab2StartBackup.Title = "Delete";

                        Tab3StartBackup.Title = "Delete";

                        StartEmailBk.Title = "Start Email Deletion";
                        EmailBkReports.Title = "Deletion Reports";
                    }
                    // The columns are renamed with THREETWO and THREETHREE, replacing the defaults
                    // set after the reset.
                    ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFIVE)
                {
                    // TENTWOFIVE hides all message filters and shows the two extract checkboxes.
                    // Tab2Box2 and Tab2DefaultFolder are forced hidden, whatever the first chain
                    // set.
                    Tab3Check1FromText.Hidden = true;
                    Tab3Check1FromHelp.Hidden = true;
                    Tab3Check1ToText.Hidden = true;
                    Tab3Check1ToHelp.Hidden = true;
                    Tab3Check1CcText.Hidden = true;
                    Tab3Check1CcHelp.Hidden = true;
                    Tab3Check1BccText.Hidden = true;
                    Tab3Check1BccHelp.Hidden = true;
                    Tab3Check1SubText.Hidden = true;
                    Tab3Check1SubHelp.Hidden = true;
                    Tab3Check1BodyText.Hidden = true;
                    Tab3Check1BodyHelp.Hidden = true;
                    Tab3Check1SizeText.Hidden = true;
                    Tab3Check1SizePopup.Hidden = true;
                    Tab3Check1SizeLabel.Hidden = true;
                    Tab3Check1SizeHelp.Hidden = true;
                    Tab3Check1SizeCheck.Hidden = true;
                    Tab3Check1.Title = "Use advance settings for selective email address extraction";

                    if (Tab2StartBackup.Enabled)
                    {
                        Tab2StartBackup.Title = "Start Extraction";

                        Tab3StartBackup.Title = "Start Extraction";

                        StartEmailBk.Title = "Start Extraction";
                        EmailBkReports.Title = "Extraction Reports";
                    }
                    Tab3ExtractEmailCheck.Hidden = false;
                    Tab3ExtractEmailCheck1.Hidden = false;
                    Tab3Check2.Hidden = true;
                    Tab3Check21.Hidden = true;
                    Tab3Check22.Hidden = true;
                    EmptyFolder.Hidden = true;

                    Tab2Box2.Hidden = true;
                    Tab2DefaultFolder.Hidden = true;
                    ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.ONEONEONE)
                {
                    // ONEONEONE matches TENTWOFOUR except that it leaves Tab3AttSaveCheck hidden
                    // and uses extraction wording in its titles.
                    Tab3AttCheck.Hidden = false;
                    Tab3AttCheck.Title = "Use selective extraction settings for extraction of attachments";
                    Tab3AttExtCheck.Hidden = false;
                    Tab3AttDocCheck.Hidden = false;
                    Tab3AttXlsCheck.Hidden = false;
                    Tab3AttPdfCheck.Hidden = false;
                    Tab3AttUserDefinedExtCheck.Hidden = false;
                    Tab3AttUserDefinedExtCheckEdit.Hidden = false;

                    Tab3AttSizeCheck.Hidden = false;
                    Tab3AttSizeEdit.Hidden = false;
                    Tab3AttSizeLabel.Hidden = false;
                    Tab3AttExtHelp.Hidden = false;
                    Tab3Check2.Hidden = true;
                    Tab3Check21.Hidden = true;
                    Tab3Check22.Hidden = true;
                    EmptyFolder.Hidden = true;

                    Tab2Combo2.Hidden = true;
                    Tab2Combo21.Hidden = false;
                    Tab2Box2.Hidden = false;
                    Tab2DefaultFolder.Hidden = true;
                    Tab3Check1.Title = "Use advance settings for selective email attachments extraction";

                    if (Tab2StartBackup.Enabled)
                    {
                        Tab2StartBackup.Title = "Start Extraction";

                        Tab3StartBackup.Title = "Start Extraction";

                        StartEmailBk.Title = "Start Extraction";
                        EmailBkReports.Title = "Extraction Reports";
                    }

                    // The columns are renamed with THREETWO and ONEONEFOUR for this mode.
                    ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
                }

                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOTWO)
                {
                    // TENTWOTWO shows all four PDF controls, while TENTWOTHREE shows only
                    // Tab2PdfCheck2 and its label. Being in the same else-if chain, neither can
                    // combine with the delete or extract modes.
                    Tab2PdfCheck1.Hidden = false;
                    Tab2PdfCheck2Label.Hidden = false;
                    Tab2PdfCheck2.Hidden = false;
                    Tab2PdfCheck3Label.Hidden = false;
                }
                else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOTHREE)
                {
                    Tab2PdfCheck2.Hidden = false;
                    Tab2PdfCheck3Label.Hidden = false;
                }

                // These last independent checks add extras for individual titles after the chains
                // have run. MG and SG show the third-party notice and the OAuth controls.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.MG)
                {
                    DestThrdPartyButton.Hidden = false;
                    DestThrdPartyButton.Title = "[ You need to create third party app password to backup emails to Gmail ]";

                    // The notice is coloured blue by wrapping the cell title in an attributed
                    // string. NSRange(0, Length) spans the whole title, so a 40-character title
                    // gets start 0 and length 40. Title must be set first, because the attributed
                    // string is built from Cell.Title.
                    NSColor nsColor = NSColor.Blue;
                    NSMutableAttributedString attString = new NSMutableAttributedString(DestThrdPartyButton.Cell.Title);
                    NSRange range = new NSRange(0, DestThrdPartyButton.Cell.Title.Length);
                    attString.AddAttribute(NSStringAttributeKey.ForegroundColor, nsColor, range);
                    DestThrdPartyButton.Cell.AttributedTitle = attString;

                    GmailOAuthImageButton.Hidden = false;
                    GmailOAuthCheck.Hidden = false;
                    GmailOAuthText.Hidden = false;

                    // GmailOAuthClick is called directly with this controller as the sender, after
                    // the OAuth controls have been made visible. It therefore runs with whatever
                    // state the OAuth checkbox already has.
                    GmailOAuthClick(this);
                }
                // This block is identical to the MG block apart from the notice text.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.SG)
                {
                    DestThrdPartyButton.Hidden = false;
                    DestThrdPartyButton.Title = "[ You need to create third party app password to backup emails to G Suite ]";

                    NSColor nsColor = NSColor.Blue;
                    NSMutableAttributedString attString = new NSMutableAttributedString(DestThrdPartyButton.Cell.Title);
                    NSRange range = new NSRange(0, DestThrdPartyButton.Cell.Title.Length);
                    attString.AddAttribute(NSStringAttributeKey.ForegroundColor, nsColor, range);
                    DestThrdPartyButton.Cell.AttributedTitle = attString;

                    GmailOAuthImageButton.Hidden = false;
                    GmailOAuthCheck.Hidden = false;
                    GmailOAuthText.Hidden = false;

                    GmailOAuthClick(this);
                }
                // The item matched by a string literal gets the notice but no OAuth controls and
                // no handler call.
                if (Tab2Combo.SelectedItem.Title == "Zoho Mail")
                {
                    DestThrdPartyButton.Hidden = false;
                    DestThrdPartyButton.Title = "[ You need to create third party app password to backup emails to Zoho ]";

                    NSColor nsColor = NSColor.Blue;
                    NSMutableAttributedString attString = new NSMutableAttributedString(DestThrdPartyButton.Cell.Title);
                    NSRange range = new NSRange(0, DestThrdPartyButton.Cell.Title.Length);
                    attString.AddAttribute(NSStringAttributeKey.ForegroundColor, nsColor, range);
                    DestThrdPartyButton.Cell.AttributedTitle = attString;
                }
                // Placeholder hints for the server-based types. They are set after the reset
                // cleared them, so they appear only while NINETEEN or TWENTY is selected.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                {
                    Tab2Box4EmailEdit.PlaceholderString = "user or user@domain.com or DOMAIN\\user";
                    Tab2Box4ServerEdit.PlaceholderString = "https://mail.domain.com or /EWS/Exchange.asmx";
                    Tab4DomainEdit.PlaceholderString = "optional";
                }
            }
            catch (Exception ex)
            {
                // Any exception in the layout work ends up here and is only logged, tagged
                // PUETC.001. Controls changed before the failure keep their new state, so the
                // screen can be left partly reconfigured.
                string strExecptionResult5 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + strExecptionResult5 + " in PUETC.001 ");
            }
        }
        #endregion Action Handlers
    }
}

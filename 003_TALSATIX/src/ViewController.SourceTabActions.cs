/*
 * Keeps the source-selection tab's controls consistent with the chosen mail source and validates
 * its login form before a connection check starts. Three handlers for the start-date pickers (day,
 * month, year) share one rule: after any of them changes, the selected day is pulled back to the
 * last valid day for that month and year. Picking a source sets the shared selectedSource field,
 * and the help-link and login handlers later branch on it. Login checks its inputs in a fixed
 * order and stops at the first failure with an alert. Two navigation handlers swap the left panes
 * and the tab page, and a few small handlers open help targets or mirror checkbox state.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Aspose.Email;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Called when [selected item].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Called when [selected item]</title>
        /// <description>Called when [selected item]</description>
        /// <created>05-18-2016</created>
        partial void SDateClick(NSObject sender)
        {
            // For the month matching TENNINETEEN, the last allowed day depends on whether the year
            // is a leap year. The other months checked below have a fixed limit. Unlike
            // SYearClick, this handler has no try block, so a title that int.Parse rejects is not
            // caught here.
            if (SMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN)
            {
                // The year comes from the year popup's title text, not its index, so that title
                // must parse as an integer.
                int year = int.Parse(SYear.SelectedItem.Title);
                // Gregorian leap-year test. For example, 2000 passes through the % 400 clause even
                // though it is also a century, and 2023 fails both clauses, so the non-leap branch
                // runs.
                if ((year % 4 == 0 && year % ConstantsDll.ONHUDL != 0) || (year % 400 == 0))
                {
                    // In a leap year, a day above TWNIDL is moved to the popup item at index
                    // TWEIDL.
                    if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        SDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                }
                else
                {
                    // In a non-leap year the limit is one lower, and the fallback is the item at
                    // literal index 27.
                    if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        SDate.SelectItem(27);
                    }
                }
            }

            // April, June, September and November have 30 days. If the user picks day 31 in one of
            // them, the selection moves to the item at index TWNIDL.
            if (SMonth.SelectedItem.Title == "Apr")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Jun")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Sep")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Nov")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
        }
        /// <summary>
        /// Selects the email back up click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Selects the email back up click</title>
        /// <description>Selects the email back up click</description>
        /// <created>05-18-2016</created>
        partial void SelectEmailBackUpClick(NSObject sender)
        {
            // Marks this navigation button as active: it is unbordered and filled with a highlight
            // colour, while the other three buttons are bordered. StartEmailBackupClick does the
            // mirror image.
            SelectEmailBkSource.Bordered = false;
            StartEmailBk.Bordered = true;
            FilterOptions.Bordered = true;
            EmailBkReports.Bordered = true;
            SelectEmailBkSource.Cell.BackgroundColor = NSColor.FromCalibratedRgb(5, 122, 236);
            // Shows the second left pane and hides the first. Tab page 0 is then selected, so the
            // pane and the page always change together.
            Tab2LeftPane.Hidden = false;
            Tab1LeftPane.Hidden = true;
            NSTabViewItem n = this.TabView.Item(0);
            TabView.Select(n);
        }
        /// <summary>
        /// Called when [selected item].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Called when [selected item]</title>
        /// <description>Called when [selected item]</description>
        /// <created>05-18-2016</created>
        partial void SMonthClick(NSObject sender)
        {
            // Runs the same day-clamping checks as SDateClick, but when the month changes. For
            // example, with day 31 selected, switching the month to "Apr" moves the day back to
            // the 30-day limit.
            if (SMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN)
            {
                int year = int.Parse(SYear.SelectedItem.Title);
                if ((year % 4 == 0 && year % ConstantsDll.ONHUDL != 0) || (year % 400 == 0))
                {
                    if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    {
                        SDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                }
                else
                {
                    if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                    {
                        SDate.SelectItem(27);
                    }
                }
            }

            if (SMonth.SelectedItem.Title == "Apr")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Jun")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Sep")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }

            if (SMonth.SelectedItem.Title == "Nov")
            {
                if (int.Parse(SDate.SelectedItem.Title) > 30)
                {
                    SDate.SelectItem(ConstantsDll.TWNIDL);
                }
            }
        }
        /// <summary>
        /// Opens the admin-mode help target. Any failure is written to the error log instead of
        /// being shown to the user.
        /// </summary>
        partial void SourceAdminFlagHelpClick(NSObject sender)
        {
            try
            {
                Process.Start(ConstantsDll.ADMIN_HELP);
            }
            catch (Exception ex)
            {
                // Builds the log text from the TWELVE format string and the full exception text.
                // The trailing tag identifies which handler failed, a pattern that every handler
                // in this class repeats with its own tag.
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.SAFHC.001");
            }
        }
        /// <summary>
        /// Sources the list view click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Sources the list view click</title>
        /// <description>Sources the list view click</description>
        /// <created>05-18-2016</created>
        partial void SourceListViewClick(NSObject sender)
        {
            // Resets the source-dependent controls to a default layout first, so nothing left from
            // a previously selected source survives. It then lets Three decide whether the host
            // box is shown. The switch below applies per-source overrides, and the help links are
            // coloured only after their titles are final.
            try
            {
                Help1.Hidden = false;
                Tab1Help1.Hidden = false;
                Tab1BatchModeCheck.Hidden = false;
                Tab1BatchModeCheckLabel.Hidden = false;
                
                Tab1Email.PlaceholderString = "";
                // selectedSource is read from the clicked row only when bEnableHost is false.
                // Otherwise the previously stored source is kept and the layout below is rebuilt
                // for it.
                if (bEnableHost == false)
                {
                    // ClickedRow is the row under the mouse for this click. Any exception from
                    // reading it lands in the outer catch, which logs it and skips the rest of the
                    // layout.
                    int i_flags = (int)this.SourceList.ClickedRow;
                    selectedSource = this.SourceList.Data.ItemForRow(i_flags).Title;

                }

               
                // Clears the password help link's text. If Three supplies no second help string,
                // the link then stays empty rather than showing the previous source's text.
                Tab1Box1PassHelp.Title = "";
                Tab1Box1PassHelp.SizeToFit();
                Tab1Pass.Hidden = false;
                Tab1PassText.Hidden = false;
                Tab1EmailText.StringValue = "Email Address";
                SourceAdminFlag.Hidden = true;
                SourceAdminFlagText.Hidden = true;
                SourceAdminFlagHelp.Hidden = true;
                // For product types other than "2", the batch-mode checkbox is shown and the IMAP
                // batch flag is cleared. The flag is set to true again only in the IMAP-style
                // cases of the switch below.
                if (ConstantsDll.strProdTypeG != "2")
                {
                    Tab1BatchModeCheck.Hidden = false;
                    Tab1BatchModeCheckLabel.Hidden = false;
                    ConstantsDll.bBatModeIMAPFlag = false;
                }

                int iHideHostBox = 0;
                string sHelpPasswordStr = string.Empty;
                int iHostBox = 0;
                string sHelpPasswordStr2 = string.Empty;
                // Three fills the four ref outputs for the selected source. Only the value 1 in
                // either flag changes the host box; any other value leaves the box as it was.
                Constants.class1Obj.Three(selectedSource, ref iHideHostBox, ref iHostBox, ref sHelpPasswordStr, ref sHelpPasswordStr2);
                // Both flags are checked independently. If Three returned 1 for both, the box
                // would be hidden and then shown again, so the show wins.
                if (iHideHostBox == 1)
                {
                    HideHostBox();
                }
                if (iHostBox == 1)
                {
                    UnHideHostBox();
                }

                try
                {
                    // Each help string is applied only when it is non-empty. If Three leaves it
                    // null, Length throws, the empty catch ignores it, and the button keeps its
                    // earlier title.
                    if (sHelpPasswordStr.Length > 0)
                    {
                        Tab1Help1.Title = sHelpPasswordStr;
                        Tab1Help1.SizeToFit();
                       
                    }
                }
                catch
                {
                }
                try
                {
                    if (sHelpPasswordStr2.Length > 0)
                    {
                        Tab1Box1PassHelp.Title = sHelpPasswordStr2;
                        Tab1Box1PassHelp.SizeToFit();
                    }
                }
                catch
                {
                }

                // Called before the per-source switch, so any control that the switch also sets
                // ends with the switch's value.
                UpdateGmailSourceAuthenticationControls(true);

                // Per-source overrides on top of the defaults. Sources not listed keep the default
                // layout and whatever Three chose for the host box.
                switch (selectedSource)
                {
                    case "Exchange Server":

                        if (ConstantsDll.strProdTypeG != "2")
                        {
                            Tab1BatchModeCheck.Hidden = true;
                            Tab1BatchModeCheckLabel.Hidden = true;
                        }
                        //Show Host Server Box
                        ShowHostBoxForExchangeServer();
                        Tab1Email.PlaceholderString = "user or user@domain.com or DOMAIN\\user";
                        HostExServer.PlaceholderString = "https://mail.domain.com or /EWS/Exchange.asmx";
                        DomainExServer.PlaceholderString = "optional";
                        break;
                    case "Hosted Exchange Server":
                        if (ConstantsDll.strProdTypeG != "2")
                        {
                            Tab1BatchModeCheck.Hidden = true;
                            Tab1BatchModeCheckLabel.Hidden = true;
                        }
                        //Show Host Server Box
                        ShowHostBoxForExchangeServer();
                        Tab1EmailText.StringValue = "Email Address";
                        Tab1Email.PlaceholderString = "user or user@domain.com or DOMAIN\\user";
                        HostExServer.PlaceholderString = "https://mail.domain.com or /EWS/Exchange.asmx";
                        DomainExServer.PlaceholderString = "optional";
                        break;
                    // These IMAP-style sources start with an empty host and the standard IMAP
                    // port. They also set bBatModeIMAPFlag, which the default block cleared for
                    // product types other than "2".
                    case "FTP Email Accounts":
                    case "ISP (Internet Service Provider)":
                    case "Webmail":
                    case "IMAP Server":
                        Tab1Host.StringValue = "";
                        Tab1Port.StringValue = ConstantsDll.IMAP_PORT;
                        ConstantsDll.bBatModeIMAPFlag = true;
                        break;
                    // This source gets a fixed host and its own port constant instead of the
                    // generic IMAP port.
                    case "Proton Mail":
                        Tab1Host.StringValue = ConstantsDll.PROTON_HOST;
                        Tab1Port.StringValue = ConstantsDll.IMAP_PORT_PROTON;
                        break;
                    // This case hides the password field, so login skips the password check for
                    // it. The admin flag checkbox is shown only for product types other than "2".
                    case "Office 365":
                        SourceAdminFlagHelp.Hidden = true;
                        if (ConstantsDll.strProdTypeG != "2")
                        {
                            Tab1BatchModeCheck.Hidden = true;
                            Tab1BatchModeCheckLabel.Hidden = true;
                        }
                        Tab1Pass.Hidden = true;
                        Tab1PassText.Hidden = true;
                        // Both branches set the admin help title to "?". The branches differ only
                        // in whether the admin checkbox and its label are visible.
                        if (ConstantsDll.strProdTypeG == "2")
                        {
							SourceAdminFlag.Hidden = true;
							SourceAdminFlagText.Hidden = true;
							SourceAdminFlagHelp.Title = "?";
						}else
						{
							SourceAdminFlag.Hidden = false;
							SourceAdminFlagText.Hidden = false;
							SourceAdminFlagHelp.Title ="?";
						}
                        break;
                    case "Hotmail":
                    case "Outlook":
                        SourceAdminFlagHelp.Hidden = true;
                        if (ConstantsDll.strProdTypeG != "2")
                        {
                            Tab1BatchModeCheck.Hidden = true;
                            Tab1BatchModeCheckLabel.Hidden = true;
                        }
                        Tab1Pass.Hidden = true;
                        Tab1PassText.Hidden = true;
                        break;
                    // These sources hide the host box regardless of what Three decided, and point
                    // the first help link to a tutorial label.
                    case "Yeah":
                    case "Zimbra Cloud":
                        HideHostBox();
                        Tab1Help1.Title = "[ Visit settings and troubleshooting tutorial ]";
                        Tab1Help1.SizeToFit();
                        break;
                    // Same layout as the cases above, plus hiding the password and batch-mode
                    // controls. This matches the login check, which does not require a password
                    // for this source.
                    case "Zoho Mail":
                        HideHostBox();
                        Tab1Help1.Title = "[ Visit settings and troubleshooting tutorial ]";
                        Tab1Help1.SizeToFit();
                        Tab1Pass.Hidden = true;
                        Tab1PassText.Hidden = true;
                        Tab1BatchModeCheck.Hidden = true;
                        Tab1BatchModeCheckLabel.Hidden = true;
                        break;
                }

                // Url colour change
                if (iBKMode == 1)
                {
                    NSColor color = NSColor.Blue;

                    var newTitle5 =
                    new NSMutableAttributedString(this.Tab1Box1PassHelp.Cell.Title);
                    // The range covers the whole title. The .NET string length is in UTF-16 units,
                    // which matches the length NSString uses.
                    var titleRange5 = new NSRange(0, this.Tab1Box1PassHelp.Cell.Title.Length);
                    newTitle5.AddAttribute(NSStringAttributeKey.ForegroundColor, color, titleRange5);
                    this.Tab1Box1PassHelp.Cell.AttributedTitle = newTitle5;

                    var newTitle = new NSMutableAttributedString(this.Tab1Help1.Cell.Title);
                    var titleRange = new NSRange(0, this.Tab1Help1.Cell.Title.Length);
                    newTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, titleRange);
                    this.Tab1Help1.Cell.AttributedTitle = newTitle;

                    var newTitle2 =
                    new NSMutableAttributedString(this.SourceAdminFlagHelp.Cell.Title);
                    var titleRange2 = new NSRange(0, this.SourceAdminFlagHelp.Cell.Title.Length);
                    newTitle2.AddAttribute(NSStringAttributeKey.ForegroundColor, color, titleRange2);
                    this.SourceAdminFlagHelp.Cell.AttributedTitle = newTitle2;

                }
                else // DarkMode
                {
                    // Every mode other than 1 is handled by darkmode, which is expected to style
                    // these links for the dark appearance.
                    darkmode();
                   
                }

            }
            catch (Exception ex)
            {
                // An exception here aborts the rest of the layout above, but execution still
                // continues to the switch below.
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.SLVC01");
            }
            // This switch is outside the try block, so for the two Exchange sources the help links
            // and batch-mode controls end up hidden even when the layout above threw partway
            // through.
            switch (selectedSource)
            {
                case "Exchange Server":
                case "Hosted Exchange Server":
                    Help1.Hidden = true;
                    Tab1Help1.Hidden = true;
                    Tab1BatchModeCheck.Hidden = true;
                    Tab1BatchModeCheckLabel.Hidden = true;
                    break;
            }

        }
        /// <summary>
        /// Starts the email backup click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Starts the email backup click</title>
        /// <description>Starts the email backup click</description>
        /// <created>05-18-2016</created>
        partial void StartEmailBackupClick(NSObject sender)
        {
            // Activates the other navigation button: it is unbordered and highlighted, while
            // SelectEmailBkSource is bordered again.
            SelectEmailBkSource.Bordered = true;
            StartEmailBk.Bordered = false;
            FilterOptions.Bordered = true;
            EmailBkReports.Bordered = true;
            StartEmailBk.Cell.BackgroundColor = NSColor.FromCalibratedRgb(5, 122, 236);
            // Shows the first left pane and selects tab page 1, the reverse of
            // SelectEmailBackUpClick.
            Tab2LeftPane.Hidden = true;
            Tab1LeftPane.Hidden = false;
            NSTabViewItem n = this.TabView.Item(1);
          
            TabView.Select(n);
        }
        partial void StopButtonClick(NSObject sender)
        {
          
           
            try
            {
                // The button's title selects its role. While a run is active it asks for
                // confirmation to stop, and once it reads "Show Report" it opens the saving report
                // instead.
                if (StopButton.Title == "Stop")
                {
                    NSAlert _alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Are you sure, you want to stop ?",
                        Icon = NSImage.ImageNamed("NSCaution"),
                        MessageText = "Abort"
                         
                    };
                    _alert.AddButton("Ok");
                    _alert.AddButton("Cancel");
                    

                    // StopFlag is set only when RunModal returns ONTHDL. Any other response, such
                    // as the Cancel button, leaves the current run untouched.
                    if (_alert.RunModal() == ConstantsDll.ONTHDL)
                    {
                        
                        StopFlag = true;
                    }

                }
                else if(StopButton.Title == "Show Report")
                {
                    // Opens the report view when the button has been relabelled. Any other title
                    // does nothing.
                    ViewSavingReport();
                }
                
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T4StopButtonClick func");
            }
        }
        /// <summary>
        /// Called when [selected item].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <title>Called when [selected item]</title>
        /// <description>Called when [selected item]</description>
        /// <created>05-18-2016</created>
        partial void SYearClick(NSObject sender)
        {
            try
            {
                // Revalidates the selected day after the year changes. This matters only for the
                // month matching TENNINETEEN, where a year switch can make a leap-day selection
                // invalid.
                int year = int.Parse(SYear.SelectedItem.Title);
                if ((year % 4 == 0 && year % ConstantsDll.ONHUDL != 0) || (year % 400 == 0))
                {
                    // In a leap year, a day above TWNIDL is moved to index TWEIDL. The selection
                    // is wrapped in its own empty catch, so a failure there does not reach the
                    // outer log.
                    if (SMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN)
                    {
                        if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                        {
                            nint index = ConstantsDll.TWEIDL;
                            try
                            {
                                SDate.SelectItem(index);
                            }
                            catch
                            {

                            }

                        }
                    }
                    else
                    {
                        nint index = SDate.IndexOfSelectedItem;

                        SDate.SelectItem(index);
                    }
                }
                else
                {

                    // For a non-leap year the limit is TWEIDL and the fallback is index 27, the
                    // same rule SDateClick uses.
                    if (SMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN)
                    {
                        if (int.Parse(SDate.SelectedItem.Title) > ConstantsDll.TWEIDL)
                        {
                            SDate.SelectItem(27);
                        }
                    }
                    else
                    {
                        nint index = SDate.IndexOfSelectedItem;

                        SDate.SelectItem(index);
                    }
                }
                bool isLeapYear = DateTime.IsLeapYear(year);
            }
            catch (Exception ex)
            {
                // Parse failures on the year or day titles end up here and are logged with the
                // SYC01 tag.
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in SYC01");
            }
        }

        partial void Tab1Box1PassHelpClick(NSObject sender)
        {
            try
            {
                // Opens a source-specific help target for the password help link. Sources without
                // their own case fall back to the general IMAP help URL.
                switch (selectedSource)
                {
                    case "AOL":
                        Process.Start(ConstantsDll.AOL_HELP_LINK);
                        break;
                    case "Proton Mail":
                        Process.Start(ConstantsDll.PROTON_HELP_LINK);
                        break;
                    case "Yahoo Mail":
                        Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yahoo Small Business Mail":
                        Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yandex":
                        Process.Start(ConstantsDll.YANDEX_HELP_LINK);
                        break;
                    case "Gmail":
                        Process.Start(ConstantsDll.GMAIL_HELP_LINK);
                        break;
                    default:
                        Process.Start(ConstantsDll.IMAPHELPURL);
                        break;
                }
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T1B1PHC01");
            }
        }
        partial void Tab1Help1Click(NSObject sender)
        {
            try
            {
                // The first help link uses a wider mapping than the password help link. Several
                // hosted and OAuth-style sources share IMAPHELPURL_NEW, and any other source falls
                // back to IMAPHELPURL.
                switch (selectedSource)
                {
                    case "GMX":
                        Process.Start(ConstantsDll.GMX_HELP_LINK);
                        break;
                    case "AOL":
                        Process.Start(ConstantsDll.AOL_HELP_LINK);
                        break;
                    case "G Suite":
                    case "Gmail":
                        Process.Start(ConstantsDll.GMAIL_HELP_LINK);
                        break;
                    case "Proton Mail":
                        Process.Start(ConstantsDll.PROTON_HELP_LINK);
                        break;
                    case "Yahoo Mail":
                        Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yahoo Small Business Mail":
                        Process.Start(ConstantsDll.YAHOO_HELP_LINK);
                        break;
                    case "Yandex":
                        Process.Start(ConstantsDll.YANDEX_HELP_LINK);
                        break;
                    case "Office 365":
                    case "Hotmail":
                    case "Outlook":
                    case "AT&T":
                    case "Comcast":
                    case "FastMail":
                    case "Zoho Mail":
                    case "iCloud":
                    case "Exchange Server":
                    case "Hosted Exchange Server":
                        Process.Start(ConstantsDll.IMAPHELPURL_NEW);
                        break;
                    default:
                        Process.Start(ConstantsDll.IMAPHELPURL);
                        break;
                }
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T1H1C01");
            }

        }
        partial void Tab1HostClick(NSObject sender)
        {
            try
            {
                // The host help always opens the general IMAP help, whatever source is selected.
                Process.Start(ConstantsDll.IMAPHELPURL);
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T1HC01");
            }
        }
        /// <summary>
        /// Tab1s the login click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        partial void Tab1LoginClick(NSObject sender)
        {
            // Clears the batch-mode globals, so a login from this button always runs in
            // single-account mode regardless of earlier batch runs.
            ConstantsDll.batch_mode = ConstantsDll.ZEDL;
            ConstantsDll.bBatchModeFlag = false;
            ConstantsDll.bBatchModeFlagDest = false;


            // The button is disabled at the start. Each validation failure below must re-enable it
            // before returning, or the user could not try again.
            DisableTab1LoginButton();
            iAdminCSVButtonClickFlagG = ConstantsDll.ZEDL;
            // Validation order: email present, then an "@" for the hosting sources listed, then a
            // password, then an "@" for UO and MH, then the host and port. Only the first failure
            // is reported.
            if (Tab1Email.StringValue.Length == ConstantsDll.ZEDL)
            {
                NSAlert _alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed("NSCaution"),
                    InformativeText = "You have not entered email address.",
                    MessageText = "Email is missing"

                };
                _alert.RunModal();
                // Re-enabling is queued on the main thread and runs after this handler returns,
                // once the modal alert has been dismissed.
                this.BeginInvokeOnMainThread(delegate
                {
                    EnableTab1LoginButton();

                });
                return;
            }

            // For these hosting and webmail sources a bare user name is rejected.
            if (selectedSource == "EarthLink" || selectedSource == "BlueHost" || selectedSource == "HostGator" || selectedSource == "HostMonster" || selectedSource == "DreamHost" || selectedSource == "SiteGround" || selectedSource == "IceWarp Cloud" || selectedSource == "Roundcube Webmail" || selectedSource == "SquirrelMail Webmail" || selectedSource == "Zimbra Cloud" || selectedSource == "Axigen" || selectedSource == "SmarterMail" || selectedSource == "Network Solutions" || selectedSource == "NameCheap")
            {
                // LastIndexOf returns -1 only when there is no "@" at all. So "user" is rejected
                // but "user@x" passes; the part after "@" is not checked.
                if (Tab1Email.StringValue.LastIndexOf("@") == -1)
                {
                    NSAlert _alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed("NSCaution"),
                        InformativeText = "Please enter full email address along with domain name (@yourdomain.com).",
                        MessageText = "Incorrect Email"

                    };
                    _alert.RunModal();
                    this.BeginInvokeOnMainThread(delegate
                    {
                        EnableTab1LoginButton();

                    });
                    return;
                }
            }

            // A password is required unless the source is FO, UO, MH or Zoho Mail, an OAuth Gmail
            // source is selected, or the Gmail admin option is ticked. These are the cases where
            // the password field is hidden or replaced by another sign-in method.
            if (selectedSource != ConstantsDll.FO && selectedSource != ConstantsDll.UO && selectedSource != ConstantsDll.MH && selectedSource != "Zoho Mail" && !gmailOAuthSourceSelected && !GmailAdminTickedOnScreen() && Tab1Pass.StringValue.Length == ConstantsDll.ZEDL)
            {
                NSAlert _alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed("NSCaution"),
                    InformativeText = "You have not entered password.",
                    MessageText = "Password is missing"

                };
                _alert.RunModal();
                this.BeginInvokeOnMainThread(delegate
                {
                    EnableTab1LoginButton();

                });
                return;
            }
            // UO and MH skip the password check above but still need an address containing "@".
            if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
            {
                if (Tab1Email.StringValue.LastIndexOf("@") == -1)
                {
                    NSAlert _alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed("NSCaution"),
                        InformativeText = "Please enter valid email id.",
                        MessageText = "Wrong Email"

                    };
                    _alert.RunModal();
                    this.BeginInvokeOnMainThread(delegate
                    {
                        EnableTab1LoginButton();

                    });
                    return;
                }
            }
            // The host and port are checked only while the host box is visible. Sources that hid
            // it through HideHostBox skip both checks.
            if (!HostHideFlag)
            {
                string strHostValue = "";
                // The NINETEEN and TWENTY sources read the host from the Exchange host field, and
                // every other source reads Tab1Host. This matches the separate boxes shown in
                // SourceListViewClick.
                if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
                {
                    strHostValue = HostExServer.StringValue;
                }
                else
                {
                    strHostValue = Tab1Host.StringValue;
                }

                if (strHostValue.Length == ConstantsDll.ZEDL)
                {
                    NSAlert _alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed("NSCaution"),
                        InformativeText = "You have not entered host details.",
                        MessageText = "Host is missing"

                    };
                    _alert.RunModal();
                    this.BeginInvokeOnMainThread(delegate
                    {
                        EnableTab1LoginButton();

                    });
                    return;
                }
                // The port is not required for NINETEEN and TWENTY, whose Exchange host field
                // carries a full address instead of a host and port pair.
                if (Tab1Port.StringValue.Length == ConstantsDll.ZEDL && selectedSource != ConstantsDll.NINETEEN && selectedSource != ConstantsDll.TWENTY)
                {
                    NSAlert _alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed("NSCaution"),
                        InformativeText = "You have not entered port details.",
                        MessageText = "Port is missing"

                    };
                    _alert.RunModal();
                    this.BeginInvokeOnMainThread(delegate
                    {
                        EnableTab1LoginButton();

                    });
                    return;
                }
            }

            // All checks passed. The progress bar and status text are shown before the connection
            // check, and the login button stays disabled.
            Tab1ProgressBar.Hidden = false;
            Tab1ConnectionStatusText.Hidden = false;

            Tab1ConnectionStatusText.StringValue = "Connecting. Please wait...";
            Tab1ProgressBar.StartAnimation(this);

            // CheckForInternetConnection is queued and runs after this handler returns, so the
            // status text and the animating bar are already set when it starts.
            this.BeginInvokeOnMainThread(delegate{
                CheckForInternetConnection();
            });

        }

        /// <summary>
        /// Tab1s the reset click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        partial void Tab1ResetClick(NSObject sender)
        {
            try
            {
                 // Clears the visible fields and the stored Tab1Source values, so a later step
                 // that reads those values sees empty credentials rather than the previous ones.
                 Tab1Email.StringValue = "";
                 Tab1Pass.StringValue = "";
                 Tab1Host.StringValue = "";
                 Tab1SourceEmail = "";
                 Tab1SourcePass = "";
                 Tab1SourceHost = "";
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T1RC01");
            }
        }
        partial void Tab2Box3HostHelpClick(NSObject sender)
        {
            try
            {
                // Opens the general IMAP help. The log tag is shared with Tab1Help1Click, so
                // entries with this tag can come from either handler.
                Process.Start(ConstantsDll.IMAPHELPURL);
            }
            catch (Exception ex)
            {
                string str = string.Format(ConstantsDll.TWELVE, ex.ToString());
                LogDll.WriteErrorLog(" " + str + " in VC.T1H1C01");
            }
        }
        partial void Tab2Box4ACheckClick(NSObject sender)
        {
        }
        partial void Tab2Box4PCheckClick(NSObject sender)
        {
        }
        partial void Tab2DefaultFolderClick(NSObject sender)
        {
            // bDF mirrors the checkbox state. For the destinations listed, the language controls
            // are enabled only while the checkbox is on; other destinations keep their current
            // enabled state.
            if (Tab2DefaultFolder.State == NSCellStateValue.Off)
            {
                bDF = false;

                // If the combo's selected title is one of these destination constants, turning the
                // checkbox off disables both language controls.
                if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI || Tab2Combo.SelectedItem.Title == ConstantsDll.FOS || Tab2Combo.SelectedItem.Title == ConstantsDll.UO || Tab2Combo.SelectedItem.Title == ConstantsDll.MH || Tab2Combo.SelectedItem.Title == ConstantsDll.MG || Tab2Combo.SelectedItem.Title == ConstantsDll.SG || Tab2Combo.SelectedItem.Title == ConstantsDll.ER || Tab2Combo.SelectedItem.Title == ConstantsDll.AY || Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                {

                    ChangeLangCheck.Enabled = false;
                    ChangeLangPopup.Enabled = false;
                }
                
            }
            else
            {
                // Turning the checkbox on re-enables the language controls, but only for the same
                // destination list.
                bDF = true;

                if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI || Tab2Combo.SelectedItem.Title == ConstantsDll.FOS || Tab2Combo.SelectedItem.Title == ConstantsDll.UO || Tab2Combo.SelectedItem.Title == ConstantsDll.MH || Tab2Combo.SelectedItem.Title == ConstantsDll.MG || Tab2Combo.SelectedItem.Title == ConstantsDll.SG || Tab2Combo.SelectedItem.Title == ConstantsDll.ER || Tab2Combo.SelectedItem.Title == ConstantsDll.AY || Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
                {
                    ChangeLangCheck.Enabled = true;
                    ChangeLangPopup.Enabled = true;
                }
            }
        }
        partial void Tab2FilterOptionButtonClick(NSObject sender)
        {
            // Delegates to the filter options handler, passing this controller as the sender, so
            // the tab button and the navigation button share one code path.
            FilterOptionsClick(this);
        }

    }
}

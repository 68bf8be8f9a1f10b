/*
 * Runs the licence activation dialog. It strips whitespace from the email and key, stores them in
 * ConstantsDll globals, and matches the uppercased key against GetEncryptedEmail under two hash
 * codes to choose edition 2 or 3. It then runs the program at ConstantsDll.efl and calls
 * ActivateLic, raises HideActButton, records strProdTypeG and dismisses the dialog. ViewWillAppear
 * adds Online/Offline radios and a hidden offline panel in code. Choosing Offline grows the window
 * and places the panel in the tallest empty vertical strip. Offline mode runs the program with
 * mode 5 (request code) and mode 6 (install), and VerifyOfflineLicence runs it statically with
 * mode 7.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;
using MacMBoxExport;

namespace MacMBoxExport
{
    /// <summary>
    /// The Register name is what the Objective-C runtime and the storyboard use to find this class;
    /// the IntPtr constructor below is the one that runs when the storyboard creates it.
    /// </summary>
    [Register("ActivateLicDlg")]
    public class ActivateLicDlg : NSViewController
    {
        NSViewController _presentor;
        /// <summary>
        /// Created in ViewWillAppear and used only by the online path in ApplyButtonClick; the
        /// offline methods call Constants.class1Obj instead.
        /// </summary>
        MailboxExporter class1Obj;
        /// <summary>
        /// Raised through RaiseHideActButton after a successful online or offline activation, just
        /// before the dialog is dismissed.
        /// </summary>
        public EventHandler HideActButton;

        // Offline activation additions. Built in code rather than in the storyboard
        // so the designer does not have to be hand edited.
        NSButton _onlineRadio;
        /// <summary>
        /// Its state alone decides OfflineSelected; while it is still null (before BuildOfflineUi
        /// has run), the dialog behaves as online.
        /// </summary>
        NSButton _offlineRadio;
        /// <summary>
        /// Added to View (not to the radios' host) so PlacePanelInFreeBand can place it among
        /// View.Subviews; it stays hidden until Offline is chosen.
        /// </summary>
        NSView _offlinePanel;
        /// <summary>
        /// Read-only box that shows either the request code or RequestPlaceholder;
        /// CopyRequestClicked copies whatever it holds.
        /// </summary>
        NSTextView _requestView;
        /// <summary>
        /// Editable box where the user pastes the activation code; InstallClicked reads and
        /// compacts its text.
        /// </summary>
        NSTextView _codeView;
        NSScrollView _requestScroll;
        NSScrollView _codeScroll;
        NSButton _copyButton;
        NSButton _helpButton;
        NSButton _installButton;
        NSTextField _stepOneLabel;
        NSTextField _stepTwoLabel;
        /// <summary>
        /// Set once, so a second ViewWillAppear does not add a second pair of radios and a second
        /// panel.
        /// </summary>
        bool _offlineUiBuilt;
        /// <summary>
        /// Set only by GrowWindow and cleared by ShrinkWindow, so switching modes changes the
        /// window size at most once in each direction.
        /// </summary>
        bool _windowGrown;
        /// <summary>
        /// The exact amount the window grew, so ShrinkWindow takes back the same height.
        /// </summary>
        nfloat _grownBy;

        // Whether the offline panel shows the installation section (step 2).
        const bool ShowInstallSection = true;

        /// <summary>
        /// Box heights for the request and code areas; PlacePanelInFreeBand steps down 84 and 104,
        /// which is each box height plus 4pt of spacing.
        /// </summary>
        const int RequestBoxHeight = 80;
        const int InstallBoxHeight = 100;
        const int LabelHeight = 17;
        /// <summary>
        /// Copy and Install both use this size at creation and again at placement, where they are
        /// right-aligned at width - ButtonWidth.
        /// </summary>
        const int ButtonHeight = 33;
        const int ButtonWidth = 69;

        /// <summary>
        /// Shown, greyed out and with Copy disabled, until a request code succeeds, and again after
        /// any failed request.
        /// </summary>
        const string RequestPlaceholder = "The request code will appear here when you press Apply.";

        public NSViewController Presentor
        {
            get
            {
                return _presentor;
            }
            set
            {
                _presentor = value;
            }
        }

        /// <summary>
        /// Native-handle constructor used when the dialog is loaded from the storyboard; outlets
        /// are not connected yet, so no setup happens here.
        /// </summary>
        public ActivateLicDlg(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        NSButton ApplyButton { get; set; }

        [Outlet]
        NSTextField EmailText { get; set; }

        [Outlet]
        NSTextField LicText { get; set; }

        [Outlet]
        NSTextField ProdNameLabelText { get; set; }

        /// <summary>
        /// When iBKModeG is 2 the product label is drawn in white; any exception is swallowed so
        /// the dialog still loads.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                if (ConstantsDll.iBKModeG == 2)
                {
                    ProdNameLabelText.TextColor = NSColor.White;
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Order matters: the label and window tweaks run first, then MailboxExporter is created
        /// for the online path, then the Apply state is set and the offline controls are built.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            try
            {
                ProdNameLabelText.StringValue = ConstantsDll.PRODUCTNAMEFORIMAGE1;
                // Needs View.Window, which exists by the time the view is about to appear; an
                // exception here jumps to the outer catch and skips BuildOfflineUi.
                View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true; //disable zoom(maximize) button

                try
                {
                    class1Obj = new MailboxExporter();
                }
                catch (Exception exObj)
                {
                    string strmsg = string.Format("{0} exception caught", exObj);
                    LogDll.WriteErrorLog(" " + strmsg + " in VC.VWA04512");
                }

                // Apply stays enabled only when the config entry reads exactly "1"; any other
                // value disables it for both online and offline use.
                var readstr = class1Obj.ReadEntryFromConfigFile();
                if (readstr != "1")
                {
                    ApplyButton.Enabled = false;
                }

                // All of the offline activation additions are built in code, so
                // this UI ships as one file rather than a designer file plus a
                // storyboard entry that have to be kept in step.
                BuildOfflineUi();
            }
            catch (Exception exObj)
            {
                String strmsg = String.Format("{0} exception caught", exObj);
                LogDll.WriteErrorLog(" " + strmsg + " in ALDLG.VWA.001");
            }
        }

        /// <summary>
        /// Seeds PreferredContentSize with the storyboard size; ResizeDialogBy later changes it by
        /// the offline panel height.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            PreferredContentSize = this.View.Frame.Size;
        }
        /// <summary>
        /// Checks for null so that raising the event with no subscribers does nothing; the dialog
        /// is passed as the sender.
        /// </summary>
        internal void RaiseHideActButton()
        {
            if (HideActButton != null)
            {
                HideActButton(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Validates input, stores it globally, then either asks for an offline request code or
        /// activates online by matching the key against the Standard hash (edition 2) or the Pro
        /// hash (edition 3).
        /// </summary>
        [Action("ApplyButtonClick:")]
        void ApplyButtonClick(NSObject sender)
        {
            try
            {
                var email = System.Text.RegularExpressions.Regex.Replace(EmailText.StringValue ?? string.Empty, @"\s+", "");
                email = email.Trim();
                if (email.Length <= 0)
                {
                    var alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Email id is missing. Please enter Email id.",
                    };
                    // The return inside using still disposes the alert after the modal closes.
                    using (alert)
                    {
                        alert.RunModal();
                        return;
                    }
                }

                var licKey = System.Text.RegularExpressions.Regex.Replace(LicText.StringValue ?? string.Empty, @"\s+", "");
                licKey = licKey.Trim();
                if (licKey.Length <= 0)
                {
                    var alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "License key is missing. Please enter License key.",
                    };
                    using (alert)
                    {
                        alert.RunModal();
                        return;
                    }
                }

                // Stored before the branch because RunOfflineRequest reads these globals rather
                // than the text fields; the key is stored in the case the user typed it.
                ConstantsDll.strEmailG = email;
                ConstantsDll.strLicG = licKey;

                if (OfflineSelected)
                {
                    // 0 means the request code is shown, 1 means the key matched neither hash and
                    // is reported here, 2 means the program failed and RunOfflineRequest has
                    // already shown its own alert.
                    var res = RunOfflineRequest();
                    if (res == 1)
                    {
                        var alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = ConstantsDll.TENTHREEEIGHT,
                            MessageText = "Activation failed",
                        };
                        alert.RunModal();
                    }
                    return;
                }

                // GetEncryptedEmail output is compared with the uppercased key, so the user can
                // type the key in any case.
                string madeUpper = licKey.ToUpper();

                // Exit code of msapp for the edition the licence key matched.
                int exitCode;

                // A match under HASHCODE1 selects edition 2 and the "_Standard" suffix; otherwise
                // HASHCODE2 is tried below.
                string encemail = class1Obj.GetEncryptedEmail(email, ConstantsDll.HASHCODE1);
                if (encemail == madeUpper)
                {
                    var GetResult = "1";
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.CreateNoWindow = false;
                    startInfo.UseShellExecute = false;
                        startInfo.FileName = ConstantsDll.efl;
                        startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                        startInfo.RedirectStandardOutput = true;

                    String dwnUrl = "1";
                    dwnUrl = dwnUrl + " " + Quote(email) + " " + encemail + " " + ConstantsDll.PRODUCTNAMEDIR + "_Standard";
                    startInfo.Arguments = dwnUrl;

                    exitCode = 1;
                    // Reading stdout to the end before WaitForExit keeps the child from blocking
                    // on a full pipe.
                    using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                    {
                        GetResult = exeProcess.StandardOutput.ReadToEnd();
                        GetResult = GetResult.Trim();
                        exeProcess.WaitForExit();
                        exitCode = exeProcess.ExitCode;
                    }
                    // The trimmed output is stored in NINE25 whatever the exit code.
                    ConstantsDll.NINE25 = GetResult.Trim();

                    // Exit codes 0, 4 and 6 all count as success; any other code shows a failure
                    // text chosen by the switch below.
                    if (exitCode == 0 || exitCode == 4 || exitCode == 6)
                    {
                        // Records edition 2; the final argument is 0 on this online path and 1 in
                        // InstallClicked.
                        var resultReact = class1Obj.ActivateLic(2, email, encemail, 0);
                        if (resultReact == true)
                        {
                            var Alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = ConstantsDll.TENTHREESIX,
                                MessageText = ConstantsDll.TENTHREESEVEN,
                                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                            };
                            Alert.RunModal();

                            // The success alert is shown first, then the event is raised and the
                            // edition recorded, and only then is the dialog dismissed.
                            RaiseHideActButton();
                            ConstantsDll.strProdTypeG = "2";
                            DismissViewController(this);
                        }
                    }
                    else
                    {
                        string failure = ConstantsDll.TENTHREEEIGHTONE;
                        // Exit codes 2, 3 and 5 get their own messages; every other failing code
                        // keeps the generic TENTHREEEIGHTONE.
                        switch (exitCode)
                        {
                            case 2: failure = ConstantsDll.TENTHREEEIGHTTWO; break;
                            case 3: failure = ConstantsDll.TENTHREEEIGHTTHREE; break;
                            case 5: failure = ConstantsDll.TENTHREEEIGHTFIVE; break;
                        }
                        var Alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = failure,
                            MessageText = "Activation failed",
                        };
                        Alert.RunModal();
                    }
                }
                else
                {
                    // Second attempt with HASHCODE2; a match selects edition 3 and the "_Pro"
                    // suffix.
                    encemail = class1Obj.GetEncryptedEmail(email, ConstantsDll.HASHCODE2);
                    if (encemail == madeUpper)
                    {
                        int pass_res = 1;
                        string pass_result = "1";
                        // Unlike the Standard branch, a failure to start or read the process is
                        // caught here, shows the generic failure and returns.
                        try
                        {
                            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                            startInfo.CreateNoWindow = false;
                            startInfo.UseShellExecute = false;
                            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                            startInfo.RedirectStandardOutput = true;

                            startInfo.FileName = ConstantsDll.efl;
                            var matched = System.IO.File.Exists(startInfo.FileName);
                            String dwnUrl = "1";
                            dwnUrl = dwnUrl + " " + Quote(email) + " " + encemail + "  " + ConstantsDll.PRODUCTNAMEDIR + "_Pro";
                            startInfo.Arguments = dwnUrl;

                            using (System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
                            {
                                pass_result = exeProcess.StandardOutput.ReadToEnd();
                                pass_result = pass_result.Trim();
                                exeProcess.WaitForExit();
                                pass_res = exeProcess.ExitCode;
                            }
                        }
                        catch (Exception exObj)
                        {
                            String strmsg = String.Format("{0} exception caught", exObj);
                            LogDll.WriteErrorLog(" " + strmsg + " in ALDLG.ABC.001004");
                            var Alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Informational,
                                InformativeText = ConstantsDll.TENTHREEEIGHTONE,
                                MessageText = "Activation failed",
                                Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                            };
                            Alert.RunModal();
                            return;
                        }
                        // Same as the Standard branch: the trimmed output is kept in NINE25 before
                        // the exit code is checked.
                        ConstantsDll.NINE25 = pass_result.Trim();

                        if (pass_res == 0 || pass_res == 4 || pass_res == 6)
                        {
                            // Records edition 3 on success, with the same alert, event and
                            // dismissal order as edition 2.
                            var resultReact = class1Obj.ActivateLic(3, email, encemail, 0);
                            if (resultReact == true)
                            {
                                var Alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Informational,
                                    InformativeText = ConstantsDll.TENTHREESIX,
                                    MessageText = ConstantsDll.TENTHREESEVEN,
                                    Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                                };
                                Alert.RunModal();

                                RaiseHideActButton();
                                ConstantsDll.strProdTypeG = "3";
                                DismissViewController(this);
                            }
                        }
                        else
                        {
                            string failure = ConstantsDll.TENTHREEEIGHTONE;
                            switch (pass_res)
                            {
                                case 2: failure = ConstantsDll.TENTHREEEIGHTTWO; break;
                                case 3: failure = ConstantsDll.TENTHREEEIGHTTHREE; break;
                                case 5: failure = ConstantsDll.TENTHREEEIGHTFIVE; break;
                            }
                            var Alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                InformativeText = failure,
                                MessageText = "Activation failed",
                            };
                            Alert.RunModal();
                        }
                    }
                    else
                    {
                        // The key matched neither hash, so the same mismatch message used by the
                        // offline path is shown.
                        var alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            InformativeText = ConstantsDll.TENTHREEEIGHT,
                            MessageText = "Activation failed",
                        };
                        alert.RunModal();
                    }
                }
            }
            catch (Exception exObj)
            {
                // Any exception in the handler is logged with its tag and reported with the
                // generic failure text.
                String strmsg = String.Format("{0} exception caught", exObj);
                LogDll.WriteErrorLog(" " + strmsg + " in ALDLG.ABC.001");
                var Alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    InformativeText = ConstantsDll.TENTHREEEIGHTONE,
                    MessageText = "Activation failed",
                    Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                };
                Alert.RunModal();
            }
        }

        [Action("OKButtonClick:")]
        void OKButtonClick(NSObject sender)
        {
            // With no presenting controller the window is closed directly; otherwise the presenter
            // dismisses it.
            if (PresentingViewController == null)
            {
                View.Window.Close();
            }
            else
            {
                DismissViewController(this);
            }
        }

        /// <summary>
        /// Disposes each connected outlet and clears the property, so a second call finds nulls and
        /// does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (EmailText != null)
            {
                EmailText.Dispose();
                EmailText = null;
            }

            if (LicText != null)
            {
                LicText.Dispose();
                LicText = null;
            }

            if (ProdNameLabelText != null)
            {
                ProdNameLabelText.Dispose();
                ProdNameLabelText = null;
            }

            if (ApplyButton != null)
            {
                ApplyButton.Dispose();
                ApplyButton = null;
            }
        }

        // Height the offline panel needs: the request code section, plus the
        // install section when it is shown.
        static int PanelHeight
        {
            get
            {
                // 148 covers step one (21 + 84 + 37 = 142 plus 6pt bottom room); with the install
                // rows (24 + 104 + 37 = 165) the total is 313.
                int height = 148;
                if (ShowInstallSection)
                {
                    height += 165;
                }
                return height;
            }
        }

        /// <summary>
        /// False until the radios exist, so ApplyButtonClick takes the online path if
        /// BuildOfflineUi never finished.
        /// </summary>
        internal bool OfflineSelected
        {
            get
            {
                return _offlineRadio != null && _offlineRadio.State == NSCellStateValue.On;
            }
        }

        // Adds the Online and Offline radio buttons. Called from ViewWillAppear,
        // which is the same place the rest of this screen finishes its set up.
        // Built as code so the storyboard does not have to be edited by hand.
        internal void BuildOfflineUi()
        {
            // Guards against a repeat call from a later ViewWillAppear.
            if (_offlineUiBuilt)
            {
                return;
            }
            // Set before the try, so a build that fails partway is not attempted again.
            _offlineUiBuilt = true;

            try
            {
                // Hang the new controls off the same view as the rest of the screen,
                // so the layout coordinates below line up.
                NSView host = EmailText != null ? EmailText.Superview : View;
                // With no host there is nowhere to put the radios; the panel is not built either.
                if (host == null)
                {
                    return;
                }
                // In AppKit's default bottom-up coordinates this puts the radios 25pt above the
                // top of EmailText; with EmailText at Y=100 and height 22 they sit at Y=147.
                nfloat left = 18;
                nfloat top = EmailText.Frame.Y + EmailText.Frame.Height + 25;
                _onlineRadio = MakeRadio("Online activation", new CGRect(left, top, 150, 18));
                _offlineRadio = MakeRadio("Offline activation", new CGRect(left + 160, top, 160, 18));
                // Online starts selected, so OfflineSelected is false and the panel stays hidden
                // until the user switches.
                _onlineRadio.State = NSCellStateValue.On;
                host.AddSubview(_onlineRadio);
                host.AddSubview(_offlineRadio);

                // The panel is built hidden and sized only later, when Offline is chosen; the
                // window is then locked against drag resizing.
                BuildOfflinePanel();
                LockWindowSize();
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.BuildOfflineUi", exObj));
            }
        }

        // Stops the dialog being drag sizable, so the offline panel stays in the
        // free band it was placed in when the window grew.
        void LockWindowSize()
        {
            try
            {
                // Returns when the view is not in a window yet, leaving the style mask unchanged.
                NSWindow window = View.Window;
                if (window == null)
                {
                    return;
                }
                // Clears only the Resizable bit; the other style flags stay as they were.
                window.StyleMask &= ~NSWindowStyle.Resizable;
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.LockWindowSize", exObj));
            }
        }

        /// <summary>
        /// Both radios share ActivationModeChanged, so any click on either one re-evaluates the
        /// mode.
        /// </summary>
        NSButton MakeRadio(string title, CGRect frame)
        {
            var button = new NSButton(frame)
            {
                Title = title,
                AutoresizingMask = NSViewResizingMask.NotSizable,
            };
            button.SetButtonType(NSButtonType.Radio);
            button.Activated += (s, e) => ActivationModeChanged();
            return button;
        }

        void BuildOfflinePanel()
        {
            // The 10x10 frame is a placeholder; PlacePanelInFreeBand gives the panel its real
            // frame when the window first grows.
            _offlinePanel = new NSView(new CGRect(0, 0, 10, 10))
            {
                Hidden = true,
                AutoresizingMask = NSViewResizingMask.NotSizable,
            };

            _stepOneLabel = MakeLabel("1. Use this request code to get activation code:");
            _helpButton = MakeHelpButton();
            _requestView = MakeTextView(editable: false, height: RequestBoxHeight);
            _copyButton = MakeButton("Copy", CopyRequestClicked);

            _stepTwoLabel = MakeLabel("2. Paste the activation code you received:");
            _codeView = MakeTextView(editable: true, height: InstallBoxHeight);
            _installButton = MakeButton("Install", InstallClicked);

            // The text views become the scroll views' document views; the scroll views are what
            // get added to the panel and positioned.
            _requestScroll = WrapInScroll(_requestView, RequestBoxHeight);
            _codeScroll = WrapInScroll(_codeView, InstallBoxHeight);

            _offlinePanel.AddSubview(_stepOneLabel);
            _offlinePanel.AddSubview(_helpButton);
            _offlinePanel.AddSubview(_requestScroll);
            _offlinePanel.AddSubview(_copyButton);
            // The step two controls are always created, but they are added only when the install
            // section is shown.
            if (ShowInstallSection)
            {
                _offlinePanel.AddSubview(_stepTwoLabel);
                _offlinePanel.AddSubview(_codeScroll);
                _offlinePanel.AddSubview(_installButton);
            }

            // Starts with the placeholder, greyed text and Copy disabled, so nothing can be copied
            // before a request succeeds.
            SetRequestArea(false, RequestPlaceholder);
            View.AddSubview(_offlinePanel);
        }

        NSTextField MakeLabel(string text)
        {
            // The 380pt width is only a starting size; PlacePanelInFreeBand sets the final label
            // frames.
            var label = new NSTextField(new CGRect(0, 0, 380, LabelHeight));
            label.StringValue = text;
            label.Editable = false;
            label.Bordered = false;
            label.Selectable = false;
            label.DrawsBackground = false;
            label.Font = NSFont.SystemFontOfSize(13);
            label.TextColor = NSColor.Label;
            label.AutoresizingMask = NSViewResizingMask.NotSizable;
            return label;
        }

        /// <summary>
        /// HorizontallyResizable false keeps the view at its frame width so text wraps instead of
        /// widening; both callers pass their own height.
        /// </summary>
        NSTextView MakeTextView(bool editable, int height = 46)
        {
            var tv = new NSTextView(new CGRect(0, 0, 380, height));
            tv.Editable = editable;
            tv.Selectable = true;
            tv.Font = NSFont.UserFixedPitchFontOfSize(10);
            tv.HorizontallyResizable = false;
            return tv;
        }

        /// <summary>
        /// Only a vertical scroller, matching the wrapping text view; the height here is just the
        /// starting size.
        /// </summary>
        NSScrollView WrapInScroll(NSTextView tv, int height = 46)
        {
            return new NSScrollView(new CGRect(0, 0, 380, height))
            {
                HasVerticalScroller = true,
                HasHorizontalScroller = false,
                BorderType = NSBorderType.BezelBorder,
                DocumentView = tv,
                AutoresizingMask = NSViewResizingMask.NotSizable,
            };
        }

        // A round button with a question mark, shown beside the first step.
        NSButton MakeHelpButton()
        {
            // The title must be set before ApplyRedHelpGlyph runs, because that method reads it
            // back from the cell.
            var button = new NSButton(new CGRect(0, 0, 22, 22))
            {
                Title = "?",
                BezelStyle = NSBezelStyle.Circular,
                AutoresizingMask = NSViewResizingMask.NotSizable,
                ToolTip = "How offline activation works",
            };
            button.SetButtonType(NSButtonType.MomentaryPushIn);
            ApplyRedHelpGlyph(button);
            button.Activated += (s, e) => HelpClicked();
            return button;
        }

        // The standard circular button renders a dull blue "?" that is hard to
        // see. Bolding it and colouring it red makes it read as an obvious help
        // affordance rather than decoration.
        void ApplyRedHelpGlyph(NSButton button)
        {
            try
            {
                button.Alignment = NSTextAlignment.Center;
                button.Font = NSFont.BoldSystemFontOfSize(13);
                // An empty title leaves the button with only the bold font and centred alignment.
                string title = button.Cell.Title;
                if (string.IsNullOrEmpty(title))
                {
                    return;
                }
                // The red colour spans the whole title, 0 to title.Length, and the attributed
                // title replaces the plain one when drawn.
                var glyph = new Foundation.NSMutableAttributedString(title);
                glyph.AddAttribute(AppKit.NSStringAttributeKey.ForegroundColor, NSColor.Red,
                    new Foundation.NSRange(0, title.Length));
                button.Cell.AttributedTitle = glyph;
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.ApplyRedHelpGlyph", exObj));
            }
        }

        void HelpClicked()
        {
            try
            {
                // Shown through Warn, so the informational style also gives the alert the
                // StatusAvailable icon.
                Warn("How offline activation works",
                    "If online activation is not working or this computer has no internet connection, product cannot be activated.\n\n" +
                    " 1. Fill the required details and press \"Apply\" button. " +
                    "A activation request code appears below.\n" +
                    "2. Open activation page using url \"https://licensing.example/BRServicePhp/offline.php\" on any computer, phone or tablet that has internet. \n" +
                    " 3. Paste the request code there and click \"Generate activation code\" button.\n" +
                    "4. You will receive an activation code. Bring the activation code to this computer and paste it.\n" +
                    "5. Click on \"Install\" button to finish activating.\n\n" +
                    "The request code is only valid for this computer, and only for " +
                    "a few days. If it stops working, press Apply again to get a new one.",
                    NSAlertStyle.Informational);
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.HelpClicked", exObj));
            }
        }

        /// <summary>
        /// Each button calls its Action on every activation; Copy and Install are built through
        /// this method.
        /// </summary>
        NSButton MakeButton(string title, Action handler)
        {
            var button = new NSButton(new CGRect(0, 0, ButtonWidth, ButtonHeight))
            {
                Title = title,
                BezelStyle = NSBezelStyle.RegularSquare,
                AutoresizingMask = NSViewResizingMask.NotSizable,
            };
            button.SetButtonType(NSButtonType.MomentaryPushIn);
            button.Activated += (s, e) => handler();
            return button;
        }

        /// <summary>
        /// Acts only on a real mode change, so a repeated click on the already selected radio does
        /// not grow or shrink the window again.
        /// </summary>
        void ActivationModeChanged()
        {
            try
            {
                bool offline = OfflineSelected;
                if (offline && !_windowGrown)
                {
                    GrowWindow();
                }
                else if (!offline && _windowGrown)
                {
                    ShrinkWindow();
                }
                // The panel is shown or hidden after the resize, so by the time it becomes visible
                // GrowWindow has already placed it.
                if (_offlinePanel != null)
                {
                    _offlinePanel.Hidden = !offline;
                }
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.ActivationModeChanged", exObj));
            }
        }

        void GrowWindow()
        {
            // 16pt of air above and below the panel, so it does not sit flush
            // against the rest of the screen.
            nfloat margin = 16;
            // With the install section, add = 313 + 16 = 329, so a view 300pt tall becomes 629pt.
            nfloat add = PanelHeight + margin;
            ResizeDialogBy(add);
            _grownBy = add;
            _windowGrown = true;
            // Placed afterwards, once the window has actually grown, so the free
            // band measured along the way is the one that survived.
            PlacePanelInFreeBand();
        }

        void ShrinkWindow()
        {
            // Shrinks by the stored amount; the panel keeps its frame and the caller hides it.
            ResizeDialogBy(-_grownBy);
            _windowGrown = false;
            _grownBy = 0;
        }

        // Setting PreferredContentSize alone does not change the window's height,
        // so the window is resized to the new content area too. Shrinking runs
        // through the same route with a negative delta.
        void ResizeDialogBy(nfloat delta)
        {
            // A zero delta, such as a shrink when nothing was grown, changes nothing.
            if (delta == 0)
            {
                return;
            }

            // Width is kept and only the height changes: 300 + 329 gives 629, and a later -329
            // gives 300 again.
            CGSize frame = View.Frame.Size;
            var newSize = new CGSize(frame.Width, frame.Height + delta);
            PreferredContentSize = newSize;

            NSWindow window = View.Window;
            if (window != null)
            {
                // Saved so the Resizable bit cleared by LockWindowSize comes back cleared after
                // the temporary change.
                NSWindowStyle styleMask = window.StyleMask;
                // The window is locked against resizing, so it is briefly made
                // resizable with open content bounds, sized, then pinned to the
                // new size and its style mask restored.
                window.StyleMask |= NSWindowStyle.Resizable;
                window.ContentMinSize = new CGSize(0, 0);
                window.ContentMaxSize = new CGSize(100000, 100000);
                window.SetContentSize(newSize);
                // Setting min and max to the same size pins the content area, so the user cannot
                // drag the window to another height.
                window.ContentMinSize = newSize;
                window.ContentMaxSize = newSize;
                window.StyleMask = styleMask;
            }

            // Set the view's own frame too, so the panel's autoresizing and the
            // place the panel tucks itself into both see the window's real size.
            if (View.Frame.Height != newSize.Height)
            {
                // Runs only when the window resize did not already set the view to the new height.
                View.SetFrameSize(newSize);
            }

            // Logged on every resize through the error log, comparing the wanted size with the
            // view and window sizes actually reached.
            LogDll.WriteErrorLog(string.Format(
                "ActivateLicDlg.ResizeDialogBy: delta={0} wanted={1}x{2} viewNow={3}x{4} windowContentNow={5}",
                delta, newSize.Width, newSize.Height,
                View.Frame.Width, View.Frame.Height,
                window == null ? "no window" : window.ContentRectFor(window.Frame).Size.ToString()));
        }

        // Puts the offline panel in a strip of the screen that nothing else is
        // using, so it does not sit on top of the fields beneath it. Each control
        // is placed in the same coordinate space as the rest of the screen, which
        // is why this has to run after the window has grown: measuring before then
        // reads the window at its smaller size.
        void PlacePanelInFreeBand()
        {
            // Read after ResizeDialogBy, so this is the grown height.
            nfloat viewH = View.Frame.Height;

            // Gather what the rest of the screen occupies on the vertical axis.
            // Hidden views, views without a size and the panel itself are left out.
            var occupied = new List<CGRect>();
            // Only direct subviews of View are measured; controls nested deeper count through
            // their container's frame.
            foreach (NSView sub in View.Subviews)
            {
                if (ReferenceEquals(sub, _offlinePanel)) continue;
                if (sub.Hidden) continue;
                CGRect f = sub.Frame;
                // Zero-size views take no room, so they do not split or shrink a free strip.
                if (f.Height <= 0 || f.Width <= 0) continue;
                occupied.Add(f);
            }

            // Sort by bottom edge and walk upward to find the tallest gap between
            // occupied bands.
            occupied.Sort((a, b) => a.Y.CompareTo(b.Y));

            // Merge overlaps so the free-gap calculation below is not fooled by two
            // controls that sit on top of each other.
            var merged = new List<CGRect>();
            // Each rectangle is reduced to its vertical span, and overlapping or touching spans
            // are merged: 10–40, 30–60, 80–100 become 10–60 and 80–100.
            foreach (var f in occupied)
            {
                if (merged.Count > 0)
                {
                    CGRect prev = merged[merged.Count - 1];
                    if (f.Y <= prev.Y + prev.Height)
                    {
                        nfloat top = NMath.Max(prev.Y + prev.Height, f.Y + f.Height);
                        merged[merged.Count - 1] = new CGRect(0, prev.Y, 1, top - prev.Y);
                        continue;
                    }
                }
                merged.Add(new CGRect(0, f.Y, 1, f.Height));
            }

            // 8 is the fallback bottom when no positive gap is found; an empty subview list still
            // gives bestY 0 through the top-gap check.
            nfloat bestY = 8;
            nfloat bestGap = 0;
            nfloat cursor = 0;
            foreach (CGRect f in merged)
            {
                // Gap from the top of the last band to the bottom of the next; for the merged
                // example in a 200pt view the gaps are 10 (0–10) and 20 (60–80).
                nfloat gap = f.Y - cursor;
                if (gap > bestGap)
                {
                    bestGap = gap;
                    bestY = cursor;
                }
                // Taking the maximum keeps the cursor at the highest top seen so far.
                cursor = NMath.Max(cursor, f.Y + f.Height);
            }
            // And the strip above the topmost control.
            nfloat topGap = viewH - cursor;
            // For the example the strip above the last band is 200 - 100 = 100, the largest, so
            // bestY becomes 100.
            if (topGap > bestGap)
            {
                bestGap = topGap;
                bestY = cursor;
            }

            // Centre the panel in the largest free band rather than dropping it at
            // the bottom edge.
            nfloat offlinePanelWidth = View.Frame.Width - 27 * 2;
            if (bestGap >= PanelHeight)
            {
                // Centres the panel when it fits: a 400pt gap starting at 120 with a 313pt panel
                // gives bestY = 120 + 43.5 = 163.5.
                bestY = bestY + (bestGap - PanelHeight) / 2;
            }
            else
            {
                // When the strip is too small the panel keeps the strip's bottom as its origin and
                // may overlap the controls above it.
                LogDll.WriteErrorLog(string.Format(
                    "ActivateLicDlg: largest free band is only {0}pt, panel needs {1}pt (view height {2})",
                    bestGap, PanelHeight, viewH));
            }

            // Keeps the panel inside the view: if bestY + 313 exceeds the view height, the panel
            // is pulled down to end at the top edge, but not below 0.
            if (bestY + PanelHeight > viewH)
            {
                bestY = ActivateLicDlg.NMath.Max(0, viewH - PanelHeight);
            }
            if (bestY < 0)
            {
                bestY = 0;
            }

            _offlinePanel.Frame = new CGRect(27, bestY, offlinePanelWidth, PanelHeight);
            LogDll.WriteErrorLog(string.Format(
                "ActivateLicDlg.PlacePanelInFreeBand: viewHeight={0} bestBand={1}pt panelHeight={2} panelFrame={3} hidden={4}",
                viewH, bestGap, PanelHeight, _offlinePanel.Frame, _offlinePanel.Hidden));

            // Children are positioned within the panel from the top down, each
            // box followed by its Copy / Install button.
            nfloat width = offlinePanelWidth;
            // Children are placed from the panel's top down; with height 313 the rows land at 292,
            // 208, 171, 147, 43 and 6.
            nfloat y = PanelHeight;

            // Step 1 row, with the question mark to the right of its label.
            y -= 21; // Space for label.
            // The label leaves 26pt on the right for the 22pt help button and a 4pt gap; the
            // button sits 1pt lower to line up with the text.
            _stepOneLabel.Frame = new CGRect(0, y, width - 26, LabelHeight);
            _helpButton.Frame = new CGRect(width - 22, y - 1, 22, 22);

            // Request code box across the full width.
            y -= 84;
            _requestScroll.Frame = new CGRect(0, y, width, RequestBoxHeight);
            // Copy sits at the right, below the request code box.
            y -= 37;
            // Copy is right-aligned under the request box, at width - 69.
            _copyButton.Frame = new CGRect(width - ButtonWidth, y, ButtonWidth, ButtonHeight);

            if (ShowInstallSection)
            {
                // Skip 24.
                y -= 24;

                // Step 2 row.
                _stepTwoLabel.Frame = new CGRect(0, y, width, LabelHeight);

                // Code input box above its Install button.
                y -= 104;
                // The code box sits 104pt below the step two label: its 100pt height plus 4pt of
                // spacing.
                _codeScroll.Frame = new CGRect(0, y, width, InstallBoxHeight);
                y -= 37;
                // After this step y is 6, the bottom room left inside the 313pt panel.
                _installButton.Frame = new CGRect(width - ButtonWidth, y, ButtonWidth, ButtonHeight);
            }
        }

        void SetRequestArea(bool enabled, string text)
        {
            // Before BuildOfflinePanel has run there is nothing to update.
            if (_requestView == null)
            {
                return;
            }
            // A null text becomes empty, which also leaves CopyRequestClicked with nothing to
            // copy.
            _requestView.Value = text ?? string.Empty;
            _requestView.Selectable = enabled;
            // Enabled text is white when iBKModeG is 2 and black otherwise; disabled text always
            // uses the system disabled colour.
            _requestView.TextColor = enabled ? ConstantsDll.iBKModeG == 2 ? NSColor.White : NSColor.Black : NSColor.DisabledControlText;
            if (_copyButton != null)
            {
                // Copy follows the request area, so it is only usable while a real request code is
                // shown.
                _copyButton.Enabled = enabled;
            }
        }

        // Offline activation, step one. Asks msapp for a request code for the
        // licence key the user typed, so it runs after they pressed Apply.
        internal int RunOfflineRequest()
        {
            // A key that matches neither edition stops here before msapp is run.
            var productName = ConstantsDll.PRODUCTNAMELIC;
            // Reads the globals ApplyButtonClick stores just before calling this; the uppercased
            // key is used only for the hash compare.
            var madeUpper = ConstantsDll.strLicG.ToUpper();
            // The hash compare only decides whether to go on: a key matching neither hash returns
            // 1 before the program is run.
            if (Constants.class1Obj.GetEncryptedEmail(ConstantsDll.strEmailG, ConstantsDll.HASHCODE1) == madeUpper)
            {
                productName = ConstantsDll.PRODUCTNAMELIC;
            }
            else if (Constants.class1Obj.GetEncryptedEmail(ConstantsDll.strEmailG, ConstantsDll.HASHCODE2) == madeUpper)
            {
                productName = ConstantsDll.PRODUCTNAMELIC;
            }
            else
            {
                return 1;
            }

            string output;
            int exit = RunMsapp("5 " + Quote(ConstantsDll.strEmailG) + " " + Quote(ConstantsDll.strLicG) + " " + Quote(productName), out output);

            // Success needs exit code 0 and non-blank output; exit 0 with empty output falls
            // through to the default message and returns 2.
            if (exit == 0 && !string.IsNullOrWhiteSpace(output))
            {
                SetRequestArea(true, output.Trim());
                Warn("Request code generated", "Copy the request code and open the activation page on a computer with internet access. Paste the activation code you receive into step 2.",
                     NSAlertStyle.Informational);
                return 0;
            }

            string failure;
            switch (exit)
            {
                case 2:  failure = ConstantsDll.TENTHREEEIGHTTWO; break;
                case 3:  failure = ConstantsDll.TENTHREEEIGHTTHREE; break;
                case 5:  failure = ConstantsDll.TENTHREEEIGHTFIVE; break;
                case 32: failure = "This computer could not be identified, so it cannot be activated offline. Please contact support.";
                    break;
                default: failure = ConstantsDll.TENTHREEEIGHTONE; break;
            }
            // On failure the area goes back to the placeholder and Copy is disabled, so an older
            // code cannot still be copied.
            SetRequestArea(false, RequestPlaceholder);
            Warn("Could not create the request code", failure, NSAlertStyle.Warning);
            return 2;
        }

        // Offline activation, step two. Hands the pasted code back to msapp, then
        // records the licence for the edition the key belongs to.
        void InstallClicked()
        {
            try
            {
                string email;
                string licKey;
                string productName;
                // Re-reads the text fields instead of the globals; the key returned is already
                // uppercased.
                if (!ReadAndValidateInputs(out email, out licKey, out productName))
                {
                    return;
                }

                // The product name is always PRODUCTNAMELIC and PRODUCTNAMEDIR joined by a comma,
                // the same value VerifyOfflineLicence sends.
                productName = ConstantsDll.PRODUCTNAMELIC + "," + ConstantsDll.PRODUCTNAMEDIR;

                // All whitespace is removed from the pasted code, so a code broken across several
                // lines is joined back into one string.
                var code = (_codeView.Value ?? string.Empty).Trim();
                code = System.Text.RegularExpressions.Regex.Replace(code, @"\s+", "");
                if (code.Length == 0)
                {
                    Warn("Activation code is missing", "Paste the activation code you received into step 2.",
                         NSAlertStyle.Warning);
                    return;
                }

                string output;
                // Mode 6 takes four quoted arguments: email, uppercased key, product name pair and
                // activation code.
                int exit = RunMsapp("6 " + Quote(email) + " " + Quote(licKey) + " "
                                    + Quote(productName) + " " + Quote(code), out output);
                // RunMsapp never returns null output (empty on failure), so the Trim here cannot
                // throw.
                ConstantsDll.NINE25 = output.Trim();

                // Work out the edition with the same hash compare the online route uses.
                int prodtype = 1;
                if (exit == 0)
                {
                    if (Constants.class1Obj.GetEncryptedEmail(email, ConstantsDll.HASHCODE1) == licKey)
                    {
                        prodtype = 2;
                    }
                    else if (Constants.class1Obj.GetEncryptedEmail(email, ConstantsDll.HASHCODE2) == licKey)
                    {
                        prodtype = 3;
                    }

                    // The final argument is 1 here, against 0 on the online path.
                    if (Constants.class1Obj.ActivateLic(prodtype, email, licKey, 1))
                    {
                        // Same title and detail pairing as the online success alert, passed
                        // through Warn's title-then-detail order.
                        Warn(ConstantsDll.TENTHREESEVEN, ConstantsDll.TENTHREESIX,
                             NSAlertStyle.Informational);

                        RaiseHideActButton();
                        ConstantsDll.strProdTypeG = prodtype.ToString();
                        DismissViewController(this);
                    }
                    else
                    {
                        Warn("Activation failed", "The activation code was accepted but the licence could not be saved.",
                             NSAlertStyle.Warning);
                    }
                    return;
                }

                // Any nonzero exit, including -1 when the program could not run, goes through
                // DescribeInstallFailure.
                Warn("Activation failed", DescribeInstallFailure(exit),
                     NSAlertStyle.Warning);
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.InstallClicked", exObj));
                Warn("Activation failed", ConstantsDll.TENTHREEEIGHTONE, NSAlertStyle.Warning);
            }
        }

        /// <summary>
        /// Maps mode 6 exit codes 42 and 51 to 57 to messages; every other code gets the generic
        /// failure text.
        /// </summary>
        static string DescribeInstallFailure(int code)
        {
            switch (code)
            {
                case 42: return "The activation code is missing.";
                case 51: return "The activation code is incomplete. Copy the whole code, with nothing missing.";
                case 52: return "That activation code is not valid. Please generate a new request code and try again.";
                case 53: return "That activation code belongs to a different computer.";
                case 54: return "This licence has expired.";
                case 55: return "The system clock appears to be wrong. Please correct the date and time, then try again.";
                case 56: return "This computer could not be identified. Please contact support.";
                case 57: return "This activation code was issued for a different version of the product. Please contact support.";
                default: return ConstantsDll.TENTHREEEIGHTONE;
            }
        }

        // Reads and validates the email and licence key the same way
        // ApplyButtonClick does.
        bool ReadAndValidateInputs(out string email, out string licKey, out string productName)
        {
            // Same whitespace removal as ApplyButtonClick, but the key is uppercased here, while
            // ApplyButtonClick stores it as typed.
            email = System.Text.RegularExpressions.Regex.Replace(EmailText.StringValue ?? string.Empty, @"\s+", "");
            email = email.Trim();
            licKey = System.Text.RegularExpressions.Regex.Replace(LicText.StringValue ?? string.Empty, @"\s+", "").ToUpper();
            licKey = licKey.Trim();
            // Always null on return; the caller sets its own product name.
            productName = null;

            if (email.Length == 0)
            {
                // The message goes in as the alert title with a null detail, which Warn turns into
                // an empty string.
                Warn("Email id is missing. Please enter Email id.", null, NSAlertStyle.Warning);
                return false;
            }
            if (licKey.Length == 0)
            {
                Warn("License key is missing. Please enter License key.", null, NSAlertStyle.Warning);
                return false;
            }
            return true;
        }

        // The result of asking whether the installed licence is one that was
        // activated offline.
        //
        //   Valid      offline, and the check accepted it
        //   NotOffline not an offline licence, or the check could not run
        //   Invalid    offline, but it no longer verifies
        internal enum OfflineLicenceState
        {
            /// <summary>
            /// Returned when the program exits 0.
            /// </summary>
            Valid,
            /// <summary>
            /// Returned for exit code 8, and for -1 when the program could not be started.
            /// </summary>
            NotOffline,
            /// <summary>
            /// Returned for every other exit code, with a message from DescribeVerifyFailure.
            /// </summary>
            Invalid
        }

        // Uses the email and licence key already saved against this product.
        internal static OfflineLicenceState VerifyOfflineLicence(out string message)
        {
            // Assigned because it is an out parameter; the inner overload sets it again.
            message = null;
            return VerifyOfflineLicence(ConstantsDll.strEmailG, ConstantsDll.strLicG, out message);
        }

        /// <summary>
        /// Mode 7 checks the stored licence; null email or key become "" through Quote.
        /// </summary>
        internal static OfflineLicenceState VerifyOfflineLicence(string email, string licKey, out string message)
        {
            message = null;
            string output;
            string productName = ConstantsDll.PRODUCTNAMELIC + "," + ConstantsDll.PRODUCTNAMEDIR;
            int exit = RunMsappStatic("7 " + Quote(email) + " " + Quote(licKey) + " " + Quote(productName), out output);

            // -1 means msapp could not be run, 8 that the licence is not an offline one.
            if (exit == -1 || exit == 8)
            {
                return OfflineLicenceState.NotOffline;
            }
            // Only exit code 0 counts as a verified offline licence.
            if (exit == 0)
            {
                return OfflineLicenceState.Valid;
            }

            // The reason is both returned and written to the log with its exit code.
            message = DescribeVerifyFailure(exit);
            LogDll.WriteErrorLog("offline licence check failed (" + exit + "): " + message);
            return OfflineLicenceState.Invalid;
        }

        // Reports why the msapp 7 verification failed.
        static string DescribeVerifyFailure(int code)
        {
            // Maps mode 7 exit codes 51 to 59 to messages; any other code gets the generic failure
            // text.
            switch (code)
            {
                case 51: return "The stored licence file is damaged. Please activate again.";
                case 52: return "The stored licence is not valid. Please activate again.";
                case 53: return "This licence was activated on a different computer. Please activate this computer.";
                case 54: return "Your licence has expired.";
                case 55: return "Your system clock appears to be wrong. Please correct the date and time, then start the application again.";
                case 56: return "This computer could not be identified. Please contact support.";
                case 57: return "The stored licence was issued for a different version of the product. Please contact support.";
                case 58: return "The stored licence is for a different email address or licence key. Please activate again.";
                case 59: return "The stored licence is for a different edition of the product. Please contact support.";
                default: return ConstantsDll.TENTHREEEIGHTONE;
            }
        }

        /// <summary>
        /// Static twin of RunMsapp so VerifyOfflineLicence can run without a dialog instance; it
        /// returns -1 with empty output when the process is null or throws.
        /// </summary>
        static int RunMsappStatic(string arguments, out string output)
        {
            output = string.Empty;
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = ConstantsDll.efl,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        LogDll.WriteErrorLog("ActivateLicDlg: msapp did not start (offline verify)");
                        return -1;
                    }
                    // Reads stdout to the end before waiting, so a large output cannot stall the
                    // child.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.RunMsappStatic", exObj));
                return -1;
            }
        }

        /// <summary>
        /// Used by RunOfflineRequest and InstallClicked; the output is set to empty first so it is
        /// never null, even when -1 is returned.
        /// </summary>
        int RunMsapp(string arguments, out string output)
        {
            output = string.Empty;
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = ConstantsDll.efl,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        LogDll.WriteErrorLog("ActivateLicDlg: msapp did not start");
                        return -1;
                    }
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.RunMsapp", exObj));
                return -1;
            }
        }

        /// <summary>
        /// Null or empty gives "" in quotes; embedded double quotes are removed rather than
        /// escaped, so a"b becomes "ab".
        /// </summary>
        static string Quote(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            return "\"" + value.Replace("\"", string.Empty) + "\"";
        }

        // Places the request code on the clipboard.
        void CopyRequestClicked()
        {
            try
            {
                // Returns without touching the clipboard when the request box is empty.
                string text = (_requestView.Value ?? string.Empty).Trim();
                if (text.Length == 0)
                {
                    return;
                }
                var board = NSPasteboard.GeneralPasteboard;
                // Declaring the type clears the general pasteboard before the UTF-8 text is
                // written.
                board.DeclareTypes(new[] { "public.utf8-plain-text" }, null);
                board.SetStringForType(text, "public.utf8-plain-text");
            }
            catch (Exception exObj)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in ActivateLicDlg.CopyRequestClicked", exObj));
            }
        }

        /// <summary>
        /// Chooses the icon from the style (StatusAvailable for informational, Caution otherwise)
        /// and disposes the alert after it closes.
        /// </summary>
        void Warn(string title, string detail, NSAlertStyle style)
        {
            using (var alert = new NSAlert
            {
                AlertStyle = style,
                MessageText = title,
                InformativeText = detail ?? string.Empty,
                Icon = NSImage.ImageNamed(style == NSAlertStyle.Informational ? NSImageName.StatusAvailable : NSImageName.Caution),
            })
            {
                alert.RunModal();
            }
        }

        // Local maximum to avoid relying on whatever aliases the runtime exposes.
        static class NMath
        {
            /// <summary>
            /// Used by the band merge and the top clamp in PlacePanelInFreeBand; when the values
            /// are equal it returns b.
            /// </summary>
            public static nfloat Max(nfloat a, nfloat b) { return a > b ? a : b; }
        }
    }
}

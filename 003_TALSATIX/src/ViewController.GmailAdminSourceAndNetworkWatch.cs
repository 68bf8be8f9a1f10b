/*
 * Connects the Gmail API source and builds the folder tree, either from the signed-in account or,
 * through a Google Workspace domain administrator, from each user's mailbox. It also adds small UI
 * helpers: eye buttons on the password boxes and a case sensitive filter check box. While saving,
 * it checks that the internet is still reachable. A background watch thread probes every three
 * seconds and, after two failed checks in a row, calls WaitForInternet, which holds a static lock
 * and asks the user through a main-thread dialog until the connection returns or the user stops.
 * Tree filling hands every UI update to the main thread with BeginInvokeOnMainThread. All password
 * reveal entries share the _passwordReveals list and a single timer that exists only while some
 * entry is revealed.
 */
using System.Threading;
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Net.NetworkInformation;
using CoreGraphics;
using System.Net.Http;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Points GmailApiSource at the signed-in account and then connects. On success it sets
        /// iLibFlag to 1 and returns ConstantsDll.ZEDL. A false Connect or any exception is logged
        /// and returns 1, and iLibFlag is left unchanged.
        /// </summary>
        public int ConnectGmailApiSourceAfterSignIn()
        {
            try
            {
                GmailApiSource.UseSignedInAccount();
                if (!GmailApiSource.Connect())
                {
                    LogDll.WriteErrorLog(" Gmail source: signed in but could not reach the Gmail API in VC.GAS.001");
                    return 1;
                }

                iLibFlag = 1;
                return ConstantsDll.ZEDL;
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.GAS.002");
                return 1;
            }
        }

        public int FillDataForTab2TreeGmailApi()
        {
            // Hangs the signed-in account's folders directly under nodeTree with an empty email.
            // The admin path calls the same helper with a user node and that user's address
            // instead.
            return AddGmailApiFolders(nodeTree, "");
        }

        // The folders of the signed-in Gmail account become the tree nodes.
        private int AddGmailApiFolders(Node root, String email)
        {
            try
            {
                // Ids start at 102 on every call and rise by one for each folder or group node,
                // shared by ref with GetOrAddGmailApiGroupNode. Every node gets 101 as its root
                // id.
                long nTreeId = 102;
                long nTreeRootId = 101;
                List<string> folders = GmailApiSource.ListFolders();
                // The lookup ignores case, so "Work/Notes" and "work/notes" count as one folder
                // and the second is skipped below. A group node created earlier for a path also
                // blocks a later real folder with that same path, and that folder's count is never
                // added.
                Dictionary<string, Node> nodesByName = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);

                foreach (string folderName in folders)
                {
                    // Setting Tab2StopFlag to 1 ends the listing early. Nodes already added stay
                    // in the tree, and the method still returns 0.
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                    if (string.IsNullOrWhiteSpace(folderName) || nodesByName.ContainsKey(folderName))
                    {
                        continue;
                    }

                    int nMsgCount = GmailApiSource.GetFolderMessageCount(folderName);

                    // For "Projects/Alpha/Notes" the node is named "Notes" and its parent path is
                    // "Projects/Alpha", which is found or created with "Projects" above it. A
                    // slash at index 0 puts the node under root, named by the text after the
                    // slash. A name without any slash also goes straight under root.
                    int folderNameIndex = folderName.LastIndexOf('/');
                    string lastNode = folderNameIndex >= 0 ? folderName.Substring(folderNameIndex + 1) : folderName;

                    Node parentNode = folderNameIndex > 0
                        ? GetOrAddGmailApiGroupNode(folderName.Substring(0, folderNameIndex), nodesByName, ref nTreeId, nTreeRootId, root, email)
                        : root;

                    // The shown name is the last segment followed by the count, placed between
                    // ConstantsDll.TENTWONINE and ConstantsDll.TENTWOEIGHT.
                    string strDisplayName = lastNode + ConstantsDll.TENTWONINE + nMsgCount + ConstantsDll.TENTWOEIGHT;

                    //Show the folder being read to the user
                    Tab2StatusText = folderName;
                    // The status update is queued rather than awaited, so listing goes on without
                    // waiting for the screen.
                    BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        UpdateTab2Status();
                    }));

                    // The full path is used as both the key and the path of a folder node. Group
                    // nodes pass 0 in the message count position and 2 in the position after it,
                    // where folder nodes pass 0.
                    Node objNode = new Node(strDisplayName, folderName, "", nTreeId, nTreeRootId, 1, 0, nMsgCount, 0, folderName, email, "", 0, "", "");

                    if (objNode == null)
                    {
                        LogDll.WriteErrorLog("Null reference in VC.GAS.003");
                        continue;
                    }

                    objNode.Parent = parentNode;
                    objNode.State = 2;
                    nTreeId++;
                    // iTotMsgFilesCount is never reset here. When the admin path calls this method
                    // once per user, every user's folders add to one total.
                    iTotMsgFilesCount += nMsgCount;
                    //Add to the tree
                    parentNode.NodeList.Add(objNode);
                    // Registering the full path lets a later "A/B/C" find this node as its parent
                    // instead of creating a separate group node.
                    nodesByName[folderName] = objNode;

                    // A refresh is queued after each folder, so the tree grows on screen while the
                    // listing continues.
                    BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        RefreshTab2();
                    }));
                }
            }
            catch (Exception objException)
            {
                // Any exception ends the listing with 1. Nodes added before the exception remain
                // in the tree.
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.GAS.004");
                return 1;
            }

            return 0;
        }

        // Gives a slash separated folder path a node in the tree, adding its parents as needed.
        private Node GetOrAddGmailApiGroupNode(string path, Dictionary<string, Node> nodesByName, ref long treeID, long treeRootID, Node root, String email)
        {
            // Recursion stops at any path already known, whether it is a real folder or an earlier
            // group node.
            if (nodesByName.TryGetValue(path, out Node existing))
            {
                return existing;
            }

            int slashIndex = path.LastIndexOf('/');
            string name = slashIndex >= 0 ? path.Substring(slashIndex + 1) : path;
            // For an unknown "A/B", the method first recurses on "A", which attaches to root and
            // takes id N. "A/B" then takes N+1, so a parent group always receives a smaller id
            // than its children.
            Node parent = slashIndex > 0
                ? GetOrAddGmailApiGroupNode(path.Substring(0, slashIndex), nodesByName, ref treeID, treeRootID, root, email)
                : root;

            Node groupNode = new Node(name, path, "", treeID, treeRootID, 1, 0, 0, 2, path, email, "", 0, "", "");
            groupNode.Parent = parent;
            groupNode.State = 2;
            treeID++;
            parent.NodeList.Add(groupNode);
            nodesByName[path] = groupNode;
            return groupNode;
        }

        // Adds the eye button next to each password box so the password can be checked for
        // typos.
        private void SetupPasswordReveal()
        {
            try
            {
                // AddPasswordReveal quietly returns for a field that is null or has no superview.
                // If one field throws, the fields after it are skipped and the error is logged.
                AddPasswordReveal(Tab1Pass);
                AddPasswordReveal(Tab2Box3PassEdit);
                AddPasswordReveal(Tab2Box4PassEdit);
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.SPR.001");
            }
        }

        private void AddPasswordReveal(NSTextField secure)
        {
            if (secure == null || secure.Superview == null)
            {
                return;
            }

            // Lays a hidden plain field exactly over the secure one and adds an eye button at its
            // right edge. Both are recorded in a PasswordReveal entry, and observers make them
            // follow the secure field's hidden and enabled changes.
            NSView superview = secure.Superview;
            CGRect frame = secure.Frame;

            PasswordReveal reveal = new PasswordReveal();
            reveal.Secure = secure;

            //Plain text version of the secure box, same position and size. It shows what is
            //being typed when the eye button is used; the secure box stays in place.
            NSTextField plain = new NSTextField(frame);
            plain.Font = secure.Font;
            plain.Bezeled = secure.Bezeled;
            plain.BezelStyle = secure.BezelStyle;
            plain.DrawsBackground = secure.DrawsBackground;
            plain.Editable = true;
            plain.Selectable = true;
            plain.Hidden = true;
            plain.AutoresizingMask = secure.AutoresizingMask;
            plain.PlaceholderString = secure.PlaceholderString ?? string.Empty;
            plain.Cell.Scrollable = true;
            plain.Cell.UsesSingleLineMode = true;
            plain.Cell.LineBreakMode = NSLineBreakMode.Clipping;
            // Every edit in the plain field is written straight back to the secure field, so the
            // secure field keeps the typed value while the plain one is showing.
            plain.Changed += delegate
            {
                reveal.Secure.StringValue = reveal.Plain.StringValue;
            };
            // The plain field is stacked just above the secure field and the button above the
            // plain field, so the button stays clickable whichever field is shown.
            superview.AddSubview(plain, NSWindowOrderingMode.Above, secure);
            reveal.Plain = plain;

            // The button is square, at most 22 points wide, and 2 points smaller than the field on
            // short fields: a 20 point field gives 18, a 30 point field gives 22. It sits 3 points
            // in from the right edge, centred vertically. For Y 10 and height 30 its y is 10 + (30
            // - 22) / 2 = 14.
            nfloat buttonSide = (nfloat)Math.Min(22.0, frame.Height - 2);
            NSButton toggle = new NSButton(new CGRect(
                frame.Right - buttonSide - 3,
                frame.Y + (frame.Height - buttonSide) / 2,
                buttonSide,
                buttonSide));
            toggle.Bordered = false;
            toggle.BezelStyle = NSBezelStyle.RegularSquare;
            toggle.ToolTip = "Show password";
            // MinXMargin keeps the button pinned to the right edge when the view widens. The
            // vertical margins are copied from the secure field, so the button moves up and down
            // with it.
            toggle.AutoresizingMask = NSViewResizingMask.MinXMargin | (secure.AutoresizingMask & (NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxYMargin));
            toggle.SetButtonType(NSButtonType.MomentaryChange);
            toggle.Activated += delegate
            {
                TogglePasswordReveal(reveal);
            };
            superview.AddSubview(toggle, NSWindowOrderingMode.Above, plain);
            reveal.Toggle = toggle;
            UpdatePasswordToggleLook(reveal);

            //Follows the secure box being hidden or disabled.
            reveal.Observers.Add(secure.AddObserver("hidden", NSKeyValueObservingOptions.New, delegate (NSObservedChange change)
            {
                SyncPasswordRevealState(reveal);
            }));
            reveal.Observers.Add(secure.AddObserver("enabled", NSKeyValueObservingOptions.New, delegate (NSObservedChange change)
            {
                SyncPasswordRevealState(reveal);
            }));

            _passwordReveals.Add(reveal);
            // The first sync runs immediately, so a secure field that starts hidden or disabled
            // hides or disables its helpers at once.
            SyncPasswordRevealState(reveal);
        }

        private void TogglePasswordReveal(PasswordReveal reveal)
        {
            try
            {
                // Turning reveal on copies the secure text across. Turning it off needs no copy,
                // because the plain field's Changed handler already keeps the secure field
                // current.
                reveal.Revealed = !reveal.Revealed;

                if (reveal.Revealed)
                {
                    //Copy what was already typed into the secure box across.
                    reveal.Plain.StringValue = reveal.Secure.StringValue ?? string.Empty;
                }

                SyncPasswordRevealState(reveal);
                UpdatePasswordToggleLook(reveal);

                // Focus moves to whichever field is now showing, with the caret after the last
                // character, so typing carries on where it stopped. This is skipped while the
                // field is not in a window.
                NSTextField editField = reveal.Revealed ? reveal.Plain : reveal.Secure;
                if (editField.Window != null)
                {
                    editField.Window.MakeFirstResponder(editField);
                    if (editField.CurrentEditor != null)
                    {
                        editField.CurrentEditor.SelectedRange = new NSRange(editField.StringValue.Length, 0);
                    }
                }

                // The timer is updated last, after Revealed has changed, because it checks the
                // whole list of entries.
                UpdatePasswordRevealTimer();
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.TPR.001");
            }
        }

        //The plain box only shows while the secure box is not hidden and the password is
        //revealed; the plain box and the eye button follow the secure box's enabled state.
        private void SyncPasswordRevealState(PasswordReveal reveal)
        {
            try
            {
                bool secureVisible = !reveal.Secure.Hidden;

                // Hiding the secure field while its password is revealed, as
                // ApplyGmailAdminSourceControls does to Tab1Pass, also switches reveal off. The
                // password is therefore masked again when the field shows up later.
                if (!secureVisible && reveal.Revealed)
                {
                    reveal.Revealed = false;
                    UpdatePasswordToggleLook(reveal);
                    UpdatePasswordRevealTimer();
                }

                // The plain field shows only when the secure field is visible and revealed. The
                // button shows whenever the secure field is visible.
                reveal.Plain.Hidden = !secureVisible || !reveal.Revealed;
                reveal.Toggle.Hidden = !secureVisible;
                reveal.Plain.Enabled = reveal.Secure.Enabled;
                reveal.Toggle.Enabled = reveal.Secure.Enabled;
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.SPRS.001");
            }
        }

        //An eye with a slash through it while the password is readable, an open eye while it
        //is hidden. System symbols are only used from macOS 11; otherwise the button shows text.
        private void UpdatePasswordToggleLook(PasswordReveal reveal)
        {
            // The tooltip text is also passed as the symbol's accessibility description.
            reveal.Toggle.ToolTip = reveal.Revealed ? "Hide password" : "Show password";

            NSImage symbol = null;
            try
            {
                // Both the version check and the catch lead to the text fallback when no symbol
                // image can be had.
                if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(11, 0, 0)))
                {
                    symbol = NSImage.GetSystemSymbol(reveal.Revealed ? "eye.slash" : "eye", reveal.Toggle.ToolTip);
                }
            }
            catch
            {
                symbol = null;
            }

            if (symbol != null)
            {
                reveal.Toggle.Image = symbol;
                reveal.Toggle.ImagePosition = NSCellImagePosition.ImageOnly;
                reveal.Toggle.Title = string.Empty;
                return;
            }

            // In the text fallback the button is widened to 36 points. It stays anchored to the
            // secure field's right edge with the same 3 point gap and keeps its y and height.
            reveal.Toggle.Image = null;
            reveal.Toggle.ImagePosition = NSCellImagePosition.NoImage;
            reveal.Toggle.Title = reveal.Revealed ? "Hide" : "Show";
            reveal.Toggle.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            CGRect toggleFrame = reveal.Toggle.Frame;
            nfloat textWidth = 36;
            reveal.Toggle.Frame = new CGRect(
                reveal.Secure.Frame.Right - textWidth - 3,
                toggleFrame.Y,
                textWidth,
                toggleFrame.Height);
        }

        //While any password is revealed, a repeating timer copies what is typed into the
        //secure box across to the plain box. The timer is stopped once nothing is revealed.
        private void UpdatePasswordRevealTimer()
        {
            bool anyRevealed = _passwordReveals.Exists(r => r.Revealed);

            // At most one timer exists. A call while a timer is already running and some entry is
            // revealed does nothing.
            if (anyRevealed && _passwordRevealTimer == null)
            {
                // Fires every 0.3 seconds on the run loop of the thread that created it, which is
                // where the reveal toggling happens.
                _passwordRevealTimer = NSTimer.CreateRepeatingScheduledTimer(0.3, delegate (NSTimer timer)
                {
                    foreach (PasswordReveal reveal in _passwordReveals)
                    {
                        if (!reveal.Revealed)
                        {
                            continue;
                        }

                        //The plain box is only updated while it is not being typed into.
                        if (reveal.Plain.CurrentEditor == null)
                        {
                            // A non-null CurrentEditor means the plain field is being edited.
                            // Overwriting it then would replace the text under the user's cursor.
                            string typed = reveal.Secure.StringValue ?? string.Empty;
                            // The comparison avoids setting the same text again on every tick.
                            if (reveal.Plain.StringValue != typed)
                            {
                                reveal.Plain.StringValue = typed;
                            }
                        }
                    }
                });
            }
            else if (!anyRevealed && _passwordRevealTimer != null)
            {
                // Invalidate stops the firing. Clearing the field lets the next reveal create a
                // fresh timer.
                _passwordRevealTimer.Invalidate();
                _passwordRevealTimer = null;
            }
        }

        // ------------------------------------------------------------------
        //  Internet connection checks, used while saving
        // ------------------------------------------------------------------

        // Machine wide check. Fails straight away when the operating system reports no network,
        // otherwise asks a few well known sites whether any of them answer. Any HTTP response,
        // whatever the status code, counts as reachable - only a failure to connect or a
        // timeout does not.
        public static bool IsInternetAvailable()
        {
            try
            {
                // When the operating system reports no network, the method returns false without
                // sending any HTTP request. If the check itself throws, the probes run instead.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }
            }
            catch
            {
                //ignore and go on...
            }

            // Probes are tried in order, and the first one that answers returns true. The result
            // is false only when every probe fails or times out.
            foreach (String probeUrl in InternetProbeUrls)
            {
                try
                {
                    // Each probe uses its own HttpClient and a HEAD request, so no body is
                    // downloaded. With a 4 second timeout on each of the two probes, an offline
                    // check can take about eight seconds.
                    using (HttpClient client = new HttpClient())
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, probeUrl))
                    {
                        client.Timeout = TimeSpan.FromSeconds(4);
                        // Blocks the calling thread until a response arrives or the timeout
                        // throws.
                        client.SendAsync(request).GetAwaiter().GetResult();
                        return true;
                    }
                }
                catch
                {
                    //ignore and go on...
                }
            }

            return false;
        }

        // Blocks until the internet connection is back, asking the user in a popup each time
        // it is still down. Returns false if the user asks for the process to stop.
        // Only one of these runs at a time.
        public bool WaitForInternet()
        {
            // The lock object is static, so it is shared by every ViewController instance. A
            // second caller waits here until the first returns, then checks StopFlag and the
            // connection again for itself.
            lock (_internetGate)
            {
                if (StopFlag)
                {
                    return false;
                }

                //Fast path first - the prompt is only shown once the connection is really missing.
                if (IsInternetAvailable())
                {
                    // ConstantsDll.NetNotAvl is true only while waiting. It is cleared on each
                    // true return but stays true when the user stops.
                    ConstantsDll.NetNotAvl = false;
                    return true;
                }

                ConstantsDll.NetNotAvl = true;
                bool stillDown = false;

                while (true)
                {
                    // bContinue starts as true, so if showing the dialog throws, the loop checks
                    // the connection and shows the dialog again instead of stopping.
                    bool bContinue = true;

                    try
                    {
                        // InvokeOnMainThread waits for the dialog to close, so this thread stays
                        // blocked, still holding the lock, until the user answers.
                        InvokeOnMainThread(() =>
                        {
                            bContinue = ShowInternetDownDialog(stillDown);
                        });
                    }
                    catch (Exception objException)
                    {
                        String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                        LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.WFI.001");
                    }

                    if (!bContinue)
                    {
                        // Setting StopFlag makes later WaitForInternet calls return false at once,
                        // and makes the watch loop skip its checks.
                        StopFlag = true;
                        LogDll.WriteLog("Saving stopped by the user after the internet connection was lost.");
                        return false;
                    }

                    if (IsInternetAvailable())
                    {
                        ConstantsDll.NetNotAvl = false;
                        return true;
                    }

                    // From the second dialog on, stillDown is true.
                    stillDown = true;
                }
            }
        }

        //Runs alongside the saving so a dropped connection is noticed even while the worker
        //thread is busy inside a long mail call. StopNetworkWatch only stops the loop from
        //starting another iteration. Only one of these exists at a time.
        private void StartNetworkWatch()
        {
            try
            {
                // StopNetworkWatch only clears the flag and the field. The new thread is created
                // and started right after.
                StopNetworkWatch();
                _networkWatchRunning = true;
                _networkWatchThread = new System.Threading.Thread(NetworkWatchLoop);
                // As a background thread it does not keep the process alive at exit.
                _networkWatchThread.IsBackground = true;
                _networkWatchThread.Name = "Saving network watch";
                _networkWatchThread.Start();
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.SNW.001");
            }
        }

        private void StopNetworkWatch()
        {
            _networkWatchRunning = false;
            _networkWatchThread = null;
        }

        private void NetworkWatchLoop()
        {
            int nFailCount = 0;

            while (_networkWatchRunning)
            {
                try
                {
                    // The thread sleeps first, so the first check runs about 3 seconds after the
                    // start.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));

                    //Stops once the saving report is done or the main thread has completed.
                    if (_savingReportCompleted || bMainThreadComplete)
                    {
                        _networkWatchRunning = false;
                        break;
                    }

                    // StopFlag skips the probe without leaving the loop, so the thread keeps
                    // waking every 3 seconds until one of the flags above ends it.
                    if (!_networkWatchRunning || StopFlag)
                    {
                        continue;
                    }

                    if (IsInternetAvailable())
                    {
                        nFailCount = 0;
                        continue;
                    }

                    //A single failed check isn't trusted on its own - only two checks in a row
                    //(a few seconds apart) are treated as the connection being down.
                    nFailCount++;
                    // A failure at 3 s gives a count of 1 and a failure at 6 s gives 2, which is
                    // reported. A success in between resets the count, so a drop is noticed after
                    // about 6 seconds plus probe time.
                    if (nFailCount < 2)
                    {
                        continue;
                    }

                    nFailCount = 0;
                    LogDll.WriteErrorLog(" Internet connection lost during saving in VC.NWL.001");
                    // The result is ignored. If the user chooses to stop, WaitForInternet has set
                    // StopFlag, and later iterations skip their checks.
                    WaitForInternet();
                }
                catch (Exception objException)
                {
                    String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                    LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.NWL.002");
                }
            }
        }

        // ------------------------------------------------------------------
        //  Gmail - Google Workspace super administrator as source
        // ------------------------------------------------------------------

        //True only for the Gmail service account source with the admin tick box captured.
        public bool IsGmailAdminSource()
        {
            // Both the SG source and the captured admin flag are required. A tick that was never
            // captured by CaptureGmailAdminFlag does not count.
            return (selectedSource == ConstantsDll.SG && bIAmAdminFlagGS);
        }

        //True wherever one of the Gmail API style accounts is used - the OAuth sources and
        //the domain administrator source.
        public bool UseGmailApiSourceWorker()
        {
            // The OAuth flag only counts for the MG and SG sources. The admin source counts
            // whatever the OAuth flag holds.
            return (((selectedSource == ConstantsDll.MG || selectedSource == ConstantsDll.SG) && ConstantsDll.bGmailOAuthSource) || IsGmailAdminSource());
        }

        //Only affects the Gmail service account source - every other source keeps the setup
        //tab exactly as it was.
        private void ApplyGmailAdminSourceControls()
        {
            try
            {
                if (selectedSource != ConstantsDll.SG)
                {
                    return;
                }

                HookGmailAdminToggle();

                // When ConstantsDll.strProdTypeG is "2", the admin tick box and its label are
                // hidden and the box is unticked.
                bool bAdminEligible = (ConstantsDll.strProdTypeG != "2");

                if (SourceAdminFlag != null)
                {
                    SourceAdminFlag.Hidden = !bAdminEligible;
                    if (!bAdminEligible)
                    {
                        SourceAdminFlag.State = NSCellStateValue.Off;
                    }
                }
                if (SourceAdminFlagText != null)
                {
                    SourceAdminFlagText.Hidden = !bAdminEligible;
                }

                // Unless the box is shown and ticked, only the email label is reset and nothing
                // else changes. This method itself never sets the hidden controls visible again.
                if (!(bAdminEligible && SourceAdminFlag != null && SourceAdminFlag.State == NSCellStateValue.On))
                {
                    if (Tab1EmailText != null)
                    {
                        Tab1EmailText.StringValue = "Email Address";
                    }
                    return;
                }

                if (GmailOAuthCheckSource != null)
                {
                    GmailOAuthCheckSource.Hidden = true;
                }
                if (GmailOAuthTextSource != null)
                {
                    GmailOAuthTextSource.Hidden = true;
                }
                if (GmailOAuthImageButtonSource != null)
                {
                    GmailOAuthImageButtonSource.Hidden = true;
                }

                //The admin route needs neither a password nor batch mode, so those controls
                //are hidden and batch mode is turned off.
                foreach (NSView objControl in new NSView[] { Tab1Pass, Tab1PassText, Tab1Help1, Help1, Tab1Box1PassHelp, Tab1BatchModeCheck, Tab1BatchModeCheckLabel })
                {
                    if (objControl != null)
                    {
                        objControl.Hidden = true;
                    }
                }
                if (Tab1BatchModeCheck != null)
                {
                    Tab1BatchModeCheck.State = NSCellStateValue.Off;
                }
                // Batch mode is switched off in ConstantsDll as well as on screen.
                ConstantsDll.bBatchModeFlag = false;

                if (Tab1EmailText != null)
                {
                    Tab1EmailText.StringValue = "Admin Email Address";
                }
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.AGASC.001");
            }
        }

        private void HookGmailAdminToggle()
        {
            // _gmailAdminToggleHooked makes sure the click handler is attached only once, even
            // though ApplyGmailAdminSourceControls can run many times.
            if (_gmailAdminToggleHooked || SourceAdminFlag == null)
            {
                return;
            }

            _gmailAdminToggleHooked = true;
            SourceAdminFlag.Activated += delegate (object sender, EventArgs e)
            {
                // The source is checked when the click happens, not when the handler is attached.
                if (selectedSource == ConstantsDll.SG)
                {
                    UpdateGmailSourceAuthenticationControls(false);
                }
            };
        }

        //True while the admin tick box is shown and ticked
        private bool GmailAdminTickedOnScreen()
        {
            // The Hidden check means a tick left on while the box is hidden does not count.
            return (selectedSource == ConstantsDll.SG && SourceAdminFlag != null && !SourceAdminFlag.Hidden && SourceAdminFlag.State == NSCellStateValue.On);
        }

        //Reads the admin tick box
        private void CaptureGmailAdminFlag()
        {
            // Uses the same test as GmailAdminTickedOnScreen and stores it in bIAmAdminFlagGS,
            // which IsGmailAdminSource reads.
            bIAmAdminFlagGS = selectedSource == ConstantsDll.SG
                              && SourceAdminFlag != null
                              && !SourceAdminFlag.Hidden
                              && SourceAdminFlag.State == NSCellStateValue.On;

            //An admin login never uses the plain OAuth source
            if (bIAmAdminFlagGS)
            {
                // Both OAuth flags are cleared. UseGmailApiSourceWorker still returns true through
                // IsGmailAdminSource.
                gmailOAuthSourceSelected = false;
                ConstantsDll.bGmailOAuthSource = false;
            }
        }

        public int GmailAdminLogin()
        {
            try
            {
                // Returns ConstantsDll.ZEDL on success and 2 on any failure, with the alert
                // already queued. Any earlier GmailApiSource session is dropped first, and
                // GmailWorkspaceAdmin is started for Tab1SourceEmail.
                GmailApiSource.Disconnect();
                GmailWorkspaceAdmin.Begin(Tab1SourceEmail);

                if (GmailWorkspaceAdmin.CheckAccess())
                {
                    return ConstantsDll.ZEDL;
                }

                // The consent page is only tried when the failure is an authorisation error and no
                // local key file is set.
                if (!GmailWorkspaceAdmin.LastErrorIsNotAuthorized || GmailWorkspaceAdmin.LocalKeyFile != null)
                {
                    //Not an authorisation failure, or the key file is the problem - nothing
                    //for the domain consent to fix
                    ShowGmailAdminLoginError(GmailWorkspaceAdmin.LastError);
                    return 2;
                }

                if (!WaitForGmailAdminConsent())
                {
                    return 2;
                }

                //A grant added moments ago can take a while to reach Google's servers, so
                //keep checking for a short time before giving up
                DateTime deadline = DateTime.Now.AddSeconds(120);
                while (true)
                {
                    if (GmailWorkspaceAdmin.CheckAccess())
                    {
                        return ConstantsDll.ZEDL;
                    }
                    if (DateTime.Now >= deadline)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(10000);
                }

                ShowGmailAdminLoginError("The domain was authorised, but Google Workspace has not applied it yet. Please wait a few minutes and log in again.\n\n" + GmailWorkspaceAdmin.LastError);
                return 2;
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.GAL.001");
                ShowGmailAdminLoginError(objException.GetBaseException().Message);
                return 2;
            }
        }

        //Opens the consent page in Safari and watches its tabs until the success or the error
        //page shows, giving up after ten minutes. Returns false unless the domain was authorised.
        private bool WaitForGmailAdminConsent()
        {
            string strConsentUrl = GmailWorkspaceAdmin.ConsentUrl();

            LogDll.WriteErrorLog(" Google Workspace admin: opening the authorisation page in VC.WGAC.001");
            try
            {
                // Runs the open command with ConstantsDll.brw and the consent URL joined into one
                // argument string.
                Process.Start("open", ConstantsDll.brw + " " + strConsentUrl);
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.WGAC.002");
                ShowGmailAdminLoginError("Could not open Safari for the authorisation page.");
                return false;
            }

            BeginInvokeOnMainThread(() =>
            {
                Tab1ConnectionStatusText.StringValue = "Waiting for the domain to be authorised in Safari. Please wait...";
            });

            // Safari's tabs are polled once a second for up to 600 seconds.
            DateTime deadline = DateTime.Now.AddSeconds(600);

            while (DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(1000);

                string[] safariTabUrls = null;
                try
                {
                    // A failure to read the tab URLs is logged and retried on the next second.
                    safariTabUrls = Constants.class1Obj.GetSafariTabUrls1();
                }
                catch (Exception objException)
                {
                    String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                    LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.WGAC.003");
                    //Ignore and try next round
                }

                if (safariTabUrls != null)
                {
                    // Matching is by prefix, ignoring case. Success is tested before error, so
                    // when both pages are open in different tabs, success wins.
                    bool bSucess = safariTabUrls.Any(u => u != null && u.StartsWith(ConstantsDll.GWADM_SUCCESS_URL, StringComparison.OrdinalIgnoreCase));
                    if (bSucess)
                    {
                        LogDll.WriteErrorLog(" Google Workspace admin: authorised in VC.WGAC.004");
                        BeginInvokeOnMainThread(() =>
                        {
                            BringWindowFront();
                        });
                        return true;
                    }

                    bool bFailure = safariTabUrls.Any(u => u != null && u.StartsWith(ConstantsDll.GWADM_ERROR_URL, StringComparison.OrdinalIgnoreCase));
                    if (bFailure)
                    {
                        LogDll.WriteErrorLog(" Google Workspace admin: authorisation page reported an error in VC.WGAC.005");
                        BeginInvokeOnMainThread(() =>
                        {
                            BringWindowFront();
                        });
                        ShowGmailAdminLoginError("Authorising the app for this Google Workspace domain did not complete. Please check that you signed in as a super administrator, then try again.");
                        return false;
                    }
                }
            }

            BeginInvokeOnMainThread(() =>
            {
                BringWindowFront();
            });
            ShowGmailAdminLoginError("The domain was not authorised within 10 minutes. Please log in again to retry.");
            return false;
        }

        private void ShowGmailAdminLoginError(string message)
        {
            // The alert is queued, not awaited, so the caller returns before the user closes it.
            // RunModal then runs on the main thread.
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    NSAlert alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                    alert.MessageText = "Google Workspace admin login failed";
                    // An empty or blank message is replaced with a general text.
                    alert.InformativeText = string.IsNullOrWhiteSpace(message) ? "Could not connect to the Google Workspace domain." : message;
                    alert.RunModal();
                }
                catch (Exception objException)
                {
                    String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                    LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.SGALE.001");
                }
            });
        }

        //Either lists the users of the domain, or adds the folders of each selected user's
        //mailbox under that user's branch.
        public int FillDataForTab2TreeGmailAdmin()
        {
            // The tree is cleared at the start in both modes, before anything else is tried.
            nodeTree.NodeList.Clear();
            nodeTree.State = 2;

            try
            {
                // When iOfficeAdminCount is 1, only the domain's users are listed. Otherwise each
                // user in OfficeAdminUserList gets a branch that holds their folders.
                if (iOfficeAdminCount == 1)
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        ChangeColumnName("Email Users");
                    });

                    List<string> users;
                    try
                    {
                        users = GmailWorkspaceAdmin.ListUsers();
                    }
                    catch (Exception objException)
                    {
                        String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                        LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.FDFT2GA.001");
                        ShowGmailAdminLoginError("Could not list the users of the domain.\n\n" + objException.GetBaseException().Message);
                        return 1;
                    }

                    foreach (string userEmail in users)
                    {
                        if (Tab2StopFlag == 1)
                        {
                            break;
                        }
                        // Every user node gets the id 99 and ConstantsDll.ZEDL as its root id.
                        Node objNode = new Node(userEmail, userEmail, userEmail, 99L, ConstantsDll.ZEDL, 1, ConstantsDll.ZEDL, 0, 0, userEmail, userEmail, "", 0, "", "");
                        objNode.State = 2;
                        objNode.Parent = nodeTree;
                        nodeTree.NodeList.Add(objNode);
                    }

                    BeginInvokeOnMainThread(() =>
                    {
                        RefreshTab2();
                    });
                    return ConstantsDll.ZEDL;
                }

                // A copy of the list is walked, so changes to OfficeAdminUserList during the
                // listing do not affect the loop.
                foreach (string userEmail in new List<string>(Constants.class1Obj.OfficeAdminUserList))
                {
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }

                    Node objNode = new Node(userEmail, userEmail, userEmail, 99L, ConstantsDll.ZEDL, 1, ConstantsDll.ZEDL, 0, 0, userEmail, userEmail, "", 0, "", "");
                    objNode.State = 2;
                    objNode.Parent = nodeTree;
                    nodeTree.NodeList.Add(objNode);

                    BeginInvokeOnMainThread(() =>
                    {
                        RefreshTab2();
                    });

                    // ConnectAsUser switches GmailApiSource to this user before AddGmailApiFolders
                    // reads through it, so the folders end up under the right branch.
                    if (!GmailApiSource.ConnectAsUser(userEmail))
                    {
                        // A single mailbox the administrator cannot open does not end the
                        // whole listing, its own branch simply stays without folders
                        LogDll.WriteErrorLog(" Could not open the mailbox of " + userEmail + ": " + GmailWorkspaceAdmin.LastError + " in VC.FDFT2GA.002");
                        continue;
                    }

                    // The return value is ignored. A user whose folder listing fails keeps
                    // whatever part of the branch was added.
                    AddGmailApiFolders(objNode, userEmail);
                }

                return ConstantsDll.ZEDL;
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.FDFT2GA.003");
                return 1;
            }
            finally
            {
                // This also runs after the early returns in the user-listing branch, so the source
                // is always disconnected and a final refresh is always queued.
                GmailApiSource.Disconnect();
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
            }
        }

        // ------------------------------------------------------------------
        //  Case sensitive search filter
        // ------------------------------------------------------------------

        // Builds the filter's case sensitive check box once, below the filter rows. In a
        // flipped page it is placed just under the size row instead. AutoresizingMask is
        // copied from the From check box.
        private void SetupFilterCaseSensitiveCheck()
        {
            try
            {
                NSButton from1 = Tab3Check1FromCheck;
                if (from1 == null || from1.Superview == null || Tab3Check1SizeCheck == null)
                {
                    return;
                }

                NSView page = from1.Superview;
                CGRect endingRow = Tab3Check1SizeCheck.Frame;

                // On an unflipped page, y = 4 puts the box near the bottom of the page. On a
                // flipped page it goes 6 points below the size row: a row whose Bottom is 300
                // gives y 306.
                NSButton check = new NSButton(new CGRect(from1.Frame.X, 4, 420, 18));
                check.Title = "Use case sensitive search filter (From, To, Cc, Bcc, Subject, Body)";
                check.Font = from1.Font;
                check.State = NSCellStateValue.Off;
                check.ToolTip = "Match the filter text only in the same upper/lower case as typed.";
                check.AutoresizingMask = from1.AutoresizingMask;
                check.SetButtonType(NSButtonType.Switch);

                if (page.IsFlipped)
                {
                    check.Frame = new CGRect(from1.Frame.X, endingRow.Bottom + 6, 420, 18);
                }

                page.AddSubview(check);
                _filterCaseSensitiveCheck = check;

                // The observers keep the box following later changes to the From box, and the sync
                // below sets its starting state.
                _filterCaseObservers.Add(from1.AddObserver("enabled", NSKeyValueObservingOptions.New, delegate (NSObservedChange change)
                {
                    SyncFilterCaseSensitiveCheck();
                }));
                _filterCaseObservers.Add(from1.AddObserver("hidden", NSKeyValueObservingOptions.New, delegate (NSObservedChange change)
                {
                    SyncFilterCaseSensitiveCheck();
                }));
                SyncFilterCaseSensitiveCheck();
            }
            catch (Exception objException)
            {
                String strErrorMsg = String.Format(ConstantsDll.TWELVE, objException);
                LogDll.WriteErrorLog(" " + strErrorMsg + " in VC.SFCSC.001");
            }
        }

        // The check box follows the From check box's enabled and hidden state.
        private void SyncFilterCaseSensitiveCheck()
        {
            // Does nothing until the box has been built or when the From outlet is missing.
            if (_filterCaseSensitiveCheck == null || Tab3Check1FromCheck == null)
            {
                return;
            }
            _filterCaseSensitiveCheck.Enabled = Tab3Check1FromCheck.Enabled;
            _filterCaseSensitiveCheck.Hidden = Tab3Check1FromCheck.Hidden;
        }

        // Stores whether case sensitive searching is wanted; only while filters are on.
        private void CaptureFilterCaseSensitive(bool filtersOn)
        {
            // The value is false whenever filters are off, whatever the tick. It is also copied to
            // Constants.class1Obj.FilterCaseSensitive.
            bFilterCaseSensitive = (filtersOn
                                    && _filterCaseSensitiveCheck != null
                                    && _filterCaseSensitiveCheck.State == NSCellStateValue.On);
            Constants.class1Obj.FilterCaseSensitive = bFilterCaseSensitive;
        }

        /// <summary>
        /// Wait steps in milliseconds, from no wait up to 20 seconds.
        /// </summary>
        private static readonly int[] ImapReconnectWaitsMs = new int[] { 0, 2000, 5000, 10000, 20000 };
        private static readonly TimeSpan ImapReconnectLimit = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan ImapRefreshAfter = TimeSpan.FromSeconds(270);
        private static readonly TimeSpan AppendRetryWindow = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan DestRefreshAfter = TimeSpan.FromSeconds(270);
        /// <summary>
        /// UTF8Encoding(true) supplies a byte order mark through GetPreamble.
        /// </summary>
        private static readonly System.Text.UTF8Encoding Utf8Bom = new System.Text.UTF8Encoding(true);
        /// <summary>
        /// Static, so only one WaitForInternet runs at a time across all instances.
        /// </summary>
        private static readonly object _internetGate = new object();
        /// <summary>
        /// Both probes get HEAD requests, and any answer from either counts as the internet being
        /// reachable.
        /// </summary>
        private static readonly string[] InternetProbeUrls = new string[] { "https://www.google.com/generate_204", "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration" };
    }
}

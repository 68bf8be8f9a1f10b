/*
 * Restores a broken source IMAP session and retries folder selection or message download once
 * after a failure. It also adds a Tools menu whose licence item fetches details off the main
 * thread. SelectSourceFolder and DownloadSourceMessage pass each failure to
 * HandleSourceImapFailure and stop when it returns false. A successful select records the folder
 * in _currentSourceFolder, so ReconnectSourceImap can reselect it on the new session.
 * ResetSourceNetworkState clears that folder and the stop flag, and _licenseFetchInProgress keeps
 * only one licence fetch running at a time.
 */
using System;
using MailBee;
using MailBee.ImapMail;
using MailBee.Mime;
using Foundation;
using System.Net.Sockets;
using AppKit;
using System.Threading;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Replaces the client by logging in again; it is passed by ref so the caller keeps the new
        /// instance. Returns false if the login returns 1, leaves the client null, or the folder
        /// cannot be reselected.
        /// </summary>
        private bool ReconnectSourceImap(ref Imap client)
        {
            try
            {
                // Disconnect errors are swallowed so that a dead session cannot stop the new
                // login.
                try
                {
                    if (client != null)
                        client.Disconnect();
                }
                catch { }

                // Cleared before the login so that a login which never assigns a client fails the
                // null check below instead of leaving the old object in place.
                client = null;
                if (Constants.class1Obj.Tab1NextThread_LoginForLib2(
                        ref client,
                        this.Tab1SourceEmail,
                        this.Tab1SourcePass,
                        this.Tab1SourceHost,
                        this.Tab1SourcePort,
                        this.selectedSource) == 1 || client == null)
                {
                    LogDll.WriteErrorLog(" source IMAP: reconnect failed in VC.RSI.001");
                    return false;
                }

                // IMAP UIDs belong to one folder, so the folder in use before the drop is selected
                // again for later UID-based downloads.
                if (!string.IsNullOrWhiteSpace(_currentSourceFolder))
                {
                    try
                    {
                        client.SelectFolder(_currentSourceFolder);
                    }
                    catch (System.Exception ex)
                    {
                        string JD = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" source IMAP: could not reselect \"" + _currentSourceFolder + "\": " + JD + " in VC.RSI.002");
                        return false;
                    }
                }

                LogDll.WriteErrorLog(" source IMAP: reconnected in VC.RSI.003");
                return true;
            }
            catch (System.Exception ex)
            {
                string JD = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + JD + " in VC.RSI.004");
                return false;
            }
        }

        public bool SelectSourceFolder(ref Imap client, string folderName)
        {
            // At most two tries. After the first failure, a true result from
            // HandleSourceImapFailure allows one more attempt. If that attempt also fails and the
            // handler again returns true, the loop ends and false is returned.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    client.SelectFolder(folderName);
                    // Recorded only after a successful select, so a reconnect reselects the last
                    // folder known to be open.
                    _currentSourceFolder = folderName;
                    return true;
                }
                catch (System.Exception ex)
                {
                    if (!HandleSourceImapFailure(ref client, ex, "SelectFolder " + folderName))
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when the download cannot be completed, so callers must check the result.
        /// </summary>
        public MailMessage DownloadSourceMessage(ref Imap client, long uid)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    // Passing true makes the number a UID rather than a sequence number.
                    return client.DownloadEntireMessage(uid, true);
                }
                catch (System.Exception ex)
                {
                    if (!HandleSourceImapFailure(ref client, ex, "DownloadEntireMessage " + uid.ToString()))
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Run before a new transfer so that neither the stop request nor the folder from an
        /// earlier run carries over; the alert flag and response return to their starting values.
        /// </summary>
        public void ResetSourceNetworkState()
        {
            _sourceNetworkStopRequested = false;
            _currentSourceFolder = null;
            Connection1AlertFlag = true;
            Connection1AlertResponse = 0;
        }

        public void InstallToolsMenu()
        {
            try
            {
                // Keeps a second call from adding another Tools menu. The flag is set only once a
                // main menu exists, so an early call made before the menu is built can be repeated
                // later.
                if (_toolsMenuInstalled)
                    return;

                NSMenu mainMenu = NSApplication.SharedApplication.MainMenu;
                if (mainMenu == null)
                    return;

                _toolsMenuInstalled = true;
                NSMenuItem toolsMenuItem = new NSMenuItem("Tools");
                NSMenu toolsMenu = new NSMenu("Tools");
                NSMenuItem licenseDetailsItem = new NSMenuItem("License Details...", delegate
                {
                    ShowLicenseDetails();
                });
                NSMenuItem savingReportItem = new NSMenuItem("View Saving Report", delegate
                {
                    ViewSavingReport();
                });
                toolsMenu.AddItem(licenseDetailsItem);
                toolsMenu.AddItem(NSMenuItem.SeparatorItem);
                toolsMenu.AddItem(savingReportItem);
                toolsMenuItem.Submenu = toolsMenu;
                // Defaults to appending. Menus titled File, Edit, View, Window, Help give index 3,
                // so Tools lands just before Window.
                nint insertIndex = mainMenu.Count;
                for (nint i = 0; i < mainMenu.Count; i++)
                {
                    string menuTitle = mainMenu.ItemAt(i)?.Title ?? string.Empty;
                    if (menuTitle == "Window" || menuTitle == "Help")
                    {
                        insertIndex = i;
                        break;
                    }
                }
                mainMenu.InsertItem(toolsMenuItem, insertIndex);
            }
            catch (System.Exception ex)
            {
                string JD = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + JD + " in VC.ITM.001");
            }
        }

        public void ShowLicenseDetails()
        {
            // While a fetch is running, further clicks do nothing until the main-thread block
            // below clears the flag.
            if (_licenseFetchInProgress)
                return;

            _licenseFetchInProgress = true;

            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                LicenseDetailsService.Result result;
                try
                {
                    // A thrown exception becomes a Result with an ErrorMessage, so the main-thread
                    // block still runs and the flag is always reset.
                    result = LicenseDetailsService.Fetch();
                }
                catch (System.Exception ex)
                {
                    LogDll.WriteErrorLog(" " + ex + " in VC.SLD.001");
                    result = new LicenseDetailsService.Result
                    {
                        ErrorMessage = "Could not fetch the licence details."
                    };
                }

                // AppKit views and alerts must be created on the main thread.
                BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(result.ErrorMessage))
                        {
                            ShowLicenseDetailsError(result.ErrorMessage);
                            return;
                        }

                        var dialog = new LicenseDetailsDlg(result.Details);
                        this.PresentViewControllerAsSheet(dialog);
                    }
                    catch (System.Exception ex)
                    {
                        LogDll.WriteErrorLog(" " + ex + " in VC.SLD.002");
                    }
                    finally
                    {
                        // Reset in finally so that a failure while showing the sheet does not
                        // block later requests.
                        _licenseFetchInProgress = false;
                    }
                });
            });
        }

        private void ShowLicenseDetailsError(string message)
        {
            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "License Details",
                InformativeText = string.IsNullOrWhiteSpace(message)
                    ? "Could not fetch the licence details."
                    : message
            };
            // RunModal blocks until the user dismisses the alert.
            alert.RunModal();
        }

        /// <summary>
        /// The exported selector lets a menu item defined elsewhere reach this method through the
        /// responder chain.
        /// </summary>
        [Action("showLicenseDetails:")]
        public void ShowLicenseDetailsAction(NSObject sender)
        {
            ShowLicenseDetails();
        }
    }
}

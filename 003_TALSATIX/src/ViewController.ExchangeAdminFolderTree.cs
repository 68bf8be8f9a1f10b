/*
 * Builds the Tab2 tree for an Exchange admin source. It signs in, lists the server's mailboxes and
 * adds one top-level node for each mailbox that has an address. When the selection flag is set, it
 * also switches to each allowed mailbox and adds its folders, recursing through CheckSubFolder.
 * Every node hangs off the shared nodeTree field, and each addition queues RefreshTab2 on the main
 * thread so the view tracks the worker's progress. Both loops poll Tab2StopFlag to stop early, and
 * errors are logged with a location code.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email;
using System.Collections.Generic;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region Exchange admin - fill data using EWS impersonation
        /// <summary>
        /// Enumerate the on-premises Exchange mailboxes using EWS impersonation
        /// and add one tree node per mailbox. For selected mailboxes the folder
        /// tree is read in as well, with each folder's total item count.
        /// </summary>
        public int FillDataForTab2TreeExchangeAdmin()
        {
            // Clear old list
            nodeTree.NodeList.Clear();
            nodeTree.State = 2;
            try
            {
                // Tab2 step 0: set the mailbox column caption.
                BeginInvokeOnMainThread(() =>
                {
                    ChangeColumnName("Email Users");
                });

                // ExchangeSourceSrv.Client is only read once the reconnect succeeds. On failure
                // the stored sign-in error is both logged and shown to the user.
                if (!ExchangeSourceReconnect())
                {
                    LogDll.WriteErrorLog(" " + "Exchange admin sign-in failed: " + ExchangeSourceSrv.LastSignInError + " in " + "VC.FDFTEA.001");
                    ShowExchangeAdminAlert("Could not sign in to Exchange.", ExchangeSourceSrv.LastSignInError);
                    return 1;
                }
                ClientSource = ExchangeSourceSrv.Client;

                // Tab2 step 1: enumerate mailboxes (TryGetAdminMailboxes runs it).
                System.Collections.Generic.List<ExchangeSourceAdminMailbox> mailboxes;
                // The mailbox list arrives through the out parameter. A false result leaves
                // nothing to build, so the method exits after raising an alert.
                if (!ExchangeSourceSrv.TryGetAdminMailboxes(out mailboxes))
                {
                    LogDll.WriteErrorLog(" " + ExchangeSourceSrv.LastSignInError + " in " + "VC.FDFTEA.002");
                    ShowExchangeAdminAlert("Could not list the mailboxes on this server.", ExchangeSourceSrv.LastSignInError);
                    return 1;
                }

                // bAllSelect is set unless exactly one office admin is counted and
                // the admin CSV button was not used. When it is set, only mailboxes
                // on the admin list are added and their folders are read in.
                bool bAllSelect = false;
                // Example: iOfficeAdminCount 1 with the CSV flag 0 leaves bAllSelect false, so
                // every mailbox with an address becomes a flat node with no folders. A count of 0
                // or 2, or a count of 1 with the flag at 1, sets it true.
                if (iOfficeAdminCount != 1)
                {
                    bAllSelect = true;
                }
                else if (iAdminCSVButtonClickFlagG == 1)
                {
                    bAllSelect = true;
                }

                Node nodeTemp1 = nodeTree;
                foreach (ExchangeSourceAdminMailbox mb in mailboxes)
                {
                    // The stop flag is checked before each mailbox. Nodes already added stay in
                    // the tree.
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                    string sEmail = mb.PrimarySmtpAddress;
                    if (string.IsNullOrWhiteSpace(sEmail))
                    {
                        continue;
                    }

                    // Mailboxes are filtered only when bAllSelect is set. An empty or missing
                    // admin list lets every mailbox through.
                    if (bAllSelect && !IsExchangeAdminMailboxSelected(sEmail))
                    {
                        continue;
                    }

                    // Tab2 step 2: add the flat mailbox node (top-level, root only).
                    Node nodeTemp4msg1 = new Node(sEmail, sEmail, sEmail, 99, ConstantsDll.ZEDL, 1, ConstantsDll.ZEDL, 0, 0, sEmail, sEmail, ConstantsDll.STRINGOperationEmptyStr, 0, "", "");
                    if (nodeTemp4msg1 == null)
                    {
                        LogDll.WriteErrorLog(" " + "Memory allocation error in " + "VC.FDFTEA.003");
                        continue;
                    }
                    nodeTemp4msg1.State = 2;
                    // The parent link and the list entry are both set, so the node can be reached
                    // from the root and can walk back up to it.
                    nodeTemp4msg1.Parent = nodeTemp1;
                    nodeTemp1.NodeList.Add(nodeTemp4msg1);
                    Node msgNode = nodeTemp4msg1;
                    // BeginInvokeOnMainThread only queues the refresh, so this worker thread goes
                    // on enumerating without waiting for the view.
                    BeginInvokeOnMainThread(() =>
                    {
                        RefreshTab2();
                    });
                    if (bAllSelect)
                    {
                        // SelectMailbox switches the connection to this mailbox. If it fails, the
                        // mailbox node stays in the tree with no folders and the loop moves to the
                        // next mailbox.
                        if (!ExchangeSourceSrv.SelectMailbox(sEmail))
                        {
                            LogDll.WriteErrorLog(" " + ExchangeSourceSrv.LastSignInError + " in " + "VC.FDFTEA.004");
                            continue;
                        }
                        // The client is re-read after the switch, so later calls go through the
                        // connection for the selected mailbox.
                        ClientSource = ExchangeSourceSrv.Client;
                        try
                        {
                            string rootFolderUri = ExchangeSourceSrv.RootUri;
                            // Only the immediate children of the root are listed here. Deeper
                            // levels are handled per folder below.
                            ExchangeFolderInfo rootFolder = ClientSource.GetFolderInfo(rootFolderUri);
                            Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folders = ClientSource.ListSubFolders(rootFolder);

                            //for each email mailbox email folder, create file node
                            Node nodeTemp2 = msgNode;
                            // Each folder node receives the current counter value and the previous
                            // one. Traced: the first folder gets 102 and 0, the second 103 and
                            // 102, and the third 104 and 103.
                            var nodeTemp3userdef = 102L;
                            var nodeTemp3countuserdef = 0L;
                            foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo file in folders)
                            {
                                try
                                {
                                    if (Tab2StopFlag == 1)
                                    {
                                        break;
                                    }
                                    // The label joins the display name and the folder's total item
                                    // count between two constants. The count is cast from
                                    // TotalCount to int.
                                    Node nodeTemp3 = new Node(file.DisplayName + ConstantsDll.TENTWONINE + file.TotalCount + ConstantsDll.TENTWOEIGHT, file.DisplayName, file.DisplayName, nodeTemp3userdef, nodeTemp3countuserdef, 1, 0, (int)file.TotalCount, 0, file.DisplayName, sEmail, ConstantsDll.STRINGOperationEmptyStr, 0, "", "");
                                    if (nodeTemp3 == null)
                                    {
                                        LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + file.DisplayName + " " + "Memory allocation error in " + "VC.FDFTEA.005");
                                        return 1;
                                    }
                                    else
                                    {
                                        nodeTemp3.State = 2;
                                        nodeTemp3.Parent = nodeTemp2;
                                        nodeTemp2.NodeList.Add(nodeTemp3);
                                        nodeTemp3countuserdef = nodeTemp3userdef;
                                        nodeTemp3userdef++;
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            RefreshTab2();
                                        });
                                        // The subfolders of this folder are listed here and handed
                                        // to CheckSubFolder, together with the new node and the
                                        // mailbox address, to extend the tree below it.
                                        Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection subFolders = ClientSource.ListSubFolders(file);
                                        CheckSubFolder(file.DisplayName, nodeTemp3, null, ClientSource, subFolders, 0, sEmail);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string str1 = string.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + str1 + " in " + "VC.FDFTEA.006");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string str1 = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + str1 + " in " + "VC.FDFTEA.007");
                        }
                    }
                }
                // One last refresh after the loop, which also runs when the stop flag ended it
                // early.
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
            }
            catch (Exception ex)
            {
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in " + "VC.FDFTEA.008");
                return 1;
            }
            // This is the same value 1 returned by the early exits and the outer catch.
            return 1;
        }

        /// <summary>
        /// Case/whitespace-tolerant membership test against the office-admin allow list.
        /// </summary>
        private bool IsExchangeAdminMailboxSelected(string email)
        {
            try
            {
                // A missing or empty admin list counts as selecting every mailbox.
                if (Constants.class1Obj.OfficeAdminUserList == null || Constants.class1Obj.OfficeAdminUserList.Count == 0)
                {
                    return true;
                }
                foreach (string admin in Constants.class1Obj.OfficeAdminUserList)
                {
                    if (string.Equals((admin ?? string.Empty).Trim(), (email ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception counts as selected, so the mailbox is still read.
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in " + "VC.FDFTEA.009");
                return true;
            }
        }

        /// <summary>
        /// Show an NSAlert explaining why Exchange admin enumeration failed.
        /// </summary>
        private void ShowExchangeAdminAlert(string message, string detail)
        {
            try
            {
                string shown = message;
                // A non-blank detail is appended after a blank line. Otherwise only the message is
                // shown.
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    shown = shown + "\n\n" + detail;
                }
                // The alert is built and run on the main thread, as AppKit requires. RunModal
                // blocks the main thread until dismissed, but the calling worker thread is not
                // held up because the call is only queued.
                BeginInvokeOnMainThread(() =>
                {
                    NSAlert alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Critical;
                    alert.Icon = NSImage.ImageNamed(NSImageName.Caution);
                    alert.MessageText = shown;
                    alert.RunModal();
                });
            }
            catch (Exception ex)
            {
                // Exceptions raised while queuing the alert are logged under their own code rather
                // than passed back to the caller.
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in " + "VC.FDFTEA.010");
            }
        }
        #endregion
    }
}

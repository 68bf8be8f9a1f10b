/*
 * Builds the Tab 2 source folder tree as Node objects under nodeTree from a mail source's folders,
 * using Microsoft Graph in GetSourceSubDirAdmin and an Aspose EWS client (ClientSource) in
 * FillDataForTab2TreeEWSCSV. FillDataForTab2TreeEWSCSV clears the tree and picks a branch from
 * selectedSource. It lists the top-level folders under the mailbox root and then under the folder
 * named by ConstantsDll.EIGHT, which sits beneath a grouping node, and passes each folder's
 * subfolders to CheckSubFolder, which recurses depth-first. In the admin branch the same walk runs
 * once per address in OfficeAdminUserList, under a node for that address. Every loop stops when
 * Tab2StopFlag is 1, and each node addition queues RefreshTab2 on the main thread; Show logs a
 * finished tree.
 */
using AppKit;
using Foundation;
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;
using MailBee.ImapMail;
using MailBee;
using System.Linq;
using System.Collections.Generic;
using Aspose.Email;
using System.Security.Cryptography;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Google.Apis.Gmail.v1.Data;
using System.Security.Principal;
using System.Net.Mime;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region organizations_functions
        /*-----------------------MBX FUNCTIONS------------*/
        public void GetSourceSubDirAdmin(string dir, string root, string superRoot, ref Int64 Pid, Node nn, string dir1, string email)
        {
            // Walks the Graph child folders of folder id dir in mailbox dir1 depth-first and adds
            // one node per folder under nn. Errors are logged and never rethrown, so a failing
            // branch simply ends early and the nodes already added stay in the tree.
            try
            {
                // Ppid keeps the id Pid had on entry, and every child at this level gets it as its
                // parent id. Pid itself is passed by ref, so one counter keeps rising across the
                // whole recursion. Example: entering with Pid 5, the first child gets id 6 with
                // parent 5, its descendants take 7, 8 and so on, and the next sibling takes the
                // value after them but still has parent 5.
                Int64 Ppid = Pid;
                Microsoft.Graph.Models.MailFolderCollectionResponse childFolders = null;
                // Requests one page of at most 100 child folders, and .Result blocks this thread
                // until Graph answers. If the call throws, control goes to the outer catch and
                // nothing is added for this level.
                childFolders = ConstantsDll.graphClient.Users[dir1].MailFolders[dir].ChildFolders.GetAsync(config =>
                {
                    config.QueryParameters.Top = 100;

                }).Result;

                // Processes one page per pass. The loop ends on the stop flag, when there is no
                // next link, or when fetching the next page fails.
                while (childFolders.Value != null)
                {
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                    // Each child has its own try, so an error on one folder is logged and the loop
                    // moves on to the next sibling. The stop flag is checked again per child so a
                    // stop request takes effect within the page.
                    for (int iii = 0; iii < childFolders.Value.Count; iii++)
                    {
                        try
                        {
                            if (Tab2StopFlag == 1)
                            {
                                break;
                            }
                            int iiii = ConstantsDll.ZEDL;
                            string strHr = string.Empty;
                            string df = childFolders.Value[iii].DisplayName;
                            // TotalItemCount is nullable, and a missing count becomes 0, so the
                            // label then shows a zero count.
                            iiii = childFolders.Value[iii].TotalItemCount.GetValueOrDefault();
                            // The display label is the folder name followed by its item count
                            // between the TENTWONINE and TENTWOEIGHT constants. The CheckSubFolder
                            // and EWS loops build their labels the same way.
                            string dir2 = df + ConstantsDll.TENTWONINE + iiii + ConstantsDll.TENTWOEIGHT;
                            Pid++;
                            string gh = root;
                            Node nd = nn;
                            // The node's path is the parent path plus "/" plus the display name,
                            // and it is passed in two argument positions. The node also carries
                            // the root path, the Pid/Ppid pair, the item count, the email, the
                            // Graph folder id (used as dir for the recursive call) and the mailbox
                            // id dir1.
                            Node ff = new Node(dir2, root + "/" + childFolders.Value[iii].DisplayName, root, Pid, Ppid, ConstantsDll.ONE, ConstantsDll.ZEDL, iiii, ConstantsDll.ZEDL, root + "/" + childFolders.Value[iii].DisplayName, email, "", 0, childFolders.Value[iii].Id, dir1);
                            if ((ff == null))
                            {
                                LogDll.WriteErrorLog(" Memory allocation error in VC.GSSDO.003");
                                return;
                            }
                            ff.State = 2;
                            // When the node passed in has FullName equal to TENTWOSEVEN, the new
                            // folder becomes a sibling of nn, attached to nn.Parent. Otherwise it
                            // becomes a child of nn. This method adds to the leaf list, which is
                            // the list Show walks, not to NodeList.
                            if (nd.FullName == ConstantsDll.TENTWOSEVEN)
                            {
                                ff.Parent = nn.Parent;
                                nn.Parent.leaf.Add(ff);
                            }
                            else
                            {
                                ff.Parent = nn;
                                nn.leaf.Add(ff);
                            }
                            // The refresh is queued with BeginInvokeOnMainThread and not awaited.
                            // The view can therefore lag behind the node list while the walk goes
                            // on.
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                            // gh extends this level's path with the child's name. The recursive
                            // call then gives the child's own children paths one level deeper,
                            // with ff as their parent node.
                            gh = gh + "/" + childFolders.Value[iii].DisplayName;
                            GetSourceSubDirAdmin(childFolders.Value[iii].Id, gh, "", ref Pid, ff, dir1, email);
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                        }
                        catch (Exception eddd)
                        {
                            // The exception is formatted with the TWELVE format string before
                            // being logged with this location tag.
                            string ed = string.Format(ConstantsDll.TWELVE, eddd);
                            LogDll.WriteErrorLog(" " + ed + " in VC.GSSD02");
                        }
                    }
                    // An empty or missing next link marks the last page of children.
                    if (string.IsNullOrEmpty(childFolders.OdataNextLink))
                    {
                        break;
                    }
                    try
                    {
                        // Fetches the next page from the next-link URL. If this fails, it logs and
                        // stops paging, and the children already added stay in the tree.
                        childFolders = ConstantsDll.graphClient.Me.MailFolders[dir].ChildFolders.WithUrl(childFolders.OdataNextLink).GetAsync().Result;
                    }
                    catch (Exception ex)
                    {
                        string ed = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + ed + " in VC.GSSD02.003");
                        break;
                    }
                }

            }
            catch (Exception edd)
            {
                // Catches failures of the first page request or anything else outside the
                // per-child try; they are logged only.
                string ed = string.Format(ConstantsDll.TWELVE, edd);
                LogDll.WriteErrorLog(" " + ed + " in VC.GSSD02.005");
            }

        }
        /// <summary>
        /// Rebuilds nodeTree from an EWS source and returns ConstantsDll.ONE on every path,
        /// including after a memory-allocation alert, so the return value does not signal success
        /// or failure. Clearing NodeList first means repeated calls rebuild the tree instead of
        /// appending to it.
        /// </summary>
        public int FillDataForTab2TreeEWSCSV()
        {
            nodeTree.NodeList.Clear();
            nodeTree.State = 2;

            try
            {

                // There are three branches: a source of NINETEEN or TWENTY reconnects and reads
                // one mailbox; FO with the admin flag walks every user in OfficeAdminUserList;
                // anything else reuses the current connection.
                if ((selectedSource == ConstantsDll.NINETEEN) || (selectedSource == ConstantsDll.TWENTY))
                {
                    // Either reconnects the existing Exchange source or creates a fresh EWS client
                    // from the stored URI, user name, password and domain. Failures here go to the
                    // outer catch and leave the tree empty.
                    if (IsExchangeSourceSelected())
                    {
                        ExchangeSourceReconnect();
                    }
                    else
                    {
                        ClientSource = EWSClient.GetEWSClient(strExchangeURIName, strMailUserName, Tab1SourcePass, strExchangeDomainName);
                    }
                    // Mailbox info is fetched only when none is cached, so a value from an earlier
                    // call is reused as is.
                    if (mailboxInfoSource == null)
                    {
                        mailboxInfoSource = ClientSource.GetMailboxInfo();
                    }
                    string dir;
                    dir = mailboxInfoSource.RootUri;
                    // Resolves the root folder from the mailbox's RootUri and lists only its
                    // direct subfolders. Deeper levels come from CheckSubFolder.
                    Aspose.Email.Clients.Exchange.ExchangeFolderInfo folderInfo = ClientSource.GetFolderInfo(dir);
                    Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection exchangeFolderInfoCollection = ClientSource.ListSubFolders(folderInfo);
                    Node treeNodesRoot = nodeTree;
                    Node treeNodesRoot1;
                    // PpId starts at 102 and Pid at 0. After each top-level node, Pid takes the
                    // old PpId and PpId rises by one. Example: the first folder gets (102, 0), the
                    // second (103, 102) and the third (104, 103). Nodes made in CheckSubFolder get
                    // 0 for both.
                    long PpId = 102;
                    long Pid = 0;
                    foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo item in exchangeFolderInfoCollection)
                    {
                        try
                        {
                            if (Tab2StopFlag == 1)
                            {
                                break;
                            }

                            treeNodesRoot1 = treeNodesRoot;
                            // The ninth argument is ConstantsDll.ZEDL here, ONE in the second pass
                            // and 2 for the grouping node. It is the same position where
                            // CheckSubFolder passes its archFlag.
                            treeNodesRoot1 = new Node(item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, PpId, Pid, ConstantsDll.ONE, ConstantsDll.ZEDL, item.TotalCount, ConstantsDll.ZEDL, item.DisplayName, "", "", 0, "", "");
                            if ((treeNodesRoot1 == null))
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Critical,
                                    Icon = NSImage.ImageNamed (NSImageName.Caution),
                                    MessageText = "Memory allocation error during dir2 Tree creation."
                                };
                                alert.RunModal();
                                LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                return ConstantsDll.ONE;
                            }
                            treeNodesRoot1.State = 2;
                            treeNodesRoot1.Parent = treeNodesRoot;
                            // Top-level folders hang directly off nodeTree, with Parent set so the
                            // tree can be walked upward.
                            treeNodesRoot.NodeList.Add(treeNodesRoot1);
                            
                            Pid = PpId;
                            PpId++;
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                            // The subfolder list is fetched here and handed to CheckSubFolder with
                            // archFlag ZEDL and an empty email, so all descendants carry that flag
                            // and no address.
                            Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollection = ClientSource.ListSubFolders(item);
                            CheckSubFolder(item.DisplayName, treeNodesRoot1, null, ClientSource, folderInfoCollection, ConstantsDll.ZEDL, "");
                        }
                        catch
                        {

                        }
                    }
                    // The second pass lists the subfolders of the folder named by
                    // ConstantsDll.EIGHT. The counters restart at 102 and 0, so ids in this pass
                    // repeat those of the first pass.
                    dir = ConstantsDll.EIGHT;
                    folderInfo = ClientSource.GetFolderInfo(dir);
                    exchangeFolderInfoCollection = ClientSource.ListSubFolders(folderInfo);
                    treeNodesRoot = nodeTree;
                    PpId = 102;
                    Pid = 0;
                    int iCount = 0;
                    Node temp1 = null;
                    foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo item in exchangeFolderInfoCollection)
                    {
                        try
                        {
                            iCount++;
                            // The grouping node TENTWOSIX is created on the first item only. If
                            // the folder has no subfolders, no grouping node appears; otherwise
                            // every item of this pass is placed under it.
                            if (iCount == 1)
                            {
                                temp1 = new Node(ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, PpId, Pid, ConstantsDll.ONE, ConstantsDll.ZEDL, ConstantsDll.ZEDL, 2, ConstantsDll.TENTWOSIX, "", "", 0, "", "");
                                temp1.State = 2;
                                temp1.Parent = treeNodesRoot;
                                treeNodesRoot.NodeList.Add(temp1);
                            }
                            // The stop flag is checked after the grouping node is made, so
                            // stopping on the first item still leaves an empty grouping node in
                            // the tree.
                            if (Tab2StopFlag == 1)
                            {
                                break;
                            }
                            treeNodesRoot1 = temp1;
                            int iChildCount = ConstantsDll.ZEDL;
                            treeNodesRoot1 = new Node(item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, PpId, Pid, ConstantsDll.ONE, iChildCount, item.TotalCount, ConstantsDll.ONE, item.DisplayName, "", "", 0, "", "");
                            if ((treeNodesRoot1 == null))
                            {
                                var alert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Critical,
                                    Icon = NSImage.ImageNamed (NSImageName.Caution),
                                    MessageText = "Memory allocation error during dir2 Tree creation."
                                };
                                alert.RunModal();
                                LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                return ConstantsDll.ONE;
                            }
                            treeNodesRoot1.State = 2;
                            // Each subfolder of this pass becomes a child of the grouping node,
                            // with flag ONE in the ninth position.
                            treeNodesRoot1.Parent = temp1;
                            temp1.NodeList.Add(treeNodesRoot1);
                            Pid = PpId;
                            PpId++;
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                            Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollection = ClientSource.ListSubFolders(item);
                            // CheckSubFolder gets temp1 as the parent with archFlag ONE, so this
                            // item's subfolders are added to the grouping node beside the item,
                            // and their third argument gets the NINEEIGHT prefix.
                            CheckSubFolder(item.DisplayName, temp1, null, ClientSource, folderInfoCollection, ConstantsDll.ONE, "");
                        }
                        catch
                        {

                        }
                    }
                }
                else if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
                {
                    // In admin mode the first column header becomes "Email Users", because the
                    // top-level nodes are now mailbox addresses, not folders.
                    BeginInvokeOnMainThread(() =>
                    {
                        ChangeColumnName("Email Users");
                    });
                    Aspose.Email.Clients.Exchange.ExchangeMailboxInfo mailboxInfoRoot = null;
                    string emailRoot = "";
                    // Walks every address in OfficeAdminUserList in order. Each address that
                    // resolves gets its own top-level node.
                    for (int i = ConstantsDll.ZEDL; i < Constants.class1Obj.OfficeAdminUserList.Count(); i++)
                    {
                        try
                        {
                            // A failed impersonation is ignored, and the mailbox info request
                            // below still runs for this address.
                            ClientSource.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, Constants.class1Obj.OfficeAdminUserList[i]);
                        }
                        catch (Exception ef)
                        {

                        }

                        try
                        {

                            // If the mailbox info for this address cannot be read, the address is
                            // skipped and no node is added. emailRoot is set only after a
                            // successful read, so it always matches mailboxInfoRoot.
                            mailboxInfoRoot = ClientSource.GetMailboxInfo(Constants.class1Obj.OfficeAdminUserList[i]);
                            emailRoot = Constants.class1Obj.OfficeAdminUserList[i];
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                        string dir;
                        dir = mailboxInfoRoot.RootUri;
                        Node treeNodesRootx = nodeTree;
                        // The per-user node is labelled with the address, has zero ids and counts,
                        // and carries the address in the email position.
                        Node treeNodesRoot1x= new Node(emailRoot, emailRoot, emailRoot, ConstantsDll.ZEDL, ConstantsDll.ZEDL, ConstantsDll.ONE, ConstantsDll.ZEDL, ConstantsDll.ZEDL, ConstantsDll.ZEDL, emailRoot, emailRoot, "", 0, "", "");
                        
                        // A null node is only logged, and the user is then skipped without an
                        // alert or an early return.
                        if ((treeNodesRoot1x == null))
                        {
                            LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.003012");
                        }
                        else
                        {
                            treeNodesRoot1x.State = 2;
                            treeNodesRoot1x.Parent = treeNodesRootx;
                            treeNodesRootx.NodeList.Add(treeNodesRoot1x);
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });

                            {
                                try
                                {
                                    // The user's folders are listed only when iOfficeAdminCount is
                                    // not 1 or iAdminCSVButtonClickFlagG is 1. Example: with a
                                    // count of 1 and the flag at 0, only the address node is
                                    // added.
                                    if ((iOfficeAdminCount != 1) || (iAdminCSVButtonClickFlagG == 1))
                                    {
                                        Aspose.Email.Clients.Exchange.ExchangeFolderInfo folderInfox = ClientSource.GetFolderInfo(dir);
                                        Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection exchangeFolderInfoCollectionx1;
                                        Node treeNodesRootx1 = treeNodesRoot1x;
                                        Node treeNodesRootx2;
                                        // The ids restart at 102 and 0 for each user, using the
                                        // same stepping as the single-mailbox branch.
                                        long PpIdx1 = 102;
                                        long Pidx1 = 0;
                                        exchangeFolderInfoCollectionx1 = ClientSource.ListSubFolders(folderInfox);
                                        foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo itemx in exchangeFolderInfoCollectionx1)
                                        {
                                            try
                                            {
                                                if (Tab2StopFlag == 1)
                                                {
                                                    break;
                                                }

                                                treeNodesRootx2 = treeNodesRootx1;

                                                // Each folder node carries emailRoot, and
                                                // CheckSubFolder passes it down, so every node under
                                                // this user has the user's address.
                                                treeNodesRootx2 = new Node(itemx.DisplayName + ConstantsDll.TENTWONINE + itemx.TotalCount + ConstantsDll.TENTWOEIGHT, itemx.DisplayName, itemx.DisplayName, PpIdx1, Pidx1, ConstantsDll.ONE, ConstantsDll.ZEDL, itemx.TotalCount, ConstantsDll.ZEDL, itemx.DisplayName, emailRoot, "", 0, "", "");
                                                if ((treeNodesRootx2 == null))
                                                {
                                                    var alert = new NSAlert()
                                                    {
                                                        AlertStyle = NSAlertStyle.Critical,
                                                        Icon = NSImage.ImageNamed (NSImageName.Caution),
                                                        MessageText = "Memory allocation error during dir2 Tree creation."
                                                    };
                                                    alert.RunModal();
                                                    LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + itemx.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                                    return ConstantsDll.ONE;
                                                }
                                                treeNodesRootx2.State = 2;
                                                treeNodesRootx2.Parent = treeNodesRootx1;
                                                treeNodesRootx1.NodeList.Add(treeNodesRootx2);


                                                Pidx1 = PpIdx1;
                                                PpIdx1++;
                                                BeginInvokeOnMainThread(() =>
                                                {
                                                    RefreshTab2();
                                                });
                                                Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollectionx = ClientSource.ListSubFolders(itemx);
                                                // Subfolders go under this user's folder node with
                                                // archFlag ZEDL, matching the non-admin first pass.
                                                CheckSubFolder(itemx.DisplayName, treeNodesRootx2, null, ClientSource, folderInfoCollectionx, ConstantsDll.ZEDL, emailRoot);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        try
                                        {
                                            // Runs the same ConstantsDll.EIGHT pass for this user,
                                            // with its grouping node placed under the user's node
                                            // instead of under nodeTree.
                                            dir = ConstantsDll.EIGHT;
                                            folderInfox = ClientSource.GetFolderInfo(dir);
                                            exchangeFolderInfoCollectionx1 = ClientSource.ListSubFolders(folderInfox);
                                            treeNodesRootx = treeNodesRoot1x;
                                            PpIdx1 = 102;
                                            Pidx1 = 0;
                                            int iCount = 0;
                                            Node temp1x = null;
                                            foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo itemx in exchangeFolderInfoCollectionx1)
                                            {
                                                try
                                                {
                                                    iCount++;
                                                    if (iCount == 1)
                                                    {
                                                        // The grouping node for this user is made on the
                                                        // first item only and also carries emailRoot.
                                                        temp1x = new Node(ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, PpIdx1, Pidx1, ConstantsDll.ONE, ConstantsDll.ZEDL, ConstantsDll.ZEDL, 2, ConstantsDll.TENTWOSIX, emailRoot, "", 0, "", "");

                                                        temp1x.State = 2;
                                                        temp1x.Parent = treeNodesRootx;
                                                        treeNodesRootx.NodeList.Add(temp1x);
                                                    }
                                                    if (Tab2StopFlag == 1)
                                                    {
                                                        break;
                                                    }
                                                    // As in the non-admin pass, each item goes under the
                                                    // grouping node, and CheckSubFolder below also adds
                                                    // its subfolders to that node with archFlag ONE.
                                                    treeNodesRootx2 = temp1x;
                                                    int iChildCount = ConstantsDll.ZEDL;
                                                    treeNodesRootx2 = new Node(itemx.DisplayName + ConstantsDll.TENTWONINE + itemx.TotalCount + ConstantsDll.TENTWOEIGHT, itemx.DisplayName, itemx.DisplayName, PpIdx1, Pidx1, ConstantsDll.ONE, iChildCount, itemx.TotalCount, ConstantsDll.ONE, itemx.DisplayName, emailRoot, "", 0, "", "");

                                                    if ((treeNodesRootx2 == null))
                                                    {
                                                        var alert = new NSAlert()
                                                        {
                                                            AlertStyle = NSAlertStyle.Critical,
                                                            Icon = NSImage.ImageNamed (NSImageName.Caution),
                                                            MessageText = "Memory allocation error during dir2 Tree creation."
                                                        };
                                                        alert.RunModal();
                                                        LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + itemx.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                                        return ConstantsDll.ONE;
                                                    }
                                                    treeNodesRootx2.State = 2;
                                                    treeNodesRootx2.Parent = temp1x;
                                                    temp1x.NodeList.Add(treeNodesRootx2);
                                                    Pidx1 = PpIdx1;
                                                    PpIdx1++;
                                                    BeginInvokeOnMainThread(() =>
                                                    {
                                                        RefreshTab2();
                                                    });
                                                    Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollectionx = ClientSource.ListSubFolders(itemx);
                                                    CheckSubFolder(itemx.DisplayName, temp1x, null, ClientSource, folderInfoCollectionx, ConstantsDll.ONE, emailRoot);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                                catch
                                {

                                }

                            }
                        }
                    }

                }
                else
                {
                    {
                        // Nothing connects here: ClientSource and mailboxInfoSource must already
                        // be set. If mailboxInfoSource is null, the exception lands in the empty
                        // catch and the tree stays empty.
                        try
                        {
                            // email stays empty, so no node built in this branch carries an
                            // address.
                            string email = "";
                            string dir;
                            dir = mailboxInfoSource.RootUri;
                            Aspose.Email.Clients.Exchange.ExchangeFolderInfo folderInfo = ClientSource.GetFolderInfo(dir);
                            Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection exchangeFolderInfoCollection = ClientSource.ListSubFolders(folderInfo);
                            Node treeNodesRoot = nodeTree;
                            Node treeNodesRoot1;
                            long PpId = 102;
                            long Pid = 0;
                            // Uses the same id stepping from 102 and 0 and the same per-folder
                            // swallow-and-continue rule as the first branch.
                            foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo item in exchangeFolderInfoCollection)
                            {
                                try
                                {
                                    if (Tab2StopFlag == 1)
                                    {
                                        break;
                                    }
                                    treeNodesRoot1 = treeNodesRoot;

                                    treeNodesRoot1 = new Node(item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, PpId, Pid, ConstantsDll.ONE, ConstantsDll.ZEDL, item.TotalCount, ConstantsDll.ZEDL, item.DisplayName, "", "", 0, "", "");
                                    if ((treeNodesRoot1 == null))
                                    {
                                        var alert = new NSAlert()
                                        {
                                            AlertStyle = NSAlertStyle.Critical,
                                            Icon = NSImage.ImageNamed (NSImageName.Caution),
                                            MessageText = "Memory allocation error during dir2 Tree creation."
                                        };
                                        alert.RunModal();
                                        LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                        return ConstantsDll.ONE;
                                    }
                                    treeNodesRoot1.State = 2;
                                    treeNodesRoot1.Parent = treeNodesRoot;
                                    treeNodesRoot.NodeList.Add(treeNodesRoot1);


                                    Pid = PpId;
                                    PpId++;
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        RefreshTab2();
                                    });

                                    Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollection = ClientSource.ListSubFolders(item);


                                    // Each top-level folder's subfolders become its own children,
                                    // with archFlag ZEDL.
                                    CheckSubFolder(item.DisplayName, treeNodesRoot1, null, ClientSource, folderInfoCollection, ConstantsDll.ZEDL, email);
                                }
                                catch
                                {

                                }
                            }
                            try
                            {
                                // The ConstantsDll.EIGHT pass has its own try, so a failure to
                                // reach that folder leaves the first pass's nodes in place.
                                dir = ConstantsDll.EIGHT;
                                folderInfo = ClientSource.GetFolderInfo(dir);
                                exchangeFolderInfoCollection = ClientSource.ListSubFolders(folderInfo);
                                treeNodesRoot = nodeTree;
                                PpId = 102;
                                Pid = ConstantsDll.ZEDL;
                                int iCount = ConstantsDll.ZEDL;
                                Node temp1 = null;
                                foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo item in exchangeFolderInfoCollection)
                                {
                                    try
                                    {
                                        iCount++;
                                        if (iCount == 1)
                                        {
                                            // The grouping node comes from the first item, and the
                                            // stop check follows it, as in the first branch.
                                            temp1 = new Node(ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, ConstantsDll.TENTWOSIX, PpId, Pid, ConstantsDll.ONE, ConstantsDll.ZEDL, ConstantsDll.ZEDL, 2, ConstantsDll.TENTWOSIX, "", "", 0, "", "");
                                            temp1.State = 2;
                                            temp1.Parent = treeNodesRoot;
                                            treeNodesRoot.NodeList.Add(temp1);
                                        }
                                        if (Tab2StopFlag == 1)
                                        {
                                            break;
                                        }
                                        treeNodesRoot1 = temp1;
                                        int iChildCount = ConstantsDll.ZEDL;
                                        treeNodesRoot1 = new Node(item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, PpId, Pid, ConstantsDll.ONE, iChildCount, item.TotalCount, ConstantsDll.ONE, item.DisplayName, "", "", 0, "", "");

                                        if ((treeNodesRoot1 == null))
                                        {
                                            var alert = new NSAlert()
                                            {
                                                AlertStyle = NSAlertStyle.Critical,
                                                Icon = NSImage.ImageNamed (NSImageName.Caution),
                                                MessageText = "Memory allocation error during dir2 Tree creation."
                                            };
                                            alert.RunModal();
                                            LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
                                            return ConstantsDll.ONE;
                                        }
                                        treeNodesRoot1.State = 2;
                                        treeNodesRoot1.Parent = temp1;
                                        temp1.NodeList.Add(treeNodesRoot1);
                                        Pid = PpId;
                                        PpId++;
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            RefreshTab2();
                                        });
                                        Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollection = ClientSource.ListSubFolders(item);
                                        // Subfolders are again attached to temp1 with archFlag ONE
                                        // and no address.
                                        CheckSubFolder(item.DisplayName, temp1, null, ClientSource, folderInfoCollection, ConstantsDll.ONE, "");
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only errors outside the inner try blocks reach this point, for example a failed
                // reconnect or a failed root listing in the first branch. They are logged.
                string ed = string.Format(ConstantsDll.TWELVE, e);
                LogDll.WriteErrorLog(" " + ed + " in VC.FDFT2TEWS001");
            }
            return ConstantsDll.ONE;
        }
      /// <summary>
      /// Recursively adds one node per folder in exchangeFolderInfoCollection under treeNodesRoot,
      /// then lists and descends into that folder's subfolders, so the tree is built depth-first.
      /// clientImap, archFlag and email are passed down unchanged to every level.
      /// </summary>
      private void CheckSubFolder(string strFolderName, Node treeNodesRoot, ImapClient clientImap, IEWSClient clientImapExchange, Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection exchangeFolderInfoCollection, int archFlag, string email)
        {
            try
            {
                // Each folder has its own try, so one failure skips only that folder and its
                // descendants.
                foreach (Aspose.Email.Clients.Exchange.ExchangeFolderInfo item in exchangeFolderInfoCollection)
                {
                    try
                    {
                        if (Tab2StopFlag == 1)
                        {
                            break;
                        }

                        // The path joins the parent path and this folder's name with
                        // ConstantsDll.TEN. Example: strFolderName "Inbox" and folder "Projects"
                        // give "Inbox" + TEN + "Projects", which becomes the prefix for
                        // "Projects"'s own children.
                        string currFolder = strFolderName + ConstantsDll.TEN + item.DisplayName;
                        string testring = item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT;
                        Node treeNodesRoot1 = treeNodesRoot;
                        // With archFlag 1 the third argument gets the NINEEIGHT prefix, while the
                        // path in the tenth position stays unprefixed. Any other flag value leaves
                        // both unprefixed.
                        if (archFlag == 1)
                        {
                            treeNodesRoot1 = new Node(testring, item.DisplayName, ConstantsDll.NINEEIGHT + currFolder, ConstantsDll.ZEDL, ConstantsDll.ZEDL, ConstantsDll.ONE, ConstantsDll.ZEDL, item.TotalCount, archFlag, currFolder, email, "", 0, "", "");
                        }
                        else
                        {
                            treeNodesRoot1 = new Node(testring, item.DisplayName, currFolder, ConstantsDll.ZEDL, ConstantsDll.ZEDL, ConstantsDll.ONE, ConstantsDll.ZEDL, item.TotalCount, archFlag, currFolder, email, "", 0, "", "");
                        }
                        // The null check raises an alert and logs, but execution continues to the
                        // property assignments below.
                        if ((treeNodesRoot1 == null))
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                Icon = NSImage.ImageNamed (NSImageName.Caution),
                                MessageText = "Memory allocation error during dir2 Tree creation."
                            };
                            alert.RunModal();
                            LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
                        }
                        treeNodesRoot1.State = 2;
                        treeNodesRoot1.Parent = treeNodesRoot;
                        // Nodes are added to NodeList with Parent set, as in
                        // FillDataForTab2TreeEWSCSV.
                        treeNodesRoot.NodeList.Add(treeNodesRoot1);
                        BeginInvokeOnMainThread(() =>
                        {
                            RefreshTab2();
                        });
                        // The subfolders come from the EWS client passed in, and the recursion
                        // goes one level deeper with currFolder as the new prefix and the new node
                        // as parent.
                        Aspose.Email.Clients.Exchange.ExchangeFolderInfoCollection folderInfoCollection = clientImapExchange.ListSubFolders(item);
                        CheckSubFolder(currFolder, treeNodesRoot1, clientImap, clientImapExchange, folderInfoCollection, archFlag, email);
                    }
                    catch (Exception e2)
                    {
                        string ed = string.Format(ConstantsDll.TWELVE, e2);
                        // Only the folder name is written to the log.
                        LogDll.WriteErrorLog("Exception in VC.CSF.001001 : " + item.DisplayName);
                        // Any message containing "401" triggers a token refresh. The refresh
                        // replaces only this call's copy of clientImapExchange, which is then used
                        // for the remaining siblings and their descendants, not the caller's
                        // variable. The failed folder is not retried.
                        if ((e2.Message.IndexOf("The request failed with HTTP status 401", 0) != -1) || (e2.Message.IndexOf("401", 0) != -1))
                        {
                            RefreshOffice365SourceToken(ref clientImapExchange, "");
                        }
                    }
                }
            }
            catch (Exception ed1)
            {
                // Catches errors from enumerating the collection itself; they are logged.
                string ed = string.Format(ConstantsDll.TWELVE, ed1);
                LogDll.WriteErrorLog(" " + ed + " in VC.CSF.002");
            }

        }
        /// <summary>
        /// Logs every node's Name and FullName depth-first through the leaf lists, parent before
        /// children. An exception in a child's call is caught inside that call, so the parent goes
        /// on with its next child.
        /// </summary>
        public void Show(Node node)
        {
            try
            {
                LogDll.WriteErrorLog("node:" + node.Name + ":" + node.FullName);
                foreach (var child in node.leaf)
                {
                    Show(child);
                }
            }
            catch (Exception ex)
            {
                string ed = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ed + " in VC.GetSelectedItems func");
            }
        }
        #endregion
    }
}

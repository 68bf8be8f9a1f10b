/*
 * Logs in to the chosen mail source and fills the tab-2 folder tree. Tab1LoginProc reads the tab-1
 * fields on the main thread and starts a background worker that runs NextButtonClick_Tab1_Thread,
 * which calls IMAPLogin, names the root nodeTree and starts a second worker,
 * Tab1NextThread_FillTreeData. That worker picks a fill method by selectedSource, then finishes
 * with Tab2UIStatusUpdatePostOLMScan. FillDataForTab2TreeBatchMode walks IMAP folders through
 * MailBee or Aspose.Email, as iLibFlag selects, and chains one Node per path segment under
 * objRoot. The workers share nodeTree, selectedSource, Tab2StopFlag and
 * iTab1SourceConnectionStatus, and every AppKit update is marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.ComponentModel;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Builds one chain of nodes under objRoot for each server folder, using the library chosen
        /// by iLibFlag. Returns ZEDL on success, including a run stopped early by Tab2StopFlag.
        /// Returns 1 when a folder path cannot be split, when listing or building throws, or when
        /// iLibFlag is neither 1 nor 2.
        /// </summary>
        public int FillDataForTab2TreeBatchMode(ref Node objRoot,String user)
        {
            // Fid counter for the new nodes: the first one created gets 102, and each later one
            // gets the next value.
            long CurrFid = 102;
            long PreFid = 0;
            int MailBeeParseStatus;
            
            // MailBee branch: folders are selected one at a time to read their message counts, and
            // the connection is closed on every exit except the null-split return.
            if (iLibFlag == 1)
            {
                try
                {
                    CurrFid = 102;
                    PreFid = 0;
                    // The folder list is downloaded once, and each entry then gets its own
                    // tree-building pass.
                    MailBee.ImapMail.FolderCollection Folders = objMailBee.DownloadFolders();
                    LogDll.WriteErrorLog("Folder Count :" + Folders.Count.ToString());
                    Node inode = objRoot;
                    Node prevnode = objRoot;
                    foreach (MailBee.ImapMail.Folder folder in Folders)
                    {
                        // The delimiter is taken from each folder and used both to split its name
                        // and to join segments back into server paths.
                        MailBeeDelimeter = folder.Delimiter;
                        LogDll.WriteErrorLog("Folder name :" + folder.Name);
                        // The stop flag is checked only at the start of each folder. Nodes already
                        // added stay in the tree, and control still reaches the disconnect and the
                        // success status.
                        if (Tab2StopFlag == 1) break;
                        int Cnt = 0;
                        try
                        {
                            // A failed select or count leaves Cnt at 0, so the folder still
                            // appears in the tree, just with no count.
                            if (objMailBee.SelectFolder(folder.Name)) Cnt = objMailBee.MessageCount;
                        }
                        catch (Exception ex)
                        {
                            string crap1 = String.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + crap1 + " in VC.FDFT2.001");
                        }
                        Node inode1 = objRoot;
                        int comparerel = (int)ConstantsDll.ZEDL;
                        String comparestr = folder.Name;
                        int exists_EWS = (int)ConstantsDll.ZEDL;
                        // When the name contains ConstantsDll.TWO, the first six characters are
                        // dropped before the tree lookup. exists_EWS records this so the prefix
                        // can be put back on paths sent to the server.
                        if (folder.Name.IndexOf(ConstantsDll.TWO, (int)ConstantsDll.ZEDL) != -1)
                        {
                            comparestr = comparestr.Remove((int)ConstantsDll.ZEDL, 6);
                            exists_EWS = 1;
                        }
                        // The lookup starts from objRoot. When found is 1, inode1 is the existing
                        // node that new nodes hang under, and comparerel is used below as the
                        // number of leading segments already in the tree.
                        int found = FindNodeTree(ref inode1, objRoot.Name, comparestr, ref comparerel);
                        // The name is split against nodeTree.Name rather than objRoot.Name. A null
                        // result aborts the whole method at once with status 1.
                        string[] subFolderArr = Constants.class1Obj.getSubDirInfoTree(nodeTree.Name, comparestr, MailBeeDelimeter);
                        if (subFolderArr == null)
                        {
                            LogDll.WriteErrorLog("VC.FDFT2.002");
                            MailBeeParseStatus = 1;
                            return MailBeeParseStatus;
                        }
                        // Found branch: only the segments from index comparerel onward become new
                        // nodes, attached below the node that was found.
                        if (found == 1)
                        {
                            PreFid = CurrFid;
                            prevnode = inode1;
                            String strsubdir1 = "";
                            // With comparerel at ZEDL the prefix loop does nothing, and this
                            // preset value is replaced anyway when i equals ZEDL below.
                            if (comparerel == (int)ConstantsDll.ZEDL)
                            {
                                strsubdir1 = subFolderArr[(int)ConstantsDll.ZEDL];
                            }
                            // Rebuilds the server path of the segments that already exist, so
                            // later segments are appended to a full path.
                            for (int j = (int)ConstantsDll.ZEDL; j < comparerel; j++)
                            {
                                if (j == (int)ConstantsDll.ZEDL)
                                {
                                    strsubdir1 = subFolderArr[j];
                                }
                                else
                                {
                                    strsubdir1 = strsubdir1 + MailBeeDelimeter + subFolderArr[j];
                                }
                            }
                            // Example: segments {"Inbox","Work","Archive"} with comparerel 1 and
                            // delimiter "/". The prefix is "Inbox", this loop yields "Inbox/Work"
                            // and then "Inbox/Work/Archive", and it adds two nodes.
                            for (int i = comparerel; i < subFolderArr.Length; i++)
                            {
                                strsubdir1 = (i == (int)ConstantsDll.ZEDL) ? subFolderArr[i] : strsubdir1 + MailBeeDelimeter + subFolderArr[i];
                                try
                                {
                                    String strsubdir2 = strsubdir1;
                                    // The server knows the folder by its prefixed name, so the
                                    // prefix is restored before selecting it.
                                    if (exists_EWS == 1)
                                    {
                                        strsubdir2 = ConstantsDll.TWO + strsubdir2;
                                    }
                                    if (objMailBee.SelectFolder(strsubdir2)) Cnt = objMailBee.MessageCount;
                                }
                                catch (Exception ex)
                                {
                                    string crap1 = String.Format(ConstantsDll.TWELVE, ex);
                                    Cnt = (int)ConstantsDll.ZEDL;
                                }
                                // The display name is the segment with the message count placed
                                // between the TENTWONINE and TENTWOEIGHT constants.
                                string NodeName = subFolderArr[i] + ConstantsDll.TENTWONINE + Cnt + ConstantsDll.TENTWOEIGHT;
                                String strsubdirent = strsubdir1;
                                if (exists_EWS == 1)
                                {
                                    strsubdirent = ConstantsDll.TWO + strsubdirent;
                                }
                                // Both the unprefixed path and the prefixed server path are stored
                                // on the node, together with the user it belongs to.
                                inode1 = new Node(NodeName, subFolderArr[i], strsubdir1, CurrFid, PreFid,
                                            1, (int)ConstantsDll.ZEDL, Cnt, (int)ConstantsDll.ZEDL, strsubdirent,"",user,0,"","");
                                inode1.State = 2;
                                // The parent link and the child list are both set so the tree can
                                // be walked in either direction.
                                inode1.Parent = prevnode;
                                prevnode.NodeList.Add(inode1);
                                // The new node becomes the parent of the next segment, so nested
                                // segments form a chain. Each child's PreFid is the Fid just
                                // assigned.
                                PreFid = CurrFid;
                                CurrFid++;
                                prevnode = inode1;
                            }
                        }
                        else
                        {
                            // Not-found branch: the whole path is new, so the chain starts at
                            // objRoot with parent id 1 and every segment becomes a node.
                            PreFid = 1;
                            prevnode = inode;
                            String strsubdir1 = "";
                            int j = (int)ConstantsDll.ZEDL;
                            foreach (String str in subFolderArr)
                            {
                                // The first segment starts the path, and later ones are joined
                                // with the folder delimiter.
                                if (j == (int)ConstantsDll.ZEDL)
                                {
                                    strsubdir1 = str;
                                }
                                else
                                {
                                    strsubdir1 = strsubdir1 + MailBeeDelimeter + str;
                                }
                                try
                                {
                                    String strsubdir2 = strsubdir1;
                                    if (exists_EWS == 1)
                                    {
                                        strsubdir2 = ConstantsDll.TWO + strsubdir2;
                                    }
                                    if (objMailBee.SelectFolder(strsubdir2)) Cnt = objMailBee.MessageCount;
                                }
                                catch (Exception ex)
                                {
                                    string crap1 = String.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + crap1 + " in VC.FDFT2T.004");
                                    Cnt = (int)ConstantsDll.ZEDL;
                                }
                                // j counts only the segments processed so far, so the path stays
                                // delimiter-free before the first segment.
                                j++;
                                string NodeName = str + ConstantsDll.TENTWONINE + Cnt + ConstantsDll.TENTWOEIGHT;
                                String strsubdirent = strsubdir1;
                                if (exists_EWS == 1)
                                {
                                    strsubdirent = ConstantsDll.TWO + strsubdirent;
                                }
                                inode1 = new Node(NodeName, str, strsubdir1, CurrFid, PreFid,
                                            1, (int)ConstantsDll.ZEDL, Cnt, (int)ConstantsDll.ZEDL, strsubdirent,"",user,0,"","");
                                inode1.State = 2;
                                inode1.Parent = prevnode;
                                prevnode.NodeList.Add(inode1);
                                PreFid = CurrFid;
                                CurrFid++;
                                prevnode = inode1;
                            }
                        }

                        // InvokeOnMainThread blocks this worker until RefreshTab2 has reloaded the
                        // outline on the main thread, so the view updates after every folder.
                        InvokeOnMainThread(delegate {

                        RefreshTab2();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while listing or building logs, tries to disconnect while
                    // ignoring errors, and returns 1.
                    string crap = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + crap + " in VC.FDFT2.006");
                    try
                    {
                        objMailBee.Disconnect();
                    }
                    catch
                    {

                    }
                    MailBeeParseStatus = 1;
                    return MailBeeParseStatus;
                }
                // Normal end: the connection is closed, and any error from the disconnect is
                // ignored.
                try
                {
                    objMailBee.Disconnect();
                }
                catch 
                {
                    
                }
                MailBeeParseStatus = (int)ConstantsDll.ZEDL;
            }
            else if (iLibFlag == 2)
            {
                // Aspose.Email branch: counts come from folder info instead of selecting the
                // folder, and each new node is then expanded through GetSourceSubDir.
                try
                {
                    CurrFid = 102;
                    PreFid = (int)ConstantsDll.ZEDL;
                    // Declared outside the loop, so if GetFolderInfo throws, the variable still
                    // holds the previous folder's info.
                    Aspose.Email.Clients.Imap.ImapFolderInfo imapFolder = null;
                    Node inode = objRoot;
                    Node prevnode = objRoot;
                    foreach (Aspose.Email.Clients.Imap.ImapFolderInfo folder in imapClient.ListFolders())
                    {
                        if (Tab2StopFlag == 1) break;
                        int Cnt = (int)ConstantsDll.ZEDL;
                        try
                        {
                            // Errors from the folder-info call are swallowed, and the count then
                            // comes from whatever imapFolder holds.
                            imapFolder = imapClient.GetFolderInfo(folder.Name);
                        }
                        catch { }
                        if (imapFolder == null)
                        {
                            Cnt = (int)ConstantsDll.ZEDL;
                        }
                        else
                        {
                            // This one total is shown on every node created for the folder,
                            // including its intermediate segments.
                            Cnt = imapFolder.TotalMessageCount;
                        }
                        Node inode1 = objRoot;
                        int comparerel = (int)ConstantsDll.ZEDL;
                        String comparestr = folder.Name;
                        int exists_EWS = (int)ConstantsDll.ZEDL;
                        if (folder.Name.IndexOf(ConstantsDll.TWO, (int)ConstantsDll.ZEDL) != -1)
                        {
                            comparestr = comparestr.Remove((int)ConstantsDll.ZEDL,6);
                            exists_EWS = 1;
                        }
                        int found = FindNodeTree(ref inode1, objRoot.Name, comparestr, ref comparerel);
                        // The Aspose client supplies the delimiter here, and it is also used to
                        // join the paths below.
                        string[] subFolderArr = Constants.class1Obj.getSubDirInfoTree(nodeTree.Name, comparestr, imapClient.Delimiter);
                        if(subFolderArr == null)
                        {
                            LogDll.WriteErrorLog("VC.FDFT2.002");
                            MailBeeParseStatus = 1;
                            return MailBeeParseStatus;
                        }
                        // Same found and not-found handling as the MailBee branch, with
                        // imapClient.Delimiter as the separator.
                        if (found == 1)
                        {
                            PreFid = CurrFid;
                            prevnode = inode1;
                            string strsubdir1 = "";
                            if (comparerel == (int)ConstantsDll.ZEDL)
                            {
                                strsubdir1 = subFolderArr[(int)ConstantsDll.ZEDL];
                            }
                            for (int j = (int)ConstantsDll.ZEDL; j < comparerel; j++)
                            {
                                if (j == (int)ConstantsDll.ZEDL)
                                {
                                    strsubdir1 = subFolderArr[j];
                                }
                                else
                                {
                                    strsubdir1 = strsubdir1 + imapClient.Delimiter + subFolderArr[j];
                                }
                            }
                            for (int i = comparerel; i < subFolderArr.Length; i++)
                            {
                                strsubdir1 = (i == (int)ConstantsDll.ZEDL) ? subFolderArr[i] : strsubdir1 + imapClient.Delimiter + subFolderArr[i];
                                try
                                {
                                    String strsubdir2 = strsubdir1;
                                    if (exists_EWS == 1)
                                    {
                                        strsubdir2 = ConstantsDll.TWO + strsubdir2;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string crap1 = String.Format(ConstantsDll.TWELVE, ex);
                                    Cnt = (int)ConstantsDll.ZEDL;
                                }
                                string NodeName = subFolderArr[i] + ConstantsDll.TENTWONINE + Cnt + ConstantsDll.TENTWOEIGHT;
                                String strsubdirent = strsubdir1;
                                if (exists_EWS == 1)
                                {
                                    strsubdirent = ConstantsDll.TWO + strsubdirent;
                                }
                                inode1 = new Node(NodeName, subFolderArr[i], strsubdir1, CurrFid, PreFid,
                                            1, (int)ConstantsDll.ZEDL, Cnt, (int)ConstantsDll.ZEDL, strsubdirent,"",user,0,"","");
                                inode1.State = 2;
                                inode1.Parent = prevnode;
                                prevnode.NodeList.Add(inode1);
                                PreFid = CurrFid;
                                CurrFid++;
                                prevnode = inode1;
                                // After each node is added, GetSourceSubDir runs through the
                                // getSubDir delegate with the listed folder name and the new node.
                                // CurrFid is passed by ref, so ids it assigns continue the same
                                // sequence.
                                new getSubDir(this.GetSourceSubDir)(folder.Name, "", "", ref CurrFid, prevnode,user);
                            }
                        }
                        else
                        {
                            // The whole path is new here too, so the chain starts at objRoot with
                            // parent id 1.
                            PreFid = 1;
                            prevnode = inode;
                            string strsubdir1 = "";
                            int j = (int)ConstantsDll.ZEDL;
                            foreach (String str in subFolderArr)
                            {
                                if (j == (int)ConstantsDll.ZEDL)
                                {
                                    strsubdir1 = str;
                                }
                                else
                                {
                                    strsubdir1 = strsubdir1 + imapClient.Delimiter + str;
                                }
                                try
                                {
                                    String strsubdir2 = strsubdir1;
                                    if (exists_EWS == 1)
                                    {
                                        strsubdir2 = ConstantsDll.TWO + strsubdir2;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string crap1 = String.Format(ConstantsDll.TWELVE, ex);
                                    LogDll.WriteErrorLog(" " + crap1 + " in VC.FDFT2T.004");
                                    Cnt = (int)ConstantsDll.ZEDL;
                                }

                                j++;
                                string NodeName = str + ConstantsDll.TENTWONINE + Cnt + ConstantsDll.TENTWOEIGHT;
                                String strsubdirent = strsubdir1;
                                if (exists_EWS == 1)
                                {
                                    strsubdirent = ConstantsDll.TWO + strsubdirent;
                                }
                                inode1 = new Node(NodeName, str, strsubdir1, CurrFid, PreFid,
                                            1, (int)ConstantsDll.ZEDL, Cnt, (int)ConstantsDll.ZEDL, strsubdirent,"",user,0,"","");
                                inode1.State = 2;
                                inode1.Parent = prevnode;
                                prevnode.NodeList.Add(inode1);
                                PreFid = CurrFid;
                                CurrFid++;
                                prevnode = inode1;
                                // Runs GetSourceSubDir for each segment node in the chain, just as
                                // the found branch does.
                                new getSubDir(this.GetSourceSubDir)(folder.Name, "", "", ref CurrFid, prevnode,user);
                            }
                        }

                        // A synchronous main-thread refresh after each folder, the same as in the
                        // MailBee branch.
                        InvokeOnMainThread(delegate {

                        RefreshTab2();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // No disconnect in this branch: the error is logged and 1 is returned.
                    string crap = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + crap + " in VC.FDFT2T04");
                    MailBeeParseStatus = 1;
                    return MailBeeParseStatus;
                }
                MailBeeParseStatus = (int)ConstantsDll.ZEDL;
            }
            else
            {
                // Any other library flag is treated as a failure without touching a server.
                MailBeeParseStatus = 1;
            }

            return MailBeeParseStatus;
        }

        /// <summary>
        /// Worker body started by Tab1LoginProc. It logs in only when iTab1SourceConnectionStatus
        /// is false. Otherwise it goes straight to tab 2.
        /// </summary>
        private void NextButtonClick_Tab1_Thread(object sender, DoWorkEventArgs e)
        {
            if (iTab1SourceConnectionStatus == false)
            {
                // IMAPLogin returning 1 or 2 means failure, and any other value continues to the
                // success path.
                int ret = IMAPLogin();

                if (ret == 1)
                {
                    // The window title follows the product type: "2" gives the standard name, "3"
                    // the pro name, and anything else the demo name.
                    if (ConstantsDll.strProdTypeG == "2")
                    {
                        BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.STANDARD_PRODUCTNAME); });
                    }
                    else if (ConstantsDll.strProdTypeG == "3")
                    {
                        BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.PRO_PRODUCTNAME); });
                    }
                    else
                    {
                        BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.PRODUCTNAMEDEMO); });
                    }
                    BeginInvokeOnMainThread(delegate {  ChangeTab1StatusTextFailure(); });

                    BeginInvokeOnMainThread(delegate {  StopTab1ProgressBar(); });

                    // The status stays false, so the next click tries to log in again.
                    iTab1SourceConnectionStatus = false;
                    BeginInvokeOnMainThread(delegate {  EnableTab1LoginButton(); });
                    return;
                }
                if (ret == 2)
                {
                    // Failure code 2 resets the status and controls the same way as code 1 but
                    // leaves the window title as it was.
                    BeginInvokeOnMainThread(delegate {  ChangeTab1StatusTextFailure(); });
                    BeginInvokeOnMainThread(delegate {  StopTab1ProgressBar(); });
                    iTab1SourceConnectionStatus = false;
                    BeginInvokeOnMainThread(delegate {  EnableTab1LoginButton(); });
                    return;
                }
                if (ConstantsDll.strProdTypeG == "2")
                {
                    BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.STANDARD_PRODUCTNAME); });
                }
                else if (ConstantsDll.strProdTypeG == "3")
                {
                    BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.PRO_PRODUCTNAME); });
                }
                else
                {
                    BeginInvokeOnMainThread(delegate {  SetWindowTitle(ConstantsDll.PRODUCTNAMEDEMO); });
                }
                // Both stop flags are cleared before any tree filling starts, so a stop from an
                // earlier run does not cut short the new scan.
                StopFlag = false;
                Tab2StopFlag = (int)ConstantsDll.ZEDL;


                BeginInvokeOnMainThread(delegate {  adminCtrl(); });

                // Office sources signed in as a non-admin, and the UO and MH sources, use the
                // account reported by the Microsoft sign-in in place of the typed email, unless
                // that account is blank.
                if (((selectedSource == ConstantsDll.FO) && (!bIAmAdminFlagS)) || (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH))
                {
                    string signedInAccount = MicrosoftSignedInAccount(ConstantsDll.result);
                    if (!string.IsNullOrWhiteSpace(signedInAccount))
                    {
                        Tab1SourceEmail = signedInAccount;
                        BeginInvokeOnMainThread(delegate { Tab1Email.StringValue = signedInAccount; });
                    }
                }
                // The root node's name and Fid depend on the source and admin mode. Admins get
                // "Admin (" plus the email and Fid 999, Office non-admins get the email and Fid
                // 99, and other non-admin sources keep their existing Fid.
                if (selectedSource == ConstantsDll.FO)
                {
                    if (bIAmAdminFlagS==true)
                    {
                        nodeTree.Name =  "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT;
                        nodeTree.FullName = "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT;
                        nodeTree.Fid = 999;

                    }
                    else 
                    {
                        nodeTree.Name = Tab1SourceEmail;
                        nodeTree.FullName = Tab1SourceEmail;
                        nodeTree.Fid = 99;
                    }
                    
                }else if (IsAdminUserSource()) {
                    nodeTree.Name = "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT;
                    nodeTree.FullName = "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT;
                    nodeTree.Fid = 999;
                }
                else
                {
                    nodeTree.Name = Tab1SourceEmail;
                    nodeTree.FullName = Tab1SourceEmail;
                }
                nodeTree.root = Tab1SourceEmail;

                // iOfficeAdminCount is read later by Tab2UIStatusUpdatePostOLMScan to choose
                // between the admin user-list screen and the folder screen.
                if (IsAdminUserSource())
                {
                    iOfficeAdminCount = 1;
                }
                else
                {
                    iOfficeAdminCount =(int)ConstantsDll.ZEDL;
                }
                BeginInvokeOnMainThread(delegate { ChangeTab1StatusTextSuccess(); });

                BeginInvokeOnMainThread(delegate { StopTab1ProgressBar(); });

                // Set before the fill worker starts, so a later click goes to tab 2 without
                // logging in again.
                iTab1SourceConnectionStatus = true;
                BeginInvokeOnMainThread(delegate { ChangeTab1ToTab2Status(); });
                BeginInvokeOnMainThread(delegate { CallTab2(); });

                // The tree fill runs on its own worker, so this method re-enables the login button
                // without waiting for the scan to finish.
                BackgroundWorker bkBatchModeFillTab2Tree = new BackgroundWorker();
                bkBatchModeFillTab2Tree.DoWork += new DoWorkEventHandler(Tab1NextThread_FillTreeData);
                bkBatchModeFillTab2Tree.RunWorkerAsync();
                
                BeginInvokeOnMainThread(delegate { EnableTab1LoginButton(); });
            }
            else
            {
                // Already connected: tab 2 is shown again without a new login or rescan.
                BeginInvokeOnMainThread(delegate { CallTab2WithoutLogin();  });
                BeginInvokeOnMainThread(delegate { EnableTab1LoginButton(); });
            }
            
        }

        /// <summary>
        /// Worker that clears the tab-2 tree, fills it with the loader that matches the source, and
        /// then updates the tab-2 controls.
        /// </summary>
        private void Tab1NextThread_FillTreeData(object sender, DoWorkEventArgs e)
        {
            try
            {
                BeginInvokeOnMainThread(delegate { ChangeColumnName("Email Folders"); });
                
                // The clear is synchronous, so the old nodes are gone before any fill method adds
                // new ones.
                InvokeOnMainThread(delegate { ClearTab2Tree(); });
                
                // Office sources use the EWS loader in admin mode, whether or not the admin CSV
                // was clicked, and FillDataForTab2TreeO otherwise.
                if (selectedSource == ConstantsDll.FO)
                {

                    if (iAdminCSVButtonClickFlagG == 1 && bIAmAdminFlagS == true)
                    {
                        FillDataForTab2TreeEWS();
                    }
                    else if (bIAmAdminFlagS == true)
                    {
                        FillDataForTab2TreeEWS();
                    }
                    else
                    {
                        FillDataForTab2TreeO();
                    }
                }
                else if ((selectedSource == ConstantsDll.NINETEEN) || (selectedSource == ConstantsDll.TWENTY))
                {
                    if (bIAmAdminFlagExSource == true)
                    {
                        FillDataForTab2TreeExchangeAdmin();
                    }
                    else
                    {
                        FillDataForTab2TreeEWS();
                    }
                }
                else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
                {
                    FillDataForTab2TreeO();
                }
                else if (selectedSource == "Zoho Mail")
                {
                    FillDataForTab2TreeZ();
                }
                else if (IsGmailAdminSource())
                {
                    FillDataForTab2TreeGmailAdmin();
                }
                else if (ConstantsDll.bGmailOAuthSource && GmailApiSource.IsConnected)
                {
                    FillDataForTab2TreeGmailApi();
                }
                else
                {
                    FillDataForTab2Tree();
                }
                BeginInvokeOnMainThread(delegate { Tab2UIStatusUpdatePostOLMScan();});
            }
            catch (Exception ex)
            {
                // After a failure the busy cursor is stopped and the same end-of-scan UI update
                // runs, so tab 2 does not stay in its scanning state.
                BeginInvokeOnMainThread(delegate { Tab2StopBusyCursor();});
                BeginInvokeOnMainThread(delegate { Tab2UIStatusUpdatePostOLMScan(); });
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.bkThreadTab1Next_DoWork func");
            }
        }

        /// <summary>
        /// The login and reset buttons are always enabled or disabled together. Callers run it on
        /// the main thread because it touches AppKit controls.
        /// </summary>
        public void EnableTab1LoginButton()
        {
            try
            {
                Tab1LoginButton.Enabled = true;
                Tab1ResetButton.Enabled = true;
               
            }
            catch (Exception ex)
            {
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.ENB01");
            }
        }

        public void DisableTab1LoginButton()
        {
            try
            {
                Tab1LoginButton.Enabled = false;
                Tab1ResetButton.Enabled = false;
                
            }
            catch (Exception ex)
            {
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.EBB01");
            }
        }

        /// <summary>
        /// Reuses the source-list click handler, with this controller as the sender, to reapply the
        /// host-field state.
        /// </summary>
        public void EnableHostBox()
        {
            SourceListViewClick(this);
        }


        /// <summary>
        /// Treats opening a read stream to a public site without an exception as being online. On
        /// success it queues Tab1LoginProc on the main thread, and on failure it shows a
        /// no-internet status and re-enables login.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.google.com"))
                {
                   
                    BeginInvokeOnMainThread(delegate { Tab1LoginProc(); });
  
                    return true;
                }
            }
            catch (Exception ex)
            {
                Tab1ProgressBar.StopAnimation(this);
                Tab1ConnectionStatusText.StringValue = "Connection failed. No internet.";
                BeginInvokeOnMainThread(delegate { EnableTab1LoginButton(); });
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.CFIC01");
                return false;
            }
        }

        /// <summary>
        /// The same connectivity probe without any UI effects, returning only true or false and
        /// logging on failure.
        /// </summary>
        public bool CheckForInternetConnection1()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {            
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.CFIC1.01");
                return false;
            }
        }

        /// <summary>
        /// Runs on the main thread: it captures every field the login worker needs before starting
        /// it, so the worker never reads the controls itself.
        /// </summary>
        public void Tab1LoginProc()
        {
            Tab1SourceEmail = Tab1Email.StringValue.Trim();
            // Office sources do not read the password field.
            if (selectedSource != ConstantsDll.FO)
            {
                Tab1SourcePass = Tab1Pass.StringValue.Trim();              
            }
            CaptureGmailAdminFlag();
            ConstantsDll.bGmailOAuthSource = gmailOAuthSourceSelected;
            // A new Gmail OAuth login resets the stored OAuth state and drops any existing API
            // connection first.
            if (gmailOAuthSourceSelected)
            {
                GmailOAuthSource.Reset();
                GmailApiSource.Disconnect();
            }

            // A failed Exchange validation ends here, before the progress bar or the worker start.
            if (IsExchangeSourceSelected() && !ExchangeSourceValidateAndCapture())
            {
                return;
            }

            if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
            {
                EWSServer = HostExServer.StringValue.Trim();
            }
            // The admin checkbox is read only for Office and Exchange sources, and the other
            // sources keep their previous bIAmAdminFlagS.
            if (selectedSource == ConstantsDll.FO || IsExchangeSourceSelected())
            {
                if (SourceAdminFlag.State == NSCellStateValue.On)
                {
                    bIAmAdminFlagS = true;
                }
                else
                {
                    bIAmAdminFlagS = false;
                }
            }
            // A typed host is used only for BlueHost and only when hosts are enabled.
            if (ConstantsDll.bEnableHostG == true && selectedSource == "BlueHost")
            { 
                Tab1SourceHost = Tab1Host.StringValue.Trim(); 
            }
            if (selectedSource != "Zoho Mail")
            {
                // The source is mapped through LOGINPROC_SOURCE, falling back to its own name, and
                // the helper can rewrite email, host and port by ref. Zoho Mail skips this step.
                Constants.class1Obj.Tab1LoginProcDll(ConstantsDll.LOGINPROC_SOURCE.GetValueOrDefault(selectedSource, selectedSource), ref Tab1SourceEmail, ref Tab1SourceHost, ref Tab1SourcePort, Tab1Host.StringValue.Trim(), Tab1Port.StringValue.Trim());
            }
            Tab1ProgressBar.StartAnimation(this);
            Tab1ConnectionStatusText.StringValue = "Connecting. Please wait...";
            // Forcing the status to false makes the worker take its login branch, even after an
            // earlier successful connection.
            iTab1SourceConnectionStatus = false;
            BackgroundWorker bkNextThread = new BackgroundWorker();
            bkNextThread.DoWork += new DoWorkEventHandler(NextButtonClick_Tab1_Thread);
            bkNextThread.RunWorkerAsync();
        }

        /// <summary>
        /// Strips the root plus one separator character from the path and splits the rest on '/'.
        /// Example: root "/Users/a" (8 characters) and file "/Users/a/Inbox/Sub" leave "Inbox/Sub",
        /// which gives {"Inbox","Sub"}. A file shorter than that makes Remove throw, and the method
        /// logs and returns null.
        /// </summary>
        public String[] getSubDirInfo(String root, String file)
        {
            try
            {
                int strLen = root.Length;
                String[] arr = file.Remove((int)ConstantsDll.ZEDL, strLen + 1).Split('/');
                return arr;
            }
            catch (Exception ex)
            {
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.getSubDirInfo func");
                return null;
            }
        }

        public void Tab2UIStatusUpdatePostOLMScan()
        {
            try
            {
                // The CSV controls are hidden first, so only the admin Office case below shows
                // them again.
                this.AdminCsv.Hidden = true;
                this.AdminCsvL1.Hidden = true;
                this.AdminCsvL2.Hidden = true;
                this.AdminCSVHelp.Hidden = true;

                // Admin mode: tab 2 lists users, the main button reads "Next", and the CSV
                // controls appear only for the Office source.
                if (IsAdminUserSource() && iOfficeAdminCount == 1)
                {
                    this.Tab2StartBackup.Title = "Next";
                    bool isOffice = (selectedSource == ConstantsDll.FO);
                    this.AdminCsv.Hidden = !isOffice;
                    this.AdminCsv.Enabled = isOffice;
                    this.AdminCsvL1.Hidden = !isOffice;
                    this.AdminCsvL2.Hidden = !isOffice;
                    this.AdminCSVHelp.Hidden = !isOffice;

                    // The stop flag decides whether the message says the analysis was aborted or
                    // completed.
                    if (Tab2StopFlag == 1)
                    {
                        Tab2WaitMessage2.StringValue = "User analysis is aborted.";
                        AdminLabel.StringValue = "";
                    }
                    else
                    {
                        Tab2WaitMessage2.StringValue = "User analysis is complete.";
                        if (!isOffice)
                        {
                            AdminLabel.StringValue = " Please select email user(s) and click on Next button.";
                        }
                        else if (iAdminCSVButtonClickFlagG == 1)
                        {
                            AdminLabel.StringValue = " Please select email user(s) and click on Next button.";
                            AdminCsv.Enabled = false;
                        }
                        else
                        {
                            AdminLabel.StringValue = " Please select email user(s) or upload csv file and click on Start button.";
                        }
                    }
                }
                else
                {
                    Tab2Combo.Enabled = true;
                    DestPathField.Enabled = true;
                    AdminLabel.StringValue = "";
                    // Non-admin mode: both start buttons are titled from the export type chosen in
                    // the combo box. Then PopupExportTypeClick reapplies that type's settings.
                    if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR)
                    {
                        this.Tab2StartBackup.Title = "Delete";
                        this.Tab3StartBackup.Title = "Delete";
                    }
                    else if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFIVE || Tab2Combo.SelectedItem.Title == ConstantsDll.ONEONEFIVE)
                    {
                        this.Tab2StartBackup.Title = "Start Extraction";
                        this.Tab3StartBackup.Title = "Start Extraction";
                    }
                    else
                    {
                        this.Tab2StartBackup.Title = "Start Backup";
                        this.Tab3StartBackup.Title = "Start Backup";
                    }
                    if (Tab2StopFlag == 1)
                    {
                        Tab2WaitMessage2.StringValue = "Folder analysis is aborted.";
                    }
                    else
                    {
                        Tab2WaitMessage2.StringValue = "Folder analysis is complete.";
                    }
                    PopupExportTypeClick(this);
                }
                // Runs in both modes: the scan ends, so the stop control is hidden and the start
                // buttons are enabled.
                Tab2WaitCursor.StopAnimation(this);
                Tab2StopButton.Enabled = false;
                Tab2StopButton.Hidden = true;
                Tab2StartBackup.Enabled = true;
                Tab3StartBackup.Enabled = true;
            }
            catch (Exception ex)
            {
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.Tab2UIStatusUpdatePostOLMScan func");
            }
        }

        public void Tab2ScanInProgressStatusUpdate()
        {
            try
            {
                // Shows the running message total in the tab-4 item count.
                Tab4ItemCountStatusText.StringValue = iTotalMessages.ToString();
            }
            catch (Exception ex)
            {
                string crap = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + crap + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }

        /// <summary>
        /// Empties only the root's children, so the root node and its name are kept for the next
        /// fill.
        /// </summary>
        public void ClearTab2Tree()
        {
            nodeTree.NodeList.Clear();
            this.Tab2OutlineView.ReloadData();
        }

        public void RefreshTab2()
        {
            try
            {
                this.Tab2OutlineView.ReloadData();
                // Expands the root and then each node in nodeTree.leaf one level, without
                // expanding their children. Any exception is formatted and not logged.
                Tab2OutlineView.ExpandItem(nodeTree, false);
                if (nodeTree.HasChildren)
                {
                    foreach (Node n in nodeTree.leaf)
                    {
                        Tab2OutlineView.ExpandItem(n, false);
                    }
                }
            }
            catch (Exception ex)
            {
                String crap = String.Format(ConstantsDll.TWELVE, ex);
            }
        }
    }
}

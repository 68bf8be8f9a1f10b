/*
 * Builds the shared nodeTree folder tree from two kinds of mailbox source. FillDataForTab2TreeO
 * walks Microsoft Graph mail folders, the root contacts, contact folders and calendars page by
 * page. FillDataForTab2TreeZ111 reads one account's folders from a JSON reply and turns each
 * slash-separated path into nested nodes. Both clear and refill nodeTree, give out node ids from a
 * counter that starts at 102, block on each async call through
 * Task.Run(...).GetAwaiter().GetResult(), and post RefreshTab2 to the main thread after changes so
 * the view redraws as the tree grows. Each checks Tab2StopFlag between steps, returning 0 on
 * success or a stop and 1 when a required step fails.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Aspose.Email.Clients.Graph;
using Foundation;
using AppKit;
using Tasks = System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Fills nodeTree in four stages: mail folders with their subfolders, a Contacts node
        /// carrying the root contact count, one child per contact folder, and a My Calendars node
        /// with one child per calendar and its event count. Each stage pages through OdataNextLink,
        /// and a stop between stages queues a refresh and returns 0 with the partial tree.
        /// Exceptions that escape a stage return 1. A failure on a single mail folder is logged and
        /// skipped instead.
        /// </summary>
        public int FillDataForTab2TreeO()
        {

            // Clearing first makes a second call rebuild the tree rather than append to it. State
            // 2 is set on the root and on every node this method adds.
            nodeTree.NodeList.Clear();
            nodeTree.State = 2;
            Node myCalNode, meNode, calNode;
            // Ids given to mail folders start at 102 and only grow. parentID holds the id most
            // recently assigned.
            long Id = 102;
            long parentID = 0L;
            try
            {
                MailBeeDelimeter = "/";
                Id = 102;
                parentID = 0;

                // Resource and ResourceId on the shared client are set before the first folder
                // request of this method.
                ConstantsDll.client.Resource = ResourceType.Groups;
                ConstantsDll.client.ResourceId = ConstantsDll.EML;
                Microsoft.Graph.Models.MailFolderCollectionResponse folderID = null;
                // Blocks until the async call finishes. Running it through Task.Run keeps its
                // continuations off this thread's synchronization context, so GetResult can wait
                // without deadlocking on it.
                folderID = Tasks.Task.Run(async () => await Constants.class1Obj.GetMailFoldersRoot()).GetAwaiter().GetResult();
                // A null result while NetNotAvl is set triggers one wait in
                // RetryUntilNetworkRestoredAsync. If that returns true, the code either sets
                // StopFlag when NetNotAvlRes is 2, leaving the result null, or repeats the request
                // once. The same pattern guards every Graph call below.
                if (folderID == null && ConstantsDll.NetNotAvl)
                {
                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                    {
                        if (NetNotAvlRes == 2)
                            StopFlag = true;
                        else
                            folderID = Tasks.Task.Run(async () => await Constants.class1Obj.GetMailFoldersRoot()).GetAwaiter().GetResult();
                    }
                }
                // Null here, after any retry, means no folder root could be read, so the method
                // fails with 1 before any node exists.
                if (folderID == null)
                {
                    return 1;
                }
                // NewDirNode ends each iteration as the folder just added, and that node is the
                // parent handed to GetSourceSubDirO.
                Node NewDirNode = nodeTree;

                // Runs one pass per page of root folders. The loop ends on a missing next link, a
                // next page that stays null or throws, or a stop request.
                while (folderID.Value != null) // Checking Folders
                {
                    // The stop flag is checked per page and again per folder, so a stop takes
                    // effect within one folder.
                    if (Tab2StopFlag == 1)
                        break;
                    for (int i = 0; i < folderID.Value.Count; i++)
                    {
                        try
                        {
                            if (Tab2StopFlag == 1)
                                break;
                            // A missing TotalItemCount becomes 0 through GetValueOrDefault.
                            int fileCount = 0;
                            try
                            {
                                fileCount = folderID.Value[i].TotalItemCount.GetValueOrDefault();
                            }
                            catch (System.Exception ex)
                            {
                                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.003");
                                // The read is tried once more after logging. If that also throws,
                                // continue skips this folder without adding a node.
                                try
                                {
                                    fileCount = folderID.Value[i].TotalItemCount.GetValueOrDefault();
                                }
                                catch (System.Exception ex1)
                                {
                                    string str2 = string.Format(ConstantsDll.TWELVE, ex1);
                                    LogDll.WriteErrorLog(" " + str2 + " in VC.FDFT2TO.004");
                                    continue;
                                }
                            }
                            // The title is the display name followed by TENTWONINE, the count and
                            // TENTWOEIGHT; for example, Inbox with 42 items gives Inbox,
                            // TENTWONINE, 42, TENTWOEIGHT. The Graph folder id is kept on the
                            // node.
                            Node newNode = new Node(folderID.Value[i].DisplayName + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT, folderID.Value[i].DisplayName, folderID.Value[i].DisplayName, Id, parentID, 1, 0, fileCount, 0, folderID.Value[i].DisplayName, "", "", 0, folderID.Value[i].Id, "");
                            if (newNode == null)
                            {
                                LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + folderID.Value[i].DisplayName + " Memory allocation error in VC.FDFT2TO.004");
                                return 1;
                            }

                            newNode.State = 2;
                            newNode.Parent = nodeTree;
                            nodeTree.NodeList.Add(newNode);
                            parentID = Id;
                            Id++;

                            NewDirNode = newNode;
                            // The refresh is only queued, so the view may redraw after more nodes
                            // have been added. AppKit views must be touched on the main thread.
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                            // Id is passed by ref so any ids assigned during the subfolder walk
                            // advance the same counter and are not handed out again to the next
                            // root folder.
                            GetSourceSubDirO(folderID.Value[i].Id, folderID.Value[i].DisplayName, "", ref Id, NewDirNode);
                        }
                        catch (System.Exception ex)
                        {
                            // An exception on one folder is logged and the loop moves to the next,
                            // so one bad folder does not drop the rest of the page.
                            string str1 = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.006");
                        }
                    }
                    // No next link means this was the last page.
                    if (string.IsNullOrEmpty(folderID.OdataNextLink))
                        break;
                    try
                    {
                        // The previous page is kept in its own local because folderID is
                        // overwritten with the result. The retry lambda below runs after folderID
                        // may already be null, so it must not read folderID.
                        Microsoft.Graph.Models.MailFolderCollectionResponse prevFolderPage = folderID;
                        folderID = Tasks.Task.Run(async () => await Constants.class1Obj.GetMailFolsersRootNextPage(prevFolderPage)).GetAwaiter().GetResult();
                        if (folderID == null && ConstantsDll.NetNotAvl)
                        {
                            if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                            {
                                if (NetNotAvlRes == 2)
                                    StopFlag = true;
                                else
                                    folderID = Tasks.Task.Run(async () => await Constants.class1Obj.GetMailFolsersRootNextPage(prevFolderPage)).GetAwaiter().GetResult();
                            }
                        }
                        // A page that stays null ends mail paging but keeps the nodes already
                        // built, and the method goes on to contacts.
                        if (folderID == null)
                            break;
                    }
                    catch (System.Exception ex)
                    {
                        string str1 = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.007");
                        // A thrown paging error likewise ends only the mail stage.
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.008");
                return 1;
            }
            // A stop during the mail stage returns 0 with the partial tree and skips contacts and
            // calendars.
            if (Tab2StopFlag == 1)
            {
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
                return 0;
            }
            //Contacts part
            meNode = nodeTree;
            // meNode starts as the root. If the root contacts fetch yields nothing, the contact
            // folder nodes below attach directly to nodeTree instead of under a Contacts node.
            try
            {
                int resultCountMsg = 0;
                Microsoft.Graph.Models.ContactCollectionResponse contactCollectionResponse = null;
                contactCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFromRootRead()).GetAwaiter().GetResult();
                if (contactCollectionResponse == null && ConstantsDll.NetNotAvl)
                {
                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                    {
                        if (NetNotAvlRes == 2)
                            StopFlag = true;
                        else
                            contactCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFromRootRead()).GetAwaiter().GetResult();
                    }
                }
                if (contactCollectionResponse != null)
                {
                    // This while runs at most once: it either breaks on a stop or adds one count
                    // and breaks. The count is OdataCount, the total reported by the server, not
                    // the number of items in Value. If the reply has no count, reading Value on
                    // the nullable throws and the outer handler returns 1.
                    while (contactCollectionResponse.Value != null)
                    {
                        if (Tab2StopFlag == 1)
                            break;
                        resultCountMsg += (int)contactCollectionResponse.OdataCount.Value;
                        break;
                    }
                    String title = String.Empty;
                    title = "Contacts" + ConstantsDll.TENTWONINE + resultCountMsg + ConstantsDll.TENTWOEIGHT;
                    try
                    {
                        // The Contacts node uses tag Con0 and ids 0, outside the 102-based counter
                        // used for mail folders.
                        Node newNode = new Node(title, "Contacts", "Contacts", 0, 0, 1, 0, resultCountMsg, 0, "Contacts", "", "", 0, "Con0", "");
                        if (newNode == null)
                            return 1;
                        newNode.State = 2;
                        newNode.Parent = nodeTree;
                        nodeTree.NodeList.Add(newNode);
                        // From here on, contact folders are added under this node.
                        meNode = newNode;

                    }
                    catch (System.Exception ex)
                    {
                        // On failure, a refresh is queued so the nodes built so far are shown, and
                        // then the method returns 1.
                        BeginInvokeOnMainThread(() =>
                        {
                            RefreshTab2();
                        });
                        string str1 = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.013");
                        return 1;
                    }
                }
            }
            catch (System.Exception ex)
            {
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.0014");
                return 1;
            }
            BeginInvokeOnMainThread(() =>
            {
                RefreshTab2();
            });
            // Between stages, the same stop check queues a refresh and returns 0.
            if (Tab2StopFlag == 1)
            {
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
                return 0;
            }
            try
            {
                Microsoft.Graph.Models.ContactFolderCollectionResponse contactFolderCollectionResponse = null;
                contactFolderCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFoldersRoot()).GetAwaiter().GetResult();
                if (contactFolderCollectionResponse == null && ConstantsDll.NetNotAvl)
                {
                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                    {
                        if (NetNotAvlRes == 2)
                            StopFlag = true;
                        else
                            contactFolderCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFoldersRoot()).GetAwaiter().GetResult();
                    }
                }
                if (contactFolderCollectionResponse != null)
                {
                    // Walks contact folder pages the same way as mail folders: one pass per page,
                    // ending on no next link, a null next page or a stop.
                    while (contactFolderCollectionResponse.Value != null)
                    {
                        if (Tab2StopFlag == 1)
                            break;
                        foreach (Microsoft.Graph.Models.ContactFolder folder in contactFolderCollectionResponse.Value)
                        {

                            if (Tab2StopFlag == 1)
                                break;
                            int fileCount = 0;
                            Microsoft.Graph.Models.ContactCollectionResponse contactCollectionResponse1 = null;
                            // Each folder's contacts are fetched only to read OdataCount. As with
                            // the root, the inner while adds that total at most once.
                            contactCollectionResponse1 = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFromFoldersRead(folder.Id)).GetAwaiter().GetResult();
                            if (contactCollectionResponse1 == null && ConstantsDll.NetNotAvl)
                            {
                                if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                {
                                    if (NetNotAvlRes == 2)
                                        StopFlag = true;
                                    else
                                        contactCollectionResponse1 = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFromFoldersRead(folder.Id)).GetAwaiter().GetResult();
                                }
                            }
                            if (contactCollectionResponse1 != null)
                            {
                                while (contactCollectionResponse1.Value != null)
                                {
                                    if (Tab2StopFlag == 1)
                                        break;
                                    // For example, a folder whose reply reports 17 gives fileCount
                                    // 17 and the title name, TENTWONINE, 17, TENTWOEIGHT.
                                    fileCount += (int)contactCollectionResponse1.OdataCount.Value;
                                    break;
                                }
                                // A folder named Contacts gets no child node, so it is not shown a
                                // second time under the Contacts node, although its count was
                                // still fetched. If the contacts fetch stayed null, no node is
                                // made for the folder at all.
                                if (folder.DisplayName != "Contacts")
                                {
                                    string title1 = string.Empty;
                                    title1 = folder.DisplayName + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT;
                                    try
                                    {
                                        // The tag is Con followed by the Graph folder id, in the
                                        // same form as the Con0 tag of the root contacts node.
                                        Node newNode = new Node(title1, folder.DisplayName, folder.DisplayName, 0, 0, 1, 0, fileCount, 0, folder.DisplayName, "", "", 0, "Con" + folder.Id, "");
                                        if (newNode == null)
                                            return 1;
                                        newNode.State = 2;
                                        newNode.Parent = meNode;
                                        meNode.NodeList.Add(newNode);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        string str1 = string.Format(ConstantsDll.TWELVE, ex);
                                        LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.021");
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            RefreshTab2();
                                        });
                                        return 1;
                                    }
                                }
                            }
                            // A refresh is queued after each folder, whether or not a node was
                            // added.
                            BeginInvokeOnMainThread(() =>
                            {
                                RefreshTab2();
                            });
                        }
                        if (string.IsNullOrEmpty(contactFolderCollectionResponse.OdataNextLink))
                            break;
                        // Kept in a local for the retry lambda, which runs after
                        // contactFolderCollectionResponse has been set to null.
                        Microsoft.Graph.Models.ContactFolderCollectionResponse prevContactFolderPage = contactFolderCollectionResponse;
                        contactFolderCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFoldersRootNextPage(prevContactFolderPage)).GetAwaiter().GetResult();
                        if (contactFolderCollectionResponse == null && ConstantsDll.NetNotAvl)
                        {
                            if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                            {
                                if (NetNotAvlRes == 2)
                                    StopFlag = true;
                                else
                                    contactFolderCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetContactsFoldersRootNextPage(prevContactFolderPage)).GetAwaiter().GetResult();
                            }
                        }
                        if (contactFolderCollectionResponse == null)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this stage returns 1 and leaves the calendar stage unbuilt.
                // This includes an exception on a single folder or in a next-page fetch.
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.0024");
                return 1;
            }
            BeginInvokeOnMainThread(() =>
            {
                RefreshTab2();
            });
            if (Tab2StopFlag == 1)
            {
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
                return 0;
            }
            //Calendar Folder
            myCalNode = null;
            try
            {
                // My Calendars is added whenever the contact stage ends without a stop, even if no
                // calendars are found later. Every calendar node hangs beneath it.
                myCalNode = new Node("My Calendars", "My Calendars", "My Calendars", 0, 0, 1, 0, 0, 0, "My Calendars", "", "", 0, "Cal", "");
                if (myCalNode == null)
                    return 1;

                myCalNode.State = 2;
                myCalNode.Parent = nodeTree;
                nodeTree.NodeList.Add(myCalNode);

            }
            catch (System.Exception ex)
            {
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.0025");
                return 1;
            }
            if (Tab2StopFlag == 1)
            {
                BeginInvokeOnMainThread(() =>
                {
                    RefreshTab2();
                });
                return 0;
            }
            calNode = myCalNode;
            try
            {
                int fileCount = 0;
                Microsoft.Graph.Models.CalendarCollectionResponse calendarCollectionResponse = null;
                // Calendars are paged the same way as contact folders, with the same
                // wait-and-retry on a null reply.
                calendarCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarFoldersRoot()).GetAwaiter().GetResult();
                if (calendarCollectionResponse == null && ConstantsDll.NetNotAvl)
                {
                    if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                    {
                        if (NetNotAvlRes == 2)
                            StopFlag = true;
                        else
                            calendarCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarFoldersRoot()).GetAwaiter().GetResult();
                    }
                }
                if (calendarCollectionResponse != null)
                {

                    while (calendarCollectionResponse.Value != null)
                    {
                        if (Tab2StopFlag == 1)
                            break;
                        foreach (Microsoft.Graph.Models.Calendar calendarFolder in calendarCollectionResponse.Value)
                        {

                            if (Tab2StopFlag == 1)
                                break;
                            // fileCount is declared outside the loop and reset here so each
                            // calendar starts at 0.
                            fileCount = 0;
                            string title1 = String.Empty;
                            // The node is added first with a count of 0 and renamed once the event
                            // total is known. A calendar whose events cannot be read still
                            // appears, titled with 0.
                            title1 = calendarFolder.Name + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT;

                            Node newNode = null;
                            try
                            {
                                newNode = new Node(title1, calendarFolder.Name, calendarFolder.Name, 0, 0, 1, 0, fileCount, 0, calendarFolder.Name, "", "", 0, "Cal" + calendarFolder.Id, "");
                                if (newNode == null)
                                    return 1;
                                newNode.State = 2;
                                newNode.Parent = calNode;
                                calNode.NodeList.Add(newNode);
                            }
                            catch (System.Exception ex)
                            {
                                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.030");
                                return 1;
                            }
                            Microsoft.Graph.Models.EventCollectionResponse eventCollectionResponse = null;
                            // Events in this calendar are fetched only to read OdataCount.
                            eventCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarsFromFoldersRead(calendarFolder.Id)).GetAwaiter().GetResult();
                            if (eventCollectionResponse == null && ConstantsDll.NetNotAvl)
                            {
                                if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                                {
                                    if (NetNotAvlRes == 2)
                                        StopFlag = true;
                                    else
                                        eventCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarsFromFoldersRead(calendarFolder.Id)).GetAwaiter().GetResult();
                                }
                            }
                            if (eventCollectionResponse != null)
                            {
                                while (eventCollectionResponse.Value != null)
                                {
                                    if (Tab2StopFlag == 1)
                                        break;
                                    // For example, a reported total of 8 makes the title the
                                    // calendar name, TENTWONINE, 8, TENTWOEIGHT, and sets
                                    // fileCount on the node to 8. The while body runs at most
                                    // once.
                                    fileCount += (int)eventCollectionResponse.OdataCount.Value;
                                    title1 = calendarFolder.Name + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT;
                                    newNode.Name = title1;
                                    newNode.fileCount = fileCount;
                                    // The rename happens on this thread, and the queued refresh
                                    // shows it in the view.
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        RefreshTab2();
                                    });

                                    break;
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(calendarCollectionResponse.OdataNextLink))
                            break;
                        // Kept in a local for the retry lambda, which runs after
                        // calendarCollectionResponse has been set to null.
                        Microsoft.Graph.Models.CalendarCollectionResponse prevCalendarPage = calendarCollectionResponse;
                        calendarCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarFoldersRootNextPage(prevCalendarPage)).GetAwaiter().GetResult();
                        if (calendarCollectionResponse == null && ConstantsDll.NetNotAvl)
                        {
                            if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
                            {
                                if (NetNotAvlRes == 2)
                                    StopFlag = true;
                                else
                                    calendarCollectionResponse = Tasks.Task.Run(async () => await Constants.class1Obj.GetCalendarFoldersRootNextPage(prevCalendarPage)).GetAwaiter().GetResult();
                            }
                        }
                        if (calendarCollectionResponse == null)
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in the calendar stage returns 1. Nodes already added stay in
                // nodeTree.
                string str1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2TO.031");
                return 1;
            }
            BeginInvokeOnMainThread(() =>
            {
                RefreshTab2();
            });
            // Reached only after all four stages. It returns 0 even if some fetches came back null
            // and were skipped.
            return 0;
        }
        /// <summary>
        /// Fills nodeTree from a JSON folder list for the first account that GetAccountsAsync
        /// returns. Each folder path, minus its first character, is checked against the tree with
        /// FindNodeTree, and the segments to add are created as nested nodes titled with that
        /// folder's message count. Returns 1 when no account, no folder list or no path segments
        /// are received, and 0 otherwise, including after a stop.
        /// </summary>
        public int FillDataForTab2TreeZ111()
        {
            nodeTree.NodeList.Clear();
            nodeTree.State = 2;
            // Blocks on the account lookup. The tree has already been cleared, so a null or empty
            // list ends the method with 1 and leaves the tree empty.
            List<string> accountObjs = Tasks.Task.Run(async () =>
            await Constants.class1Obj.GetAccountsAsync(ConstantsDll.ZAT,ConstantsDll.MailDataCenterZ)).GetAwaiter().GetResult();

            if (accountObjs == null || accountObjs.Count == 0)
            {
                return 1;
            }

            var accountId = accountObjs[0]; 
            
            // The chosen account id and the copied ZohoLastAccountEmail value are stored in shared
            // ConstantsDll fields so that both refer to this account.
            ConstantsDll.acId = accountId;
            ConstantsDll.ZohoSourceEmail = ConstantsDll.ZohoLastAccountEmail;
            
            string json = Tasks.Task.Run(async () => await Constants.class1Obj.ListFoldersAsync(ConstantsDll.ZAT,accountId, ConstantsDll.MailDataCenterZ)).GetAwaiter().GetResult();
            if (json == null || json.Length == 0)
            {
                return 1;
            }
            using JsonDocument doc = JsonDocument.Parse(json);
            // Parsing and this lookup sit outside any try, so invalid JSON or a reply without a
            // data array throws to the caller instead of returning 1. doc is disposed when the
            // method exits, after the loop has used folders.
            var folders = doc.RootElement.GetProperty("data").EnumerateArray();

            // Ids start at 102 as in the Graph tree. rootNode carries over from one folder to the
            // next and is the parent of the next node created.
            long Id = 102;
            long parentID = 0;
            Node rootNode = nodeTree;
            Node NewDirNode = nodeTree;
            foreach (JsonElement folder in folders)
            {
                // These reads also sit outside the per-folder try, so a folder entry missing any
                // of the three properties throws out of the method.
                string folderId = folder.GetProperty("folderId").GetString();
                string folderName = folder.GetProperty("folderName").GetString();
                string ppath = folder.GetProperty("path").GetString();
                string path = ppath;
                string TrickToCreateEmptyStatusPath = string.Empty;

                try
                {
                    MailBeeDelimeter = "/";
                    LogDll.WriteErrorLog("Folder name :" + ppath);
                    // Drops the first character of the path. For example, path /Inbox/Sub with
                    // folderName Sub gives ppath Inbox/Sub and TrickToCreateEmptyStatusPath
                    // Inbox/. Replace removes every occurrence, so /A/A with name A gives just /.
                    // An empty path makes Remove throw, and the catch below logs it and moves on.
                    ppath = ppath.Remove(0, 1);
                    TrickToCreateEmptyStatusPath = ppath.Replace(folderName, "");
                    // break inside the try leaves the foreach, so a stop skips the remaining
                    // folders and ends with the final refresh and 0.
                    if (Tab2StopFlag == 1)
                        break;
                    int fileCount = 0;
                    try
                    {
                        // The returned number becomes this folder's message count. If the call
                        // throws, the folder is logged and gets no node.
                        fileCount = Tasks.Task.Run(async () => await Constants.class1Obj.ListMessagesAsync(ConstantsDll.ZAT, accountId, folderId,ConstantsDll.MailDataCenterZ, 1, 200)).GetAwaiter().GetResult();
                    }
                    catch (System.Exception ex)
                    {
                        string str1 = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2.001");
                        continue;
                    }

                    NewDirNode = nodeTree; //1st subfolder always from root. IE: My folder
                    int returnedIndex1 = 0;
                    // NewDirNode and returnedIndex1 are passed by ref, so FindNodeTree can move
                    // the start node and set the index. Together with returnType they decide where
                    // the new nodes go.
                    int returnType = FindNodeTree(ref NewDirNode, nodeTree.Name, ppath, ref returnedIndex1);
                    Node TempDirNode = rootNode;
                    // Each entry of dirNameList becomes one node title. A null list returns 1 and
                    // leaves the partly built tree in place.
                    string[] dirNameList = Constants.class1Obj.getSubDirInfoTree(nodeTree.Name, ppath, MailBeeDelimeter);
                    if (dirNameList == null)
                    {
                        LogDll.WriteErrorLog("VC.FDFT2.002");
                        return 1;
                    }
                    // When returnType is 1, entries from returnedIndex1 onward are created below
                    // the node FindNodeTree left in NewDirNode, each nested under the one before.
                    // For example, with segments Inbox and Sub and returnedIndex1 of 1, only Sub
                    // is added, under NewDirNode.
                    if (returnType == 1) //Partially matched path
                    {
                        parentID = Id;
                        rootNode = NewDirNode;
                        string pathstring = "";
                        if (returnedIndex1 == 0)
                            pathstring = dirNameList[0];
                        for (int i = 0; i < returnedIndex1; i++)
                        {
                            if (i == 0)
                                pathstring = dirNameList[i];
                            else
                                pathstring = pathstring + MailBeeDelimeter + dirNameList[i];

                        }
                        for (int i = returnedIndex1; i < dirNameList.Length; i++)
                        {
                            // Every node in the chain carries the same full path, folderId and
                            // count, since all of them come from this one folder.
                            // ConstantsDll.ZEDL is passed where the other branch passes 0.
                            TempDirNode = new Node(dirNameList[i] + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT, path, TrickToCreateEmptyStatusPath, Id, parentID, 1, ConstantsDll.ZEDL, fileCount, ConstantsDll.ZEDL, path, "", "", 0, folderId, "");
                            if (TempDirNode == null)
                            {
                                LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + folderName + " Memory allocation error in VC.FDFT2.003");
                                return 1;
                            }

                            TempDirNode.State = 2;
                            TempDirNode.Parent = rootNode;
                            rootNode.NodeList.Add(TempDirNode);
                            parentID = Id;
                            Id++;
                            rootNode = TempDirNode;
                        }

                    }
                    else
                    {
                        // Any other result rebuilds the whole chain from the root. For segments
                        // Inbox and Sub with 5 messages, this adds Inbox and, beneath it, Sub,
                        // both titled with 5. The first node gets parentID 1.
                        parentID = 1;
                        rootNode = nodeTree;

                        foreach (String subdir in dirNameList)
                        {
                            string title = subdir + ConstantsDll.TENTWONINE + fileCount + ConstantsDll.TENTWOEIGHT;
                            TempDirNode = new Node(title, path, TrickToCreateEmptyStatusPath, Id, parentID, 1, 0, fileCount, 0, path, "", "", 0, folderId, "");
                            if (TempDirNode == null)
                            {
                                LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + folderName + " Memory allocation error in VC.FDFT2.005");
                                return 1;
                            }
                            TempDirNode.State = 2;
                            TempDirNode.Parent = rootNode;
                            rootNode.NodeList.Add(TempDirNode);
                            parentID = Id;
                            Id++;
                            rootNode = TempDirNode;
                        }
                    }


                    // A refresh is queued after each folder so the view shows the tree as it
                    // grows.
                    BeginInvokeOnMainThread(() =>
                    {
                        RefreshTab2();
                    });

                }
                catch (System.Exception ex)
                {
                    // The exception text is checked for any of four ConstantsDll markers. On a
                    // match, the objMailBee connection is dropped, errors from Disconnect are
                    // ignored, and IMAPLogin is called before the next folder.
                    string str1 = string.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(" " + str1 + " in VC.FDFT2.006");
                    if (str1.IndexOf(ConstantsDll.FIVEFIVE) != -1 || str1.IndexOf(ConstantsDll.FIVESIX) != -1 || str1.IndexOf(ConstantsDll.FIVESEVEN) != -1 || str1.IndexOf(ConstantsDll.FIVEEIGHT) != -1)
                    {
                        try
                        {
                            objMailBee.Disconnect();
                            objMailBee = null;
                        }
                        catch
                        {

                        }
                        IMAPLogin();
                    }
                }
            }
            // The final refresh is queued both after the last folder and after a stop.
            BeginInvokeOnMainThread(() =>
            {
                RefreshTab2();
            });
            return 0;
        }
    }
}

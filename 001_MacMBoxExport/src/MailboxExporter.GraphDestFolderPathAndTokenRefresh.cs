/*
 * Resolves or creates a slash-separated chain of mail folders under a root folder in the target
 * mailbox through Microsoft Graph, and also refreshes the source and target access tokens.
 * CreateFolderPathUnder walks the path one segment at a time, first checking a shared ID cache
 * keyed by the cumulative path, and otherwise asking CreateOrGetFolder, which tries to create the
 * folder and falls back to FindFolderOut's paged name search. The token refresh methods reset a
 * shared status flag, start a refresh, poll until the flag changes, and then rebuild the Graph
 * client. GetFolderID is a separate lookup that searches by name among top-level folders or the
 * children of a given folder.
 */
using Microsoft.Graph;
using Microsoft.Graph.Me.MailFolders;
using Microsoft.Graph.Models;
using System;
using Microsoft.Kiota.Abstractions;
using System.Threading;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the ID of the deepest folder in dir. It returns empty when dir is blank, when
        /// any segment cannot be resolved, or on an exception, including a null rootKey. For
        /// example, rootKey "Root" and dir "A//B " produce the keys "Root/A" and then "Root/A/B",
        /// and the blank middle segment is skipped. A dir made only of slashes returns rootID
        /// unchanged.
        /// </summary>
        private string CreateFolderPathUnder(string rootID, string rootKey, string dir)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dir))
                    return string.Empty;

                string[] segments = dir.Split(new[] { '/' });
                string currentId = rootID;
                string currentKey = rootKey.Length > 0 ? rootKey : string.Empty;

                foreach (string rawSegment in segments)
                {
                    string segment = rawSegment.Trim();
                    if (segment.Length == 0)
                        continue;

                    // The cache key is the whole path from the root, not the segment alone, so
                    // folders with the same name under different parents get separate cache
                    // entries.
                    currentKey = currentKey.Length == 0 ? segment : currentKey + "/" + segment;

                    string cached;
                    // The cache is shared, so every read and write takes the lock. The read and
                    // the later write are separate lock sections, so two callers can both miss the
                    // cache and both create the same segment.
                    lock (folderIdCacheLock)
                        folderIdCache.TryGetValue(FolderCacheKey(currentKey), out cached);

                    if (!string.IsNullOrEmpty(cached))
                    {
                        currentId = cached;
                        continue;
                    }

                    string folderId = CreateOrGetFolder(segment, currentId);
                    // A child cannot be created without its parent's ID, so one missing link
                    // abandons the rest of the path instead of continuing from the wrong folder.
                    if (string.IsNullOrEmpty(folderId))
                    {
                        LogDll.WriteErrorLog(ConstantsDll.PATH + " folder chain broke at '" + currentKey + "'");
                        return string.Empty;
                    }

                    // Only successfully resolved IDs are cached, so a failed segment is attempted
                    // again on the next call.
                    lock (folderIdCacheLock)
                        folderIdCache[FolderCacheKey(currentKey)] = folderId;
                    currentId = folderId;
                }

                return currentId;
            }
            catch (Exception ex)
            {
                string message = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("« " + message + ConstantsDll.HEIGHT);
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the folder under parentID and returns its ID. If the create reports "already
        /// exists" or "409" in its formatted exception text, or returns no ID, the existing folder
        /// is looked up by name instead. Any other error is logged and returns empty.
        /// </summary>
        private string CreateOrGetFolder(string name, string parentID)
        {
            Microsoft.Graph.Models.MailFolder requestBody = new Microsoft.Graph.Models.MailFolder
            {
                DisplayName = name,
                IsHidden = false
            };

            try
            {
                Microsoft.Graph.Models.MailFolder result = ExecuteGraphWithRetryAsync(
                    delegate { return ConstantsDll.graphClientTar.Me.MailFolders[parentID].ChildFolders.PostAsync(requestBody, cancellationToken: default(CancellationToken)); },
                    "MailFolders.ChildFolders.PostAsync").GetAwaiter().GetResult();

                if (result != null && !string.IsNullOrEmpty(result.Id))
                    return result.Id;
            }
            catch (Exception ex)
            {
                string message = string.Format(ConstantsDll.TWELVE, ex);
                if (message.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) < 0 &&
                    message.IndexOf("409", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    LogDll.WriteErrorLog("« " + message + ConstantsDll.HEIGHT);

                    // The shared NetNotAvl flag is set only for failures that
                    // IsGraphNetworkFailure classifies as network problems; other errors just
                    // return empty.
                    if (IsGraphNetworkFailure(ex, message))
                    {
                        ConstantsDll.NetNotAvl = true;
                    }
                    return string.Empty;
                }
            }

            MailFolder found = FindFolderOut(name, parentID);
            if (found != null)
                return found.Id;

            LogDll.WriteErrorLog("Folder not found after create/lookup: " + name + ConstantsDll.EXCLAMATION_MARK);
            return string.Empty;
        }

        /// <summary>
        /// Returns the first child of folderID whose trimmed display name matches dir
        /// case-insensitively, following OdataNextLink page by page. Returns null when nothing
        /// matches or when any request throws, so callers cannot tell an error from an absent
        /// folder.
        /// </summary>
        public Microsoft.Graph.Models.MailFolder FindFolderOut(string dir, string folderID)
        {
            try
            {
                string requestedName = (dir ?? string.Empty).Trim();
                Microsoft.Graph.Models.MailFolderCollectionResponse result = ExecuteGraphWithRetryAsync(
                    delegate { return ConstantsDll.graphClientTar.Me.MailFolders[folderID].ChildFolders.GetAsync(requestConfiguration: null, cancellationToken: default(CancellationToken)); },
                    "MailFolders.ChildFolders.GetAsync").GetAwaiter().GetResult();

                while (result != null && result.Value != null)
                {
                    foreach (Microsoft.Graph.Models.MailFolder folder in result.Value)
                    {
                        if (string.Equals(requestedName, folder.DisplayName == null ? null : folder.DisplayName.Trim(), StringComparison.OrdinalIgnoreCase))
                            return folder;
                    }

                    if (string.IsNullOrEmpty(result.OdataNextLink))
                        break;

                    // The link is copied into a local before the delegate is built, so every retry
                    // of that delegate requests the same page even though result is reassigned
                    // afterwards.
                    string next = result.OdataNextLink;
                    result = ExecuteGraphWithRetryAsync(
                        delegate { return ConstantsDll.graphClientTar.Me.MailFolders[folderID].ChildFolders.WithUrl(next).GetAsync(requestConfiguration: null, cancellationToken: default(CancellationToken)); },
                        "MailFolders.ChildFolders.GetAsync.NextLink").GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                string massage = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("« " + massage + ConstantsDll.HEIGHT);
            }

            return null;
        }

        /// <summary>
        /// Blocks until the asynchronous source token refresh reports back. iAsyncThreadRet is set
        /// to 0 before the refresh starts, and the loop then sleeps in 5-second steps for as long
        /// as it equals ZEDL. Exceptions from starting the refresh are ignored, so the outcome is
        /// judged only by ConstantsDll.result. The Graph client is rebuilt only when an access
        /// token is present.
        /// </summary>
        public bool RefreshO()
        {
            ConstantsDll.iAsyncThreadRet = 0;

            try
            {
                RefreshGraphSourceToken(emailNotifier1);
            }
            catch
            {
            }

            while (ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL)
            {
                Thread.Sleep(5000);
            }

            if (ConstantsDll.result == null)
                return false;

            if (ConstantsDll.result.AccessToken == null)
                return false;

            CreateMSGraphObj();
            return true;
        }

        /// <summary>
        /// Same sequence as RefreshO, but for the target account: it checks resultTar and rebuilds
        /// the target client.
        /// </summary>
        public bool RefreshOTar()
        {
            ConstantsDll.iAsyncThreadRet = 0;

            try
            {
                RefreshGraphTarToken(emailNotifier1);
            }
            catch
            {
            }

            while (ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL)
            {
                Thread.Sleep(5000);
            }

            if (ConstantsDll.resultTar == null)
                return false;

            if (ConstantsDll.resultTar.AccessToken == null)
                return false;

            CreateMSGraphObjTar();
            return true;
        }

        /// <summary>
        /// Returns the ID of the first folder whose name matches FolderName ignoring case. An empty
        /// RootID searches the top-level folders, and any other value searches that folder's direct
        /// children, with up to 1000 entries per page. Returns empty when nothing matches or on any
        /// exception, such as a null argument or a folder without a display name.
        /// </summary>
        public string GetFolderID(string FolderName, string RootID)
        {
            try
            {
                if (RootID.Length == 0)
                {
                    MailFoldersRequestBuilder currentFolderRequest = ConstantsDll.graphClientTar.Me.MailFolders;
                    Microsoft.Graph.Models.MailFolderCollectionResponse nextFolderRequest = currentFolderRequest.GetAsync(req => req.QueryParameters.Top = 1000).Result;

                    while (nextFolderRequest.Value != null)
                    {
                        for (int i = 0; i < nextFolderRequest.Value.Count; i++)
                        {
                            MailFolder currentFolder = nextFolderRequest.Value[i];
                            if (currentFolder.DisplayName.ToLower() == FolderName.ToLower())
                                return currentFolder.Id;
                        }

                        if (string.IsNullOrEmpty(nextFolderRequest.OdataNextLink))
                            break;

                        // Later pages are fetched from the service's OdataNextLink, which already
                        // encodes the query, so the page size is not set again here.
                        nextFolderRequest = ConstantsDll.graphClientTar.Me.MailFolders.WithUrl(nextFolderRequest.OdataNextLink).GetAsync().Result;
                    }
                }
                else
                {
                    Microsoft.Graph.Me.MailFolders.Item.ChildFolders.ChildFoldersRequestBuilder currentFolderRequest = ConstantsDll.graphClientTar.Me.MailFolders[RootID].ChildFolders;
                    Microsoft.Graph.Models.MailFolderCollectionResponse nextFolderRequest = currentFolderRequest.GetAsync(req => req.QueryParameters.Top = 1000).Result;

                    while (nextFolderRequest.Value != null)
                    {
                        for (int i = 0; i < nextFolderRequest.Value.Count; i++)
                        {
                            MailFolder currentFolder = nextFolderRequest.Value[i];
                            if (currentFolder.DisplayName.ToLower() == FolderName.ToLower())
                                return currentFolder.Id;
                        }

                        if (string.IsNullOrEmpty(nextFolderRequest.OdataNextLink))
                            break;

                        nextFolderRequest = ConstantsDll.graphClientTar.Me.MailFolders[RootID].ChildFolders.WithUrl(nextFolderRequest.OdataNextLink).GetAsync().Result;
                    }
                }
            }
            catch (Exception ex)
            {
                string massage = string.Format("Error: {0}", ex);
                LogDll.WriteErrorLog("« " + massage + "%$%$999");
            }

            return string.Empty;
        }
    }
}

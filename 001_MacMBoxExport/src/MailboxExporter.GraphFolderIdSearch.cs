/*
 * Resolves a '/'-separated mail folder path to a Microsoft Graph folder id by walking it one
 * segment at a time. The first segment is searched among the user's top-level mail folders, and
 * each later segment among the child folders of the previous match. On a failed query whose error
 * text contains a known phrase, the admin token is refreshed through RefreshAdminTok and the query
 * is retried once. Any segment that cannot be matched makes the method return null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>  
        /// Gets the id of the mail folder at the given path.  
        /// </summary>  
        /// <param name="dir">The folder path, separated by '/'.</param>  
        /// <param name="Uid">The user id.</param>  
        /// <returns>The folder id, or null if a folder of the path was not found.</returns> 
        public async Task<string> GetID(string dir,string Uid)
        {
            // Holds the id matched for the latest segment, and the next segment's child-folder
            // query is built from it.
            string FolderId = string.Empty;
            try
            {
                // Split always yields at least one element, so the loop runs at least once;
                // "Inbox/Reports" gives two segments.
                string[] FolderList = dir.Split('/');
                // Counts the segments matched so far; zero selects the top-level folder search
                // instead of a child-folder search.
                int t = 0;
                foreach (string folder in FolderList)
                {
                    string ssf = folder;
                    // Double quotes are removed and single quotes doubled so the name fits inside
                    // the single-quoted OData literal; "O'Brien" becomes "O''Brien".
                    string search = ssf.Replace("\"", string.Empty).Replace("'", "''");
                    // contains matches substrings, so searching "Rep" also finds "Reports"; when
                    // several folders match, only the first returned is used.
                    string searchString = "$filter=contains(" + "\"" + "displayName" + "\"" + ",'" + search + "')";
                    
                    MailFolderCollectionResponse? messages = null;
                    if (t == 0)
                    {
                        try
                        {
                            messages = await ConstantsDll.graphClient.Users[Uid].MailFolders.GetAsync(requestConfiguration =>
                            {
                                requestConfiguration.QueryParameters.Filter = searchString;
                            });
                        }
                        catch(Exception ex)
                        {
                            string Log = string.Format(ConstantsDll.TWELVE, ex);
                            bool ereeror = LogDll.WriteErrorLog("MacMBoxExport/Class1.cs_" + Log + "\nGetID_Line544");
                            // A retry happens only when the formatted exception text contains one
                            // of these phrases; any other failure leaves messages null and the
                            // lookup ends with null.
                            if(Log.IndexOf("by the caller was not found.") != -1 || Log.IndexOf("ErrorFolderNotFound") != -1 || Log.IndexOf("HttpRequestException") != -1 || Log.IndexOf("The resource could not be found.") != -1 || Log.IndexOf("Forbidden access") != -1 || Log.IndexOf("Unauthorized") != -1 || Log.IndexOf("InternetOpenUrlA() failed") != -1 || Log.IndexOf("Decryption of secret key failed") != -1 || Log.IndexOf("Item not found") != -1)
                            {
                                // The query is repeated once only if the token refresh reports
                                // success; a failed retry is logged and also ends in null.
                                if(RefreshAdminTok() == true)
                                {
                                    try
                                    {
                                        messages = await ConstantsDll.graphClient.Users[Uid].MailFolders.GetAsync(requestConfiguration =>
                                        {
                                            requestConfiguration.QueryParameters.Filter = searchString;
                                        });
                                    }
                                    catch (Exception ex2)
                                    {
                                        string ErrLog = string.Format(ConstantsDll.TWELVE, ex2);
                                        LogDll.WriteErrorLog("MacMBoxExport/Class1.cs_" + ErrLog + "\nGetID_Line544_Retry");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Segments after the first are searched only among the children of the
                            // folder matched for the previous segment.
                            messages = await ConstantsDll.graphClient.Users[Uid].MailFolders[FolderId].ChildFolders.GetAsync(requestConfiguration =>
                            {
                                requestConfiguration.QueryParameters.Filter = searchString;
                            });
                        }
                        catch (Exception ex)
                        {
                            string Log = string.Format(ConstantsDll.TWELVE, ex);
                            bool ereeror = LogDll.WriteErrorLog("MacMBoxExport/Class1.cs_" + Log + "\nGetID_Line551");
                            // Same phrase check and single retry as the top-level search, applied
                            // to the child-folder query.
                            if (Log.IndexOf("by the caller was not found.") != -1 || Log.IndexOf("ErrorFolderNotFound") != -1 || Log.IndexOf("HttpRequestException") != -1 || Log.IndexOf("The resource could not be found.") != -1 || Log.IndexOf("Forbidden access") != -1 || Log.IndexOf("Unauthorized") != -1 || Log.IndexOf("InternetOpenUrlA() failed") != -1 || Log.IndexOf("Decryption of secret key failed") != -1 || Log.IndexOf("Item not found") != -1)
                            {
                                if (RefreshAdminTok() == true)
                                {
                                    try
                                    {
                                        messages = await ConstantsDll.graphClient.Users[Uid].MailFolders[FolderId].ChildFolders.GetAsync(requestConfiguration =>
                                        {
                                            requestConfiguration.QueryParameters.Filter = searchString;
                                        });
                                    }
                                    catch (Exception ex2)
                                    {
                                        string ErrLog = string.Format(ConstantsDll.TWELVE, ex2);
                                        bool writelog = LogDll.WriteErrorLog("MacMBoxExport/Class1.cs_" + ErrLog + "\nGetID_Line551_Retry");
                                    }
                                }
                            }
                        }
                    }
                    
                    // A failed query or an empty result for any segment aborts the whole path with
                    // null instead of returning the parent's id.
                    if (messages != null && messages.Value != null && messages.Value.Count > 0)
                    {
                        FolderId = messages.Value[0].Id;
                    }
                    else
                    {
                        return null;
                    }
                    // After the first match this switches all following segments to the
                    // child-folder query.
                    t++;
                    messages = null;
                }
            }
            catch(Exception ex)
            {
                // Errors outside the guarded Graph calls, such as a null dir reaching Split, are
                // logged and reported as null.
                string Log = string.Format(ConstantsDll.TWELVE, ex);
                bool writelog = LogDll.WriteErrorLog("MacMBoxExport/Class1.cs_" + Log + "\nGetID_Line576");
                return null;
            }
            // Reached only when every segment matched, so this is the id of the deepest folder in
            // the path.
            return FolderId;
        }
    }
}

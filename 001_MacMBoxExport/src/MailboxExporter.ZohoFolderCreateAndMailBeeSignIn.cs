/*
 * Creates a nested folder path on a remote mail service through its REST folders API, and signs a
 * MailBee IMAP client into the source mailbox. createZFolder walks a slash-separated path one
 * segment at a time. It reuses the IDs of folders found in a single listing taken at the start,
 * and POSTs a create request for each missing segment, passing the previous segment's ID as the
 * parent. It reports the outcome as an integer code. Every async call is forced to finish
 * synchronously by wrapping it in Task.Run and waiting on the result.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

using MailBee;
using MailBee.ImapMail;

namespace MacMBoxExport
{
    
    public partial class MailboxExporter
    {

        /// <summary>
        /// Returns 10 on success, leaving fID set to the deepest folder's ID; the other values mark
        /// where it stopped. Codes 2–5 cover intermediate segments: 2 is a failed token refresh, 3
        /// a failed create, 4 a listed folder with an empty ID, and 5 a response without an ID.
        /// Codes 6–8 mirror 4, 3 and 5 for the last segment, and 9 is any exception. Example:
        /// "/Archive/Work/Q1" is handled as "Archive", then "Archive/Work", then "Archive/Work/Q1",
        /// looked up as "/Archive", "/Archive/Work" and "/Archive/Work/Q1".
        /// </summary>
        public int createZFolder(string dir, ref string fID)
        {
            int pos = 0; // current position in the string
            // dir must be non-empty: Substring(0, 1) throws on an empty string, and because this
            // runs before the try block, that exception reaches the caller.
            if (dir.Substring(0, 1) == @"/")
                dir = dir.Remove(0, 1);
            string String1 = dir;
            string dynFolderPath = "";
            fID = string.Empty;
            // The listing is fetched once, so folders created further down this call are not added
            // to it; each later segment is matched against the path keys it returned.
            var lstFolders = Task.Run(() => ListFoldersAsync(ConstantsDll.ZATD, ConstantsDll.acIdD, ConstantsDll.MailDataCenterZD, "0")).GetAwaiter().GetResult();

            try
            {
                // Each pass consumes one segment; the final segment sets pos to -1 explicitly to
                // end the loop.
                while (pos != -1)
                {
                    pos = String1.IndexOf("/");
                    if (pos != -1)
                    {
                        string sNode = String1.Substring(0, pos);
                        if (dynFolderPath.Length == 0)
                        {
                            dynFolderPath = sNode;
                        }
                        else
                        {
                            dynFolderPath = dynFolderPath + "/" + sNode;
                        }

                        if (dynFolderPath.Length > 0)
                        {
                            // Keys carry a leading slash, which was stripped from dir above, so it
                            // is added back for the lookup.
                            if (lstFolders.ContainsKey("/" + dynFolderPath))
                            {
                                fID = lstFolders["/" + dynFolderPath];
                                if (string.IsNullOrEmpty(fID))
                                {
                                    return 4;
                                }
                            }
                            else
                            {
                                string requestURL = ConstantsDll.MailDataCenterZD + "/api/accounts/" + ConstantsDll.acIdD + "/folders";
                                string Content = string.Empty;
                                // fID is empty only while handling the first segment, which is
                                // then created at the top level; after that it holds the parent
                                // segment's ID.
                                if (string.IsNullOrEmpty(fID))
                                {
                                    Content = JsonSerializer.Serialize(new
                                    {
                                        folderName = sNode
                                    });
                                }
                                else
                                {
                                    Content = JsonSerializer.Serialize(new
                                    {
                                        folderName = sNode,
                                        parentFolderId = fID
                                    });
                                }
                                using (var content = new StringContent(Content, System.Text.Encoding.UTF8, "application/json"))
                                {
                                    var respCreate = Task.Run(async () => await ConstantsDll.HTPCZD.PostAsync(requestURL, content).ConfigureAwait(false)).GetAwaiter().GetResult();
                                    string resultStr = Task.Run(async () => await respCreate.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                                    // On an expired token the tokens are refreshed and the same
                                    // request is sent once more; a second failure falls through to
                                    // the status check below.
                                    if (IsAccessTokenExpired(respCreate, resultStr))
                                    {
                                        bool aub = LogDll.WriteErrorLog("RefreshTokensAsync Start.");
                                        if (!Task.Run(() => RefreshZdTokensAsync(ConstantsDll.DataCenterZD)).Result)
                                        {
                                            bool auf = LogDll.WriteErrorLog("RefreshTokensAsync Failed.");
                                            return 2;
                                        }

                                        bool auh = LogDll.WriteErrorLog("Retrying The API Request");

                                        respCreate = Task.Run(async () => await ConstantsDll.HTPCZD.PostAsync(requestURL, content).ConfigureAwait(false)).GetAwaiter().GetResult();
                                        resultStr = Task.Run(async () => await respCreate.Content.ReadAsStringAsync()).GetAwaiter().GetResult();

                                    }
                                    if (!respCreate.IsSuccessStatusCode)
                                    {
                                        return 3;
                                    }

                                    using (JsonDocument doc = JsonDocument.Parse(resultStr))
                                    {
                                        JsonElement root = doc.RootElement;

                                        // The new ID is read from data.folderId in the response
                                        // body and becomes the parent for the next segment.
                                        if (root.ValueKind == JsonValueKind.Object &&
                                            root.TryGetProperty("data", out JsonElement data) &&
                                            data.ValueKind == JsonValueKind.Object &&
                                            data.TryGetProperty("folderId", out JsonElement folderIdEl))
                                        {

                                            fID = folderIdEl.GetString();
                                        }
                                        if (string.IsNullOrEmpty(fID))
                                        {
                                            return 5;
                                        }
                                    }
                                }
                            }
                        }
                        // Drops the handled segment and its slash, e.g. "Archive/Work/Q1" becomes
                        // "Work/Q1".
                        String1 = String1.Remove(0, pos + 1);
                    }
                    else
                    { // if reached the last node:
                        // Reached when no slash remains, either at the last segment of a longer
                        // path or when dir had no slash at all.
                        if (dynFolderPath.Length == 0)
                        {
                            dynFolderPath = String1;
                        }
                        else
                        {
                            dynFolderPath = dynFolderPath + "/" + String1;
                        }
                        if (lstFolders.ContainsKey("/" + dynFolderPath))
                        {
                            fID = lstFolders["/" + dynFolderPath];
                            if (string.IsNullOrEmpty(fID))
                            {
                                return 6;
                            }
                        }
                        else
                        {
                            string requestURL = ConstantsDll.MailDataCenterZD + "/api/accounts/" + ConstantsDll.acIdD + "/folders";
                            string Content = string.Empty;
                            if (string.IsNullOrEmpty(fID))
                            {
                                Content = JsonSerializer.Serialize(new
                                {
                                    folderName = String1
                                });
                            }
                            else
                            {
                                Content = JsonSerializer.Serialize(new
                                {
                                    folderName = String1,
                                    parentFolderId = fID
                                });
                            }
                            using (var content = new StringContent(Content, System.Text.Encoding.UTF8, "application/json"))
                            {
                                // Creates the last segment under the ID held in fID, with the same
                                // request body rules as for intermediate segments.
                                using (var respCreate = Task.Run(async () => await ConstantsDll.HTPCZD.PostAsync(requestURL, content).ConfigureAwait(false)).GetAwaiter().GetResult())
                                {
                                    string resultStr = Task.Run(async () => await respCreate.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                                    if (!respCreate.IsSuccessStatusCode)
                                    {
                                        return 7;
                                    }

                                    using (JsonDocument doc = JsonDocument.Parse(resultStr))
                                    {
                                        JsonElement root = doc.RootElement;

                                        if (root.ValueKind == JsonValueKind.Object &&
                                            root.TryGetProperty("data", out JsonElement data) &&
                                            data.ValueKind == JsonValueKind.Object &&
                                            data.TryGetProperty("folderId", out JsonElement folderIdEl))
                                        {
                                            fID = folderIdEl.GetString();
                                        }
                                        if (string.IsNullOrEmpty(fID))
                                        {
                                            return 8;
                                        }
                                    }
                                }
                            }
                        }

                        // Ends the loop; fID now names the folder the whole path resolves to.
                        pos = -1;
                    }
                }
            }
            catch (Exception ex)
            {

                // Network failures, JSON parse errors, and a folderId that is not a JSON string
                // (GetString throws) all land here and are returned as code 9.
                string exstr = string.Format(ConstantsDll.errorformat, ex);


                bool axr = LogDll.WriteErrorLog("IMAP CLIENT: " + exstr + "  createNestedMailDirectory ");
                return 9;
            }
            return 10;
        }

        /// <summary>
        /// When bGmailOAuthSource is false, logs in with the password, either plainly or, with
        /// useAutoAuth, letting MailBee negotiate the method while preferring CRAM-MD5. Otherwise
        /// it authenticates with SASL OAuth2 using a key from GmailOAuthSource. Returns false only
        /// if the OAuth path throws; exceptions from the password path are not caught here.
        /// </summary>
        private bool LoginSourceMailBee(Imap imapClient, string sourceEmail, string sourcePass, bool useAutoAuth = false)
        {
            if (!ConstantsDll.bGmailOAuthSource)
            {
                if (!useAutoAuth)
                    return imapClient.Login(sourceEmail, sourcePass);
                return imapClient.Login(sourceEmail, sourcePass, AuthenticationMethods.Auto, AuthenticationOptions.PreferCramMd5, null);
            }

            try
            {
                var xOAuthKey = GmailOAuthSource.GetXOAuthKey(sourceEmail);
                // Uses the address recorded as signed in when it is present, and falls back to
                // sourceEmail when it is null or whitespace.
                var loginUserEmail = !string.IsNullOrWhiteSpace(GmailOAuthSource.SignedInEmailAddress)
                    ? GmailOAuthSource.SignedInEmailAddress
                    : sourceEmail;

                return imapClient.Login(
                    loginUserEmail,
                    xOAuthKey,
                    AuthenticationMethods.SaslOAuth2,
                    AuthenticationOptions.None,
                    null
                );
            }
            catch (Exception exOAuth)
            {
                // Any OAuth failure, whether getting the key or logging in, is logged and reported
                // as a failed login instead of propagating.
                string exstrOAuth = string.Format(ConstantsDll.errorformat, exOAuth);
                LogDll.WriteErrorLog("IMAP CLIENT: " + exstrOAuth + "  LoginSourceMailBee OAuth ");
                return false;
            }
        }
    }
}

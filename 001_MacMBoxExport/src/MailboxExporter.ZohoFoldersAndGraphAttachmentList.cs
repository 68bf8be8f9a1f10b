/*
 * Reads a Zoho mail account's folder list over HTTP and fetches the attachment list of a Microsoft
 * Graph message. Each method sends one request, and on an authorization failure refreshes tokens
 * and tries once more. Failures return null rather than throwing, and Graph network failures also
 * set the shared ConstantsDll.NetNotAvl flag. The Zoho method also writes the account email it
 * finds into ConstantsDll.ZohoLastAccountEmail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Unicode;
using System.Security.Cryptography;


using MailBee.Mime;
using MailBee.ImapMail;
using System.Threading.Tasks;


using Google.Apis.Drive.v3;
using File = Google.Apis.Drive.v3.Data.File;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;

using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users;
using Microsoft.Graph.Users.Item.SendMail;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        private static async Task<List<string>> GetZohoFolderList(string server, string accesstoken)
        {
            LogDll.WriteErrorLog("Zoho: reading the folder list");
            try
            {
                string path = $"{server}{ConstantsDll.FIVE}";
                HttpRequestMessage listRqst = new HttpRequestMessage(HttpMethod.Get, path);
                listRqst.Headers.Add(ConstantsDll.AUTHZ, $"{ConstantsDll.Zoho}{accesstoken}");
                HttpResponseMessage listResponse = await ConstantsDll.httpZ.SendAsync(listRqst);
                string teststring = await listResponse.Content.ReadAsStringAsync();

                // Expiry is judged from both the response and its body text, so the body is read
                // before the status is checked.
                if (IsAccessTokenExpired(listResponse, teststring))
                {
                    LogDll.WriteErrorLog(ConstantsDll.SIXTEEN);

                    if (!await RefreshTokensAsync(ConstantsDll.DataCenterZ))
                    {
                        LogDll.WriteErrorLog(ConstantsDll.SEVENTEEN);
                        return null;
                    }
                    LogDll.WriteErrorLog(ConstantsDll.EIGHTEEN);

                    // A new request message is built because HttpClient refuses to send the same
                    // HttpRequestMessage twice; the retry sends ConstantsDll.ZAT instead of the
                    // accesstoken argument.
                    listRqst = new HttpRequestMessage(HttpMethod.Get, path);
                    listRqst.Headers.Add(ConstantsDll.AUTHZ, $"{ConstantsDll.Zoho}{ConstantsDll.ZAT}");
                    listResponse = await ConstantsDll.httpZ.SendAsync(listRqst);
                    teststring = await listResponse.Content.ReadAsStringAsync();
                }

                // This checks whichever response came last, so a failed retry also ends here with
                // null.
                if (!listResponse.IsSuccessStatusCode)
                {
                    LogDll.WriteErrorLog(ConstantsDll.NINETEEN);
                    return null;
                }

                // If the root lacks the ZDATA property, GetProperty throws and the catch below
                // returns null instead of a partial list.
                using var doc = JsonDocument.Parse(teststring);
                var folderArray = doc.RootElement.GetProperty(ConstantsDll.ZDATA).EnumerateArray();
                var folders = new List<string>();

                // Cleared on every call so that an email from an earlier call does not survive
                // when no candidate field is found or the array is empty.
                ConstantsDll.ZohoLastAccountEmail = "";
                foreach (var folder in folderArray)
                {
                    // Emails are looked for only while no path has been added yet; if the first
                    // entry's path is a JSON null, the second entry is examined as well.
                    if (folders.Count == 0)
                    {
                        // Prefer common Zoho account email fields when present.
                        string[] emailPropertyCandidates = new[] { "emailAddress", "primaryEmailAddress", "email" };
                        // Candidates are tried in array order, and the first non-blank string wins
                        // after trimming; for example, a blank emailAddress falls through to
                        // primaryEmailAddress.
                        foreach (var prop in emailPropertyCandidates)
                        {
                            if (folder.TryGetProperty(prop, out var emailProp))
                            {
                                if (emailProp.ValueKind == JsonValueKind.String)
                                {
                                    var candidateEmail = emailProp.GetString();
                                    if (!string.IsNullOrWhiteSpace(candidateEmail))
                                    {
                                        ConstantsDll.ZohoLastAccountEmail = candidateEmail.Trim();
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A missing path property throws and discards the whole list, while a JSON
                    // null path gives null and is skipped below.
                    string folderPath = folder.GetProperty(ConstantsDll.ZFPATH).GetString();
                    if (folder.TryGetProperty(ConstantsDll.FOLDER_TYPE, out var folderTypeElement))
                    {
                        string folderType = folderTypeElement.GetString();
                    }

                    if (folderPath != null)
                    {
                        folders.Add(folderPath);
                    }
                }

                LogDll.WriteErrorLog(ConstantsDll.TWENTYNINE);
                return folders;
            }
            catch (Exception ex)
            {
                // Any parse, network or lookup failure ends in null, the same result as a
                // non-success status.
                string x = string.Format(ConstantsDll.TWELVE, ex);
                bool added = LogDll.WriteErrorLog($"{ConstantsDll.TWO}{x}{ConstantsDll.TWENTY}");
                added = LogDll.WriteErrorLog(ConstantsDll.THIRTY);
                return null;
            }
        }

        public async Task<AttachmentCollectionResponse> GetAttachmentListAsync(string id)
        {
            // Only the catch blocks for authorization failures set this flag; any other failure
            // returns early or falls through to the null return below.
            bool retryRequested = false;
            try
            {
                var attachments = await ConstantsDll.graphClient.Me.Messages[id].Attachments.GetAsync((requestConfiguration) =>
                {
                    // Top caps how many attachments one response holds; only that single response
                    // is returned.
                    requestConfiguration.QueryParameters.Top = ConstantsDll.HOWMANYATONCE;
                });
                return attachments;
            }
            catch (ODataError oe)
            {
                // Both values fall back to empty strings so the log line and the auth check work
                // when the error body is missing.
                var errorCode = oe.Error?.Code ?? string.Empty;
                var errorMessage = oe.Error?.Message ?? string.Empty;
                bool added = LogDll.WriteErrorLog(ConstantsDll.SEVENTYEIGHT + errorCode + ConstantsDll.RNRGETANDDL + errorMessage + ConstantsDll.RNSWITHTAB);
                if (IsAuthODataError(errorCode))
                {
                    retryRequested = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException gse)
            {
                bool added = LogDll.WriteErrorLog(string.Format(ConstantsDll.GRAPH_ERR, gse.ResponseStatusCode, gse.Message));
                // Network failures are flagged for the rest of the program and not retried, since
                // a token refresh cannot help.
                if (IsNetworkRelated(gse))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Only 401 and 403 lead to a retry; any other status code leaves the flag false
                // and ends in null.
                if (gse.ResponseStatusCode == ConstantsDll.HTTP_ERROR_UNAUTHORIZED || gse.ResponseStatusCode == ConstantsDll.HTTP_ERROR_FORBIDDEN)
                {
                    retryRequested = true;
                }
            }
            catch (System.Net.Http.HttpRequestException hre)
            {
                bool added = LogDll.WriteErrorLog(hre.Message + ConstantsDll.NET_CONNECT_FAILURE);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                // This catch has to come before the OperationCanceledException one, because
                // TaskCanceledException derives from it and C# rejects a derived catch after its
                // base.
                bool added = LogDll.WriteErrorLog(ConstantsDll.NONRESPONSIVE + tce.Message + ConstantsDll.NET_RESPONSE_TIMEOUT);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                bool added = LogDll.WriteErrorLog(ConstantsDll.NONRESPONSIVE + oce.Message + ConstantsDll.NET_OP_CANCELED);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                // Flattening unwraps nested AggregateExceptions, so a network or auth error buried
                // several levels deep is still seen.
                var flat = ae.Flatten();
                bool added = LogDll.WriteErrorLog(ConstantsDll.NETNOTAVAILABLE + flat.Message + ConstantsDll.NETNOTAVAILABLE2);
                // Network causes are checked first, so an aggregate holding both a network error
                // and an auth message is treated as a network failure.
                if (flat.InnerExceptions.Any(inner =>
                    inner is System.Net.Http.HttpRequestException ||
                    inner is TaskCanceledException ||
                    inner is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryRequested = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException mce_attach)
            {
                bool added = LogDll.WriteErrorLog(ConstantsDll.MSALC + mce_attach.ErrorCode + ConstantsDll.NL + mce_attach.Message + ConstantsDll.MSALC2);
                string errCode = mce_attach.ErrorCode;
                // Silent token acquisition and cache errors are handled as unavailability without
                // a retry; every other MSAL client error asks for a refresh.
                if (errCode == ConstantsDll.FAILED_TO_ACQUIRE_TOKEN_SILENTLY || errCode == ConstantsDll.CACHEERROR)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                retryRequested = true;
            }
            catch (Exception e)
            {
                // Any remaining exception type is logged and returns null without a retry.
                bool added = LogDll.WriteErrorLog(e.Message + ConstantsDll.NULLATT);
                return null;
            }

            if (!retryRequested)
            {
                return null;
            }

            // A refresh that fails means a retry would fail the same way, so it stops here.
            if (!RefreshO())
            {
                bool added = LogDll.WriteErrorLog(ConstantsDll.TOKENERROR);
                return null;
            }

            try
            {
                // This second request is the last attempt: any exception is logged and the method
                // returns null without refreshing again.
                var attachments = await ConstantsDll.graphClient.Me.Messages[id].Attachments.GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Top = ConstantsDll.HOWMANYATONCE;
                });
                return attachments;
            }
            catch (Exception ex)
            {
                string x = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.FOUR + x + ConstantsDll.ENDTAB);
            }

            return null;
        }
    }
}

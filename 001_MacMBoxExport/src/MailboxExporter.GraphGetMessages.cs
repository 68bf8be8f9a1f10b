/*
 * Fetches pages of messages from a mail folder through the shared ConstantsDll.graphClient and
 * turns every failure into a null result instead of an exception. GetMessagesAsync1 reads the
 * first page for a given user and folder. GetMessagesAsync2 follows the OdataNextLink of an
 * earlier page. In both, network-type failures set the shared ConstantsDll.NetNotAvl flag,
 * authentication-type failures allow one token refresh and a single retry, and any other error is
 * logged and ends in null. A null result therefore has to be expected on every call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using Microsoft.Identity.Client;
using Aspose.Email;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Mapi;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Drive.v3;
using Google.Apis.Util.Store;
using NReco.Csv;
using DateTime = System.DateTime;
using Path = System.IO.Path;
using FileStream = System.IO.FileStream;
using System.Numerics;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using Microsoft.Kiota.Abstractions;
using Syncfusion.Presentation;
using iText.Html2pdf;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using Aspose.Words;
using System.Net.NetworkInformation;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Web;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Reads the first page of a user's folder; returns the page on success, otherwise null,
        /// with NetNotAvl set when the failure looked network-related.
        /// </summary>
        private async Task<Microsoft.Graph.Models.MessageCollectionResponse> GetMessagesAsync1(string userID, string folderID)
        {
            // Allow one refresh+retry before giving up
            bool authRetry = false;
            // The first attempt asks for Top = 1, so a successful page on this path holds at most
            // one message.
            try
            {
                var request = ConstantsDll.graphClient.Users[userID].MailFolders[folderID].Messages;
                var response2 = await request.GetAsync(config =>
                {
                    config.QueryParameters.Top = 1;
                });
                return response2;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                // Error or its Code may be missing; coalescing to empty strings keeps the log line
                // and IsAuthODataError free of nulls.
                var errCode = ex.Error?.Code ?? "";
                var errMsg = ex.Error?.Message ?? "";
                bool vcr = LogDll.WriteErrorLog("ODataError: " + errCode + " :: " + errMsg + " :: GetMessagesAsync() 1");
                // Only OData errors that IsAuthODataError accepts go on to the refresh; every
                // other OData error returns null at once.
                if (IsAuthODataError(errCode))
                {
                    authRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                bool vcr = LogDll.WriteErrorLog("Microsoft.Graph.ServiceException: " + ex.ResponseStatusCode + " :: " + ex.Message + " :: GetMessagesAsync() 2");
                // The network check runs before the status check, so a network failure never
                // triggers a token refresh even if it carries 401 or 403.
                if (IsNetworkRelated(ex)) { ConstantsDll.NetNotAvl = true;              return null; }
                // Other status codes leave authRetry false and fall through to the null return
                // below.
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    authRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                bool vcr = LogDll.WriteErrorLog(ex.Message + " :: GetMessagesAsync() 3");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so it must be
                // caught first; an HttpClient timeout arrives this way and is treated as network
                // loss.
                bool vcr = LogDll.WriteErrorLog("Timeout (TaskCanceled): " + ex.Message + " :: GetMessagesAsync() 4");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                bool vcr = LogDll.WriteErrorLog("Operation canceled: " + ex.Message + " :: GetMessagesAsync() 5");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                // Flatten unwraps nested AggregateExceptions so both checks see each leaf
                // exception; when network and auth causes both appear, the network branch wins.
                var flat = ex.Flatten();
                bool vcr = LogDll.WriteErrorLog("AggregateException: " + flat.Message + " :: GetMessagesAsync() 6");
                if (flat.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    authRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                bool vcr = LogDll.WriteErrorLog("MSAL: " + ex.ErrorCode + " :: " + ex.Message + " :: GetMessagesAsync() 7");
                var corr = ex.ErrorCode;
                // These two MSAL codes are not given a refresh: they set NetNotAvl and return
                // null. Any other MSAL client error goes to the single refresh.
                if (corr == "invalid_grant" || corr == "AADSTS70011")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                authRetry = true;
            }
            catch (Exception ex)
            {
                // This catch-all must stay last; an unclassified error gets no retry and leaves
                // NetNotAvl unchanged.
                bool vcr = LogDll.WriteErrorLog(ex.Message + " :: GetMessagesAsync() 8");
                return null;
            }
            // Reached only from the ODataError, ServiceException, AggregateException and
            // MsalClientException branches that did not return.
            if (!authRetry)
            {
                return null;
            }
            // The retry rebuilds its request from ConstantsDll.graphClient after RefreshAdminTok
            // returns true; a false return ends with null and no second call.
            if (RefreshAdminTok() == false)
            {
                bool vcr = LogDll.WriteErrorLog("RefreshAdminTok failed...:: GetMessagesAsync() 9");
                return null;
            }
            try
            {
                var request = ConstantsDll.graphClient.Users[userID].MailFolders[folderID].Messages;
                var response2 = await request.GetAsync(config =>
                {
                    // Unlike the first attempt, the retry asks for Top = 10, so a page fetched
                    // after a refresh can hold up to ten messages.
                    config.QueryParameters.Top = 10;
                });
                return response2;
            }
            catch (Exception ex)
            {
                // Any failure of the retry is logged in full through the ConstantsDll.TWELVE
                // format string, and there is no further attempt.
                string error = string.Format(ConstantsDll.TWELVE, ex);
                bool vcr = LogDll.WriteErrorLog("Error in reading GetMessagesAsync(): \n" + error);
            }
            return null;
        }

        /// <summary>
        /// Fetches the page after messageCollectionResponse by its OdataNextLink, with the same
        /// error handling as GetMessagesAsync1 but refreshing through RefreshO.
        /// </summary>
        private async Task<Microsoft.Graph.Models.MessageCollectionResponse> GetMessagesAsync2(string folderID, Microsoft.Graph.Models.MessageCollectionResponse messageCollectionResponse)
        {
            bool authRetry = false;
            try
            {
                // A null messageCollectionResponse throws inside this try and is caught by the
                // general catch, so the method returns null rather than throwing.
                var response2 = await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink)
                    .GetAsync();
                return response2;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                var errCode = ex.Error?.Code ?? "";
                var errMsg = ex.Error?.Message ?? "";
                // The log tags repeat the GetMessagesAsync() wording of the first method, so
                // entries from both methods read alike.
                bool vcr = LogDll.WriteErrorLog("ODataError: " + errCode + " :: " + errMsg + " :: GetMessagesAsync() 1");
                if (IsAuthODataError(errCode))
                {
                    authRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                bool vcr = LogDll.WriteErrorLog("Microsoft.Graph.ServiceException: " + ex.ResponseStatusCode + " :: " + ex.Message + " :: GetMessagesAsync() 2");
                // As in the first method, network detection comes before the 401/403 check.
                if (IsNetworkRelated(ex)) { ConstantsDll.NetNotAvl = true;              return null; }
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    authRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                bool vcr = LogDll.WriteErrorLog(ex.Message + " :: GetMessagesAsync() 3");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // Kept ahead of OperationCanceledException for the same derivation reason as in
                // the first method.
                bool vcr = LogDll.WriteErrorLog("Timeout (TaskCanceled): " + ex.Message + " :: GetMessagesAsync() 4");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                bool vcr = LogDll.WriteErrorLog("Operation canceled: " + ex.Message + " :: GetMessagesAsync() 5");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                var flat = ex.Flatten();
                bool vcr = LogDll.WriteErrorLog("AggregateException: " + flat.Message + " :: GetMessagesAsync() 6");
                // A network cause among the flattened exceptions takes precedence over an auth
                // cause.
                if (flat.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    authRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                bool vcr = LogDll.WriteErrorLog("MSAL: " + ex.ErrorCode + " :: " + ex.Message + " :: GetMessagesAsync() 7");
                var corr = ex.ErrorCode;
                // Same split as before: these codes give up with NetNotAvl set, and other MSAL
                // errors get the single refresh.
                if (corr == "invalid_grant" || corr == "AADSTS70011")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                authRetry = true;
            }
            catch (Exception ex)
            {
                bool vcr = LogDll.WriteErrorLog(ex.Message + " :: GetMessagesAsync() 8");
                return null;
            }
            if (!authRetry)
            {
                return null;
            }
            // This path refreshes with RefreshO, not RefreshAdminTok; a false return ends with
            // null.
            if (RefreshO() == false)
            {
                bool vcr = LogDll.WriteErrorLog("RefreshO failed...:: GetMessagesAsync() 9");
                return null;
            }
            try
            {
                // The retry repeats the same next-link request unchanged, reading
                // ConstantsDll.graphClient afresh after the refresh.
                var response2 = await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink)
                    .GetAsync();
                return response2;
            }
            catch (Exception ex)
            {
                // A failed retry is logged with the full exception and yields null, so the caller
                // cannot tell it apart from other failures except through the log.
                string error = string.Format(ConstantsDll.TWELVE, ex);
                bool vcr = LogDll.WriteErrorLog("Error in reading GetMessagesAsync(): \n" + error);
            }
            return null;
        }
    }
}

/*
 * Fetches Microsoft Graph contact pages, requesting only contact ids: getNextContactsAsync reads a
 * folder of a given user, and getContactsNextLink follows the OdataNextLink of an earlier page
 * through the signed-in user's contact folders. Both share one error policy. A failed call is
 * logged and classed either as network trouble, which sets the shared ConstantsDll.NetNotAvl flag,
 * or as an authorization problem, which marks it for a token refresh. Only an authorization
 * failure leads to a refresh and one more attempt; every other failure, or a failed refresh or
 * retry, returns null. Callers must treat null as no page and may check NetNotAvl to tell why.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Microsoft.Identity.Client;
using Azure.Core;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Messages.Item.CreateForward;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Graph.Users.Item.Messages.Item.CreateReply;
using Microsoft.Graph.Users.Item.Messages.Item.Move;
using System.Threading.Tasks;
using Microsoft.Graph.Users.Item.Messages.Item;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item.Messages;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.CreateForward;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.CreateReply;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Move;
using MailBee.Mime;
using MailBee.ImapMail;
using static MacMBoxExport.LogDll;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Me.Calendars.Item.Events;
using Microsoft.Graph.Users.Item.Calendars.Item.Events;
using System.Text.Json;
using Azure.Identity;
using Microsoft.Graph.Users.Item.MailFolders;
using Microsoft.Graph.Users.Item.ContactFolders.Item.Contacts;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        /// <summary>
        /// Returns the first page of contacts in folder folderID of user uID, at most
        /// ConstantsDll.CHUNK_SIZE items with only the id set; its OdataNextLink is what
        /// getContactsNextLink takes to read later pages.
        /// </summary>
        async Task<Microsoft.Graph.Models.ContactCollectionResponse> getNextContactsAsync(string uID, string folderID)
        {
            // Set only by catch blocks that judge the failure to be about credentials; it alone
            // decides whether the refresh and retry below run.
            bool needsRefresh = false;
            try
            {
                Microsoft.Graph.Models.ContactCollectionResponse? rsp = await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync(rc =>
                {
                    rc.QueryParameters.Top = ConstantsDll.CHUNK_SIZE;
                    // Selecting just "id" keeps each page small, so callers get contacts with no
                    // other fields filled.
                    rc.QueryParameters.Select = new[] { "id" };
                });
                return rsp;
            }
            catch (ODataError odataError)
            {
                // Error may be null, so code and message fall back to empty strings for the log
                // line and for IsAuthODataError.
                string odEc = odataError.Error?.Code ?? "";
                string odEm = odataError.Error?.Message ?? "";
                bool blg = LogDll.WriteErrorLog("error code: " + odEc + ", msg: " + odEm + " in " + ConstantsDll.EIGHT);
                if (IsAuthODataError(odEc))
                {
                    needsRefresh = true;
                }
            }
            catch (ServiceException se)
            {
                bool isf = LogDll.WriteErrorLog("error code: " + se.ResponseStatusCode + ", msg: " + se.Message);
                // A network-related ServiceException is not retried here; only a 401 or 403 that
                // is not network-related asks for a token refresh, and any other status code ends
                // in null.
                if (IsNetworkRelated(se))
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else//auth 
                {
                    if (se.ResponseStatusCode == 401 || se.ResponseStatusCode == 403)
                    {
                        needsRefresh = true;
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                bool lkl = LogDll.WriteErrorLog(httpEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (TaskCanceledException tceEx)
            {
                bool ojv = LogDll.WriteErrorLog("Timeout error: " + tceEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (OperationCanceledException oceEx)
            {
                bool mpk = LogDll.WriteErrorLog("Operation cancelled error: " + oceEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (AggregateException aggEx)
            {
                // Flatten unwraps nested AggregateExceptions so the checks below see every inner
                // exception at one level.
                AggregateException flattened = aggEx.Flatten();
                bool xbi = LogDll.WriteErrorLog("Aggregate error: " + flattened.Message + " in " + ConstantsDll.FIFTEEN);
                // An inner ODataError is treated as a network outage and is checked first, so such
                // an aggregate is not retried even when another inner exception carries an
                // auth-related message.
                if (flattened.InnerExceptions.Any(e => e is ODataError odataInner))
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    needsRefresh = true;
                }
            }
            catch (MsalClientException msalClientEx)
            {
                bool ezr = LogDll.WriteErrorLog("error code: " + msalClientEx.ErrorCode + ", msg: " + msalClientEx.Message + " " + ConstantsDll.THIRTEENTH);
                // Only a read timeout or an unavailable network counts as network trouble; any
                // other MSAL client error code is taken as a token problem and triggers a refresh.
                if (msalClientEx.ErrorCode == ConstantsDll.MSAL_FAIL_READ_TIMEOUT || msalClientEx.ErrorCode == ConstantsDll.ERROR_NETWORK_UNAVAILABLE)
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else
                {
                    needsRefresh = true;
                }
            }
            catch (Exception dskEx)
            {
                // Anything not matched above is only logged: neither flag is set, so the method
                // returns null without a retry.
                LogDll.WriteErrorLog(dskEx.Message + " " + ConstantsDll.SIXTEENTH);
            }
            if (!needsRefresh)
            {
                return null;
            }
            // This method refreshes through RefreshAdminTok; a false result ends the call with
            // null and no retry.
            if (!RefreshAdminTok())
            {
                bool rfl = LogDll.WriteErrorLog("Token refresh failed in getNextContactsAsync");
                return null;
            }
            try
            {
                // Single retry with the same request; any exception here is only logged, NetNotAvl
                // is left unchanged, and null is returned.
                Microsoft.Graph.Models.ContactCollectionResponse? rsp = await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync(rc =>
                {
                    rc.QueryParameters.Top = ConstantsDll.CHUNK_SIZE;
                    rc.QueryParameters.Select = new[] { "id" };
                });
                return rsp;
            }
            catch (Exception retryEx)
            {
                // The retry exception is placed into the ConstantsDll.TWELVE format string before
                // being logged.
                string info = string.Format(ConstantsDll.TWELVE, retryEx);
                bool syn = LogDll.WriteErrorLog(ConstantsDll.SIX + info + " in " + ConstantsDll.TWELVE);
            }
            return null;
        }


        /// <summary>
        /// Returns the page that follows result1, or null on failure; result1 must be a page
        /// returned earlier by getNextContactsAsync or by this method, since its OdataNextLink is
        /// the address requested.
        /// </summary>
        async Task<Microsoft.Graph.Models.ContactCollectionResponse> getContactsNextLink(string folderID, Microsoft.Graph.Models.ContactCollectionResponse result1)
        {
            bool needsRefresh = false;
            try
            {
                // WithUrl sends the request to the next-link URL as given, so folderID only serves
                // to build the request builder. result1 is overwritten only when GetAsync
                // succeeds; after a failure it still holds the previous page, so the retry below
                // asks for the same link.
                result1 = await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (ODataError odataError)
            {
                string odEc = odataError.Error?.Code ?? "";
                string odEm = odataError.Error?.Message ?? "";
                bool cpa = LogDll.WriteErrorLog("error code: " + odEc + ", msg: " + odEm + " in " + ConstantsDll.EIGHT);
                if (IsAuthODataError(odEc))
                {
                    needsRefresh = true;
                }
            }
            catch (ServiceException se)
            {
                LogDll.WriteErrorLog("error code: " + se.ResponseStatusCode + ", msg: " + se.Message);
                if (IsNetworkRelated(se))
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else//auth 
                {
                    if (se.ResponseStatusCode == 401 || se.ResponseStatusCode == 403)
                    {
                        needsRefresh = true;
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                bool zbj = LogDll.WriteErrorLog(httpEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (TaskCanceledException tceEx)
            {
                bool cfw = LogDll.WriteErrorLog("Timeout error: " + tceEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (OperationCanceledException oceEx)
            {
                bool rcf = LogDll.WriteErrorLog("Operation cancelled error: " + oceEx.Message + " in " + ConstantsDll.FIFTEEN);
                ConstantsDll.NetNotAvl = true;
            }
            catch (AggregateException aggEx)
            {
                AggregateException flattened = aggEx.Flatten();
                bool mrj = LogDll.WriteErrorLog("Aggregate error: " + flattened.Message + " in " + ConstantsDll.FIFTEEN);
                // As in getNextContactsAsync, an inner ODataError marks the network unavailable
                // before the auth-message check is tried.
                if (flattened.InnerExceptions.Any(e => e is ODataError odataInner))
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    needsRefresh = true;
                }
            }
            catch (MsalClientException msalClientEx)
            {
                bool ohw = LogDll.WriteErrorLog("error code: " + msalClientEx.ErrorCode + ", msg: " + msalClientEx.Message + " " + ConstantsDll.THIRTEENTH);
                if (msalClientEx.ErrorCode == ConstantsDll.MSAL_FAIL_READ_TIMEOUT || msalClientEx.ErrorCode == ConstantsDll.ERROR_NETWORK_UNAVAILABLE)
                {
                    ConstantsDll.NetNotAvl = true;
                }
                else
                {
                    needsRefresh = true;
                }
            }
            catch (Exception dskEx)
            {
                // Unmatched exceptions are logged and end in null, with no flag set and no retry.
                bool lsq = LogDll.WriteErrorLog(dskEx.Message + " " + ConstantsDll.SIXTEENTH);
            }
            if (!needsRefresh)
            {
                return null;
            }
            // This method refreshes through RefreshO, while getNextContactsAsync uses
            // RefreshAdminTok; a false result returns null without retrying.
            if (!RefreshO())
            {
                bool rfl = LogDll.WriteErrorLog("Token refresh failed in getContactsNextLink");
                return null;
            }
            try
            {
                // Single retry using the unchanged next link; any exception is only logged and
                // falls through to null.
                result1 = await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (Exception retryEx)
            {
                string info = string.Format(ConstantsDll.TWELVE, retryEx);
                LogDll.WriteErrorLog(ConstantsDll.SIX + info + " in " + ConstantsDll.TWELVE);
            }
            // Reached only when the retry throws, giving the caller the same null as every other
            // failure path.
            return null;
        }
    }
}

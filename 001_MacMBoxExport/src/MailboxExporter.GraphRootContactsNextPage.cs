/*
 * Fetches the next page of a Microsoft Graph contacts collection by following the previous
 * response's OdataNextLink, either for the signed-in user or for a user chosen by ID. Each method
 * sorts a failed request into one of three outcomes. Network or cancellation problems set the
 * shared ConstantsDll.NetNotAvl flag and return null. Authorization problems trigger a token
 * refresh and one more request. Anything else is logged and returns null, so null means no page
 * was obtained.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the page at result1.OdataNextLink under the signed-in user's contacts. It sends
        /// at most two requests: the first one, and a second only when the failure was judged
        /// auth-related and RefreshO succeeded.
        /// </summary>
        public async Task<ContactCollectionResponse?> GetContactsFromRootNextPage(ContactCollectionResponse result1)
        {
            // Only the catch blocks for auth-style errors set this flag. A catch that neither sets
            // it nor returns falls through to the null return below.
            bool retryRequested = false;
            try
            {
                // result1 is reassigned only when the call succeeds, so after an exception it
                // still holds the previous page and the retry follows the same OdataNextLink.
                result1 = await ConstantsDll.graphClient.Me.Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                // A missing code or message becomes an empty string, so the log text and
                // IsAuthODataError never receive null.
                var code = odataError.Error?.Code ?? "";
                var msg = odataError.Error?.Message ?? "";
                var a = LogDll.WriteErrorLog(ConstantsDll.GRAPH_ERR_1 + code + ConstantsDll.GRAPH_ERR_2 + msg + ConstantsDll.GRAPH_ERR_3);
                if (IsAuthODataError(code))
                {
                    retryRequested = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException e)
            {
                var a = LogDll.WriteErrorLog(string.Format(ConstantsDll.GRAPH_ERR, e.ResponseStatusCode, e.Message));
                // The network check runs before the status check, so a network-related failure
                // never leads to a retry even if its status is 401 or 403.
                if (IsNetworkRelated(e!))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Only unauthorized or forbidden statuses ask for a retry. Any other status leaves
                // retryRequested false and ends in the null return below.
                if (e.ResponseStatusCode == ConstantsDll.HTTP_ERROR_UNAUTHORIZED|| e.ResponseStatusCode == ConstantsDll.HTTP_ERROR_FORBIDDEN)
                {
                    retryRequested = true;
                }
            }
            catch (HttpRequestException e)
            {
                var a = LogDll.WriteErrorLog(string.Concat(e.Message, ConstantsDll.PressnDetails));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // must come before the next one or it would never be reached.
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.reqTimedout, ex.Message, ConstantsDll.TWO60));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.canceledreq, ex.Message, ConstantsDll.PressnDetails));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                // Flatten merges nested AggregateExceptions so the checks below see every inner
                // exception. Cancellation is tested before auth messages, and if neither matches
                // the method falls through to return null.
                var ae = ex.Flatten();
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.AgregateEx, ae.Message, ConstantsDll.PressnDetails));
                if (ae.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (ae.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryRequested = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.msalclentEx + ex.ErrorCode + ConstantsDll.GRAPH_ERR_2 + ex.Message + ConstantsDll.msalclentDesc);
                // A user-cancelled sign-in or an interaction timeout is treated like an
                // unavailable connection. Every other MSAL client error is retried after a
                // refresh.
                if (ex.ErrorCode == ConstantsDll.authcancled || ex.ErrorCode == ConstantsDll.msalinteractiontimeout)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                retryRequested = true;
            }
            catch (Exception e)
            {
                // This general catch comes last so the specific handlers above take priority, and
                // it never retries.
                var a = LogDll.WriteErrorLog(string.Concat(e.Message, ConstantsDll.IeNotEnb));
                return null;
            }

            // Execution reaches this point only from a catch block that did not return.
            if (!retryRequested)
            {
                return null;
            }
            // The retry happens only if the token refresh succeeds. A failed refresh is logged and
            // the method gives up.
            if (!RefreshO())
            {
                LogDll.WriteErrorLog(ConstantsDll.tokRefreshFailed);
                return null;
            }
            try
            {
                // The second attempt catches every exception the same way and does not classify it
                // further, which caps the method at two requests.
                result1 = await ConstantsDll.graphClient.Me.Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (Exception e1)
            {
                string errMessage = string.Format(ConstantsDll.TWELVE, e1);
                LogDll.WriteErrorLog(string.Concat(ConstantsDll.EIGHT, errMessage, ConstantsDll.TWO60));
            }
            return null;
        }


        /// <summary>
        /// Same flow as GetContactsFromRootNextPage, but it targets the contacts of the user with
        /// ID uID, refreshes with RefreshAdminTok, and logs with the user-specific message
        /// constants.
        /// </summary>
        public async Task<ContactCollectionResponse?> GetContactsFromRootNextPageAdmin(string uID, ContactCollectionResponse result1)
        {
            // Set only by the auth-style catches below. Without it, any catch that falls through
            // ends in a null return.
            bool retryRequested = false;
            try
            {
                // If this throws, result1 keeps the caller's page, so the retry reuses its
                // OdataNextLink for the same uID.
                result1 = await ConstantsDll.graphClient.Users[uID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                var code = odataError.Error?.Code ?? "";
                var msg = odataError.Error?.Message ?? "";
                var a = LogDll.WriteErrorLog(ConstantsDll.GRAPH_ERR_1 + code + ConstantsDll.GRAPH_ERR_2 + msg + ConstantsDll.GRAPH_ERR_4);
                if (IsAuthODataError(code))
                {
                    retryRequested = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException e)
            {
                var a = LogDll.WriteErrorLog(string.Format(ConstantsDll.GRAPH_ERR_USER, e.ResponseStatusCode, e!.Message));
                // Network failures are recorded in the shared NetNotAvl flag and end without a
                // retry, taking priority over the 401/403 check.
                if (IsNetworkRelated(e!))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (e.ResponseStatusCode == ConstantsDll.HTTP_ERROR_UNAUTHORIZED|| e.ResponseStatusCode == ConstantsDll.HTTP_ERROR_FORBIDDEN)
                {
                    retryRequested = true;
                }
            }
            catch (HttpRequestException e)
            {
                var a = LogDll.WriteErrorLog(string.Concat(e!.Message, ConstantsDll.PressnDetails));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // Must precede the OperationCanceledException catch because TaskCanceledException
                // is a subtype of it.
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.reqTimedout, ex.Message, ConstantsDll.TWO60));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.canceledreq, ex.Message, ConstantsDll.PressnDetails));
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                // Flattened so nested cancellations or auth messages are detected. An aggregate
                // matching neither test is not retried.
                var ae = ex.Flatten();
                var a = LogDll.WriteErrorLog(string.Concat(ConstantsDll.AgregateEx, ae.Message, ConstantsDll.PressnDetails));
                if (ae.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (ae.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryRequested = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                var aa = LogDll.WriteErrorLog(ConstantsDll.msalclentEx + ex.ErrorCode + ConstantsDll.GRAPH_ERR_2 + ex.Message + ConstantsDll.msalclentDesc);
                // Sign-in cancellation or timeout stops the method. Other MSAL client errors fall
                // through to the admin token refresh.
                if (ex.ErrorCode == ConstantsDll.authcancled || ex.ErrorCode == ConstantsDll.msalinteractiontimeout)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                retryRequested = true;
            }
            catch (Exception e)
            {
                var a = LogDll.WriteErrorLog(string.Concat(e!.Message, ConstantsDll.IeNotEnb));
                return null;
            }

            if (!retryRequested)
            {
                return null;
            }
            // The admin token is refreshed rather than the signed-in user's token, since this
            // request runs under Users[uID].
            if (!RefreshAdminTok())
            {
                var b = LogDll.WriteErrorLog(ConstantsDll.tokRefreshFailed);
                return null;
            }
            try
            {
                // This is the final attempt. Any exception here is logged and the method returns
                // null.
                result1 = await ConstantsDll.graphClient.Users[uID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                return result1;
            }
            catch (Exception e1)
            {
                string errMessage = string.Format(ConstantsDll.TWELVE, e1);
                LogDll.WriteErrorLog(string.Concat(ConstantsDll.EIGHT, errMessage, ConstantsDll.TWO60));
            }
            return null;
        }


    }
}

/*
 * Fetches up to 200 non-recurring events from one user's calendar through the shared Graph client,
 * newest start first, retrying once after an admin token refresh. The catch blocks sort failures
 * into three kinds: network trouble sets the shared ConstantsDll.NetNotAvl flag and returns null,
 * auth trouble sets retryAuth, and anything else returns null. Only the auth path reaches
 * RefreshAdminTok and the second, identical query. A null result therefore means failure, while a
 * successful query with no matches still returns a response object.
 */
using Microsoft.Graph.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        private async Task<EventCollectionResponse?> GetFolderEventsAsync(string uID, string folderID)
        {
            var retryAuth = false;
            try
            {
                // First try with the existing admin token
                var events = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events
                    .GetAsync(config =>
                    {
                        // Only a single page is requested and no paging link is followed, so a
                        // calendar with more than 200 matching events is cut short here.
                        config.QueryParameters.Top = 200;
                        // Keeps only events whose Graph type is singleInstance, which leaves out
                        // recurring series.
                        config.QueryParameters.Filter = "type eq 'singleInstance'";
                        // Sorting by start descending means the 200-item cap keeps the most recent
                        // events and drops the oldest.
                        config.QueryParameters.Orderby = new[] { "start/dateTime DESC" };
                    });
                return events;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ode)
            {
                var code = ode.Error?.Code ?? "";
                var msg = ode.Error?.Message ?? "";
                var _logged = LogDll.WriteErrorLog("from GetFolderEventsAsync ODataError Code = " + code
                    + " Message = " + msg + " UID = ");
                // An OData error that IsAuthODataError does not flag ends the call at once, with
                // no refresh.
                if (IsAuthODataError(code))
                {
                    // Fall through to refresh below
                    retryAuth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                var _logged2 = LogDll.WriteErrorLog($"GraphSdk status: {ex.ResponseStatusCode} msg: {ex.Message}");
                // The network check runs before the status-code check, so a network-classified
                // exception never triggers a token refresh.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Any other status leaves retryAuth false, and the check after the catch blocks
                // returns null.
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    // Fall through to refresh
                    retryAuth = true;
                }
            }
            catch (System.Net.Http.HttpRequestException hhttpe)
            {
                var _loggedHE = LogDll.WriteErrorLog(hhttpe.Message + " when fetching folders. Net might not be available");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                // This catch must stay above the OperationCanceledException catch because
                // TaskCanceledException derives from it, and C# rejects the reverse order.
                var _loggedTCE = LogDll.WriteErrorLog("TaskCanceledException (likely timeout): " + tce.Message + " while fetching folders. Net might not be available");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                var _loggedOCE = LogDll.WriteErrorLog("OperationCanceledException: " + oce.Message + " while fetching folders. Net might not be available");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                // Graph SDK/Auth sometimes bubbles up aggregated exceptions
                var flat = ae.Flatten();
                var _loggedAE = LogDll.WriteErrorLog("AggregateException: " + flat.Message + " while fetching folders. Net might not be available");
                // If any inner is network/auth-related, route accordingly
                if (flat.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    // Network causes take priority, so an aggregate holding both network and auth
                    // errors is not retried.
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // Let it drop to refresh
                    retryAuth = true;
                }
                else
                {
                    // Otherwise, don't attempt refresh blindly; just fail this folder
                    return null;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException mce)
            {
                var _loggedMsal = LogDll.WriteErrorLog("MsalClientException: " + mce.ErrorCode + ", " + mce.Message + " while fetching folders");
                var code = mce.ErrorCode;
                // Only these two MSAL codes lead to a refresh; every other MSAL client error is
                // treated as the network being unavailable.
                if (code == "interaction_required" || code == "invalid_grant")
                {
                    // Let it drop to refresh below
                    retryAuth = true;
                }
                else
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
            }
            catch (Exception ex)
            {
                var _loggedAny = LogDll.WriteErrorLog(ex.Message + " Unhandled exception while fetching folders");
                return null;
            }
            // Reached only when a catch block did not return, so false here means an unclassified
            // ServiceException.
            if (!retryAuth)
            {
                return null;
            }
            // Refresh and retry once
            if (!RefreshAdminTok())
            {
                // When the refresh fails, the query is not attempted a second time.
                var _loggedFail = LogDll.WriteErrorLog("Token refresh failed in GetFolderEventsAsync");
                return null;
            }
            try
            {
                // The query options must match the first attempt so both paths return the same
                // event set.
                var events = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events
                    .GetAsync(config =>
                    {
                        config.QueryParameters.Top = 200;
                        config.QueryParameters.Filter = "type eq 'singleInstance'";
                        config.QueryParameters.Orderby = new[] { "start/dateTime DESC" };
                    });
                return events;
            }
            catch (Exception ex)
            {
                // The exception is formatted through the format string held in ConstantsDll.TWELVE
                // before logging.
                var id = string.Format(ConstantsDll.TWELVE, ex);
                var _loggedRetryFail = LogDll.WriteErrorLog("Retry after refresh failed getting events " + id + " in GetFolderEventsAsync");
                return null;
            }
        }
    }
}

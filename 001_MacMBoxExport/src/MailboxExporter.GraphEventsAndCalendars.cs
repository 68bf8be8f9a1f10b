/*
 * Fetches a mailbox's calendar list from Microsoft Graph in pages, for one user by id or by
 * following a page's next link on the signed-in account. Both methods share one pattern: try the
 * request once, sort any failure into network trouble, an authentication problem or anything else,
 * and return null for most failures. Network failures set the shared ConstantsDll.NetNotAvl flag.
 * Authentication failures lead to one token refresh and a single repeat of the same request. A
 * page from ReadEventsFromGraphAsync carries the OdataNextLink that GetCalendarsWaitForReadyAsync
 * takes to reach the next page.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the first page of the user's calendars, or null when the call fails and cannot
        /// be recovered. For example, a mailbox with 120 calendars gives a page of 50 plus an
        /// OdataNextLink for the rest.
        /// </summary>
        public async Task<Microsoft.Graph.Models.CalendarCollectionResponse> ReadEventsFromGraphAsync(string userId)
        {
            // Only the authentication branches below set this, and it decides whether the code
            // after the catch blocks refreshes the token and tries again.
            bool shouldRetry = false;

            try
            {
                var request = await ConstantsDll.graphClient.Users[userId].Calendars
                 .GetAsync(config =>
                 {
                     config.QueryParameters.Top = 50; // Set to 50 per batch
                 });

                return request;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataErr)
            {
                // Error or its Code may be absent, so blanks are used and the log line and the
                // auth check always get a string.
                var errorCode = odataErr.Error?.Code ?? "";
                var message = odataErr.Error?.Message ?? "";
                LogDll.WriteErrorLog($"ODataError code[{errorCode}] message[{message}] in ReadEventsFromGraphAsync");

                // Only error codes that IsAuthODataError accepts are worth a token refresh; any
                // other OData error ends the call with null.
                if (IsAuthODataError(errorCode))
                {
                    shouldRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException svcException)
            {
                LogDll.WriteErrorLog($"ServiceException status[{svcException.ResponseStatusCode}] error[{svcException.Message}] in ReadEventsFromGraphAsync");
                // Network trouble is checked before the status code, so an unreachable service
                // sets the offline flag and is never retried with a new token.
                if (IsNetworkRelated(svcException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // 401 and 403 lead to a retry. Any other status leaves shouldRetry false, so the
                // method returns null further down.
                if (svcException.ResponseStatusCode == 401 || svcException.ResponseStatusCode == 403)
                {
                    shouldRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog(httpEx.Message + " in ReadEventsFromGraphAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException tce)
            {
                // TaskCanceledException derives from OperationCanceledException, so this clause
                // has to stay before the next one or it would never run.
                LogDll.WriteErrorLog("ParValMatchCompare_BG: TaskCanceledException: " + tce.Message + " in ReadEventsFromGraphAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("ParValMatchCompare_BG: OperationCanceledException: " + oce.Message + " in ReadEventsFromGraphAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aggEx)
            {
                // Flatten unwraps nested AggregateExceptions, so the checks below see every inner
                // exception at one level.
                var flat = aggEx.Flatten();
                LogDll.WriteErrorLog("AggregateException: " + flat.Message + " in ReadEventsFromGraphAsync");
                if (flat.InnerExceptions.Any(e => e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Network causes come first. An auth retry happens only if some inner message
                // passes IsAuthRelatedMessage; otherwise the result is null.
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("MsalException: " + msalEx.ErrorCode + " - " + msalEx.Message + " in ReadEventsFromGraphAsync");

                // These two MSAL codes count as being offline. Every other MSAL client error is
                // handled as a token problem and retried.
                if (msalEx.ErrorCode == "network_not_available" || msalEx.ErrorCode == "network_error")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    shouldRetry = true;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions not matched above are logged and end the call without a retry.
                LogDll.WriteErrorLog(ex.Message + " in ReadEventsFromGraphAsync");
                return null;
            }

            if (!shouldRetry)
            {
                return null;
            }

            // Uses the admin token refresh for this per-user call. If the refresh fails, the
            // request is not repeated.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Failed to refresh admin token");
                return null;
            }

            try
            {
                // Exactly one retry with the same page size, with no loop and no further refresh.
                var retryRequest = await ConstantsDll.graphClient.Users[userId].Calendars
                 .GetAsync(config =>
                 {
                     config.QueryParameters.Top = 50;
                 });

                return retryRequest;
            }
            catch (System.Exception ex)
            {
                // Failures on the retry are only logged through the ConstantsDll.TWELVE format and
                // never set NetNotAvl.
                string details = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("Retry failed: " + details + " in ReadEventsFromGraphAsync");
            }

            return null;
        }

        /// <summary>
        /// Follows calendarCollectionResponse.OdataNextLink to fetch the next page and returns it,
        /// or null on failure. A null argument throws inside the try and ends in the general catch,
        /// which returns null.
        /// </summary>
        public async Task<Microsoft.Graph.Models.CalendarCollectionResponse> GetCalendarsWaitForReadyAsync(Microsoft.Graph.Models.CalendarCollectionResponse calendarCollectionResponse)
        {
            bool shouldRetry = false;

            try
            {
                // WithUrl replaces the Me path with the full next-link address, so the page
                // belongs to whatever user the link was built for.
                var request = await ConstantsDll.graphClient.Me.Calendars
                 .WithUrl(calendarCollectionResponse.OdataNextLink)
                 .GetAsync();

                // The parameter is reassigned only locally. The caller's variable still holds the
                // previous page unless it keeps the returned value.
                calendarCollectionResponse = request;

                return calendarCollectionResponse;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataErr)
            {
                var errorCode = odataErr.Error?.Code ?? "";
                var message = odataErr.Error?.Message ?? "";
                LogDll.WriteErrorLog($"ODataError code[{errorCode}] message[{message}] in GetCalendarsWaitForReadyAsync");

                // The error handling from here to the retry mirrors ReadEventsFromGraphAsync.
                // Network cases set NetNotAvl, and auth cases set shouldRetry.
                if (IsAuthODataError(errorCode))
                {
                    shouldRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException svcException)
            {
                LogDll.WriteErrorLog($"ServiceException status[{svcException.ResponseStatusCode}] error[{svcException.Message}] in GetCalendarsWaitForReadyAsync");
                if (IsNetworkRelated(svcException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (svcException.ResponseStatusCode == 401 || svcException.ResponseStatusCode == 403)
                {
                    shouldRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog(httpEx.Message + " in GetCalendarsWaitForReadyAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException tce)
            {
                LogDll.WriteErrorLog("ParValMatchCompare_BG: TaskCanceledException: " + tce.Message + " in GetCalendarsWaitForReadyAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("ParValMatchCompare_BG: OperationCanceledException: " + oce.Message + " in GetCalendarsWaitForReadyAsync");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aggEx)
            {
                var flat = aggEx.Flatten();
                LogDll.WriteErrorLog("AggregateException: " + flat.Message + " in GetCalendarsWaitForReadyAsync");
                if (flat.InnerExceptions.Any(e => e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("MsalException: " + msalEx.ErrorCode + " - " + msalEx.Message + " in GetCalendarsWaitForReadyAsync");
                if (msalEx.ErrorCode == "network_not_available" || msalEx.ErrorCode == "network_error")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    shouldRetry = true;
                }
            }
            catch (System.Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + " in GetCalendarsWaitForReadyAsync");
                return null;
            }

            // No auth failure was seen, so the original failure stands and null is returned.
            if (!shouldRetry)
            {
                return null;
            }

            // This path refreshes with RefreshO instead of the admin refresh used by
            // ReadEventsFromGraphAsync.
            if (!RefreshO())
            {
                LogDll.WriteErrorLog("Failed to refresh O365 token");
                return null;
            }

            try
            {
                // The retry uses the same unchanged next link, since the failed first attempt did
                // not reassign calendarCollectionResponse.
                var retryRequest = await ConstantsDll.graphClient.Me.Calendars
                 .WithUrl(calendarCollectionResponse.OdataNextLink)
                 .GetAsync();

                calendarCollectionResponse = retryRequest;

                return calendarCollectionResponse;
            }
            catch (System.Exception ex)
            {
                // The full exception goes through the ConstantsDll.TWELVE format string before
                // logging, unlike the message-only logs of the first attempt.
                string details = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("Retry failed: " + details + " in GetCalendarsWaitForReadyAsync");
            }

            // Reached only when the retry threw, so the caller gets null just as for an
            // unrecoverable first attempt.
            return null;
        }

    }
}

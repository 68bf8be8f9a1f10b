/*
 * Fetches the raw content of one mail message and a first page of users through the shared
 * ConstantsDll.graphClient, and both methods sort failures the same way. Network or timeout
 * failures log, set ConstantsDll.NetNotAvl and return null. OData errors judged auth-related,
 * 429/503 service responses, auth-related aggregate failures and MSAL token errors instead mark a
 * retry, which calls RefreshAdminTok and repeats the identical request exactly once. Every other
 * failure, a failed refresh or a failed second attempt returns null. NetNotAvl is only ever set
 * here, never cleared.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Aspose.Email.Mime;
using Microsoft.Identity.Client;
using Aspose.Words;
using Azure.Core.Extensions;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Google.Apis.Util.Store;
using Sys = System;
using System.Security.Cryptography.X509Certificates;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the stream from the message's Content endpoint, or null on any failure; null
        /// does not say which kind of failure happened, so NetNotAvl is the only extra signal a
        /// caller gets.
        /// </summary>
        private async Task<Stream> GetMailMessageContent(string uID, string messID) 
        {
            // Only this flag leads to the refresh path; a catch block that neither returns nor
            // sets it falls through to the null return after the try.
            bool retryAuth = false;
            try
            {
                var mailMessageContent = await ConstantsDll.graphClient.Users[uID].Messages[messID].Content.GetAsync();
                return mailMessageContent;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataErr)
            {
                // Coalescing to empty strings keeps the log line and IsAuthODataError free of
                // nulls when the error body has no Error object.
                string code = odataErr.Error?.Code ?? "";
                string message = odataErr.Error?.Message ?? "";
                LogDll.WriteErrorLog($"ODataError - {code}, message: {message}");

                // Any code that IsAuthODataError rejects ends the call with null and no retry.
                if (IsAuthODataError(code))
                {
                    retryAuth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException se)
            {
                LogDll.WriteErrorLog($"Graph ServiceException. Response status: {se.ResponseStatusCode}, Message: {se.Message}");

                // The network check runs before the status check, so a network-related exception
                // is never retried even if its status is 429 or 503.
                if (IsNetworkRelated(se))
                {
                    ConstantsDll.NetNotAvl = true;
                    // Set flag/time so next item awaits NetCheck
                    return null;
                }

                // Also throttling/timeout
                if (se.ResponseStatusCode == 429 || se.ResponseStatusCode == 503) //throttled or temporarily unavailable
                {
                    // Any other status leaves retryAuth false and ends in the null return below.
                    retryAuth = true;
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog($"{ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this handler
                // must stay above that one or it would never be reached; both are treated as lost
                // network.
                LogDll.WriteErrorLog($"Graph TaskCanceledException error: {ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog($"Graph OperationCanceledException error: {ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException agg)
            {
                // Flatten unwraps nested AggregateExceptions, so for example a
                // TaskCanceledException two levels deep is still seen by the checks below.
                AggregateException flat = agg.Flatten();
                LogDll.WriteErrorLog($"AggregateException: {flat.Message}");

                // Drill down to find TaskCanceledException
                if (flat.InnerExceptions.Any(e => e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // Cancellation wins: if one inner exception is a TaskCanceledException and another
                // looks auth-related, the early return above means no refresh happens.
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // Not originating from network/timeout; drill into inner message
                    retryAuth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msex)
            {
                LogDll.WriteErrorLog($"MsalClientException Error Code: {msex.ErrorCode}:: {msex.Message}");

                // Only these two MSAL codes count as network loss; every other MsalClientException
                // goes to the token refresh.
                if (msex.ErrorCode == Microsoft.Identity.Client.MsalError.NetworkNotAvailableError || msex.ErrorCode == Microsoft.Identity.Client.MsalError.RequestTimeout)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Token/authentication  
                else
                {
                    retryAuth = true;
                }
            }
            catch (Sys.Exception ex)
            {
                // The catch-all returns null without setting NetNotAvl or retrying.
                LogDll.WriteErrorLog($"Graph Error: {ex.Message}");
                return null;
            }

            if (!retryAuth)
            {
                return null;
            }

            // Now refreshing the token
            if (RefreshAdminTok())
            {
                // This second attempt is the only retry; any exception from it, including another
                // auth failure, is logged and gives null, so the method cannot loop.
                try
                {
                    var mailMessageContent = await ConstantsDll.graphClient.Users[uID].Messages[messID].Content.GetAsync();
                    return mailMessageContent;
                }
                catch (Sys.Exception ex)
                {
                    // The exception is the sole format argument, so the TWELVE format string
                    // receives its ToString text.
                    var msg = string.Format(ConstantsDll.TWELVE, ex);

                    // log this error
                    LogDll.WriteErrorLog("GLF.0019:" + msg + ": The Or expression / GetMethod4Cloud returned null");
                    return null;
                }
            }
            else
            {
                // A failed refresh returns null without setting NetNotAvl, unlike the network
                // branches.
                LogDll.WriteErrorLog($"Could not refresh my Exchange access");
                return null;
            }
        }

        /// <summary>
        /// Same error handling as GetMailMessageContent, applied to a user listing; the result
        /// holds at most one page of users, or null on failure.
        /// </summary>
        public async Task<UserCollectionResponse> GetUsersItem()
        {
            bool retryAuth = false;
            try
            {
                // Top = 10 sends $top=10, so at most ten users come back; further users would need
                // the response's next link, which this method does not follow.
                return await ConstantsDll.graphClient.Users.GetAsync(
                    config => config.QueryParameters.Top = 10
                );
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataErr)
            {
                string code = odataErr.Error?.Code ?? "";
                string message = odataErr.Error?.Message ?? "";
                LogDll.WriteErrorLog($"ODataError - {code}, message: {message}");

                if (IsAuthODataError(code))
                {
                    retryAuth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException se)
            {
                LogDll.WriteErrorLog($"Graph ServiceException. Response status: {se.ResponseStatusCode}, Message: {se.Message}");

                // As in the content method, a network-related exception returns before the 429/503
                // check can ask for a retry.
                if (IsNetworkRelated(se))
                {
                    ConstantsDll.NetNotAvl = true;
                    // Set flag/time so next item awaits NetCheck
                    return null;
                }

                // Also throttling/timeout
                if (se.ResponseStatusCode == 429 || se.ResponseStatusCode == 503) //throttled or temporarily unavailable
                {
                    retryAuth = true;
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog($"{ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // Must stay above the OperationCanceledException handler for the same base-class
                // reason as in the content method.
                LogDll.WriteErrorLog($"Graph TaskCanceledException error: {ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog($"Graph OperationCanceledException error: {ex.Message}, Network may not be available.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException agg)
            {
                AggregateException flat = agg.Flatten();
                LogDll.WriteErrorLog($"AggregateException: {flat.Message}");

                // Drill down to find TaskCanceledException
                if (flat.InnerExceptions.Any(e => e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // Not originating from network/timeout; drill into inner message
                    retryAuth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msex)
            {
                LogDll.WriteErrorLog($"MsalClientException Error Code: {msex.ErrorCode}:: {msex.Message}");

                // Only these two MSAL codes count as network loss; other MSAL client errors lead
                // to one token refresh.
                if (msex.ErrorCode == Microsoft.Identity.Client.MsalError.NetworkNotAvailableError || msex.ErrorCode == Microsoft.Identity.Client.MsalError.RequestTimeout)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Token/authentication  
                else
                {
                    retryAuth = true;
                }
            }
            catch (Sys.Exception ex)
            {
                LogDll.WriteErrorLog($"Graph Error: {ex.Message}");
                return null;
            }

            // Reached only from catch blocks that did not return; without the flag, for example
            // after a non-429/503 ServiceException, the result is null.
            if (!retryAuth)
            {
                return null;
            }

            // Now refreshing the token 
            if (RefreshAdminTok())
            {
                try
                {
                    // The retry rebuilds the identical request, page size included, so a
                    // successful retry returns the same shape as the first call.
                    return await ConstantsDll.graphClient.Users.GetAsync(
                        config => config.QueryParameters.Top = 10
                    );
                }
                catch (Sys.Exception ex)
                {
                    var msg = string.Format(ConstantsDll.TWELVE, ex);

                    // log this error
                    LogDll.WriteErrorLog("GLF.0019:" + msg + ": The Or expression / GetMethod4Cloud returned null");
                    return null;
                }
            }
            else
            {
                // Refresh failure returns null and leaves NetNotAvl unchanged.
                LogDll.WriteErrorLog($"Could not refresh my Exchange access");
                return null;
            }
        }
     
    }
}

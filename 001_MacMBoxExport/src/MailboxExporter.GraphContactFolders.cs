/*
 * Reads a user's Outlook contact folders through the shared Graph client and turns every failure
 * into a null result instead of an exception. GetContactFoldersAsync fetches the first page for a
 * given user id, and GetContactFoldersAsyncRetry follows a page's next link to get the one after
 * it. Both sort failures the same way: network-type errors set the shared ConstantsDll.NetNotAvl
 * flag and return null, auth-type errors trigger one token refresh and one repeat of the request,
 * and anything else is logged and returns null.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Fetches the page after result2 by following its OdataNextLink, so result2 must be a
        /// non-null response that still has a next link.
        /// </summary>
        public async Task<ContactFolderCollectionResponse> GetContactFoldersAsyncRetry(ContactFolderCollectionResponse result2)
        {
            // Set only by auth-type failures. Every catch branch either returns null directly or
            // leaves this flag as the only route to the refresh-and-retry block below.
            bool shouldRetry = false;
            try
            {
                result2 = await ConstantsDll.graphClient.Me.ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
                return result2;
            }
            catch (ODataError gex)
            {
                // Best: check the structured error code
                var code = gex.Error?.Code ?? "";
                var msg = gex.Error?.Message ?? "";
                _ = LogDll.WriteErrorLog("Graph ODataError: Code=" + code + "; Message=" + msg + " While Reading Outlook Contacts.");

                // Only codes accepted by IsAuthODataError lead to a retry. Other Graph errors
                // return null without touching NetNotAvl, so callers can tell them apart from
                // connectivity loss.
                var isAuth = IsAuthODataError(code);

                if (isAuth)
                {
                    shouldRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException sex)
            {
                _ = LogDll.WriteErrorLog($"ServiceException: {sex.ResponseStatusCode} {sex.Message}");
                // Connectivity failures reported as a ServiceException end here, before the status
                // check, so they are never retried.
                if (IsNetworkRelated(sex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Any other status code leaves shouldRetry false and falls through to the null
                // return after the catch blocks.
                if (sex.ResponseStatusCode == 401 || sex.ResponseStatusCode == 403)
                {
                    shouldRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException hre)
            {
                _ = LogDll.WriteErrorLog(hre.Message + " While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // This catch must stay above the OperationCanceledException catch because
                // TaskCanceledException derives from it. Timeouts and cancellations are both
                // reported as lost network.
                _ = LogDll.WriteErrorLog($"TaskCanceled: {ex.Message} While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                _ = LogDll.WriteErrorLog($"OperationCanceled: {ex.Message} While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                // Flatten unwraps nested AggregateExceptions so the checks below see the leaf
                // exceptions. The network test runs first, so a list holding both network and auth
                // errors counts as network.
                var flat = aex.Flatten();
                _ = LogDll.WriteErrorLog($"AggregateException: {flat.Message} While Reading Outlook Contacts.");
                if (flat.InnerExceptions.Any(e => (e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // if inner is auth-related, refresh & retry
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msae)
            {
                _ = LogDll.WriteErrorLog("MSAL: " + msae.ErrorCode + " \n" + msae.Message + " While Reading Outlook Contacts");
                bool networkIssue;
                // These two MSAL codes are treated as connectivity problems. Any other
                // MsalClientException code gets a token refresh and a retry instead.
                if (msae.ErrorCode == MsalError.AuthenticationFailed || msae.ErrorCode == MsalError.AuthenticationCanceledError)
                    networkIssue = true;
                else
                    networkIssue = false;
                if (networkIssue)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                shouldRetry = true;
            }
            catch (Exception ex)
            {
                // Unrecognised failures are logged and return null with no retry, and NetNotAvl
                // keeps its old value.
                _ = LogDll.WriteErrorLog(ex.Message + " While Reading Outlook Contacts.");
                return null;
            }

            // Reached only by catch branches that did not return. Without an auth-type cause, the
            // result is null.
            if (!shouldRetry)
                return null;
            // The token is refreshed at most once and the request is repeated once, so a second
            // auth failure ends in null instead of a loop.
            if (!RefreshO())
            {
                _ = LogDll.WriteErrorLog("Token refresh failed While Reading Outlook Contacts.");
                return null; // auth refresh failed
            }
            try
            {
                // The failed first attempt never assigned result2, so it still holds the caller's
                // response, and the same next link is requested again.
                result2 = await ConstantsDll.graphClient.Me.ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
                return result2;
            }
            catch (Exception ex)
            {
                // A failure on the retry is only logged through the shared format string. Even a
                // network error here returns null without setting NetNotAvl.
                string details = string.Format(ConstantsDll.TWELVE, ex);
                _ = LogDll.WriteErrorLog("Retry failed: " + details + " While Reading Outlook Contacts.");
            }
            return null;
        }

        /// <summary>
        /// Fetches the first page of contact folders for the user with id uID. Failures are sorted
        /// the same way as in the paging method above, but the retry path uses RefreshAdminTok
        /// instead of RefreshO.
        /// </summary>
        public async Task<ContactFolderCollectionResponse> GetContactFoldersAsync(string uID)
        {
            bool shouldRetry = false;
            try
            {
                // Indexing Users only builds the request path for that user. The HTTP call happens
                // on the GetAsync below.
                var ageee = ConstantsDll.graphClient.Users[uID];
                return await ageee.ContactFolders.GetAsync(config =>
                {
                    // Asks for up to 999 folders in one page. If there are more, the response
                    // carries an OdataNextLink that GetContactFoldersAsyncRetry can follow.
                    config.QueryParameters.Top = 999;
                });
            }
            catch (ODataError gex)
            {
                // Best: check the structured error code
                var code = gex.Error?.Code ?? "";
                var msg = gex.Error?.Message ?? "";
                _ = LogDll.WriteErrorLog("Graph ODataError: Code=" + code + "; Message=" + msg + " While Reading Outlook Contacts.");

                var isAuth = IsAuthODataError(code);

                if (isAuth)
                {
                    shouldRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException sex)
            {
                _ = LogDll.WriteErrorLog($"ServiceException: {sex.ResponseStatusCode} {sex.Message}");
                if (IsNetworkRelated(sex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (sex.ResponseStatusCode == 401 || sex.ResponseStatusCode == 403)
                {
                    shouldRetry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException hre)
            {
                _ = LogDll.WriteErrorLog(hre.Message + " While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                _ = LogDll.WriteErrorLog($"TaskCanceled: {ex.Message} While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                _ = LogDll.WriteErrorLog($"OperationCanceled: {ex.Message} While Reading Outlook Contacts.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                var flat = aex.Flatten();
                _ = LogDll.WriteErrorLog($"AggregateException: {flat.Message} While Reading Outlook Contacts.");
                if (flat.InnerExceptions.Any(e => (e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // if inner is auth-related, refresh & retry
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException msae)
            {
                _ = LogDll.WriteErrorLog("MSAL: " + msae.ErrorCode + " \n" + msae.Message + " While Reading Outlook Contacts");
                bool networkIssue;
                if (msae.ErrorCode == MsalError.AuthenticationFailed || msae.ErrorCode == MsalError.AuthenticationCanceledError)
                    networkIssue = true;
                else
                    networkIssue = false;
                if (networkIssue)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                shouldRetry = true;
            }
            catch (Exception ex)
            {
                _ = LogDll.WriteErrorLog(ex.Message + " While Reading Outlook Contacts.");
                return null;
            }

            if (!shouldRetry)
                return null;
            // Unlike the paging method, which calls RefreshO, this user-scoped request is retried
            // after RefreshAdminTok.
            if (!RefreshAdminTok())
            {
                _ = LogDll.WriteErrorLog("Token refresh failed While Reading Outlook Contacts.");
                return null; // auth refresh failed
            }
            try
            {
                var ageee = ConstantsDll.graphClient.Users[uID];
                // The retry rebuilds the same user-scoped request with the same page size, so a
                // success returns the first page just as the first attempt would have.
                return await ageee.ContactFolders.GetAsync(config =>
                {
                    config.QueryParameters.Top = 999;
                });
            }
            catch (Exception ex)
            {
                // As in the paging method, any exception on the retry is logged and the method
                // returns null.
                string details = string.Format(ConstantsDll.TWELVE, ex);
                _ = LogDll.WriteErrorLog("Retry failed: " + details + " While Reading Outlook Contacts.");
            }
            return null;
        }
    }
}

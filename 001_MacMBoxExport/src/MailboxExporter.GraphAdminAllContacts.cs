/*
 * Fetches the contacts in one folder of a given user's mailbox through the shared Graph client in
 * ConstantsDll, returning the response or null. The first attempt's failures are sorted by type:
 * network-related errors set the shared NetNotAvl flag and give up, auth-related errors mark the
 * call for one retry, and anything else is logged and returns null. A retry happens only after
 * RefreshAdminTok reports success, so each call makes at most two Graph requests. Only the single
 * response from GetAsync is returned and no later pages are requested.
 */
namespace MacMBoxExport
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    using Azure.Core;


    using Microsoft.Graph;
    using Microsoft.Graph.Models;
    using Microsoft.Graph.Models.ODataErrors;
    using Microsoft.Graph.Users.Item.ContactFolders.Item.Contacts;
    using Microsoft.Identity.Client;


    public partial class MailboxExporter
    {
        /// <summary>
        /// Callers get null on every failure path and can only tell network failures apart through
        /// ConstantsDll.NetNotAvl.
        /// </summary>
        public async Task<ContactCollectionResponse?> GetAllContactsAdmin(
            string uID,
            string folderID)
        {
            // Catch blocks set this instead of retrying inline, so the refresh and second request
            // run after the try/catch and only once.
            bool authRetryPending = false;
            try
            {
                var contactFolderRequest = ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts;
                return await contactFolderRequest.GetAsync(config =>
                {
                    // Top caps how many contacts this first page can hold, and the filter comes
                    // from ConstantsDll.
                    config.QueryParameters.Top = ConstantsDll.ONE_HUNDRED;
                    config.QueryParameters.Filter = ConstantsDll.ZERO_EIGHT;
                });
            }
            catch (ODataError odee)
            {
                // An absent error or code becomes an empty string so logging and IsAuthODataError
                // never receive null.
                string code = odee.Error?.Code ?? "";
                LogDll.WriteErrorLog(ConstantsDll.UTILZERO + code + ConstantsDll.UTILTHREE +
                  (odee.Error?.Message ?? "") + ConstantsDll.UTILFOUR);
                // OData errors that are not auth-related end the call here without a retry.
                if (!IsAuthODataError(code))
                    return null;
                authRetryPending = true;
            }
            catch (Microsoft.Graph.ServiceException gse)
            {
                LogDll.WriteErrorLog($"GraphServiceException status={gse.ResponseStatusCode}: {gse.Message}");
                // The network check runs before the status check, so a network-classified 401 or
                // 403 is not retried.
                if (IsNetworkRelated(gse))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Other statuses leave the flag false and end up returning null after the catch
                // blocks.
                if (gse.ResponseStatusCode == 401 ||
                    gse.ResponseStatusCode == 403)
                {
                    authRetryPending = true;
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.DNSERROR);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this handler
                // must stay ahead of the next one to be reached.
                LogDll.WriteErrorLog("Timeout: " + ex.Message + ConstantsDll.NETWORKTIMEOUT);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog("Cancelled/Timeout: " + ex.Message + ConstantsDll.NETWORKTIMEOUT);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                // Flatten unwraps nested AggregateExceptions so both checks below inspect the leaf
                // exceptions, with network errors taking precedence over auth ones.
                var flat = aex.Flatten();
                LogDll.WriteErrorLog("AggregateException: " + flat.Message + ConstantsDll.GRAPHSERVEXCEP);

                // Treat as network if ANY inner is network-related
                if (flat.InnerExceptions.Any(IsNetworkRelated))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // If any inner is an auth error, retry once after refresh
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    authRetryPending = true;
                }
            }
            catch (MsalClientException mse)
            {
                LogDll.WriteErrorLog(ConstantsDll.UTILZERO + mse.ErrorCode + ConstantsDll.UTILTHREE +
                    mse.Message + ConstantsDll.MSALEXCEP);

                // MSAL auth-type errors
                if (mse.ErrorCode == MsalError.InvalidGrantError ||
                    mse.ErrorCode == MsalError.AuthenticationCanceledError)
                {
                    // These two MSAL errors set the network flag and stop without any refresh
                    // attempt.
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    // Anything else is non-fatal: try to refresh and retry
                    authRetryPending = true;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that match none of the handlers above reach this one, and they
                // are never retried.
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.CUSTOM);
                return null;
            }
            if (!authRetryPending)
                return null;
            // A false result means no second request is sent.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Admin token refresh failed; contacts were not retrieved.");
                return null;
            }
            try
            {
                // The request is built again from the shared client, this time asking for at most
                // 10 contacts.
                var contactFolderRequestRefreshed = ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts;
                return await contactFolderRequestRefreshed.GetAsync(config =>
                {
                    config.QueryParameters.Top = 10;
                    config.QueryParameters.Filter = ConstantsDll.ZERO_EIGHT;
                });
            }
            catch (Exception ex)
            {
                // The exception object is formatted into the TWELVE template, and this failure
                // ends the call with null.
                string errorTwelve = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.UTILNINE + errorTwelve + ConstantsDll.THIRTEEN);
            }
            return null;
        }
    }
}

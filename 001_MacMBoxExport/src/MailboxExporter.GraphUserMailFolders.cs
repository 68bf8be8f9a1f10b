/*
 * Fetches a user's mail folders, and later pages of them, from Microsoft Graph through the shared
 * ConstantsDll.graphClient. Both methods sort failures the same way. Network-type failures set the
 * shared ConstantsDll.NetNotAvl flag and return null. Authorization-type failures set tryRefresh,
 * and after the catch blocks a token refresh runs and the request is repeated once. Every other
 * failure is logged and yields null, so callers get either a response or null. The first call's
 * response supplies the OdataNextLink that GetMailFoldersNextPage follows.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Microsoft.Identity.Client;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using NReco.Csv;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph;
using Azure.Core;
using System.Security.Cryptography;
using Syncfusion.Pdf;

namespace MacMBoxExport;
public partial class MailboxExporter
{
    /// <summary>
    /// Returns the first page of folders for the user id, or null on any failure that survives the
    /// single refresh-and-retry path below.
    /// </summary>
    public async Task<MailFolderCollectionResponse?> GetUserMailFolders(string id)
    {
        MailFolderCollectionResponse? result;
        // Set only by catch blocks that judge the failure recoverable by a new token; it lets the
        // retry happen outside the catch blocks, after exception handling has finished.
        bool tryRefresh = false;

        try
        {
            // Top asks Graph for up to 1000 folders in this page; more folders still come back
            // through OdataNextLink.
            result = await ConstantsDll.graphClient.Users[id].MailFolders
                .GetAsync(config => { config.QueryParameters.Top = 1000; })
                .ConfigureAwait(false);
            return result;
        }
        catch (ODataError dataError)
        {
            // A missing Error object becomes an empty code and message, so logging and
            // IsAuthODataError always get a non-null string.
            var errorCode = dataError.Error?.Code ?? "";
            var errorMessage = dataError.Error?.Message ?? "";
            LogDll.WriteErrorLog("OData dataError from MS for MailFolders: " + errorCode + " detail: " + errorMessage);

            if (IsAuthODataError(errorCode))
            {
                tryRefresh = true;
            }
            else
            {
                return null;
            }
        }
        catch (Microsoft.Graph.ServiceException mse)
        {
            LogDll.WriteErrorLog($"Microsoft.Identity.Client.MsalServiceException - StatusCode: {mse.ResponseStatusCode}, Message: {mse.Message}");
            // The network check runs before the status check, so a network-classified failure
            // returns null even if its status is 401 or 403.
            if (IsNetworkRelated(mse))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            // Only 401 and 403 lead to a refresh; any other status falls through with tryRefresh
            // false and reaches the final return null.
            if (mse.ResponseStatusCode == (int)HttpStatusCode.Unauthorized || mse.ResponseStatusCode == (int)HttpStatusCode.Forbidden)
            {
                tryRefresh = true;
            }
        }
        catch (HttpRequestException hre)
        {
            _ = LogDll.WriteErrorLog(hre.Message + " Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (TaskCanceledException ce)
        {
            LogDll.WriteErrorLog("Client OD token acquisition - " + ce.Message + " (possibly timeout, cancelled by user, or still running?) Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (OperationCanceledException oce)
        {
            _ = LogDll.WriteErrorLog("Retrieving messages - " + oce.Message + " (possibly timeout, cancelled by user, or still running?) Cancelled by Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (AggregateException ae)
        {
            // Flatten unwraps nested AggregateExceptions, so the checks below see the leaf
            // exceptions rather than wrapper aggregates.
            var agg = ae.Flatten();
            _ = LogDll.WriteErrorLog("Retrieving calendar items - " + agg.Message + " (possibly timeout, cancelled by user, or still running?) Cancelled by Util function network disconnection.");
            // Network wins over authorization here too: if any inner exception is network-related,
            // no refresh is tried.
            if (agg.InnerExceptions.Any(e => IsNetworkRelated(e)))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            if (agg.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
            {
                tryRefresh = true;
            }
        }
        catch (MsalClientException mce)
        {
            _ = LogDll.WriteErrorLog($"Util function MsalClientException - ErrorCode: {mce.ErrorCode}, Message: {mce.Message}");
            // These two MSAL codes count as loss of connectivity; every other MSAL client error is
            // treated as a token problem and triggers a refresh.
            bool networkIssue =
                mce.ErrorCode == MsalError.AuthenticationUiFailedError ||
                mce.ErrorCode == MsalError.NetworkNotAvailableError;

            if (networkIssue)
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            tryRefresh = true;
        }
        catch (Exception fe)
        {
            _ = LogDll.WriteErrorLog(fe.Message + " Function networkDNS Cancelled by user?");
            return null;
        }

        // The refresh and retry happen at most once; a second failure is not looped back into
        // classification.
        if (tryRefresh)
        {
            // RefreshAdminTok reports success as a bool; on false the request is not repeated.
            if (!RefreshAdminTok())
            {
                _ = LogDll.WriteErrorLog("Util function failed to refresh A token");
                return null;
            }

            try
            {
                // Same request as the first attempt, now running on whatever token the refresh
                // left in place.
                result = await ConstantsDll.graphClient.Users[id].MailFolders
                    .GetAsync(config => { config.QueryParameters.Top = 999; })
                    .ConfigureAwait(false);
                return result;
            }
            catch (Exception ex)
            {
                // The exception is formatted through the ConstantsDll.TWELVE format string before
                // logging; the method then falls through to return null.
                string get = string.Format(ConstantsDll.TWELVE, ex);
                _ = LogDll.WriteErrorLog("General Microsoft Exception - " + get + " Client OD. Function networkDNS Cancelled by user?");
            }
        }
        // Reached when no retry was warranted, such as a ServiceException with a status other than
        // 401 or 403, or when the retry threw.
        return null;
    }

    /// <summary>
    /// Fetches the page after the one given by following its OdataNextLink, using the same failure
    /// classification and single retry as GetUserMailFolders.
    /// </summary>
    private async Task<MailFolderCollectionResponse?> GetMailFoldersNextPage(MailFolderCollectionResponse? folderID)
    {
        MailFolderCollectionResponse? result;
        bool tryRefresh = false;

        try
        {
            // WithUrl sends the request to the absolute next-page link from the previous response,
            // in place of the path built from Me.MailFolders, so that link carries the query and
            // position.
            result = await ConstantsDll.graphClient.Me.MailFolders
                .WithUrl(folderID.OdataNextLink)
                .GetAsync()
                .ConfigureAwait(false);

            return result;
        }
        catch (ODataError dataError)
        {
            var errorCode = dataError.Error?.Code ?? "";
            var errorMessage = dataError.Error?.Message ?? "";
            LogDll.WriteErrorLog("OData dataError from MS for MailFolders: " + errorCode + " detail: " + errorMessage);

            if (IsAuthODataError(errorCode))
            {
                tryRefresh = true;
            }
            else
            {
                return null;
            }
        }
        catch (Microsoft.Graph.ServiceException mse)
        {
            LogDll.WriteErrorLog($"Microsoft.Identity.Client.MsalServiceException - StatusCode: {mse.ResponseStatusCode}, Message: {mse.Message}");
            // As in the first-page method, network classification is checked before the 401/403
            // test.
            if (IsNetworkRelated(mse))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            if (mse.ResponseStatusCode == (int)HttpStatusCode.Unauthorized || mse.ResponseStatusCode == (int)HttpStatusCode.Forbidden)
            {
                tryRefresh = true;
            }
        }
        catch (HttpRequestException hre)
        {
            _ = LogDll.WriteErrorLog(hre.Message + " Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (TaskCanceledException ce)
        {
            LogDll.WriteErrorLog("Client OD token acquisition - " + ce.Message + " (possibly timeout, cancelled by user, or still running?) Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (OperationCanceledException oce)
        {
            _ = LogDll.WriteErrorLog("Retrieving messages - " + oce.Message + " (possibly timeout, cancelled by user, or still running?) Cancelled by Util function network disconnection.");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (AggregateException ae)
        {
            // Flattening lets the Any checks inspect every leaf exception of nested aggregates.
            var agg = ae.Flatten();
            _ = LogDll.WriteErrorLog("Retrieving calendar items - " + agg.Message + " (possibly timeout, cancelled by user, or still running?) Cancelled by Util function network disconnection.");
            if (agg.InnerExceptions.Any(e => IsNetworkRelated(e)))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            if (agg.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
            {
                tryRefresh = true;
            }
        }
        catch (MsalClientException mce)
        {
            _ = LogDll.WriteErrorLog($"Util function MsalClientException - ErrorCode: {mce.ErrorCode}, Message: {mce.Message}");
            // Only these two codes mean no connectivity; any other MSAL client error falls to
            // tryRefresh.
            bool networkIssue =
                mce.ErrorCode == MsalError.AuthenticationUiFailedError ||
                mce.ErrorCode == MsalError.NetworkNotAvailableError;

            if (networkIssue)
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            tryRefresh = true;
        }
        catch (Exception fe)
        {
            _ = LogDll.WriteErrorLog(fe.Message + " Function networkDNS Cancelled by user?");
            return null;
        }

        // This path refreshes through RefreshO, not RefreshAdminTok, before repeating the
        // next-page request once.
        if (tryRefresh)
        {
            if (!RefreshO())
            {
                _ = LogDll.WriteErrorLog("Util function failed to refresh A token");
                return null;
            }

            try
            {
                // Retries the identical next-page link; a failure here is only logged, then null
                // is returned.
                result = await ConstantsDll.graphClient.Me.MailFolders
                    .WithUrl(folderID.OdataNextLink)
                    .GetAsync()
                    .ConfigureAwait(false);

                return result;
            }
            catch (Exception ex)
            {
                string get = string.Format(ConstantsDll.TWELVE, ex);
                _ = LogDll.WriteErrorLog("General Microsoft Exception - " + get + " Client OD. Function networkDNS Cancelled by user?");
            }
        }
        return null;
    }
}

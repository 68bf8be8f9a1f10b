/*
 * Reads one page of a user's contacts through the shared Microsoft Graph client and turns every
 * failure into a null result. Each method sorts exceptions into three kinds. Connectivity failures
 * set the shared ConstantsDll.NetNotAvl flag and return null. Authentication failures refresh the
 * admin token once through RefreshAdminTok and repeat the request a single time. Anything else is
 * logged and returns null. The fallback method follows the same path but takes its query
 * configuration and one network predicate from DelegateCache.Instance.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Asks for at most 10 contacts (Top = 10), filtered by ConstantsDll.PARENTID_STRING, and
        /// returns only that first response page. A null result alone does not tell a network
        /// outage from other failures; callers need NetNotAvl for that.
        /// </summary>
        internal async Task<ContactCollectionResponse> CallMSGraphToGetContactsAsync(string UserId)
        {
            // Only the auth-related branches set this flag. Every other branch either returns at
            // once or leaves it false, so control reaches the plain return null after the catch
            // blocks.
            bool retryNeeded = false;
            try
            {
                var contacts = await ConstantsDll.graphClient.Users[UserId].Contacts.GetAsync((config) =>
                {
                    config.QueryParameters.Top = 10;
                    config.QueryParameters.Filter = ConstantsDll.PARENTID_STRING;
                });
                return contacts;
            }
            catch (ODataError ex)
            {
                // The null-coalescing keeps both strings non-null, so logging and the
                // IsAuthODataError check still work when the error body is missing.
                string errorMessageInner = ex.Error?.Code ?? "";
                string errorMessage = ex.Error?.Message??"";

                LogDll.WriteErrorLog("CallMSGraphToGetContactsAsync ODataErr :" + errorMessageInner + ",MSG" + errorMessage + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                // Only a code that IsAuthODataError accepts earns a refresh and retry. Any other
                // OData error returns null without touching NetNotAvl.
                if (IsAuthODataError(errorMessageInner))
                {
                    retryNeeded = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog(string.Format("CallMSGraphToGetContactsAsync ODataErr :{0},MSG{1}", ex.ResponseStatusCode, ex.Message));
                // The network check runs before the status-code test, so a network-related
                // exception never triggers a token refresh, whatever its status.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // A ServiceException that is neither network-related nor 401/403, for example a
                // 500, leaves retryNeeded false and ends in null.
                if ((ex.ResponseStatusCode == 401) || (ex.ResponseStatusCode == 403))
                {
                    retryNeeded = true;
                }
            }
            catch (HttpRequestException hre)
            {
                LogDll.WriteErrorLog(hre.Message + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog("Task cancelled = " + tce.Message + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("Operation cancelled" + oce.Message + "Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                // Flatten lifts the exceptions out of nested AggregateExceptions so the checks
                // below see the inner exceptions directly. If a canceled task and an auth message
                // are both present, the cancellation check runs first and wins.
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog("Aggregate Exception = " + flattened.Message + "Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                if (flattened.InnerExceptions.Any(e => e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryNeeded = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ce)
            {
                LogDll.WriteErrorLog("Microsoft.Identity.Client.MsalClientException ,Error Code = " + ce.ErrorCode + ",ErrM" + ce.Message + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                var msgErrorCode = ce.ErrorCode;
                // These two MSAL error codes are treated as connectivity loss. Any other MSAL
                // client error leads to a token refresh and retry.
                if (msgErrorCode == ConstantsDll.GENERAL_ERROR || msgErrorCode == ConstantsDll.SERVICE_NOT_AVAILABLE)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    retryNeeded = true;
                }
            }
            catch (Exception ex)
            {
                // The catch-all returns null without setting NetNotAvl, so unexpected errors are
                // not reported as an outage.
                LogDll.WriteErrorLog(ex.Message + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
                return null;
            }

            // Reached only from catch blocks that did not return, so false here means a
            // non-retryable ServiceException or AggregateException.
            if (!retryNeeded)
            {
                return null;
            }
            // The token is refreshed at most once per call. If RefreshAdminTok returns false, no
            // second request is made.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Unable to renew auth credetials");
                return null;
            }
            try
            {
                // Exactly one retry, with the same Top and Filter settings as the first attempt.
                return await ConstantsDll.graphClient.Users[UserId].Contacts.GetAsync((config) =>
                {
                    config.QueryParameters.Top = 10;
                    config.QueryParameters.Filter = ConstantsDll.PARENTID_STRING;
                });
            }
            catch (Exception ex)
            {
                // A failure on the retry is only logged. NetNotAvl is left as it was, so even a
                // network error here yields a plain null.
                string id = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("Retry failed : " + id + ",Data checked : filter : " + ConstantsDll.PARENTID_STRING);
            }
            return null;
        }

        /// <summary>
        /// Mirrors the primary method's error classification and single retry. The request is
        /// shaped by DelegateCache.Instance.ConfigureUserContactsCountFilter instead of an inline
        /// lambda, and log entries are tagged as the fallback request.
        /// </summary>
        internal async Task<ContactCollectionResponse> CallMSGraphToGetContactsFallbackAsync(string uID)
        {
            bool retryNeeded = false;
            try
            {
                var contacts = await ConstantsDll.graphClient.Users[uID].Contacts.GetAsync(DelegateCache.Instance.ConfigureUserContactsCountFilter);
                return contacts;
            }
            catch (ODataError ex)
            {
                string errorMessageInner = ex.Error?.Code ?? "";
                string errorMessage = ex.Error?.Message ?? "";

                LogDll.WriteErrorLog("CallMSGraphToGetContactsAsync ODataErr :" + errorMessageInner + ",MSG" + errorMessage + ",Data checked : fallback request");
                if (IsAuthODataError(errorMessageInner))
                {
                    retryNeeded = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog(string.Format("CallMSGraphToGetContactsFallbackAsync ODataErr :{0},MSG{1}", ex.ResponseStatusCode, ex.Message));
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if ((ex.ResponseStatusCode == 401) || (ex.ResponseStatusCode == 403))
                {
                    retryNeeded = true;
                }
            }
            catch (HttpRequestException hre)
            {
                LogDll.WriteErrorLog(hre.Message + ",Data checked : fallback request");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog("Task cancelled = " + tce.Message + ",Data checked : fallback request");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("Operation cancelled" + oce.Message + "Data checked : fallback request");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog("Aggregate Exception = " + flattened.Message + "Data checked : fallback request");
                // The cached predicate ShouldRetryNetworkError3 takes the place of the primary
                // method's TaskCanceledException test. A match sets NetNotAvl and returns null
                // before any auth check.
                if (flattened.InnerExceptions.Any(DelegateCache.Instance.ShouldRetryNetworkError3))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryNeeded = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ce)
            {
                LogDll.WriteErrorLog("Microsoft.Identity.Client.MsalClientException ,Error Code = " + ce.ErrorCode + ",ErrM" + ce.Message + ",Data checked : fallback request");
                var msgErrorCode = ce.ErrorCode;
                if (msgErrorCode == ConstantsDll.GENERAL_ERROR || msgErrorCode == ConstantsDll.SERVICE_NOT_AVAILABLE)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    retryNeeded = true;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + ",Data checked : fallback request");
                return null;
            }

            if (!retryNeeded)
            {
                return null;
            }
            // As in the primary method, a failed refresh ends the call with null and logs a
            // message naming the fallback request.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Unable to renew auth credetials for fallback request");
                return null;
            }
            try
            {
                // The retry passes ConfigureUserContactsCountFilter2, a different delegate from
                // the one used in the first attempt.
                return await ConstantsDll.graphClient.Users[uID].Contacts.GetAsync(DelegateCache.Instance.ConfigureUserContactsCountFilter2);
            }
            catch (Exception ex)
            {
                // As in the primary method, the retry exception is only logged through the
                // ConstantsDll.TWELVE format, and the method returns null.
                string id = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("Retry failed : " + id + ",Data checked : fallback request");
            }
            return null;
        }
    }
}

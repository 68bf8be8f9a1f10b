/*
 * Probes Microsoft Graph for the signed-in user's mail folders and returns the response, or null
 * on any failure. Each exception is sorted into one of three outcomes. Connectivity failures set
 * the shared ConstantsDll.NetNotAvl flag and return null. Auth failures mark the call for one
 * retry after RefreshO succeeds. Any other failure is logged and returns null.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Callers get null for every failure kind, so NetNotAvl is what tells connectivity loss
        /// apart; this method sets it to true but never clears it.
        /// </summary>
        private async Task<MailFolderCollectionResponse> GetMailFoldersWithRetryAsync()
        {
            // Handlers that set this flag do not return, so control falls out of the try/catch
            // into the retry block below.
            bool tokenKey = false;
            try
            {
                MailFolderCollectionResponse res = await ConstantsDll.graphClient.Me.MailFolders.GetAsync(config =>
                {
                    // Top = 1 limits the page to one folder, so the call only checks connectivity
                    // and credentials.
                    config.QueryParameters.Top = 1;
                });
                return res;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataErr)
            {
                // A missing error or code becomes an empty string, so the log line and
                // IsAuthODataError never receive null.
                string code = odataErr.Error?.Code ?? "";
                string message = odataErr.Error?.Message ?? "";
                LogDll.WriteErrorLog("ODataError: " + code + " | " + message);
                // Check if it's an auth-related error
                if (IsAuthODataError(code))
                {
                    tokenKey = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                // Log detailed Graph error
                bool log = LogDll.WriteErrorLog(string.Format("ServiceException. StatusCode={0}, Message={1}", svcEx.ResponseStatusCode, svcEx.Message));

                // The network check runs before the status check, so a network-related exception
                // is reported as connectivity and not retried, whatever its status code.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    tokenKey = true;
                }
            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog(httpEx.Message + " HTTP connectivity issue.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException taskEx)
            {
                // This catch must come before OperationCanceledException because
                // TaskCanceledException derives from it; HttpClient timeouts surface as this type.
                bool log = LogDll.WriteErrorLog("TaskCanceledException" + taskEx.Message + "Request timed out.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException opEx)
            {
                bool log = LogDll.WriteErrorLog("OperationCanceledException" + opEx.Message + "Operation cancelled due to network problems.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aggEx)
            {
                // Flatten unwraps nested aggregates so the checks below see the leaf exceptions; a
                // network cause wins over an auth cause when both are present.
                AggregateException flat = aggEx.Flatten();
                LogDll.WriteErrorLog("AggregateException" + flat.Message + "Connectivity problem detected.");

                // If any inner exception is network-related or auth-related, handle as above
                if (flat.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    tokenKey = true;
                    // fallthrough to attempt retry below
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException clientEx)
            {
                LogDll.WriteErrorLog("MsalClientException" + clientEx.ErrorCode + "" + clientEx.Message + "Silent token acquisition failed. Re-authentication required.");

                if (clientEx.ErrorCode == "AcquireTokenSilentFailed" || clientEx.ErrorCode == "AuthenticationFailed")
                {
                    tokenKey = true;
                }

                // Every MsalClientException ends with tokenKey true, whatever its ErrorCode, so
                // any MSAL client failure leads to a refresh attempt.
                tokenKey = true;
                // fallthrough to attempt retry below
            }
            catch (Exception ex)
            {
                bool log = LogDll.WriteErrorLog(ex.Message + " Communication error.");
                return null;
            }
            // If tokenKey indicates token/auth problem, attempt a retry once
            if (tokenKey)
            {
                // If the refresh fails, the method returns null without a second Graph call.
                if (!RefreshO())
                {
                    bool log = LogDll.WriteErrorLog("Refresh token failed. Please re-authenticate.");
                    return null;
                }
                // There is only one retry. Its failure is logged and falls through to return null.
                try
                {
                    MailFolderCollectionResponse res = await ConstantsDll.graphClient.Me.MailFolders.GetAsync(config =>
                    {
                        config.QueryParameters.Top = 1;
                    });

                    return res;
                }
                catch (Exception ex)
                {
                    string exStr = string.Format(ConstantsDll.TWELVE, ex);
                    bool log = LogDll.WriteErrorLog("ERR" + exStr + " 4 script error and must be fixed.");
                }
            }
            // Reached when a ServiceException or AggregateException matched neither the network
            // nor the auth case, or after a failed retry.
            return null;
        }
    }
}

/*
 * Fetches child mail folders of a given folder through the shared Microsoft Graph client:
 * GetFirstChildFolders gets the first page of up to 100, and GetChildren gets a further page from
 * an earlier response's OdataNextLink. Both methods handle errors the same way. Each failure is
 * logged through LogDll and sorted as network trouble, auth trouble or anything else. Network
 * trouble sets the shared ConstantsDll.NetNotAvl flag and returns null, while auth trouble
 * triggers RefreshO and one identical retry. All other failures return null with no retry.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the first page of child folders under folToken. It returns null when the request
        /// fails and either no reauthentication applies or the single retry also fails.
        /// </summary>
        private async Task<Microsoft.Graph.Models.MailFolderCollectionResponse> GetFirstChildFolders(string folToken)
        {
            Microsoft.Graph.Models.MailFolderCollectionResponse folderID = null;
            // Catch blocks only set this flag. The refresh and retry run after the try/catch, so
            // the retry's own exceptions are not handled by these catch clauses.
            bool reauth = false;

            try
            {
                folderID = await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.GetAsync((requestConfiguration) =>
                {
                    // Caps the page at 100 folders. A larger set comes back with OdataNextLink
                    // set, which GetChildren follows.
                    requestConfiguration.QueryParameters.Top = 100;
                });
                return folderID;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                // A missing Error or Code becomes an empty string, so the log line and
                // IsAuthODataError never receive null.
                string code = odataError.Error?.Code ?? "";
                string message = odataError.Error?.Message ?? "";
                string msg = "ERROR:" + code + "\nMessage: " + message;
                LogDll.WriteErrorLog(msg);

                // Only auth-classified OData codes lead to a retry. Any other OData error ends the
                // call with null.
                if (IsAuthODataError(code))
                {
                    reauth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog($"ServiceException {ex.ResponseStatusCode}: {ex.Message}");
                // Network-related service errors skip reauthentication. A 401 or 403 marks the
                // call for retry. Any other status leaves reauth false, so the method falls
                // through to the final return null.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    reauth = true;
                }
            }
            catch (HttpRequestException htpex)
            {
                LogDll.WriteErrorLog(htpex.Message + " Network not available or Microsoft Server Error");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tex)
            {
                LogDll.WriteErrorLog("TimeOut! Task Was Cancelled" + tex.Message + " The request was canceled due to the configured HttpClient.Timeout");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ocex)
            {
                LogDll.WriteErrorLog("TimeOut! OperationCanceled" + ocex.Message + " The request was canceled");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                // Flatten unwraps nested AggregateExceptions so the checks below see the leaf
                // exceptions. A cancellation anywhere wins over an auth-looking message, so a mix
                // of both returns null without retrying.
                var flat = aex.Flatten();
                LogDll.WriteErrorLog("AggregateException: " + flat.Message + " / See InnerExceptions");

                if (flat.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    reauth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                LogDll.WriteErrorLog("MSAL " + ex.ErrorCode + "\nMessage: " + ex.Message + "\n stack trace: \n");

                // These two MSAL codes count as lost connectivity. Every other MSAL client error
                // is treated as a token problem and sent to RefreshO.
                if (ex.ErrorCode == "network_not_available" || ex.ErrorCode == "no_network")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    reauth = true;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + "Exception caught on initial operation");
                return null;
            }

            if (reauth)
            {
                // A failed refresh ends the call, so the retry below runs at most once per call.
                if (!RefreshO())
                {
                    LogDll.WriteErrorLog("(re)authentication: Error occurred.");
                    return null;
                }

                try
                {
                    // Repeats the first request unchanged. Any exception here is only logged, and
                    // the method returns null.
                    folderID = await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.GetAsync((requestConfiguration) =>
                    {
                        requestConfiguration.QueryParameters.Top = 100;
                    });
                    return folderID;
                }
                catch (Exception ex)
                {
                    // The caught exception is formatted into the log text using the format string
                    // ConstantsDll.TWELVE.
                    string id = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog("Error" + id + "Exception after re-authentication");
                }
            }

            // Reached for errors that neither returned early nor set reauth, for example a 500
            // ServiceException, and after a failed retry.
            return null;
        }

        /// <summary>
        /// Fetches the page named by folderID.OdataNextLink. WithUrl replaces the request address
        /// with that link, so folToken does not choose the target. If folderID is null, the
        /// dereference throws inside the try, the general catch logs it, and the method returns
        /// null.
        /// </summary>
        private async Task<Microsoft.Graph.Models.MailFolderCollectionResponse> GetChildren(
            string folToken, Microsoft.Graph.Models.MailFolderCollectionResponse folderID)
        {

            // Same flag-then-retry flow as in GetFirstChildFolders, applied to a next-page
            // request.
            bool reauth = false;

            try
            {
                return await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.WithUrl(folderID.OdataNextLink).GetAsync();

            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                string code = odataError.Error?.Code ?? "";
                string message = odataError.Error?.Message ?? "";
                string msg = "ERROR:" + code + "\nMessage: " + message;
                LogDll.WriteErrorLog(msg);

                if (IsAuthODataError(code))
                {
                    reauth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog($"ServiceException {ex.ResponseStatusCode}: {ex.Message}");
                // Connectivity failures while paging set the shared NetNotAvl flag just as on the
                // first page, so callers can tell a dropped connection from an empty result.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    reauth = true;
                }
            }
            catch (HttpRequestException htpex)
            {
                LogDll.WriteErrorLog(htpex.Message + " Network not available or Microsoft Server Error");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tex)
            {
                LogDll.WriteErrorLog("TimeOut! Task Was Cancelled" + tex.Message + " The request was canceled due to the configured HttpClient.Timeout");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ocex)
            {
                LogDll.WriteErrorLog("TimeOut! OperationCanceled" + ocex.Message + " The request was canceled");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                var flat = aex.Flatten();
                LogDll.WriteErrorLog("AggregateException: " + flat.Message + " / See InnerExceptions");

                // Cancellation takes priority here too. Only an AggregateException with no
                // cancellation inside can reach the auth-message check.
                if (flat.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    reauth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                LogDll.WriteErrorLog("MSAL " + ex.ErrorCode + "\nMessage: " + ex.Message + "\n stack trace: \n");

                // A non-network MSAL error is treated as needing reauthentication, even partway
                // through paging.
                if (ex.ErrorCode == "network_not_available" || ex.ErrorCode == "no_network")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    reauth = true;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + "Exception caught on initial operation");
                return null;
            }

            if (reauth)
            {
                if (!RefreshO())
                {
                    LogDll.WriteErrorLog("(re)authentication: Error occurred.");
                    return null;
                }

                try
                {
                    // Retries with the same next link after a successful refresh. The link is not
                    // requested again from the first page.
                    return await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.WithUrl(folderID.OdataNextLink).GetAsync();
                }
                catch (Exception ex)
                {
                    string id = String.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog("Error" + id + "Exception after re-authentication");
                }
            }

            // Null here means this page could not be fetched. It cannot be told apart from the
            // other failure returns.
            return null;
        }
    }
}

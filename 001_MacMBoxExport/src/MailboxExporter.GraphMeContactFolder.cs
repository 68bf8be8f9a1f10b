/*
 * Fetches the signed-in user's contact folders through the shared ConstantsDll.graphClient and
 * returns the first response page, or null on failure. Exceptions are sorted by type. Connectivity
 * problems set the shared ConstantsDll.NetNotAvl flag and stop there. Authorization-looking
 * failures call RefreshO() and, only when it returns true, repeat the same request once. A failed
 * repeat is logged and also ends in null, so callers get the same null for every kind of error.
 * ConstantsDll.graphClient must be set up before this method runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        // Метод получения списка контактных папок
        public async Task<ContactFolderCollectionResponse?> GetGEMeContactFolder()
        {
            // Every catch below ends in a return, so no exception leaves the method, and callers
            // check for null instead of catching.
            try
            {
                ContactFolderCollectionResponse? contactFolder = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync((config) =>
                {
                    // Top asks for at most five folders in this page, and no further pages are
                    // read. With eight folders, only the first five come back.
                    config.QueryParameters.Top = 5;
                });

                // The response itself may be null, which the caller cannot tell apart from the
                // null returned on failure.
                return (contactFolder);
            }
            catch (ODataError ex)
            {
                // Error may be absent, so both code and message can be null. The empty-string
                // fallback below keeps null away from IsAuthODataError.
                String? errCode = ex.Error?.Code;
                String? errMsg = ex.Error?.Message;
                bool chkErrMsg = LogDll.WriteErrorLog("GetGEMeContactFolder(): ODataError: е error code: " + errCode
                    + "\r\n" + errMsg + "\r\n"
                    + "Note: Status Code Unauthorized = -2147286788");
                // Only codes that IsAuthODataError accepts lead to a refresh. Any other service
                // error falls through to the null return.
                if (IsAuthODataError(errCode ?? ""))
                {
                    if (RefreshO())
                    {
                        // Повторяем запрос
                        try
                        {
                            // The retry repeats the first query, including Top = 5, at most once.
                            // It is not covered by the outer handlers, so a failure of any type
                            // lands in the inner catch.
                            ContactFolderCollectionResponse? contactFolder = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync((config) =>
                            {
                                config.QueryParameters.Top = 5;
                            });

                            return (contactFolder); 
                        }
                        catch (Exception innerEx)
                        {
                            // ConstantsDll.TWELVE is used as a format string, with the exception
                            // as its only argument.
                            String myErrorMsgInner1 = String.Format(ConstantsDll.TWELVE, innerEx);
                            bool chkErrMsg1Inner = LogDll.WriteErrorLog("GetGEMeContactFolder(): Exception: " +
                                                                        myErrorMsgInner1 + "\r\n");
                        }
                    }
                    else
                    {
                        bool chkErrMsgRefresh = LogDll.WriteErrorLog("GetGEMeContactFolder(): RefreshO() failed.\r\n");
                    }
                }
                // Reached for codes that are not auth-related, after a failed refresh, or after a
                // failed retry.
                return null;
            }
            catch (ServiceException ex)
            {          
                bool chkErrMsg = LogDll.WriteErrorLog($"GetGEMeContactFolder: ServiceException StatusCode={ex.ResponseStatusCode} Message={ex.Message}");

                // Network-related failures are not retried. The flag stays set for other code to
                // read.
                if (IsNetworkRelated(ex)) { ConstantsDll.NetNotAvl = true; return null; }

                // Both 401 and 403 take the same refresh-and-retry path as the ODataError branch.
                if (ex.ResponseStatusCode == (int)System.Net.HttpStatusCode.Unauthorized
                    || ex.ResponseStatusCode == (int)System.Net.HttpStatusCode.Forbidden)
                {
                    if (RefreshO())
                    {
                        // Повторяем запрос
                        try
                        {
                            ContactFolderCollectionResponse? contactFolder = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync((config) =>
                            {
                                config.QueryParameters.Top = 5;
                            });

                            return (contactFolder); 
                        }
                        catch (Exception innerEx)
                        {
                            String myErrorMsgInner1 = String.Format(ConstantsDll.TWELVE, innerEx);
                            bool chkErrMsg1Inner = LogDll.WriteErrorLog("GetGEMeContactFolder(): Exception: " +
                                                                        myErrorMsgInner1 + "\r\n");
                        }
                    }
                    else
                    {
                        bool chkErrMsgRefresh = LogDll.WriteErrorLog("GetGEMeContactFolder(): RefreshO() failed.\r\n");
                    }
                }
                return null;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                // A transport-level failure is treated as lost connectivity, not as an auth issue.
                LogDll.WriteErrorLog(ex.Message + " — нет сетевого маршрута/имени хоста/сертификата.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException must come before its base type OperationCanceledException,
                // or the later clause would not compile. Both are handled the same way.
                LogDll.WriteErrorLog("Timeout/cancel: " + ex.Message + " — проверь таймауты и сетевую доступность.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                bool chkErrMsg = LogDll.WriteErrorLog("Timeout/cancel: " + ex.Message + " — проверь таймауты и сетевую доступность.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                // Flatten unwraps nested AggregateExceptions so the checks below see every leaf
                // exception.
                AggregateException flat = ex.Flatten();
                LogDll.WriteErrorLog("Aggregate: " + flat.Message + " — проверь таймауты и сетевую доступность.");
                // If any inner exception is a transport, timeout, I/O or socket error, the network
                // flag wins and no refresh is tried, even when another inner exception looks
                // auth-related.
                if (flat.InnerExceptions.Any(e =>
                                                e is HttpRequestException || e is TimeoutException ||
                                                e is IOException || e is SocketException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Here auth detection relies on message text through IsAuthRelatedMessage, because
                // there is no status code to test.
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    if (RefreshO())
                    {
                        // Повторяем запрос
                        try
                        {
                            ContactFolderCollectionResponse? contactFolder = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync((config) =>
                            {
                                config.QueryParameters.Top = 5;
                            });

                            return (contactFolder);
                        }
                        catch (Exception innerEx)
                        {
                            String myErrorMsgInner1 = String.Format(ConstantsDll.TWELVE, innerEx);
                            bool chkErrMsg1Inner = LogDll.WriteErrorLog("GetGEMeContactFolder(): Exception: " +
                                                                        myErrorMsgInner1 + "\r\n");
                        }
                    }
                    else
                    {
                        bool chkErrMsgRefresh = LogDll.WriteErrorLog("GetGEMeContactFolder(): RefreshO() failed.\r\n");
                    }
                }
                return null;
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                bool chkErrMsg = LogDll.WriteErrorLog("GetGEMeContactFolder(): Microsoft.Identity.Client.MsalClientException: " + ex.ErrorCode + "\r\n" + ex.Message + "\r\n");
                // An MSAL timeout or interaction-required error is recorded as network
                // unavailability and returned without a refresh. Every other MSAL client error
                // code goes to RefreshO().
                if (ex.ErrorCode == Microsoft.Identity.Client.MsalError.RequestTimeout || ex.ErrorCode == Microsoft.Identity.Client.MsalError.InteractionRequired)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    if (RefreshO())
                    {
                        // Повторяем запрос
                        try
                        {
                            ContactFolderCollectionResponse? contactFolder = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync((config) =>
                            {
                                config.QueryParameters.Top = 5;
                            });

                            return (contactFolder); 
                        }
                        catch (Exception innerEx)
                        {
                            String myErrorMsgInner1 = String.Format(ConstantsDll.TWELVE, innerEx);
                            bool chkErrMsg1Inner = LogDll.WriteErrorLog("GetGEMeContactFolder(): Exception: " +
                                                                        myErrorMsgInner1 + "\r\n");
                        }
                    }
                    else
                    {
                        bool chkErrMsgRefresh = LogDll.WriteErrorLog("GetGEMeContactFolder(): RefreshO() failed.\r\n");
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Anything not matched above is logged by message only. It is neither retried nor
                // flagged as a network problem.
                bool chkErrMsg = LogDll.WriteErrorLog(ex.Message + "\r\n");
                return null;
            }
        }
    }
}

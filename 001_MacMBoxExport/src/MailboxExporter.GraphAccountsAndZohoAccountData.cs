/*
 * Requests the next page of directory users from Microsoft Graph, and separately fetches one
 * account's data over HTTP with a caller-supplied token. Each method sorts failures into a few
 * outcomes: return null, mark the network as unavailable through the shared ConstantsDll.NetNotAvl
 * flag, or refresh the token and retry exactly once. Both methods use shared clients held in
 * ConstantsDll (graphClient and httpZ), and the HTTP path also reads its retry token from
 * ConstantsDll.ZAT.
 */
using System;
using System.Linq;
using Microsoft.Graph;
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using Mono.Data.Sqlite;
using MailBee.Mime;
using Syncfusion.DocIO.DLS;
using iText.Html2pdf;
using Syncfusion.DocIO;
using Syncfusion.DocIORenderer;
using Syncfusion.XlsIORenderer;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Kernel.Colors;
using iText.Layout;
using Syncfusion.Presentation;
using NReco.Csv;
using System.Buffers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Identity.Client;
using iText.Layout.Properties;
using System.Net.Http.Headers;
using Aspose.Words;
using Aspose.Words.Saving;
using EmbeddedData;

using UserCollectionResponse = Microsoft.Graph.Models.UserCollectionResponse;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Move;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The caller passes the previous page, and only its OdataNextLink is used to request the
        /// following page. The result is that page, or null on any failure that the single retry
        /// below does not recover.
        /// </summary>
        public async Task<UserCollectionResponse?> GetAllGraphAccountsAsync(UserCollectionResponse userCollectionResponse)
        {
            // Only the auth or throttling branches set this. Any other exception that leaves the
            // try without returning reaches the null return further down.
            bool needsRefresh = false;
            try
            {
                userCollectionResponse = await ConstantsDll.graphClient.Users.WithUrl(userCollectionResponse.OdataNextLink).GetAsync();
                return userCollectionResponse;
            }
            catch (ODataError odataError)
            {
                // A missing Error object or code becomes an empty string, so IsAuthODataError and
                // the log concatenation always receive a string.
                string? errorCode = odataError.Error?.Code ?? string.Empty;
                string? errorMessage = odataError.Error?.Message ?? string.Empty;
                LogDll.WriteErrorLog("GetAllGraphAccountsAsync>: Code: " + errorCode + " >Msg:" + errorMessage + " >ACC:" + "");
                // An ODataError that is not auth-related returns null at once, without a refresh
                // or retry.
                if (IsAuthODataError(errorCode))
                {
                    // 401 Unauthorized => token is likely expired
                    needsRefresh = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException ex)
            {
                bool isWriteLogSuccess = LogDll.WriteErrorLog($"GetUsersUserIdMessagesCountAsync: ServiceException Error calling Graph. StatusCode: {ex.ResponseStatusCode}, Message: {ex.Message}");
                // A network failure here sets the shared unavailable flag and stops, because
                // refreshing a token cannot help with a lost connection.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Only 429 and 401 lead to a refresh and retry. Any other status, for example 503,
                // leaves needsRefresh false and ends in a null return.
                if (ex.ResponseStatusCode == 429 || ex.ResponseStatusCode == 401)
                {
                    // 429 Too Many Requests => throttled
                    // 401 Unauthorized => token is likely expired
                    needsRefresh = true;
                }
            }
            catch (HttpRequestException ex)
            {
                // Transport failures and timeouts or cancellations are all treated as lost
                // connectivity. TaskCanceledException derives from OperationCanceledException, so
                // its catch must stay above that one or the code will not compile.
                bool isWrite = LogDll.WriteErrorLog(ex.Message + " (Maybe your token is invalid)");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                LogDll.WriteErrorLog("Handled in Catch in GetUsersUserIdMessagesCountAsync:the request timed out. " + ex.Message + " (Maybe your token is invalid)");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException x)
            {
                bool isWrite = LogDll.WriteErrorLog("Handled in Catch in GetUsersUserIdMessagesCountAsync:the request was canceled. " + x.Message + " (Maybe your token is invalid)");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                // Flatten unwraps nested AggregateExceptions, so the Any checks below test every
                // leaf exception rather than only the top level.
                var flatten = ex.Flatten();
                bool isWrite = LogDll.WriteErrorLog("Handled in Catch in GetUsersUserIdMessagesCountAsync: AggregateException: " + flatten.Message + EmbeddedStringReader.ReadString(102180));

                // If any inner exception is a HttpRequestException => connection error
                if (flatten.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (flatten.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // 401 Unauthorized => token is likely expired
                    needsRefresh = true;
                }
            }
            catch (MsalClientException ex)
            {
                bool isWriteLogSuccess = LogDll.WriteErrorLog("MsalClientException: ErrorCode: " + ex.ErrorCode + " --> " + ex.Message + " (Maybe your token is invalid)");
                // Typical MSAL error codes for network issues => "failed_to_get_http_response", "cannot_reach_server_xxx"
                if (ex.ErrorCode == "cannot_reach_server_xxx" || ex.ErrorCode == "network_error")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                needsRefresh = true;
            }
            catch (Exception ex)
            {
                // Any exception not matched above is logged and returns null. It neither sets the
                // network flag nor retries.
                LogDll.WriteErrorLog(ex.Message + " (Maybe your token is invalid)");
                return null;
            }

            if (!needsRefresh)
            {
                return null;
            }

            // The refresh is synchronous. If it returns false, the request is not retried.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("GetUsersUserIdMessagesCountAsync>: Refresh Token failed");
                return null;
            }

            try
            {
                // This second attempt uses the same next link and is the only retry. Its failures
                // are logged without classification, so NetNotAvl is not set here.
                userCollectionResponse = await ConstantsDll.graphClient.Users.WithUrl(userCollectionResponse.OdataNextLink).GetAsync();
                return userCollectionResponse;
            }
            catch (Exception ex)
            {
                string extError = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.LineSep + extError + "GetUsersUserIdMessagesCountAsync: failed with error.");
            }
            return null;
        }

        /// <summary>
        /// Returns the raw response body on success and null on any failure, including a failed
        /// refresh or a non-success status after the retry.
        /// </summary>
        public static async Task<string> GetAccountDataAsync(string server, string accountId, string accesstoken)
        {
            LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102365));
            try
            {
                // The URL is built by concatenation as server, a fixed segment, accountId, and
                // another fixed segment, with no separator or encoding added in between.
                string requestUrl = server + EmbeddedStringReader.ReadString(13557) + accountId + EmbeddedStringReader.ReadString(13586);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                // The accesstoken argument is used only for this first attempt.
                request.Headers.Add(EmbeddedStringReader.ReadString(85850), EmbeddedStringReader.ReadString(85877) + accesstoken);
                HttpResponseMessage response = await ConstantsDll.httpZ.SendAsync(request);
                string content = await response.Content.ReadAsStringAsync();

                // After a successful refresh, the retry reads its token from ConstantsDll.ZAT
                // rather than the argument. It therefore relies on that shared field holding the
                // current token.
                if (IsAccessTokenExpired(response, content))
                {
                    LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102432));
                    if (!await RefreshTokensAsync(ConstantsDll.DataCenterZ))
                    {
                        bool isWrite = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102499));
                        return null;
                    }

                    LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102574));
                    // A fresh HttpRequestMessage is built for the retry because HttpClient refuses
                    // to send the same request message twice.
                    HttpRequestMessage retryRequest = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                    retryRequest.Headers.Add(EmbeddedStringReader.ReadString(85850), EmbeddedStringReader.ReadString(85877) + ConstantsDll.ZAT);
                    response = await ConstantsDll.httpZ.SendAsync(retryRequest);
                    content = await response.Content.ReadAsStringAsync();
                }

                // The status is checked only after any retry. A retry that still fails, or an
                // error that was not an expired token, both return null here.
                if (!response.IsSuccessStatusCode)
                {
                    LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102651));
                    return null;
                }

                bool isWriteLogSuccess = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102684));
                return content;
            }
            catch (Exception ex)
            {
                // Any exception thrown along the way, including one raised during the refresh, is
                // logged and turned into a null return.
                string extError = string.Format(EmbeddedStringReader.ReadString(135), ex);
                bool isWrite = LogDll.WriteErrorLog(ConstantsDll.LineSep + extError + EmbeddedStringReader.ReadString(102749));
                bool isWriteFailure = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(102770));
                return null;
            }
        }
    }
}

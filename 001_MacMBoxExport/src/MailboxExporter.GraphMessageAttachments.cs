/*
 * Fetches Microsoft Graph message attachments using one shared error policy. Every failure is
 * logged. Network-type failures set ConstantsDll.NetNotAvl and return null. Auth-type failures
 * trigger one token refresh and a single repeat of the same request. GetAllAttachments lists a
 * message's attachments in a given user's mailbox, while AttGetAttachments reads one attachment of
 * a message through Me. Neither method rethrows, so callers get null for any unresolved failure
 * and can read NetNotAvl to tell offline failures from other ones.
 */
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Azure.Core;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using Google.Apis.Auth.OAuth2;
using Microsoft.Graph.Me.Messages.Item.Attachments.Item;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Models.Security;
using Google.Apis.Drive.v3;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Download;
using NReco.Csv;
using Mono.Data.Sqlite;
using Channel = Google.Apis.Gmail.v1.Data.Channel;
using iText.Html2pdf;
using Microsoft.Graph.Contacts;
using MailBee.Mime;
using MailBee.ImapMail;
using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Graph.Me.Messages.Item.Move;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns one page of up to 50 attachments for message id in the mailbox of user Uid, or
        /// null on any failure that the single refresh-and-retry does not cure. The refresh for
        /// this method goes through RefreshAdminTok.
        /// </summary>
        public async Task<AttachmentCollectionResponse?> GetAllAttachments(string Uid, string id)
        {
            // Only auth-related catch branches set this flag. The catch blocks just mark the case,
            // and the refresh and second call happen once, after the try/catch ends.
            bool NeedsRetry = false;
            try
            {
                var t = await ConstantsDll.graphClient.Users[Uid].Messages[id].Attachments.GetAsync(config =>
                {
                    // Top caps the page at 50 items, and only this one response is returned, with
                    // no further pages requested here.
                    config.QueryParameters.Top = 50;
                });
                return t;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                 // Code and Message may be absent, so empty strings keep the log line and the
                 // IsAuthODataError check from receiving null.
                 string strErr = odataError.Error?.Code ?? "";
                string msgErr = odataError.Error?.Message ?? "";
                bool bErr = LogDll.WriteErrorLog("OdataErr:" + strErr + "\n" + "OdataMessage:" + msgErr + "\n" + "in GetAllAttachments");
                // Only codes accepted by IsAuthODataError lead to the retry. Any other OData error
                // ends the call with null.
                if (IsAuthODataError(strErr))
                {
                    NeedsRetry = true;
                }
                else
                    return null;
            }
            catch (ServiceException ex)
            {
                bool bErr = LogDll.WriteErrorLog($"Graph HTTP {ex.ResponseStatusCode}: {ex.Message}");
                // The network check runs before the status check, so an offline failure never
                // triggers a token refresh. A ServiceException that is neither network-related nor
                // 401/403 leaves NeedsRetry false and falls through to the final null.
                if (IsNetworkRelated(ex)){ConstantsDll.NetNotAvl = true; return null;}
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    NeedsRetry = true;
                }
            }
            catch (HttpRequestException ex)
            {
                bool bErr = LogDll.WriteErrorLog(ex.Message + "\n" + ConstantsDll.FIVE);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException canceledEx)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch has
                // to come before the next one. Both are treated as loss of network, which is also
                // how an HttpClient timeout surfaces.
                bool b2 = LogDll.WriteErrorLog(ConstantsDll.SIX + canceledEx.Message + ConstantsDll.SEVEN);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException canEx)
            {
                bool b2 = LogDll.WriteErrorLog(ConstantsDll.EIGHT + canEx.Message + ConstantsDll.NINE);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions so the checks below see every leaf
                // exception. Network causes are tested first and win over auth causes, and an
                // aggregate matching neither ends in null.
                var flat = ae.Flatten();
                bool b2 = LogDll.WriteErrorLog(ConstantsDll.TEN + flat.Message + ConstantsDll.ELEVEN);

                // Check for offline / DNS / socket issues inside aggregate
                if (flat.InnerExceptions.Any(e =>
                        e is HttpRequestException ||
                        e is TaskCanceledException ||
                        e is OperationCanceledException ||
                        e is System.Net.Sockets.SocketException ||
                        e.InnerException is System.Net.Sockets.SocketException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // If any inner looks auth-related, refresh the token and retry
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    NeedsRetry = true;
                }
            }
            catch (MsalClientException mex)
            {
                LogDll.WriteErrorLog(string.Concat(new[] {
                            ConstantsDll.FOUR, mex.ErrorCode, ConstantsDll.SEVEN, mex.Message, ConstantsDll.FIFTEEN
                        }));
                var code = mex.ErrorCode;
                // Only the timeout and network-unavailable MSAL codes count as offline. Every
                // other MSAL client error goes to the refresh-and-retry path.
                bool bNw = (code == MsalError.RequestTimeout || code == MsalError.NetworkNotAvailableError);
                if (bNw) 
                { 
                    ConstantsDll.NetNotAvl = true; 
                    return null; 
                } 
                else
                {
                    NeedsRetry = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception type not matched above is logged and returns null without a retry.
                bool bC = LogDll.WriteErrorLog(ex.Message + ConstantsDll.SIXTEEN);                
                return null;
            }
            if (NeedsRetry)
            {
                // If the refresh fails, the request is not repeated.
                if (!RefreshAdminTok())
                {
                    bool bRefrAcc = LogDll.WriteErrorLog(ConstantsDll.TWO);
                    return null;
                }
                // Retry ONCE with refreshed token
                try
                {
                    // This repeats the first request unchanged. Any exception here, including
                    // another auth or network error, is only logged, NetNotAvl is not set, and
                    // null is returned, so each call retries at most once.
                    var t = await ConstantsDll.graphClient.Users[Uid].Messages[id].Attachments.GetAsync(config =>
                    {
                        config.QueryParameters.Top = 50;
                    });
                    return t;
                }
                catch (Exception ex)
                {
                    string str = string.Format(ConstantsDll.TWELVE, ex);
                    bool bWriteErr = LogDll.WriteErrorLog(ConstantsDll.THREE + str + ConstantsDll.FOUR);
                }
            }
            // Reached when a catch block neither returned nor flagged a retry, or when the retry
            // itself failed.
            return null;
        }

        /// <summary>
        /// Reads the single attachment AttId of message MessId through Me, returning null on
        /// failure. The error handling matches GetAllAttachments step for step, except that the
        /// refresh uses RefreshO.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Attachment?> AttGetAttachments(string MessId, string AttId)
        {
            bool NeedsRetry = false;
            try
            {
                var t = await ConstantsDll.graphClient.Me.Messages[MessId].Attachments[AttId].GetAsync();
                return t;

            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                string strErr = odataError.Error?.Code ?? "";
                string msgErr = odataError.Error?.Message ?? "";
                bool bErr = LogDll.WriteErrorLog("OdataErr:" + strErr + "\n" + "OdataMessage:" + msgErr + "\n" + "in AttGetAttachments");
                if (IsAuthODataError(strErr))
                {
                    NeedsRetry = true;
                }
                else
                    return null;
            }
            catch (ServiceException ex)
            {
                LogDll.WriteErrorLog($"Graph HTTP {ex.ResponseStatusCode}: {ex.Message}");
                if (IsNetworkRelated(ex)) { ConstantsDll.NetNotAvl = true; return null; }
                // As in GetAllAttachments, a non-network status other than 401 or 403 leaves
                // NeedsRetry false and ends in null.
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    NeedsRetry = true;
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog(ex.Message + "\n" + ConstantsDll.FIVE);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException canceledEx)
            {
                LogDll.WriteErrorLog(ConstantsDll.SIX + canceledEx.Message + ConstantsDll.SEVEN);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException canEx)
            {
                bool b2 = LogDll.WriteErrorLog(ConstantsDll.EIGHT + canEx.Message + ConstantsDll.NINE);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                var flat = ae.Flatten();
                LogDll.WriteErrorLog(ConstantsDll.TEN + flat.Message + ConstantsDll.ELEVEN);

                // Check for offline / DNS / socket issues inside aggregate
                if (flat.InnerExceptions.Any(e =>
                        e is HttpRequestException ||
                        e is TaskCanceledException ||
                        e is OperationCanceledException ||
                        e is System.Net.Sockets.SocketException ||
                        e.InnerException is System.Net.Sockets.SocketException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // If any inner looks auth-related, refresh the token and retry
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    NeedsRetry = true;
                }
            }
            catch (MsalClientException mex)
            {
                bool bLog = LogDll.WriteErrorLog(string.Concat(new[] {
                            ConstantsDll.FOUR, mex.ErrorCode, ConstantsDll.SEVEN, mex.Message, ConstantsDll.FIFTEEN
                        }));
                var code = mex.ErrorCode;
                // Same offline test as in GetAllAttachments; any other MSAL client error leads to
                // the refresh below.
                bool bNw = (code == MsalError.RequestTimeout || code == MsalError.NetworkNotAvailableError);
                if (bNw)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    NeedsRetry = true;
                }
            }
            catch (Exception ex)
            {
                bool bC = LogDll.WriteErrorLog(ex.Message + ConstantsDll.SIXTEEN);
                return null;
            }
            if (NeedsRetry)
            {
                // RefreshO is used here instead of RefreshAdminTok, and if it fails the request is
                // not repeated.
                if (!RefreshO())
                {
                    bool bRefrAcc = LogDll.WriteErrorLog(ConstantsDll.TWO);
                    return null;
                }
                // Retry ONCE with refreshed token
                try
                {
                    // A failure on this second attempt is logged by the catch below and falls
                    // through to null, with NetNotAvl left unchanged.
                    var t = await ConstantsDll.graphClient.Me.Messages[MessId].Attachments[AttId].GetAsync();
                    return t;
                }
                catch (Exception ex)
                {
                    string str = string.Format(ConstantsDll.TWELVE, ex);
                    bool bWriteErr = LogDll.WriteErrorLog(ConstantsDll.THREE + str + ConstantsDll.FOUR);
                }
            }
            return null;
        }
    }
}

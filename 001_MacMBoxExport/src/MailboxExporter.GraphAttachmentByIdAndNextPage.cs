/*
 * Fetches Microsoft Graph attachments for the mailbox export: one attachment addressed by user,
 * message and attachment ID, and the next page of a message's attachment list for the signed-in
 * account. Both methods follow one pattern: a first Graph call, catch blocks that sort each
 * failure into network loss, an auth-style failure or anything else, and a single retry for
 * auth-style failures only. Network loss sets the shared ConstantsDll.NetNotAvl flag before
 * returning null. Callers therefore get null for every failure and must read that flag to tell an
 * outage from other errors. The retry reuses the shared ConstantsDll.graphClient once
 * RefreshAdminTok or RefreshO returns true.
 */
#region using

using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;


#endregion


namespace MacMBoxExport
{

    public partial class MailboxExporter
    {
        /// <summary>
        /// Retrieves an image attachment by its ID and the user's email address.
        /// </summary>
        /// <param name="Uid">UPN</param>
        /// <param name="MessId">MessageId</param>
        /// <param name="AttId">Attachment Id</param>
        /// <returns></returns>


        #region Important Functions 1296


        public async Task<Attachment?> GetImageById(string Uid, string MessId, string AttId)
        {
            // Set by the catch blocks that want a second attempt; read after the try so that the
            // refresh and retry happen outside any handler.
            bool retry = false;

            try
            {

                // Addresses the mailbox through Users[Uid] rather than Me, which is why the admin
                // token refresh is used below.
                var attachment = await ConstantsDll.graphClient.Users[Uid].Messages[MessId].Attachments[AttId]

                  .GetAsync();

                return attachment;
            }
            catch (ODataError ex)
            {
                var code = ex.Error?.Code ?? "";
                var error = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("Odata Error Code: " + code + "Error Message: " + error + " in GetImageById");

                // A code that IsAuthODataError accepts leads to one retry, and any other OData
                // code returns at once. For example, a not-found error is logged and yields null
                // with no retry.
                if (IsAuthODataError(code))
                {
                    retry = true;
                }
                else
                {
                    return null!;
                }
            }
            catch (ServiceException ex)
            {
                LogDll.WriteErrorLog($"ResponseStatusCode: {ex.ResponseStatusCode}, Message: {ex.Message}");

                // IsNetworkRelated takes priority, so a network failure never reaches the status
                // check below and is not retried.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }

                // Only 504 and 401 are retried. Any other status leaves retry false and ends in
                // the null return after the catch blocks.
                if (ex.ResponseStatusCode == 504 || ex.ResponseStatusCode == 401)
                {
                    retry = true;
                }
            }
            catch (HttpRequestException ex)
            {
                // This handler and the two cancellation handlers treat the failure as lost
                // connectivity. TaskCanceledException must stay before OperationCanceledException,
                // because it derives from it and would otherwise never be reached.
                LogDll.WriteErrorLog(ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (TaskCanceledException ex)
            {
                LogDll.WriteErrorLog(" GWI:" + ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog(" GWI: " + ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (AggregateException ag)
            {
                // Flatten unwraps nested AggregateExceptions so that the Any checks see the leaf
                // exceptions. Network causes are tested first, so a mix of network and auth causes
                // returns null without a retry. When neither test matches, the method falls
                // through to the null return.
                var flat = ag.Flatten();
                LogDll.WriteErrorLog(" GWI:" + flat.Message + " in GetImages ;net");

                // Network-related inner exceptions
                if (flat.InnerExceptions.Any(e =>
                    e is SocketException ||
                    e is HttpRequestException ||
                    e is TaskCanceledException ||
                    e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }
                // Auth-related inner exceptions
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retry = true;
                }
            }
            catch (MsalClientException ex)
            {
                LogDll.WriteErrorLog($"MSAL ErrorCode: {ex.ErrorCode}, Message: {ex.Message}" + " in downguild GetClientKey");
                // Only these two MSAL codes count as connectivity loss. Every other MSAL client
                // error is treated as a token problem and retried.
                if (ex.ErrorCode == "unknown" || ex.ErrorCode == "no_network")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }
                retry = true;
            }

            catch (Exception e)
            {
                // The catch-all must stay last. It returns null with no retry for anything the
                // handlers above did not match.
                LogDll.WriteErrorLog(e.Message + " In downimageguild");
                return null!;
            }

            if (!retry)
            {
                return null;
            }

            // The retry depends on RefreshAdminTok succeeding. On false the method gives up after
            // a single logged line.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Retry failed in GetImageById");
                return null;
            }

            try
            {


                // This second attempt is final: any exception here is only logged, so each call
                // makes at most two requests.
                var attachment = await ConstantsDll.graphClient.Users[Uid].Messages[MessId].Attachments[AttId]
          .GetAsync();
                return attachment;
            }
            catch (Exception ex)
            {
                // The whole exception, not just its message, is formatted through the
                // ConstantsDll.TWELVE template.
                var newmsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.thirteen + newmsg + " in GetImageById retry");
            }

            return null;

        }




        /// <summary>
        /// Requests the page that follows attachmentCollection for message id. The caller must pass
        /// the previous page, whose OdataNextLink gives the URL. Success returns the new page, and
        /// failure returns null with the same handling as GetImageById.
        /// </summary>
        public async Task<AttachmentCollectionResponse?> GetAttachmentRef(string id, AttachmentCollectionResponse? attachmentCollection)
        {
            bool retry = false;

            try
            {
                // WithUrl replaces the built request path with the next-page link. The
                // Me.Messages[id] part only supplies the request builder.
                attachmentCollection =
                    await ConstantsDll.graphClient.Me.Messages[id].Attachments.WithUrl((attachmentCollection.OdataNextLink)).GetAsync();
                return attachmentCollection;
            }
            catch (ODataError ex)
            {

                var code = ex.Error?.Code ?? "";
                var error = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("Odata Error Code: " + code + "Error Message: " + error + " In downgetrefreschtoken");

                // As in GetImageById, only auth-classified OData codes are retried.
                if (IsAuthODataError(code))
                {
                    retry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException ex)
            {
                LogDll.WriteErrorLog($"ResponseStatusCode: {ex.ResponseStatusCode}, Message: {ex.Message}");

                // Connectivity failures flag NetNotAvl and stop here, before the status-code
                // check.
                if (IsNetworkRelated(ex))
                {

                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }
                // Refresh on auth issues surfaced as ServiceException
                if (ex.ResponseStatusCode == 504 || ex.ResponseStatusCode == 401)
                {
                    retry = true;
                }
            }
            catch (HttpRequestException ex)
            {

                LogDll.WriteErrorLog(ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (TaskCanceledException ex)
            {

                LogDll.WriteErrorLog(" GWI:" + ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (OperationCanceledException ex)
            {

                LogDll.WriteErrorLog(" GWI: " + ex.Message + " ;net");
                ConstantsDll.NetNotAvl = true;
                return null!;
            }
            catch (AggregateException ag)
            {

                // Network causes are checked first and win over auth causes. Any other inner
                // exception leaves retry false.
                var flat = ag.Flatten();
                LogDll.WriteErrorLog(" GWI:" + flat.Message + " in GetImages ;net");

                // Network-related inner exceptions
                if (flat.InnerExceptions.Any(e =>
                    e is SocketException ||
                    e is HttpRequestException ||
                    e is TaskCanceledException ||
                    e is OperationCanceledException))
                {

                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }

                // Auth-related inner exceptions
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retry = true;
                }

            }
            catch (MsalClientException ex)
            {

                // The log suffix is shared text. The ErrorCode check below decides between network
                // loss and a retry.
                LogDll.WriteErrorLog($"MSAL ErrorCode: {ex.ErrorCode}, Message: {ex.Message}" + " in downguild GetClientKey");


                // Detect internet loss
                if (ex.ErrorCode == "unknown" || ex.ErrorCode == "no_network")
                {

                    ConstantsDll.NetNotAvl = true;
                    return null!;
                }
                // Refresh & retry once
                retry = true;

            }

            catch (Exception e)
            {

                // Any unmatched exception ends the call with null and no retry.
                LogDll.WriteErrorLog(e.Message + "Error in getting list");
                return null!;
            }

            if (!retry)
            {
                return null;
            }

            // This method refreshes through RefreshO, unlike GetImageById, which pairs its
            // Users[Uid] call with RefreshAdminTok.
            if (!RefreshO())
            {
                LogDll.WriteErrorLog("Retry failed");
                return null;
            }

            try
            {

                // The parameter still holds the caller's page here because the first call threw
                // before the assignment, so the same next link is requested again.
                attachmentCollection =
                     await ConstantsDll.graphClient.Me.Messages[id].Attachments.WithUrl((attachmentCollection.OdataNextLink)).GetAsync();
                return attachmentCollection;

            }
            catch (Exception ex)
            {
                var ex1 = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.thirteen + ex1 + " in GetAttachmentRef retry");
            }

            // Reached only when the retry threw, so a null result can follow a successful token
            // refresh.
            return null;
        }

        #endregion




    }
}

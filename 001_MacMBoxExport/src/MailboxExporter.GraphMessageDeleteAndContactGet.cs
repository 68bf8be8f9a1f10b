/*
 * Deletes one attachment from a mail message and fetches one contact, both through the shared
 * Graph client held in ConstantsDll. The delete sorts its failures three ways: connectivity-type
 * failures set ConstantsDll.NetNotAvl and return false at once; auth-type failures call RefreshO
 * and then try the delete one more time; anything else is logged and returns false. The contact
 * lookup returns the contact, or null on any failure.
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
        /// Returns true only when a DeleteAsync call finishes without throwing, on either the first
        /// attempt or the single retry.
        /// </summary>
        public async Task<bool> markGraphMessageDel(string MessId, string AttId)
        {
            bool bRetVal = false;
            // The catch blocks only set this flag, so the retry runs after the whole try/catch
            // rather than inside a handler.
            bool authRetry = false;
            try
            {
                await ConstantsDll.graphClient.Me.Messages[MessId].Attachments[AttId]
                .DeleteAsync();
                bRetVal = true;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError oErr)
            {

                string scode = oErr.Error?.Code ?? "";
                string sMessage = oErr.Error?.Message ?? "";
                bool b2 = LogDll.WriteErrorLog("Email not deleted from Server. Code : " + scode + " Message: " + sMessage + "END***");
                // An ODataError never marks the network as down; only an auth code leads to a
                // retry, otherwise the result stays false.
                if (IsAuthODataError(scode))
                {
                    authRetry = true;
                }
            }
            catch (Microsoft.Graph.ServiceException ge)
            {
                bool bBo = LogDll.WriteErrorLog("call to del attachment failed. HTTP status code: " + (int)ge.ResponseStatusCode + ". Message: " + ge.Message);
                // The network check runs before the 401/403 check, so a network-related service
                // error is never retried even if its status is auth-related.
                if (IsNetworkRelated(ge))
                {
                    ConstantsDll.NetNotAvl = true;
                    bRetVal = false;
                    goto ret1;
                }
                if (ge.ResponseStatusCode == (int)System.Net.HttpStatusCode.Unauthorized || ge.ResponseStatusCode == (int)System.Net.HttpStatusCode.Forbidden)
                {
                    authRetry = true;
                }
            }
            catch (HttpRequestException ex)
            {
                bool b5 = LogDll.WriteErrorLog(ex.Message + "***HttpRequestException***");
                ConstantsDll.NetNotAvl = true;
                bRetVal = false;
                goto ret1;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // must stay ahead of the next one. Both cases are treated as the network being
                // unavailable.
                bool b9 = LogDll.WriteErrorLog("***TaskCanceledException***" + ex.Message + "***END***");
                ConstantsDll.NetNotAvl = true;
                bRetVal = false;
                goto ret1;

            }
            catch (OperationCanceledException ex)
            {
                bool b9 = LogDll.WriteErrorLog("***OperationCanceledException***" + ex.Message + "***END***");
                ConstantsDll.NetNotAvl = true;
                bRetVal = false;
                goto ret1;
            }
            catch (AggregateException ext)
            {
                // Flatten unwraps nested AggregateExceptions so both Any checks see the inner
                // exceptions. Cancellation is checked first, so it wins over an auth-looking
                // message.
                AggregateException dt = ext.Flatten();
                bool b10 = LogDll.WriteErrorLog("***AggregateException***" + dt.Message + "***END***");

                if (dt.InnerExceptions.Any(e => e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    bRetVal = false;
                    goto ret1;
                }
                if (dt.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    authRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ms)
            {
                bool bz = LogDll.WriteErrorLog("***MsalClientException*** ErrorCode:" + ms.ErrorCode + " Message: " + ms.Message + "***END***");
                // Only these two MSAL codes count as connectivity trouble; any other MSAL code
                // leads to a token refresh and a retry.
                if (ms.ErrorCode == "timed_out" || ms.ErrorCode == "unknown_error")
                {
                    ConstantsDll.NetNotAvl = true;
                    bRetVal = false;
                    goto ret1;
                }
                else
                {
                    authRetry = true;
                }
            }
            catch (System.Exception e)
            {

                // This covers any other exception: it is logged and returns false with no retry,
                // and NetNotAvl is left unchanged.
                bool b2 = LogDll.WriteErrorLog(e.Message + "***END***");
                bRetVal = false;
                goto ret1;
            }
            if (authRetry)
            {
                // If the refresh fails, no second delete is attempted.
                bool b3 = RefreshO();
                if (!b3)
                {
                    bool b4 = LogDll.WriteErrorLog("Refresh Token problem");
                    bRetVal = false;
                    goto ret1;
                }
                try
                {
                    await ConstantsDll.graphClient.Me.Messages[MessId].Attachments[AttId]
                    .DeleteAsync();
                    bRetVal = true;
                }
                catch (System.Exception ex)
                {
                    // A failed retry is logged with the whole exception formatted through
                    // ConstantsDll.TWELVE. The result stays false, and NetNotAvl is not set.
                    string details = string.Format(ConstantsDll.TWELVE, ex);
                    bool b6 = LogDll.WriteErrorLog("Attachment delete retry failed. " + details + "***END***");
                }
            }
            ret1:
            return bRetVal;
        }
        /// <summary>
        /// Uses the argument as the contact key under Me.Contacts. ODataError and ServiceException
        /// are swallowed without logging and fall through to return result, which is still null at
        /// that point.
        /// </summary>
        public async Task<Contact> GetGraphContactAsync(string oneUserEmailId)
        {
            Contact result = null;
            try
            {
                result = await ConstantsDll.graphClient.Me.Contacts[oneUserEmailId].GetAsync();
                if (result != null)
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError oErr)
            {
            }
            catch (Microsoft.Graph.ServiceException ge)
            {
            }
            catch (HttpRequestException ex)
            {
                bool b2 = LogDll.WriteErrorLog(ex.Message + "***END***");
                goto ret1;
            }
            catch (System.Exception e)
            {

                bool b2 = LogDll.WriteErrorLog(e.Message + "***END***");
                goto ret1;
            }
        ret1:
            return result;
        }


    }
}

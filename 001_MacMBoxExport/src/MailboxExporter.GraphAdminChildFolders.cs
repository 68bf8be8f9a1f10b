/*
 * Reads one page of up to 250 child folders under the folder Constants.REQ_CHILD_FOLDER_ID in the
 * mailbox of user id, through the shared ConstantsDll.graphClient. Every failure is logged.
 * Network, cancellation and some MSAL failures set ConstantsDll.NetNotAvl and return null.
 * Token-related failures instead trigger RefreshAdminTok and one more identical request. Null
 * therefore means the folders could not be read, and callers can check NetNotAvl to tell
 * connectivity loss apart.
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

        public async Task<MailFolderCollectionResponse?> GetChildFolderListFromGraph(string id)
        {
            MailFolderCollectionResponse? result = null;
            // Set only by catch blocks that judge the failure curable by a fresh admin token; a
            // catch that leaves it false falls through and returns result, which is still null
            // there.
            bool needsRetry = false;
            try
            {
                result = await ConstantsDll.graphClient.Users[id].MailFolders[Constants.REQ_CHILD_FOLDER_ID].ChildFolders.GetAsync(
          config =>
          {
              // Only this first page is requested; further folders would be reached through the
              // response's next link, which this method does not follow.
              config.QueryParameters.Top = 250;

          });
                return (result);
            }
            catch (ODataError ex)
            {
                // Empty-string defaults keep the log text and IsAuthODataError free of null when
                // the error body is missing.
                string errorCode = ex.Error?.Code ?? "";
                string msg = ex.Error?.Message ?? "";
                bool tt = LogDll.WriteErrorLog("MAIL FOLDER ERROR = " + errorCode + "=> " + msg + "\r\n Try Refreshing ADMIN Token");
                if (IsAuthODataError(errorCode))
                {
                    needsRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException e)
            {

                bool b = LogDll.WriteErrorLog(String.Format("We could not refresh the access token. {0}/{1}", e.ResponseStatusCode, e.Message));
                // Network faults are tested before the status codes, so a 403 or 404 caused by
                // lost connectivity is not retried; other status codes end with a null return.
                if (IsNetworkRelated(e))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (e.ResponseStatusCode == 403 || e.ResponseStatusCode == 404)
                {
                    needsRetry = true;
                }
            }
            catch (HttpRequestException hex)
            {
                bool f = LogDll.WriteErrorLog(hex.Message + "\r\nHTTP REQUEST EXCEPTION...OPERATION ABORTED!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ct)
            {
                LogDll.WriteErrorLog("TASK CANCELLED EXCEPTION>" + ct.Message + "\r\nHTTP REQUEST EXCEPTION...OPERATION ABORTED!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException dc)
            {
                bool f = LogDll.WriteErrorLog("OPERATION CANCELLED EXCEPTION>" + dc.Message + "\r\nHTTP REQUEST EXCEPTION...OPERATION ABORTED!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException age)
            {
                AggregateException f = age.Flatten();
                bool vv = LogDll.WriteErrorLog("AGGREGATE EXCEPTION>" + f.Message + "\r\nHTTP REQUEST EXCEPTION...OPERATION ABORTED!");
                // Cancellation in any inner exception wins over an auth-related message, so a task
                // that was both cancelled and unauthorised is not retried.
                if (f.InnerExceptions.Any(e => e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (f.InnerExceptions.Any(e => this.IsAuthRelatedMessage(e.Message)))
                {
                    needsRetry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException me)
            {
                LogDll.WriteErrorLog("MSAL Exception\r\nMessage=" + me.ErrorCode + " => " + me.Message + "\r\nHTTP REQUEST EXCEPTION...OPERATION ABORTED!");
                // These two codes end the call rather than retrying, and are flagged like a lost
                // network; every other MSAL code gets one retry.
                if (me.ErrorCode == "interaction_required" || me.ErrorCode == "access_denied")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    needsRetry = true;
                }
            }
            catch (Exception e)
            {
                bool ff = LogDll.WriteErrorLog(e.Message + "\r\n...GETTING MSGRAPH FOLDERS FROM GRAPH OPERATION ABORTED!");
                return null;
            }

            if (!needsRetry)
            {
                return result;
            }
            // The retry happens only after a successful refresh; a failed refresh returns null
            // without calling Graph again.
            if (RefreshAdminTok() == false)
            {
                bool rr = LogDll.WriteErrorLog("Refresh ADMIN token failed!");
                return null;
            }
            try
            {
                // A second and final attempt; there is no further retry on failure.
                result = await ConstantsDll.graphClient.Users[id].MailFolders[Constants.REQ_CHILD_FOLDER_ID].ChildFolders.GetAsync(
          config =>
          {
              config.QueryParameters.Top = 250;

          });
                return (result);
            }
            catch (Exception ex)
            {
                string details = string.Format(ConstantsDll.TWELVE, ex);
                bool ww = LogDll.WriteErrorLog("RETRY GETTING MAIL FOLDERS FAILED> " + details + "\r\n...OPERATION ABORTED!");
            }
            // Reached only when the retry threw, so result is still null here.
            return result;
        }
    }
}

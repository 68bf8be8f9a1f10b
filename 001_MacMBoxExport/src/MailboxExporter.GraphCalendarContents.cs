/*
 * Fetches the first page of up to 200 non-cancelled events from one of the signed-in user's
 * calendars, newest created first, using the shared Graph client in ConstantsDll. Every failure is
 * logged and ends in null. Network-type failures also set ConstantsDll.NetNotAvl, so that flag is
 * the only sign that separates lost connectivity from other errors. Auth-type failures instead set
 * a flag that leads to one RefreshO call and a single repeat of the same request.
 */
using Azure.Core;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// folderID indexes Me.Calendars directly, and only the first response page is returned
        /// because no next link is followed here.
        /// </summary>
        public async Task<EventCollectionResponse?> CalendarContents(string folderID)
        {
            // The catch blocks only set this flag, and the retry runs after the try block, so each
            // handler just decides between retrying and giving up.
            bool retryRequested = false;
            try
            {
                EventCollectionResponse? calResp =
                    await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync(
                        config => {
                            // Top caps the page at 200 events, the filter drops cancelled events,
                            // and the order puts the newest created first.
                            config.QueryParameters.Top = 200;
                            config.QueryParameters.Filter = "isCancelled eq false";
                            config.QueryParameters.Orderby = new[] { "createdDateTime desc" };
                        }
                    );
                return calResp;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError odataError)
            {
                // Error may be null, so code and message fall back to empty strings before logging
                // and the auth check.
                string code = odataError.Error?.Code ?? "";
                string msg = odataError.Error?.Message ?? "";

                LogDll.WriteErrorLog("CalendarContents throw-ODataError:" + code + " : " + msg + ".CalendarContents():003");

                // If token expired/invalid, refresh and retry once
                if (IsAuthODataError(code))
                {
                    retryRequested = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                bool chk = LogDll.WriteErrorLog($"CalendarContents throw-ServiceException: {svcEx.ResponseStatusCode} - {svcEx.Message}");

                // The network check runs before the status check, so a network-classed exception
                // returns null even with a 401 or 403 status.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // Any other status leaves retryRequested false, so the method returns null below.
                if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    retryRequested = true;
                }
            }
            catch (System.Net.Http.HttpRequestException hre)
            {
                LogDll.WriteErrorLog(hre.Message + "CalendarContents HttpRequestException.");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                bool rslt = LogDll.WriteErrorLog("CalendarContents TaskCanceledException , request timed out: " + tce.Message + "CalendarContents()");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("CalendarContents OperationCanceledException: request cancelled/timed out: " + oce.Message + "CalendarContents().");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                var flat = ae.Flatten();
                bool rslt = LogDll.WriteErrorLog("CalendarContents AggregateException:" + flat.Message + "CalendarContents().");

                // HTTP failures among the inner exceptions take priority over auth-looking
                // messages, so a mixed aggregate never retries.
                if (flat.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryRequested = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException mex)
            {
                LogDll.WriteErrorLog("CalendarContents MSAL Error:" + mex.ErrorCode + " : " + mex.Message + "CalendarContents()");
                // These two codes set NetNotAvl and return without a retry, while every other MSAL
                // code requests the refresh-and-retry path.
                if (mex.ErrorCode == "interaction_required" || mex.ErrorCode == "consent_required")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    retryRequested = true;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + "CalendarContents Exception(t).");
                return null;
            }

            if (!retryRequested)
            {
                return null;
            }

            // If the refresh fails, the request is not repeated.
            if (!RefreshO())
            {
                bool refreshLog = LogDll.WriteErrorLog("CalendarContents RefreshTokenAsync failed.CalendarContents().");
                return null;
            }

            // The second attempt has a single catch-all handler, so any failure here is logged and
            // produces null with no further retry.
            try
            {
                EventCollectionResponse? calResp =
                    await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync(
                        config => {
                            config.QueryParameters.Top = 200;
                            config.QueryParameters.Filter = "isCancelled eq false";
                            config.QueryParameters.Orderby = new[] { "createdDateTime desc" };
                        }
                    );
                return calResp;
            }
            catch (Exception ex)
            {
                string msg = string.Format(ConstantsDll.TWELVE, ex);
                bool fs = LogDll.WriteErrorLog("CalendarContents retry Exception: " + msg + "CalendarContents");
            }

            return null;
        }
    }
}

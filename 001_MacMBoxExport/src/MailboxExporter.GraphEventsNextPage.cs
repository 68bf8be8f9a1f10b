/*
 * Fetches calendar events from Microsoft Graph one page at a time and turns every failure into a
 * null result instead of an exception. callEventsNextPageAPI follows the next-page link of a
 * response already fetched for a given user and calendar, while callMyEventsNextPageAPI asks for
 * up to 1000 events from a calendar of the signed-in account. Both try the call once and then sort
 * the exception: network or cancellation faults set the shared ConstantsDll.NetNotAvl flag, and
 * auth, throttling or MSAL faults lead to a token refresh and exactly one more attempt. Callers
 * get null for "no page" and can read NetNotAvl to tell a connectivity loss from other errors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Kiota.Abstractions;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the page named by ev.OdataNextLink, or null on any failure. If ev itself is
        /// null, reading OdataNextLink throws NullReferenceException, which the final general
        /// handler catches, so the result is null with no retry.
        /// </summary>
        public async Task<Microsoft.Graph.Models.EventCollectionResponse> callEventsNextPageAPI(string uID, string folderID, EventCollectionResponse ev, MailboxExporter cls_O365Esn)
        {
            // Handlers only set this flag; the retry runs after the try statement ends, and only
            // the handlers that set it reach that retry.
            bool retryAuth = false;
            try
            {
                // When GetAsync throws, ev is never reassigned, so the retry below still reads the
                // OdataNextLink of the page the caller passed in.
                ev = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events.WithUrl(ev.OdataNextLink).GetAsync();
                return ev;
            }
            catch (ODataError oDEx)
            {
                // Error may be null, and the empty-string fallback keeps both the log text and
                // IsAuthODataError free of null.
                var errCode = oDEx.Error?.Code ?? "";
                var errMessage = oDEx.Error?.Message ?? "";

                bool wl = LogDll.WriteErrorLog("***  Query Events*** err Code: [" + errCode + "], Msg: [" + errMessage + "].");

                // Check Authorization Token Error inside Response
                if (IsAuthODataError(errCode))
                {
                    // Only auth-related OData codes are retried; every other OData error returns
                    // null at once.
                    retryAuth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException G_hEx)
            {
                bool CWL = LogDll.WriteErrorLog(string.Format("*** callEvents: ServiceException: Code:[{0}], Message:[{1}].", G_hEx.ResponseStatusCode, G_hEx.Message));
                // Network-related service faults are reported through NetNotAvl and are never
                // retried.
                if (IsNetworkRelated(G_hEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // Throttled / Rate Limit
                if (G_hEx.ResponseStatusCode == 429 || G_hEx.ResponseStatusCode == 503)
                {
                    // Throttling (429) and unavailability (503) take the same refresh-and-retry
                    // path as auth errors; any other status leaves retryAuth false and falls
                    // through to the final null.
                    retryAuth = true;
                }
            }
            catch (HttpRequestException htEx)
            {
                bool wCWL = LogDll.WriteErrorLog(htEx.Message + " Check Internet Access]");
                // Transport-level failure is treated as lost connectivity, not as an error the
                // token refresh could cure.
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (TaskCanceledException Te)
            {
                // TaskCanceledException derives from OperationCanceledException, so this handler
                // has to stay ahead of the next one or the compiler rejects it; both treat a
                // timeout as the network being unavailable.
                bool wlCWL = LogDll.WriteErrorLog("### callEvents() Timeout/Cancelled: [" + Te.Message + ". Check Network/VPN]");
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (OperationCanceledException Oe)
            {
                bool wlCWL = LogDll.WriteErrorLog("### callEvents() OperationCanceled: [" + Oe.Message + ". Check Network/VPN]");
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (AggregateException Ae)
            {
                // IMPORTANT: Microsoft Graph often wraps real cause inside this
                var flat = Ae.Flatten();
                bool wwl = LogDll.WriteErrorLog("### callEvents() AggregateException: [" + flat.Message + "]");

                // Flatten unwraps nested aggregates so Any sees the leaf exceptions; a
                // cancellation anywhere inside takes priority over an auth message.
                if (flat.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // 401 hidden deep inside AggregateException
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // An aggregate holding neither a cancellation nor an auth message leaves
                    // retryAuth false and ends at the final null.
                    retryAuth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException mce)
            {
                bool CWLs = LogDll.WriteErrorLog("*** callEvents: MsalClientException: Code:[" + mce.ErrorCode +
                                                "], Message:[" + mce.Message+"].");
                // These two MSAL codes mean a silent token refresh cannot succeed, so they end the
                // call as unavailable; every other MsalClientException code gets one retry.
                if (mce.ErrorCode == "token_refresh_failed" || mce.ErrorCode == "interaction_required")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    retryAuth = true;
                }
            }

            catch (Exception ex)
            {
                // Any exception type not caught above is logged by its message only and is never
                // retried.
                bool CWLs = LogDll.WriteErrorLog(ex.Message + "].");
                return null;
            }

            if (retryAuth)
            {
                // If the refresh reports failure, no second request is made.
                if (!RefreshAdminTok())
                {
                    LogDll.WriteErrorLog("Used Refresh Tok In callEvents2");
                    return null;
                }

                // This is the only retry; if it throws, the full exception text is logged through
                // the ConstantsDll.TWELVE format and the method returns null.
                try
                {
                    ev = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events.WithUrl(ev.OdataNextLink).GetAsync();
                    return ev;
                }
                catch (Exception e)
                {
                    string Ex = string.Format(ConstantsDll.TWELVE, e);
                    LogDll.WriteErrorLog("$$$" + Ex + "Used Refresh Tok In callEvents1 ###.");
                }
            }
            // Reached when the retry failed, or when a handler neither returned nor set retryAuth.
            return null;

        }
      

        /// <summary>
        /// Takes no earlier response and always asks for the first page of the given calendar of
        /// the signed-in account (Me). It gets at most 1000 events per call, and more events are
        /// reachable only through OdataNextLink on the result. Exception handling matches
        /// callEventsNextPageAPI, step for step.
        /// </summary>
        public async Task<Microsoft.Graph.Models.EventCollectionResponse> callMyEventsNextPageAPI(string folderID, MailboxExporter cls_O365Esn)
        {
            bool retryAuth = false;
            try
            {
                var ev = await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync(
                        (requestConfiguration) =>
                        {
                            // Top becomes the OData $top query option, asking the service for up
                            // to 1000 events in this page.
                            requestConfiguration.QueryParameters.Top = 1000;
                        });

                return ev;
            }
            catch (ODataError oDEx)
            {
                var errCode = oDEx.Error?.Code ?? "";
                var errMessage = oDEx.Error?.Message ?? "";

                bool wl = LogDll.WriteErrorLog("***  Query Events*** err Code: [" + errCode + "], Msg: [" + errMessage + "].");

                // Check Authorization Token Error inside Response
                if (IsAuthODataError(errCode))
                {
                    retryAuth = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException G_hEx)
            {
                // As in the first method, a ServiceException that is neither network-related nor
                // 429/503 ends at the final null.
                bool CWL = LogDll.WriteErrorLog(string.Format("*** callMyEvents: ServiceException: Code:[{0}], Message:[{1}].", G_hEx.ResponseStatusCode, G_hEx.Message));
                if (IsNetworkRelated(G_hEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // Throttled / Rate Limit
                if (G_hEx.ResponseStatusCode == 429 || G_hEx.ResponseStatusCode == 503)
                {
                    retryAuth = true;
                }
            }
            catch (HttpRequestException htEx)
            {
                bool wCWL = LogDll.WriteErrorLog(htEx.Message + " Check Internet Access]");
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (TaskCanceledException Te)
            {
                bool wlCWL = LogDll.WriteErrorLog("### callMyEvents() Timeout/Cancelled: [" + Te.Message + ". Check Network/VPN]");
                // Cancellation and timeout set the same shared NetNotAvl flag that the
                // user-addressed method sets.
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (OperationCanceledException Oe)
            {
                bool wlCWL = LogDll.WriteErrorLog("### callMyEvents() OperationCanceled: [" + Oe.Message + ". Check Network/VPN]");
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            catch (AggregateException Ae)
            {
                // IMPORTANT: Microsoft Graph often wraps real cause inside this
                var flat = Ae.Flatten();
                bool wwl = LogDll.WriteErrorLog("### callMyEvents() AggregateException: [" + flat.Message + "]");

                if (flat.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // 401 hidden deep inside AggregateException
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryAuth = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException mce)
            {
                bool CWLs = LogDll.WriteErrorLog("*** callMyEvents: MsalClientException: Code:[" + mce.ErrorCode +
                                                "], Message:[" + mce.Message + "].");
                // Same split as above: only these two MSAL codes skip the retry.
                if (mce.ErrorCode == "token_refresh_failed" || mce.ErrorCode == "interaction_required")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    retryAuth = true;
                }
            }

            catch (Exception ex)
            {
                bool CWLs = LogDll.WriteErrorLog(ex.Message + "].");
                return null;
            }

            if (retryAuth)
            {
                // This method refreshes through RefreshO, whereas the user-addressed method uses
                // RefreshAdminTok; a false result ends the call with null.
                if (!RefreshO())
                {
                    LogDll.WriteErrorLog("Used Refresh Tok In callMyEvents2");
                    return null;
                }

                try
                {
                    // The retry rebuilds the identical request with the same Top, since this
                    // method keeps no earlier page or link.
                    var ev = await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync(
                          (requestConfiguration) =>
                          {
                              requestConfiguration.QueryParameters.Top = 1000;
                          });
                    return ev;
                }
                catch (Exception e)
                {
                    string Ex = string.Format(ConstantsDll.TWELVE, e);
                    LogDll.WriteErrorLog("$$$" + Ex + "Used Refresh Tok In callMyEvents1 ###.");
                }
            }
            // Same fall-through as the first method: any path that neither returned nor succeeded
            // on retry yields null.
            return null;

        }
    }
}

/*
 * Fetches the next page of a user's calendars from Microsoft Graph by following the next link of
 * the response passed in. Network-like failures set the shared ConstantsDll.NetNotAvl flag and
 * return null. Authentication-like failures trigger one RefreshAdminTok call and a single repeat
 * of the same request. Every other failure is logged and yields null, so callers must treat null
 * as "no page".
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.Net.Http;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Upload;
using Google.Apis.Download;
using Google.Apis.Services;
using Mono.Data.Sqlite;
using MailBee.ImapMail;
using System.Xml.Serialization;
using Azure.Core;
using Google.Apis.Util.Store;

namespace MacMBoxExport
{
    public partial class MailboxExporter 
    {
        private async Task<CalendarCollectionResponse> GetGraphCalendarEvent(string uID, CalendarCollectionResponse calendarCollectionResponse)
        {
            // Set by the auth branches of the catch blocks and read after them, so the retry
            // happens outside any catch.
            bool retry = false;
            try
            {
                // The caller's response must carry OdataNextLink; the parameter is reassigned only
                // on success, so the retry below reuses the same link.
                calendarCollectionResponse = await ConstantsDll.graphClient.Users[uID].Calendars.WithUrl(calendarCollectionResponse.OdataNextLink).GetAsync();
                return calendarCollectionResponse;
            }
            catch (ODataError gex)
            {
                // Coalesced to empty strings so the log text and IsAuthODataError never receive
                // null.
                var code = gex.Error?.Code ?? "";
                var msg = gex.Error?.Message ?? "";
                bool ret = LogDll.WriteErrorLog("GetGraphCalendarEvent() : ODataError : " + code + " Message : " + msg + " File: ConstantsDll.cs");

                if (IsAuthODataError(code))
                    retry = true;
                else
                    return null;

            }
            catch (Microsoft.Graph.ServiceException e)
            {
                LogDll.WriteErrorLog(string.Format("GetGraphCalendarEvent() : ServiceException : StatusCode: {0}, Exception: {1}", e.ResponseStatusCode,e.Message));
                // The network check runs before the status check, so a network failure never leads
                // to a retry even with a 401 or 403 status.
                if (IsNetworkRelated(e))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;

                }
                // Any other status leaves retry false and falls through to the final null.
                if(e.ResponseStatusCode == 401 || e.ResponseStatusCode == 403)
                {
                    retry = true;
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                LogDll.WriteErrorLog(e.Message + " HttpRequestException In GetGraphCalendarEvent()");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException e)
            {
                LogDll.WriteErrorLog("GetbEvent() : TaskCanceledException: " + e.Message + " In GetGraphCalendarEvent()");
                ConstantsDll.NetNotAvl = true;
                return null;

            }
            catch (OperationCanceledException e)
            {
                bool ret = LogDll.WriteErrorLog("GetGraphCalendarEvent() : OperationCanceledException: " + e.Message + " In GetGraphCalendarEvent()");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.AggregateException e)
            {
                System.AggregateException flat = e.Flatten();
                LogDll.WriteErrorLog("GetGraphCalendarEvent() : AggregateException: " + flat.Message + " In GetGraphCalendarEvent()");
                // If any inner exception is network-related, the network path wins over the auth
                // check below.
                if (flat.InnerExceptions.Any(ex => (ex is System.Net.Http.HttpRequestException) || (ex is System.Threading.Tasks.TaskCanceledException) || (ex is System.OperationCanceledException)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flat.InnerExceptions.Any(ie => IsAuthRelatedMessage(ie.Message)))
                {
                    retry = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException e)
            {
                bool ret = LogDll.WriteErrorLog("GetGraphCalendarEvent() : MsalException: " + e.ErrorCode + " : " + e.Message + " In Class Constants.cs");
                // Only these two codes are treated as unavailability. Any other MSAL client error
                // is treated as an auth problem and retried.
                if (e.ErrorCode == "temporarily_unavailable" || e.ErrorCode == "service_not_available")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                retry = true;
            }
            catch (Exception e)
            {
                LogDll.WriteErrorLog(e.Message + " : Exception in GetGraphCalendarEvent().");
                return null;
            }

            if (retry)
            {
                // If the refresh fails, no second request is made.
                if (!RefreshAdminTok())
                {
                    bool ret = LogDll.WriteErrorLog("GetGraphCalendarEvent() : Unable to refresh admin token In Class Constants.cs");
                    return null;
                }
                try
                {
                    calendarCollectionResponse = await ConstantsDll.graphClient.Users[uID].Calendars.WithUrl(calendarCollectionResponse.OdataNextLink).GetAsync();
                    return calendarCollectionResponse;
                }
                catch (Exception ex)
                {
                    // A retry failure of any type is only logged. NetNotAvl is not set here, and
                    // control reaches the null return.
                    string str = string.Format(ConstantsDll.TWELVE, ex);
                    bool ret1 = LogDll.WriteErrorLog("GetGraphCalendarEvent() : retry failure." + str + "In Class Constants.cs");
                }
            }
            // Reached when retry is false after a ServiceException or AggregateException that
            // matched neither branch, or when the retry threw.
            return null;
        }
    }
}

/*
 * Looks up the Id of a calendar by its display name among the signed-in target account's
 * calendars, and returns "" if none matches or the call fails. A first Graph request is classed by
 * exception type. Network failures set ConstantsDll.NetNotAvl and return at once. Auth-type
 * failures set a flag that allows one token refresh through RefreshOTar and one more request. Any
 * list that was fetched is then scanned for the name.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        #region Get_Calendar_Id
        public async Task<string> Get_Calendar_Id(string name)
        {
            // Set only by auth-type failures, so at most one second request is ever made.
            bool retry = false;
            CalendarCollectionResponse calList = null;
            try
            {
                calList = await ConstantsDll.graphClientTar.Me.Calendars.GetAsync();
            }
            catch (ODataError ex)
            {
                var code = ex.Error?.Code ?? "";
                var msg = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("[ODataError] Code=" + code + " | Msg=" + msg + " [Calendar1]");
                // OData errors that are not auth-related give up at once.
                if (IsAuthODataError(code)) retry = true;
                else return "";
            }
            catch (ServiceException gex)
            {
                LogDll.WriteErrorLog(string.Format("[ServiceException] Status={0} | Msg={1} [Calendar2]", gex.ResponseStatusCode, gex.Message));
                if (IsNetworkRelated(gex)) { ConstantsDll.NetNotAvl = true; return ""; }
                // Other status codes leave retry false and calList null, so the method ends up
                // returning "".
                if (gex.ResponseStatusCode == 401 || gex.ResponseStatusCode == 403)
                    retry = true;
            }
            catch (HttpRequestException httpEx) { LogDll.WriteErrorLog(httpEx.Message + " [Calendar3]"); ConstantsDll.NetNotAvl = true; return ""; }
            catch (TaskCanceledException tce) { LogDll.WriteErrorLog("[TaskCanceled] " + tce.Message + " [Calendar4]"); ConstantsDll.NetNotAvl = true; return ""; }
            catch (OperationCanceledException oce) { LogDll.WriteErrorLog("[OperationCanceled] " + oce.Message + " [Calendar5]"); ConstantsDll.NetNotAvl = true; return ""; }
            catch (AggregateException aex)
            {
                var flat = aex.Flatten();
                LogDll.WriteErrorLog("[Aggregate] " + flat.Message + " [Calendar6]");
                // Network causes are checked before auth messages, so a mixed aggregate is treated
                // as a network outage.
                if (flat.InnerExceptions.Any(e => e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException))
                { ConstantsDll.NetNotAvl = true; return ""; }
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    retry = true;
            }
            catch (MsalClientException cex)
            {
                LogDll.WriteErrorLog("[MsalClient] Code=" + cex.ErrorCode + " | Msg=" + cex.Message + " [Calendar7]");
                if (cex.ErrorCode == "network_not_available" || cex.ErrorCode == "service_not_available")
                { ConstantsDll.NetNotAvl = true; return ""; }
                // Any other MSAL client error is treated as needing a token refresh.
                retry = true;
            }
            catch (Exception fex) { LogDll.WriteErrorLog(fex.Message + " [Calendar8]"); return ""; }

            if (retry)
            {
                // If the second request throws, the error is only logged; calList stays null and
                // the method returns "".
                if (!RefreshOTar()) { LogDll.WriteErrorLog("[ODataError] Token refresh failed"); return ""; }
                try
                {
                    calList = await ConstantsDll.graphClientTar.Me.Calendars.GetAsync();
                }
                catch (Exception rex)
                {
                    string msg = string.Format(ConstantsDll.TWELVE, rex);
                    LogDll.WriteErrorLog(ConstantsDll.ERRORLOG + msg + " [Calendar9]");
                }
            }

            try
            {
                // The match uses ordinal, case-sensitive == and returns the first match. A null
                // Value makes the foreach throw, and the catch below logs it.
                if (calList != null)
                    foreach (var cal in calList.Value)
                        if (cal.Name == name) return cal.Id;
            }
            catch (Exception ex)
            {
                string msg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.ERRORLOG + msg + ConstantsDll.EXP19);
            }
            return "";
        }
        #endregion
    }
}

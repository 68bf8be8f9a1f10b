/*
 * Reads contacts from an Outlook contact folder through ConstantsDll.graphClient, either for a
 * user given by ID or for the signed-in user with a creation-date filter. Both methods share one
 * error policy. Auth-looking failures trigger one token refresh and one repeat of the same
 * request, and network failures set the shared ConstantsDll.NetNotAvl flag and return null. Other
 * failures are logged and return null. The by-ID read refreshes with RefreshAdminTok and the
 * signed-in read with RefreshO.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using Microsoft.Graph;
using Mono.Data.Sqlite;
using Microsoft.Kiota.Abstractions.Authentication;
using Azure.Core;
using System.Runtime.InteropServices;
namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        // Get contacts from Outlook folder
        public async Task<Microsoft.Graph.Models.ContactCollectionResponse> GetOutContacts(string folderID, string uID)
        {
            // result1 is returned straight from the first or the repeated GetAsync. That call
            // returns a single response page, and any further contacts are reached through the
            // response's next link.
            Microsoft.Graph.Models.ContactCollectionResponse result1 = null;
            // This flag is the only path to the refresh below; each catch either returns or
            // decides its value.
            bool retryWithNewToken = false;
            try
            {
                result1 = await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync();
                return result1;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                // Check for expired/invalid token

                string code = ex.Error?.Code ?? "";
                string message = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("OData error (authorized): Code=" + code + ", Message=" + message + "");

                // Only codes that IsAuthODataError accepts lead to a refresh; other OData errors
                // return null at once.
                if (IsAuthODataError(code))
                {
                    retryWithNewToken = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog("Graph error (authorized): HTTP " + ex.ResponseStatusCode + ", Message: " + ex.Message);
                // A network-related failure sets NetNotAvl and returns. After that check only 401
                // and 403 ask for a refresh; any other status leaves the flag false and ends in
                // null below.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // 401 Unauthorized or 403 Forbidden may indicate expired/invalid token depending on service flow
                if (ex.ResponseStatusCode == (int)HttpStatusCode.Unauthorized || ex.ResponseStatusCode == (int)HttpStatusCode.Forbidden)
                {
                    retryWithNewToken = true;
                }
            }
            catch (HttpRequestException exc)
            {
                LogDll.WriteErrorLog(exc.Message + ": No Internet!!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException exception)
            {
                // TaskCanceledException has to be caught before its base
                // OperationCanceledException; both are treated as lost connectivity.
                LogDll.WriteErrorLog("No Internet!!" + exception.Message + ": Call timed out!!");
                ConstantsDll.NetNotAvl = true;

                return null;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog("No Internet!!" + ex.Message + ": Call (Operation) timed out!!");
                ConstantsDll.NetNotAvl = true;

                return null;
            }
            catch (AggregateException ex)
            {
                var flattened = ex.Flatten();
                LogDll.WriteErrorLog("No Internet!!" + flattened.Message + ": Aggregate exception: ");

                // Connectivity loss here means an inner HttpRequestException or an inner message
                // that contains "name resolution", compared case-insensitively.
                if (flattened.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException || e.Message.IndexOf("name resolution", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // Otherwise an auth-looking inner message asks for a refresh; if neither check
                // matches, the method returns null below.
                if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryWithNewToken = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                LogDll.WriteErrorLog("MSAL client error: ErrorCode=" + ex.ErrorCode + ", Message=" + ex.Message + "");

                var errCode = ex.ErrorCode;
                // Every MSAL client error leads to a refresh: the assignment after this if sets
                // the flag whatever the code is.
                bool isRefetchNeeded = (errCode == "invalid_grant" || errCode == "interaction_required");

                if (isRefetchNeeded)
                {
                    retryWithNewToken = true;
                }

                // Default: attempt recovery via refresh
                retryWithNewToken = true;
            }
            catch (Exception e)
            {
                // Any other exception is logged and ends the method with null.
                LogDll.WriteErrorLog(e.Message + ": Unexpected error in ConstantsDll.graphClient.Me.Messages method!");
                return null;
            }

            if (!retryWithNewToken)
            {
                return null;
            }

            // RefreshAdminTok must succeed before the repeat; if it fails, the method returns null
            // without calling Graph again.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Admin token refresh failed!");
                return null;
            }

            // retry once with new token
            try
            {
                // The repeat sends the same request; any exception from it is only logged, and the
                // method returns null.
                result1 = await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync();
                return result1;
            }
            catch (Exception ex1)
            {
                string msg = String.Format(ConstantsDll.TWELVE, ex1);
                LogDll.WriteErrorLog(": Trace >>" + msg + "");
            }

            return null;
        }

        // Get user contacts from a Outlook folder
        public async Task<Microsoft.Graph.Models.ContactCollectionResponse> UserContactsFolder(string folderID)
        {
            // Same flow as GetOutContacts, but for the signed-in user through Me, with RefreshO as
            // the refresh step.
            bool retryWithNewToken = false;
            try
            {
                // The OData filter is applied by the server, so the page holds only contacts whose
                // createdDateTime is on or before the fixed bound in the filter string.
                return await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.GetAsync(_ => { _.QueryParameters.Filter = "createdDateTime le 2016-12-31T00:00:00Z"; });
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                // Check for expired/invalid token
                string code = ex.Error?.Code ?? "";
                string message = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("OData error (authorized): Code=" + code + ", Message=" + message + "");


                if (IsAuthODataError(code))
                {
                    retryWithNewToken = true;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                LogDll.WriteErrorLog("Graph error (authorized): HTTP " + ex.ResponseStatusCode + ", Message: " + ex.Message);
                // A network-related failure returns at once; otherwise only 401 and 403 lead to a
                // refresh.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;

                    return null;
                }
                // 401 Unauthorized or 403 Forbidden may indicate expired/invalid token depending on service flow
                if (ex.ResponseStatusCode == (int)HttpStatusCode.Unauthorized || ex.ResponseStatusCode == (int)HttpStatusCode.Forbidden)
                {
                    retryWithNewToken = true;
                }
            }
            catch (HttpRequestException exc)
            {
                LogDll.WriteErrorLog(exc.Message + ": No Internet!!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                LogDll.WriteErrorLog("No Internet!!" + ex.Message + ": Call timed out!!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog("No Internet!!" + ex.Message + ": Call (Operation) timed out!!");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ex)
            {
                var flattened = ex.Flatten();
                LogDll.WriteErrorLog("No Internet!!" + flattened.Message + ": Aggregate exception: ");
                // An inner HttpRequestException or a "name resolution" message counts as lost
                // connectivity and returns before the auth check.
                if (flattened.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException || e.Message.IndexOf("name resolution", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    retryWithNewToken = true;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
            {
                LogDll.WriteErrorLog("MSAL client error: ErrorCode=" + ex.ErrorCode + ", Message=" + ex.Message + "");

                var errCode = ex.ErrorCode;
                // As in GetOutContacts, every MSAL client error ends with the flag set, whatever
                // its code.
                bool isRefetchNeeded = (errCode == "invalid_grant" || errCode == "interaction_required");

                if (isRefetchNeeded)
                {
                    retryWithNewToken = true;
                }

                // Default: attempt recovery via refresh
                retryWithNewToken = true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + ": Unexpected error in user contact get method!");
                return null;
            }

            if (!retryWithNewToken)
            {
                return null;
            }

            // RefreshO must succeed before the repeat is sent.
            if (!RefreshO())
            {
                LogDll.WriteErrorLog("User token refresh failed!");
                return null;
            }

            // retry once with new token
            try
            {
                // The repeated request carries the same filter as the first, so both attempts
                // return the same subset of contacts.
                return await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.GetAsync(_ => { _.QueryParameters.Filter = "createdDateTime le 2016-12-31T00:00:00Z"; });
            }
            catch (Exception ex)
            {
                string msg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(": Trace >>" + msg + "");
            }

            return null;
        }
    }
}

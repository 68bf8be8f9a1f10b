/*
 * Fetches the signed-in user's contacts through the Graph client, asking for up to 999 items whose
 * parentFolderId is not null. Failures are sorted by exception type: network and timeout failures
 * set NetNotAvl and return null, auth-like failures set a flag, and anything else is logged and
 * returns null. When the flag is set, RefreshO is called and the same request is sent once more.
 * Null therefore stands for every failure, and NetNotAvl tells the network cases apart.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        async Task<ContactCollectionResponse?> GetContacts()
        {
            // Set inside the catch blocks rather than retrying there, so the single retry runs
            // after the try/catch has finished.
            bool needsAuthRetry = false;

            try
            {
                return await ConstantsDll.graphClient!.Me.Contacts
                    .GetAsync((requestConfiguration) =>
                    {
                        // This method does not follow a next-page link, so the response holds at
                        // most one page of 999 contacts.
                        requestConfiguration.QueryParameters.Top = 999;
                        requestConfiguration.QueryParameters.Filter = "parentFolderId ne null";
                    });
            }


            catch (ODataError odataError)
            {
                // A missing Error, Code or Message falls back to an empty string, so the log line
                // and IsAuthODataError get a non-null value.
                string error = odataError.Error?.Code ?? "";
                string msg = odataError.Error?.Message ?? "";

                _ = LogDll.WriteErrorLog("Error while fetching contacts: " + error+ " , " + msg + ".");
                // Only codes accepted by IsAuthODataError lead to a retry; any other OData error
                // ends here with null.
                if (IsAuthODataError(error))
                {
                    needsAuthRetry = true;
                }
                else
                    return null;
                              



            }
            catch (ServiceException e)
            {
                _ = LogDll.WriteErrorLog($"Error while fetching contacts: {e.ResponseStatusCode} - {e.Message}");

                // Checked before the status codes, so a network failure returns at once without a
                // refresh attempt.
                if (IsNetworkRelated(e))
                {
                    NetNotAvl = true;
                    return null;
                }

                // Both 400 and 401 trigger the refresh and retry; any other status falls through
                // to the final return null.
                if (e.ResponseStatusCode == (int)HttpStatusCode.BadRequest ||
                    e.ResponseStatusCode == (int)HttpStatusCode.Unauthorized)
                {
                    needsAuthRetry = true;

                }
            }
            catch (HttpRequestException ex)
            {
                _ = LogDll.WriteErrorLog(ex.Message + ", Telling that no internet connection");
                NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this clause
                // has to come before the next one to be reached.
                _ = LogDll.WriteErrorLog("Request got cancelled due to Timeout. " + ex.Message + ", Telling that no internet connection");
                NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ct)
            {
                LogDll.WriteErrorLog("Request got cancelled due to Timeout, " + ct.Message + ", Telling that no internet connection");

                NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions, so the checks below see each leaf
                // exception.
                var flat = ae.Flatten();

                LogDll.WriteErrorLog("AggregateException! - " + flat.Message + ", checking inner exceptions");
                //here checking if it contains any timeout or got cancelled parts, means there is no internet connection 
                // so returning that there is no internet

                if (flat.InnerExceptions.Any(e => e is TaskCanceledException ||
                                            e is OperationCanceledException ||
                                            IsNetworkRelated(e)))
                {
                    NetNotAvl = true;
                    return null;
                }

                // Tested only after the network check, so a mix of network and auth errors counts
                // as a network failure.
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    needsAuthRetry = true;
                }

            }
            catch (MsalClientException ex)
            {
                _ = LogDll.WriteErrorLog("Got MsalException!- " + ex.ErrorCode + ", " + ex.Message +
                    "Okay if this is not animate invalid_grant, interaction_required and network related. " +
                    "It is okay if error says invalid_grant or network related.");
                // These two codes set NetNotAvl and return without a retry; every other MSAL
                // client code asks for a refresh.
                if (ex.ErrorCode is "invalid_grant" or "interaction_required")
                {
                    NetNotAvl = true;
                    return null;
                }
                else
                    needsAuthRetry = true;
            }

            catch (Exception e)
            {
                // Catches whatever the earlier clauses did not match, with no retry.
                _ = LogDll.WriteErrorLog(e.Message+",Since not OData, netword or auth exception, just returning null");
                return null;
            }

            if (needsAuthRetry)
            {
                // RefreshO is called once; when it returns false, no second request is made.
                if (!RefreshO())
                {
                    _ = LogDll.WriteErrorLog("Not able to refresh the OAuth so returning");
                    return null;
                }

                try
                {
                    // Repeats the first query exactly, so each call sends at most two requests.
                    return await ConstantsDll.graphClient!.Me.Contacts
                        .GetAsync((requestConfiguration) =>
                        {
                            requestConfiguration.QueryParameters.Top = 999;
                            requestConfiguration.QueryParameters.Filter = "parentFolderId ne null";
                        });
                }
                catch (Exception ex)
                {
                    string Para12Sng = string.Format(ConstantsDll.TWELVE!, ex);
                    LogDll.WriteErrorLog("Error While fetching mails- " + Para12Sng + ", somethings wrong telling no internet");
                }
            }
            // Reached when no retry was flagged for a ServiceException or AggregateException, or
            // when the retry itself threw.
            return null;


        }
    }
}

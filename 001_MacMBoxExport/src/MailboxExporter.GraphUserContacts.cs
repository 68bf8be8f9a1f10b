/*
 * Reads contacts from one Graph contact folder and sorts any failure into one of three outcomes.
 * Network-type failures set ConstantsDll.NetNotAvl and return null. Auth-type failures call
 * RefreshO and fetch once more. Any other failure is logged and returns null. The two-argument
 * overload puts a user ID in an AsyncLocal, so the fetch targets that user's mailbox instead of
 * the signed-in user's.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using System.Net.Http;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        /// <summary>
        /// A null result means the fetch failed. Only ConstantsDll.NetNotAvl tells a caller whether
        /// the failure was network-related.
        /// </summary>
        private async Task<ContactCollectionResponse> GetContacts1(string folderID)
        {
            // Only catch blocks that fall through without returning set this, and only those paths
            // reach the refresh-and-retry step below.
            bool shouldRetry = false;
            try
            {
                ContactCollectionResponse contacts = await FetchContacts1(folderID);
                return contacts;
            }
            catch (ODataError ex)
            {
                string errorCode = ex.Error?.Code ?? "";
                string errorMsg = ex.Error?.Message ?? "";
                bool logged = LogDll.WriteErrorLog("GetContacts : " + errorCode + " : " + errorMsg + " : ");

                // OData codes that IsAuthODataError accepts go on to the refresh step. Every other
                // code ends the call with null.
                if (IsAuthODataError(errorCode))
                {
                    shouldRetry = true;
                }
                else
                {
                    return null;
                }
            }
            catch (ServiceException ex)
            {
                // Log minimal printable info from the service exception
                LogDll.WriteErrorLog($"GetContacts service exception: {ex.ResponseStatusCode} : {ex.Message}");

                // Check network proactively
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // If service exception indicates auth-ish HTTP status (401/403)
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    shouldRetry = true;
                }
            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog(httpEx.Message + " : ");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException tce)
            {
                LogDll.WriteErrorLog("GetContacts TaskCanceled: " + tce.Message + " : ");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException oce)
            {
                LogDll.WriteErrorLog("GetContacts OperationCanceled: " + oce.Message + " : ");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException aex)
            {
                // Flattening unwraps nested AggregateExceptions, so the Any checks below see every
                // leaf exception and not just the wrappers.
                var flat = aex.Flatten();
                LogDll.WriteErrorLog("GetContacts AggregateException: " + flat.Message + " : ");

                // If any inner exception is network-related, mark network down
                if (flat.InnerExceptions.Any(e => e is HttpRequestException || e is System.Net.Sockets.SocketException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // If any inner exception looks like auth-related, attempt refresh
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog($"GetContacts MsalClientException: {msalEx.ErrorCode} : {msalEx.Message} : ");
                // MSAL specific network detection
                string code = msalEx.ErrorCode;
                // These two MSAL error codes count as network loss. Every other MSAL client error
                // code falls through to a token refresh.
                if (code == "connection_error" || code == "network_error")
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                shouldRetry = true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + " : ");
                return null;
            }

            // This is reached, for example, by a ServiceException with status 500 that is not
            // network-related. It is also reached by an AggregateException with neither network
            // nor auth inner exceptions.
            if (!shouldRetry)
            {
                return null;
            }

            // attempt refresh then retry once
            if (!RefreshO())
            {
                LogDll.WriteErrorLog("Auth refresh failed (OData).");
                return null;
            }

            // There is exactly one retry. A second failure of any kind is logged with full
            // exception details and returns null, and it does not set NetNotAvl.
            try
            {
                ContactCollectionResponse contacts = await FetchContacts1(folderID);
                return contacts;
            }
            catch (Exception ex)
            {
                string details = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("GetContacts retry : " + details + " : ");
            }

            return null;
        } // GetContacts

        private async Task<ContactCollectionResponse> GetContacts1(string uID, string folderID)
        {
            // The value set here is visible to FetchContacts1 through the awaited call below.
            // Because an async method runs in its own copy of the execution context, the caller's
            // own value is left unchanged afterwards.
            contactsUserID.Value = uID;
            ContactCollectionResponse result = await GetContacts1(folderID);
            return result;
        }

        /// <summary>
        /// When this is null or empty, FetchContacts1 queries the signed-in user through Me rather
        /// than Users[uID].
        /// </summary>
        private readonly System.Threading.AsyncLocal<string> contactsUserID = new System.Threading.AsyncLocal<string>();

        private Task<ContactCollectionResponse> FetchContacts1(string folderID)
        {
            string uID = contactsUserID.Value;
            if (string.IsNullOrEmpty(uID))
            {
                // Top = 999 asks for up to 999 contacts in one page, and later pages are not
                // followed. The filter compares the city, postalCode and state fields against the
                // literal text 'Null', not against missing values.
                return ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.GetAsync(config =>
                {
                    config.QueryParameters.Top = 999;
                    config.QueryParameters.Filter = "city eq 'Null' or postalCode eq 'Null' or state eq 'Null'";
                });
            }
            return ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync(config =>
            {
                config.QueryParameters.Top = 999;
                config.QueryParameters.Filter = "city eq 'Null' or postalCode eq 'Null' or state eq 'Null'";
            });
        }
    }
}

/*
 * Creates a new calendar in the signed-in user's mailbox through the Graph client in
 * ConstantsDll.graphClientTar and returns its id, or an empty string on any failure. Both methods
 * follow the same path: one POST attempt, then an exception filter that sorts failures into
 * network problems, authorization problems or anything else. Network problems set the shared
 * ConstantsDll.NetNotAvl flag and return at once. Authorization problems set a local flag that
 * leads to RefreshOTar and a single second POST. Callers must treat an empty string as "no
 * calendar".
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the id of the created calendar, or "" when creation fails. Exceptions are logged
        /// and not rethrown, so callers see only the return value.
        /// </summary>
        public async Task<string> CreateAnniversaryCalendarAsync(string name)
        {
            // Set by the catch blocks whose failure looks like an authorization problem. Only this
            // flag leads to the refresh-and-retry step after the try block.
            bool delegTag = false;

            // Built once and sent again unchanged if the retry runs.
            var calendar = new Calendar
            {
                Name = name
            };

            try
            {
                var result = await ConstantsDll.graphClientTar.Me.Calendars
                    .PostAsync(calendar);
                // A null result with no exception skips the retry, because delegTag stays false,
                // and ends at the final return of "".
                if (result != null) return result.Id;
            }
            catch (ODataError err_)
            {
                // Error or its fields may be null, so each part falls back to "" to keep the log
                // text and the IsAuthODataError check from failing on null.
                string errorCode = err_.Error?.Code ?? "";
                string errorMessage = err_.Error?.Message ?? "";
                bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of UtilitiesDll.CreateAnniversaryCalendarAsync() errorCode:"
                                + errorCode
                                + " Error Message: "
                                + errorMessage
                                + " Calendar was not created ");
                // Only codes that IsAuthODataError accepts go on to the retry. Every other OData
                // error ends the call here.
                if (IsAuthODataError(errorCode)) { delegTag = true; } else { return ""; }
            }
            catch (ServiceException err_)
            {
                bool wellDone = LogDll.WriteErrorLog($"Error in CreateAnniversaryCalendarAsync() code: {err_.ResponseStatusCode}, message: {err_.Message}");

                // A network-type ServiceException marks the network as unavailable and skips the
                // retry, since a refreshed token would not help.
                if (IsNetworkRelated(err_))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                // Only 401 and 403 lead to a retry. Any other status code leaves delegTag false,
                // so the method returns "" at the end.
                if (err_.ResponseStatusCode == 403 || err_.ResponseStatusCode == 401)
                {
                    delegTag = true;
                }
            }
            catch (HttpRequestException err_)
            {
                // A transport failure is treated as lost connectivity. Like the other network
                // branches, it sets NetNotAvl and gives up without a retry.
                bool wellDone = LogDll.WriteErrorLog(err_.Message + " The destination Thread is not running. Check your network connection, enable it, and restart the program!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException err_)
            {
                // TaskCanceledException derives from OperationCanceledException, so it must be
                // caught first or this handler would never run. Both handlers act the same way.
                bool wellDone = LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + err_.Message + ". Check network!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException err_)
            {
                bool wellDone = LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + err_.Message + ". Check Network!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException err_)
            {
                // Flatten gathers nested aggregates into one InnerExceptions list, so each check
                // below sees every leaf exception.
                var flattenedEx_ = err_.Flatten(); // Flattens all nested AggregateExceptions
                bool wellDone = LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + flattenedEx_.Message + ". Check Network or restart the program!!");

                // Check if network-related
                if (flattenedEx_.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    // The network check runs before the auth check. A mix of network and auth
                    // inner exceptions therefore returns here without a retry.
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                // Check if it's an auth error (like 401 Unauthorized or MSAL issues)
                if (flattenedEx_.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    // If no inner exception matches either check, delegTag stays false and the
                    // method returns "".
                    delegTag = true;
                }

            }
            catch (MsalClientException err_)
            {
                bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of task " + err_.ErrorCode
                                + " Error Message: " + err_.Message
                                + " Refresh O365 config ");

                string errCode = err_.ErrorCode;

                // These two MSAL codes are handled as unavailability, the same as the network
                // branches. Every other MSAL client error code is treated as a reason to refresh
                // and retry.
                if (errCode == "itemNotFound" || errCode == "notFound")
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else
                {
                    delegTag = true;
                };
            }
            catch (Exception err_)
            {
                // Any exception type not caught above is logged and ends the call. Catch order
                // matters: this handler must stay last, or it would catch everything the handlers
                // above are meant to sort.
                bool wellDone = LogDll.WriteErrorLog(err_.Message + " Refresh OAuth2 config ");
                return "";
            }

            // Reached only when no handler has already returned and an auth-type failure set the
            // flag. There is exactly one retry, with no loop.
            if (delegTag)
            {
                // The retry depends on RefreshOTar succeeding. If it reports failure, no second
                // POST is made.
                if (RefreshOTar() == false)
                {
                    bool wellDone = LogDll.WriteErrorLog("Calling refresh from CreateAnniversaryCalendarAsync() Failed to refesh Microsoft365 account info ");
                    return "";
                }

                try
                {
                    // Uses ConstantsDll.graphClientTar again, so the second POST goes through the
                    // client as it stands after RefreshOTar returns.
                    var result = await ConstantsDll.graphClientTar.Me.Calendars
                        .PostAsync(calendar);
                    if (result != null) return result.Id;
                }
                catch (Exception err_)
                {
                    // Every failure of the second attempt is caught here and only logged. It does
                    // not set NetNotAvl, and control falls to the final return of "".
                    string tmpError = string.Format(ConstantsDll.TWELVE, err_);
                    bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of task " + tmpError + " in CreateAnniversaryCalendarAsync() ");
                }

            }

            // Common end for a null result, a failed retry and an unmatched error, all of which
            // return "".
            return "";
        }

        /// <summary>
        /// Follows the same steps as CreateAnniversaryCalendarAsync with different log text. It
        /// returns the new calendar's id or "", and may set ConstantsDll.NetNotAvl.
        /// </summary>
        public async Task<string> CreateCandendarFolderAsposeAsync(string name)
        {
            bool delegTag = false;

            var calendar = new Calendar
            {
                Name = name
            };

            try
            {
                var result = await ConstantsDll.graphClientTar.Me.Calendars
                    .PostAsync(calendar);
                if (result != null) return result.Id;
            }
            catch (ODataError err_)
            {
                string errorCode = err_.Error?.Code ?? "";
                string errorMessage = err_.Error?.Message ?? "";
                bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of UtilitiesDll.CreateAnniversaryCalendarAsync() errorCode:"
                                + errorCode
                                + " Error Message: "
                                + errorMessage
                                + " Calendar folder was not created ");
                // As in the first method, only codes that IsAuthODataError accepts go on to the
                // refresh-and-retry step.
                if (IsAuthODataError(errorCode)) { delegTag = true; } else { return ""; }
            }
            catch (ServiceException err_)
            {
                bool wellDone = LogDll.WriteErrorLog($"Error in CreateCandendarFolderAsposeAsync() code: {err_.ResponseStatusCode}, message: {err_.Message}");

                if (IsNetworkRelated(err_))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                // Status codes other than 401 and 403 fall through with the flag unset and return
                // "" at the end.
                if (err_.ResponseStatusCode == 403 || err_.ResponseStatusCode == 401)
                {
                    delegTag = true;
                }
            }
            catch (HttpRequestException err_)
            {
                LogDll.WriteErrorLog(err_.Message + " The destination Thread is not running. Check your network connection, enable it, and restart the program!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException err_)
            {
                bool wellDone = LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + err_.Message + ". Check network!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException err_)
            {
                bool wellDone = LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + err_.Message + ". Check Network!!");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException err_)
            {
                var flattenedEx_ = err_.Flatten(); // Flattens all nested AggregateExceptions
                LogDll.WriteErrorLog("The system canceled one or more async tasks due to : " + flattenedEx_.Message + ". Check Network or restart the program!!");

                // Check if network-related
                if (flattenedEx_.InnerExceptions.Any(e => IsNetworkRelated(e)))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                // Check if it's an auth error (like 401 Unauthorized or MSAL issues)
                if (flattenedEx_.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    delegTag = true;
                }

            }
            catch (MsalClientException err_)
            {
                bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of task " + err_.ErrorCode
                                + " Error Message: " + err_.Message
                                + " Refresh O365 config ");

                string errCode = err_.ErrorCode;

                // Only these two codes are treated as unavailability. Any other MSAL client code
                // sets the retry flag.
                if (errCode == "itemNotFound" || errCode == "notFound")
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else
                {
                    delegTag = true;
                };
            }
            catch (Exception err_)
            {
                bool wellDone = LogDll.WriteErrorLog(err_.Message + " Refresh OAuth2 config ");
                return "";
            }

            // A single refresh-and-retry, guarded in the same way as in the first method.
            if (delegTag)
            {
                if (RefreshOTar() == false)
                {
                    bool wellDone = LogDll.WriteErrorLog("Calling refresh from CreateCandendarFolderAsposeAsync() Failed to refesh Microsoft365 account info ");
                    return "";
                }

                try
                {
                    var result = await ConstantsDll.graphClientTar.Me.Calendars
                        .PostAsync(calendar);
                    // A null result on the retry also ends at the empty-string return.
                    if (result != null) return result.Id;
                }
                catch (Exception err_)
                {
                    string tmpError = string.Format(ConstantsDll.TWELVE, err_);
                    bool wellDone = LogDll.WriteErrorLog("Error in calling refresh of task " + tmpError + " in CreateCandendarFolderAsposeAsync() ");
                }

            }

            // Any failure path that did not return earlier arrives here.
            return "";
        }
    }
}

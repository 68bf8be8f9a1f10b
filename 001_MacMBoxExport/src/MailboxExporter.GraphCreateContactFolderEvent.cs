/*
 * Creates contacts, contact folders and calendar events through the shared Graph client
 * ConstantsDll.graphClientTar, each by posting one object and sorting any exception into one of
 * three outcomes. Network-like failures (HTTP errors, cancellations, socket errors, two MSAL
 * codes, or a ServiceException that IsNetworkRelated accepts) set the shared
 * ConstantsDll.NetNotAvl flag and give up, so callers get the failure value and can read the flag.
 * Failures classed as authorisation problems clear a local NoErr flag, which leads to a call to
 * RefreshOTar and another post. Other failures are logged and, in the two contact methods, end the
 * call. Contacts and events report failure as null, and folders as an empty string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph.Models;


namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Posts con into the contact folder whose id is folder and returns the contact the service
        /// sends back. After an auth failure it retries exactly once, and only if RefreshOTar
        /// succeeds. The retry has a single catch-all, so a second failure of any kind is only
        /// logged and yields null.
        /// </summary>
        public async Task<Contact?> CreateContactAsync(String folder, Microsoft.Graph.Models.Contact con)
        {
            // Stays true unless a catch block classes the failure as authorisation-related. False
            // is the only path that reaches the refresh and retry below.
            Boolean NoErr = true;

            try
            {
                Microsoft.Graph.Models.Contact? result = await ConstantsDll.graphClientTar.Me.ContactFolders[folder].Contacts.PostAsync(con);

                // Read back the result.
                return result;
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                // Containment point for well-formed Microsoft Graph v1.0 errors.
                var code = ex.Error?.Code ?? string.Empty;
                var message = ex.Error?.Message ?? string.Empty;
                // Every Graph error is logged with the TWELVE tag before the retry decision, so an
                // auth failure that is later retried still leaves a log entry.
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"Graph ODataError Code={code}, Message={message}");
                // Only codes that IsAuthODataError accepts lead to a retry. Any other Graph error
                // is final and returns null.
                if (IsAuthODataError(code))
                {
                    NoErr = false;
                }
                else
                {
                    return null;
                }
            }
            catch (Microsoft.Graph.ServiceException e)
            {
                _ = LogDll.WriteErrorLog($"ResponseStatusCode: {e.ResponseStatusCode}, Error Message > {e.Message}");
                // This check runs before the status code test, so a ServiceException classed as
                // network never triggers a token refresh, even if its status would match.
                if (IsNetworkRelated(e))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                // UNAUTHOR and BADREQU are both treated as token problems. A ServiceException with
                // any other status falls through with NoErr still true and ends in null below.
                if (e.ResponseStatusCode == ConstantsDll.UNAUTHOR || e.ResponseStatusCode == ConstantsDll.BADREQU)
                {
                    NoErr = false;
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                _ = LogDll.WriteErrorLog(e.Message);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                _ = LogDll.WriteErrorLog("Request was cancelled: " + e.Message);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.OperationCanceledException e)
            {
                // Catches cancellations other than TaskCanceledException, which derives from this
                // type and is handled just above. Both are treated as the network being
                // unavailable.
                _ = LogDll.WriteErrorLog("Operation was cancelled (timeout?): " + e.Message);
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (System.AggregateException ae)
            {
                // Flatten to see real causes (e.g., HttpRequestException, TaskCanceledException)
                var flat = ae.Flatten();
                _ = LogDll.WriteErrorLog("AggregateException: " + flat.Message);

                // Flatten unwraps nested AggregateExceptions, so a network cause buried two levels
                // deep still matches. Network causes are checked first, so they win over auth
                // messages in the same aggregate.
                if (flat.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException ||
                                                  e is System.Threading.Tasks.TaskCanceledException ||
                                                  e is System.Net.Sockets.SocketException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                // An aggregate with neither a network cause nor an auth-looking message leaves
                // NoErr true and ends in null.
                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    NoErr = false;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException e)
            {
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"MSAL {e.ErrorCode ?? ""}: {e.Message}");

                var code = e.ErrorCode;
                // These two MSAL codes are treated like network loss rather than auth. Every other
                // MSAL client error is taken as a token problem and goes to refresh.
                if (code == ConstantsDll.Err_InvalidClient || code == ConstantsDll.Err_IntUnavailable)
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }

                NoErr = false;
            }
            catch (System.Exception e)
            {
                // The catch-all comes last, so only exceptions that no clause above matches reach
                // it. They are logged and never retried.
                _ = LogDll.WriteErrorLog(e.Message);
                return null;
            }

            // Reached only by fall-through from a catch block. True here means the failure was
            // neither network nor auth, so no retry is attempted.
            if (NoErr)
            {
                return null;
            }

            // The refresh runs only after the first post failed with an auth classification, and
            // at most once per call.
            if (!RefreshOTar())
            {
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + "RefreshToken Failed");
                return null;
            }

            try
            {
                // The retry reuses the same folder id and contact object, and its result is
                // returned unchanged.
                return await ConstantsDll.graphClientTar.Me.ContactFolders[folder].Contacts.PostAsync(con);
            }
            catch (System.Exception ex)
            {
                // string.Format fills TWELVE's placeholders with ex. NetNotAvl is not set here,
                // even when the retry fails for a network reason.
                _ = LogDll.WriteErrorLog("[ERROR " + string.Format(ConstantsDll.TWELVE, ex) + "] Retry after RefreshToken failed");
            }
            return null;
        }

        /// <summary>
        /// Creates a contact folder named name under ConstantsDll.parentContactFolder and returns
        /// its id. It returns an empty string on failure or a null response. Errors are sorted, and
        /// a single refresh-and-retry is made, the same way as in CreateContactAsync.
        /// </summary>
        private async Task<String> CreateNewContactFolder(String name)
        {
            Boolean NoErr = true;
            Microsoft.Graph.Models.ContactFolder cf = new Microsoft.Graph.Models.ContactFolder()
            {
                ParentFolderId = ConstantsDll.parentContactFolder,
                DisplayName = name,
            };
            // Declared outside the try so the retry after a refresh can reuse the variable.
            Microsoft.Graph.Models.ContactFolder? result = null;
            try
            {
                result = await ConstantsDll.graphClientTar.Me.ContactFolders.PostAsync(cf);

                // Read back the result.

                if (result != null)
                { return result.Id; }
                else { return ""; }
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
            {
                // Containment point for well-formed Microsoft Graph v1.0 errors.
                var code = ex.Error?.Code ?? string.Empty;
                var message = ex.Error?.Message ?? string.Empty;
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"Graph ODataError Code={code}, Message={message}");
                if (IsAuthODataError(code))
                {
                    NoErr = false;
                }
                else
                {
                    return "";
                }
            }
            catch (Microsoft.Graph.ServiceException e)
            {
                _ = LogDll.WriteErrorLog($"ResponseStatusCode: {e.ResponseStatusCode}, Error Message > {e.Message}");
                if (IsNetworkRelated(e))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                if (e.ResponseStatusCode == ConstantsDll.UNAUTHOR || e.ResponseStatusCode == ConstantsDll.BADREQU)
                {
                    NoErr = false;
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                _ = LogDll.WriteErrorLog(e.Message);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                _ = LogDll.WriteErrorLog("Request was cancelled: " + e.Message);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (System.OperationCanceledException e)
            {
                _ = LogDll.WriteErrorLog("Operation was cancelled (timeout?): " + e.Message);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (System.AggregateException ae)
            {
                // Flatten to see real causes (e.g., HttpRequestException, TaskCanceledException)
                var flat = ae.Flatten();
                _ = LogDll.WriteErrorLog("AggregateException: " + flat.Message);

                if (flat.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException ||
                                                  e is System.Threading.Tasks.TaskCanceledException ||
                                                  e is System.Net.Sockets.SocketException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    NoErr = false;
                }
            }
            catch (Microsoft.Identity.Client.MsalClientException e)
            {
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"MSAL {e.ErrorCode ?? ""}: {e.Message}");

                var code = e.ErrorCode;
                if (code == ConstantsDll.Err_InvalidClient || code == ConstantsDll.Err_IntUnavailable)
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                NoErr = false;
            }
            catch (System.Exception e)
            {
                _ = LogDll.WriteErrorLog(e.Message);
                return "";
            }

            // As in CreateContactAsync, only an auth classification continues on to the refresh.
            if (NoErr)
            {
                return "";
            }

            if (!RefreshOTar())
            {
                _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + "RefreshToken Failed");
                return "";
            }

            try
            {
                result = await ConstantsDll.graphClientTar.Me.ContactFolders.PostAsync(cf);
                // A null response on the retry falls through to the empty string below.
                if (result != null)
                { return result.Id; }
            }
            catch (System.Exception ex)
            {
                _ = LogDll.WriteErrorLog("[ERROR " + string.Format(ConstantsDll.TWELVE, ex) + "] Retry after RefreshToken failed");
            }
            return "";
        }

        /// <summary>
        /// Posts event1 to the calendar folderID, using a loop of at most two attempts instead of a
        /// separate retry block. Unlike the contact methods, its logs include stack traces. A
        /// failure that is neither network nor auth does not return; the loop goes on to the second
        /// attempt without a refresh.
        /// </summary>
        private async Task<Microsoft.Graph.Models.Event?> CreateEventAsync(string folderID, Microsoft.Graph.Models.Event event1)
        {
            // Trace: attempt 0 fails with an auth error, RefreshOTar succeeds, and continue starts
            // attempt 1. If that also fails on auth, a second refresh runs, the loop ends, and
            // null is returned from the bottom.
            for (var attempt = 0; attempt < 2; attempt++)
            {
                // Reset at the top of each pass so an auth failure on attempt 0 does not carry
                // into attempt 1.
                Boolean NoErr = true;
                try
                {
                    // Create the event in Outlook.
                    var response = await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events.PostAsync(event1);
                    return response;
                }
                catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
                {
                    // Containment point for well-formed Microsoft Graph v1.0 errors.
                    var code = ex.Error?.Code ?? string.Empty;
                    var message = ex.Error?.Message ?? string.Empty;
                    _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"Graph ODataError Code={code}, Message={message}, StackTrace: {ex.StackTrace}");
                    if (IsAuthODataError(code))
                    {
                        NoErr = false;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Microsoft.Graph.ServiceException e)
                {
                    _ = LogDll.WriteErrorLog($"ResponseStatusCode: {e.ResponseStatusCode}, Error Message > {e.Message}");
                    if (IsNetworkRelated(e))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                    if (e.ResponseStatusCode == ConstantsDll.UNAUTHOR || e.ResponseStatusCode == ConstantsDll.BADREQU)
                    {
                        NoErr = false;
                    }
                }
                catch (System.Net.Http.HttpRequestException e)
                {
                    _ = LogDll.WriteErrorLog(e.Message + ", StackTrace: " + e.StackTrace);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.Threading.Tasks.TaskCanceledException e)
                {
                    _ = LogDll.WriteErrorLog("Request was cancelled: " + e.Message + ", StackTrace: " + e.StackTrace);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.OperationCanceledException e)
                {
                    _ = LogDll.WriteErrorLog("Operation was cancelled (timeout?): " + e.Message + ", StackTrace: " + e.StackTrace);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.AggregateException ae)
                {
                    // Flatten to see real causes (e.g., HttpRequestException, TaskCanceledException)
                    var flat = ae.Flatten();
                    _ = LogDll.WriteErrorLog("AggregateException: " + flat.Message + ", StackTrace: " + flat.StackTrace);

                    if (flat.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException ||
                                                      e is System.Threading.Tasks.TaskCanceledException ||
                                                      e is System.Net.Sockets.SocketException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    {
                        NoErr = false;
                    }
                }
                catch (Microsoft.Identity.Client.MsalClientException e)
                {
                    _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + $"MSAL {e.ErrorCode ?? ""}: {e.Message}");

                    var code = e.ErrorCode;
                    if (code == ConstantsDll.Err_InvalidClient || code == ConstantsDll.Err_IntUnavailable)
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    NoErr = false;
                }
                catch (System.Exception e)
                {
                    _ = LogDll.WriteErrorLog(e.Message + ", StackTrace: " + e.StackTrace);
                    return null;
                }

                // If NoErr is still true here, the pass simply ends and the loop tries again. So a
                // ServiceException that is neither network nor one of the two statuses, or an
                // unclassified aggregate, is retried once with the same token.
                if (!NoErr)
                {
                    if (!RefreshOTar())
                    {
                        _ = LogDll.WriteErrorLog($"[ERROR {ConstantsDll.TWELVE}] " + "RefreshToken Failed");
                        return null;
                    }
                    else
                    {
                        // Retry with the refreshed token.
                        continue;
                    }
                }
            }
            // Reached when both attempts end without a successful post or an early return.
            return null;
        }
    }
}

/*
 * Reads data from Microsoft Graph through the shared ConstantsDll.graphClient: one page of the
 * signed-in user's contacts, and the mail folders of the user ConstantsDll.autoUsrId whose display
 * name equals ConstantsDll.GFromProto. Both methods follow one pattern. They send the request,
 * sort any exception into a kind, and log it together with ConstantsDll.aggrError. For auth-type
 * failures they call a refresh method and send the same request once more. Network, timeout and
 * cancellation failures set the shared ConstantsDll.NetNotAvl flag before returning null. Every
 * failure ends in null, so a null result has to be checked before use.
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
        /// <summary>
        /// Returns the response of a single GetAsync call, or null after any failure. It does not
        /// follow further pages of contacts.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContacts()
        {
            bool retry;
            // Every path through the loop body ends in a return, so the while condition is never
            // tested again. The retry happens inline further down, which gives at most two
            // requests per call.
            do
            {
                retry = false;
                try
                {
                    return await ConstantsDll.graphClient.Me.Contacts
                        .GetAsync(requestConfiguration =>
                        {
                            // With $select, only these three properties are filled on each
                            // returned contact. All other contact properties stay null.
                            requestConfiguration.QueryParameters.Select =
                                new[] { "id", "displayName", "emailAddresses" };
                        });
                }
                catch (ODataError oDataError)
                {
                    // Coalescing to an empty string means IsAuthODataError always gets a non-null
                    // code, even when the error carries no Error object.
                    var oDErrosCode = oDataError.Error?.Code ?? "";
                    var oDErrosMessage = oDataError.Error?.Message ?? "";

                    LogDll.WriteErrorLog("GetContacts(): Graph apiOdateError:" + oDErrosCode + ", msg:" +
                                         oDErrosMessage + ", aggrError:" + ConstantsDll.aggrError);

                    // Only codes that IsAuthODataError accepts lead to a refresh. Any other OData
                    // error returns null and leaves NetNotAvl unchanged.
                    if (IsAuthODataError(oDErrosCode))
                        retry = true;
                    else
                        return null;
                }
                catch (ServiceException ex)
                {
                    LogDll.WriteErrorLog(
                        $"Graph ServiceException: {ex.ResponseStatusCode} - {ex.Message}");

                    // The network check runs before the status check, so a network-type failure
                    // returns null even if it also has an auth status.
                    if (IsNetworkRelated(ex))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    // Any status other than 401 or 403 leaves retry false. Control then falls
                    // through to the final return null, and NetNotAvl is not touched.
                    if (ex.ResponseStatusCode == 401 ||
                        ex.ResponseStatusCode == 403)
                    {
                        retry = true;
                    }
                }
                catch (HttpRequestException ex)
                {
                    LogDll.WriteErrorLog(ex.Message + " GetContacts(): Graph request failed, aggrError:" +
                                         ConstantsDll.aggrError);
                    // A transport failure is never retried, even when it might be caused by the
                    // token.
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.Threading.Tasks.TaskCanceledException tce)
                {
                    // This handler has to stay above the OperationCanceledException one, because
                    // TaskCanceledException derives from it. Both handlers end in the same way.
                    LogDll.WriteErrorLog("Graph request timed out: " + tce.Message + " aggErr: " +
                                         ConstantsDll.aggrError);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.OperationCanceledException oce)
                {
                    var p = LogDll.WriteErrorLog("Graph request cancelled: " + oce.Message + " aggErr: " +
                                                 ConstantsDll.aggrError);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (AggregateException aex)
                {
                    // Flatten unwraps nested AggregateExceptions, so the checks below see the leaf
                    // exceptions. Cancellation is tested first, so a mix of cancelled and
                    // auth-related inner exceptions returns null instead of retrying.
                    var flat = aex.Flatten();
                    LogDll.WriteErrorLog("Graph AggregateException: " + flat.Message + " aggErr: " +
                                         ConstantsDll.aggrError);

                    if (flat.InnerExceptions.Any(e => e is TaskCanceledException ||
                                                      e is OperationCanceledException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    // If no inner message is auth-related, retry stays false and the call ends
                    // with null.
                    if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    {
                        retry = true;
                    }
                }
                catch (Microsoft.Identity.Client.MsalClientException msalEx)
                {
                    LogDll.WriteErrorLog("GetContacts() msal error code: " + msalEx.ErrorCode + ", msg:" +
                                         msalEx.Message + " aggrError: " + ConstantsDll.aggrError);
                    // Only these two MSAL codes count as recoverable here. GetMailFldAsync also
                    // accepts invalid_grant and token_expired. Every other code is treated as
                    // unavailability.
                    if (msalEx.ErrorCode == "authentication_failed" ||
                        msalEx.ErrorCode == "interaction_required")
                    {
                        retry = true;
                    }
                    else
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                }
                catch (System.Exception ex)
                {
                    // Catches anything not matched above. It returns null without retrying and
                    // without touching NetNotAvl.
                    LogDll.WriteErrorLog(ex.Message + " GetContacts(): Unmanaged exception, aggrError:" +
                                         ConstantsDll.aggrError);
                    return null;
                }

                if (retry)
                {
                    // RefreshO() is reached only from one of the auth-type branches above. A false
                    // result ends the call.
                    if (!RefreshO())
                    {
                        LogDll.WriteErrorLog("GetContacts(): Token refresh failed. Cannot continue");
                        return null;
                    }
                    else
                    {
                        try
                        {
                            // Sends the same request as the first attempt. Any failure here is
                            // only logged: it is not sorted into a kind, NetNotAvl is not changed,
                            // and control reaches the return null below.
                            return await ConstantsDll.graphClient.Me.Contacts
                                .GetAsync(req =>
                                {
                                    req.QueryParameters.Select =
                                        new[] { "id", "displayName", "emailAddresses" };
                                });
                        }
                        catch (Exception ex)
                        {
                            // The exception is formatted with the ConstantsDll.TWELVE pattern
                            // before logging.
                            var e = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog("GetContacts(): Error:" + e + " aggrError:" +
                                                 ConstantsDll.aggrError);
                        }
                    }
                }

                // Reached when a catch branch set neither a return nor retry, or when the second
                // attempt threw.
                return null;
            } while (retry);
        }

        /// <summary>
        /// Returns the matching folders, or null when an exception occurs. A name that matches no
        /// folder does not count as an exception here, so only thrown errors produce null.
        /// </summary>
        public async Task<MailFolderCollectionResponse?> GetMailFldAsync(string folToken)
        {
            bool retry;
            do
            {
                retry = false;
                try
                {
                    return await ConstantsDll.graphClient.Users[ConstantsDll.autoUsrId].MailFolders.GetAsync(
                        requestConfiguration =>
                        {
                            // Doubling single quotes escapes them inside an OData string literal.
                            // For example, " Bob's Mail " is trimmed to "Bob's Mail", becomes
                            // "Bob''s Mail", and the filter reads displayName eq 'Bob''s Mail'.
                            requestConfiguration.QueryParameters.Filter =
                                "displayName eq '" + ConstantsDll.GFromProto.Trim().Replace("'", "''") + "'";
                            // Only id, displayName and parentFolderId are filled on each returned
                            // folder.
                            requestConfiguration.QueryParameters.Select =
                                new[] { "id", "displayName", "parentFolderId" };
                        });
                }
                catch (ODataError oDataError)
                {
                    var oDErrosCode = oDataError.Error?.Code ?? "";
                    var oDErrosMessage = oDataError.Error?.Message ?? "";

                    LogDll.WriteErrorLog("GetMailFldAsync(): Graph apiOdateError:" + oDErrosCode + ", msg:" +
                                         oDErrosMessage + ", aggrError:" + ConstantsDll.aggrError);

                    // As in GetContacts, only auth codes lead to a refresh. Other OData errors
                    // return null.
                    if (IsAuthODataError(oDErrosCode))
                        retry = true;
                    else
                        return null;
                }
                catch (ServiceException ex)
                {
                    LogDll.WriteErrorLog(
                        $"Graph ServiceException: {ex.ResponseStatusCode} - {ex.Message}");

                    if (IsNetworkRelated(ex))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    if (ex.ResponseStatusCode == 401 ||
                        ex.ResponseStatusCode == 403)
                    {
                        // A 401 or 403 here also clears NetNotAvl, because the server did answer
                        // with a status. GetContacts leaves the flag unchanged in this case.
                        ConstantsDll.NetNotAvl = false;
                        retry = true;
                    }
                }
                catch (HttpRequestException ex)
                {
                    LogDll.WriteErrorLog($"Graph request failed: {ex.Message}" + " aggrError:" +
                                         ConstantsDll.aggrError);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.Threading.Tasks.TaskCanceledException tce)
                {
                    LogDll.WriteErrorLog("Graph request timed out: " + tce.Message + " aggErr: " +
                                         ConstantsDll.aggrError);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (System.OperationCanceledException oce)
                {
                    var p = LogDll.WriteErrorLog("Graph request cancelled: " + oce.Message + " aggErr: " +
                                                 ConstantsDll.aggrError);
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (AggregateException aex)
                {
                    var flat = aex.Flatten();
                    LogDll.WriteErrorLog("Graph AggregateException: " + flat.Message + " aggErr: " +
                                         ConstantsDll.aggrError);

                    if (flat.InnerExceptions.Any(e => e is TaskCanceledException ||
                                                      e is OperationCanceledException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        // This returns a completed null task, with the same effect as returning
                        // null directly.
                        return await Task.FromResult<MailFolderCollectionResponse>(null);
                    }

                    if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    {
                        retry = true;
                    }
                }
                catch (Microsoft.Identity.Client.MsalClientException msalEx)
                {
                    LogDll.WriteErrorLog("msal error code: " + msalEx.ErrorCode + " msg: " + msalEx.Message +
                                         " aggrError: " + ConstantsDll.aggrError);
                    // This list of recoverable MSAL codes is wider than the one in GetContacts.
                    // Any other code sets NetNotAvl and returns null.
                    if (msalEx.ErrorCode == "authentication_failed" ||
                        msalEx.ErrorCode == "interaction_required" ||
                        msalEx.ErrorCode == "invalid_grant" ||
                        msalEx.ErrorCode == "token_expired")
                    {
                        retry = true;
                    }
                    else
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                }
                catch (System.Exception ex)
                {
                    LogDll.WriteErrorLog($"Unexpected error: {ex.Message}" + " aggrError:" +
                                         ConstantsDll.aggrError);
                    return null;
                }

                if (retry)
                {
                    // This method refreshes with RefreshAdminTok(), where GetContacts uses
                    // RefreshO(). A false result ends the call with null.
                    if (!RefreshAdminTok())
                    {
                        LogDll.WriteErrorLog("GetMailFldAsync(): Token refresh failed. Cannot continue");
                        return null;
                    }
                    else
                    {
                        try
                        {
                            // The filter is built again from the current ConstantsDll.GFromProto.
                            // If that value changed since the first attempt, the second query uses
                            // the new value.
                            return await ConstantsDll.graphClient.Users[ConstantsDll.autoUsrId].MailFolders.GetAsync(
                                requestConfiguration =>
                                {
                                    requestConfiguration.QueryParameters.Filter =
                                        "displayName eq '" + ConstantsDll.GFromProto.Trim().Replace("'", "''") + "'";
                                    requestConfiguration.QueryParameters.Select =
                                        new[] { "id", "displayName", "parentFolderId" };
                                });
                        }
                        catch (Exception ex)
                        {
                            var e = string.Format(ConstantsDll.TWELVE, ex);
                            // Unlike the other logs in this file, this one does not include
                            // ConstantsDll.aggrError.
                            LogDll.WriteErrorLog("GetMailFldAsync(): Error:" + e);
                        }
                    }
                }

                // Reached when no catch branch returned and retry stayed false, or when the second
                // attempt threw.
                return null;
            } while (retry);
        }
    }
}

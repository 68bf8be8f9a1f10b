/*
 * Fetches Microsoft Graph data for the export: the next page of a message's attachments, and the
 * first page of the signed-in user's calendars. Both methods share one error policy.
 * Connectivity-type failures set ConstantsDll.NetNotAvl and return null. Auth-type failures
 * refresh the token and repeat the request exactly once. Every other failure returns null. Callers
 * must treat null as failure, and check NetNotAvl to tell an outage apart from other errors.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Me.Calendars;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Follows attachmentCollection.OdataNextLink for a user's message and returns that page,
        /// or null on any failure. Callers loop, passing each returned page back in, until a page
        /// has no next link. If attachmentCollection is null, the dereference throws inside the
        /// try, lands in the general catch, and yields null.
        /// </summary>
        public async Task<AttachmentCollectionResponse> GetAttachmentListNextPage(string Uid, string id, AttachmentCollectionResponse attachmentCollection)
        {
            AttachmentCollectionResponse result;
            // Set only by the catch blocks that judge a fresh token could help; it decides whether
            // the single second attempt runs.
            bool shouldRetry = false;
            try
            {
                AttachmentCollectionResponse ret1 = await ConstantsDll.graphClient.Users[Uid].Messages[id].Attachments.WithUrl(attachmentCollection.OdataNextLink).GetAsync(null, default(CancellationToken));
                // Reached only when the request succeeds. On the retry path the parameter still
                // holds the caller's page, so the second call reuses the same next link.
                attachmentCollection = ret1;
                result = attachmentCollection;
                return result;
            }
            catch (ODataError odarEx)
            {
                // Error can be null, so empty strings stand in for the code and message. An empty
                // code is then passed to IsAuthODataError like any other.
                string Odeerrcode = odarEx.Error?.Code ?? "";
                string Odeerrmsg = odarEx.Error?.Message ?? "";
                LogDll.WriteErrorLog("OData Exception inside GetAllFor\nattachments code :" + Odeerrcode + "\nMessage:" + Odeerrmsg + "\nPlease ensure the ClientSecret and Access Permissions" + " are properly provisioned(Re-try Scenario)");
                // Only codes that IsAuthODataError accepts go on to the refresh-and-retry path.
                // Every other OData error ends here with null and leaves NetNotAvl untouched.
                if (!IsAuthODataError(Odeerrcode))
                {
                    result = null;
                    return result;
                }
                shouldRetry = true;
            }
            catch (ServiceException serExc)
            {
                LogDll.WriteErrorLog(string.Format("Service Exception while getting banch message.Code {0} Message {1}", serExc.ResponseStatusCode, serExc.Message));
                if (IsNetworkRelated(serExc))
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                // If IsNetworkRelated returns false, only status 521 or 522 earns a retry. For
                // example, 522 sets shouldRetry and leads to a token refresh and a second call. A
                // 404 leaves shouldRetry false, so the method returns null.
                if (serExc.ResponseStatusCode == 521 || serExc.ResponseStatusCode == 522)
                {
                    shouldRetry = true;
                }
            }
            catch (HttpRequestException httpex)
            {
                // Transport-level failures count as lost connectivity and never retry, because a
                // token refresh would not help.
                LogDll.WriteErrorLog(httpex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (TaskCanceledException cancelex)
            {
                // This catch sits before the OperationCanceledException one because
                // TaskCanceledException derives from it. Both mean a timeout or cancellation and
                // are handled the same way.
                LogDll.WriteErrorLog("TaskCancel" + cancelex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (OperationCanceledException _dcex)
            {
                LogDll.WriteErrorLog("Userdetail timeout" + _dcex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (AggregateException aggex)
            {
                // Flatten merges nested AggregateExceptions, so the checks below see every leaf
                // exception rather than an inner aggregate.
                aggex = aggex.Flatten();
                LogDll.WriteErrorLog("Aggregate Exception inside Userdetail" + aggex.Message + "");
                // If any listed type appears among the inner exceptions, the network verdict wins,
                // even if another inner exception looks auth-related.
                // AuthenticationRequiredException and InternalServerErrorException are treated as
                // connectivity here, not as retry cases.
                bool isNetworkError = aggex.InnerExceptions.Any((Exception e) => e is HttpRequestException || e is AuthenticationRequiredException || e is InternalServerErrorException || e is TaskCanceledException || e is OperationCanceledException);
                if (isNetworkError)
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                // With no network-type inner exception, a retry needs at least one auth-related
                // message. Otherwise shouldRetry stays false and null is returned.
                if (aggex.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (MsalClientException msex)
            {
                LogDll.WriteErrorLog(string.Concat(new string[]
                {
                    "MsalClientException when trying UserDetails. Code={0}; Message={1} , Retrying ",
                    msex.ErrorCode,
                    ":",
                    msex.Message,
                    "(Re-try Scenario)"
                }));
                string errorCode = msex.ErrorCode;
                // These two MSAL codes set NetNotAvl and give up with no retry. Any other MSAL
                // client error is retried after a refresh.
                bool isTokenError = errorCode == "token_expired_error" || errorCode == "invalid_grant";
                if (isTokenError)
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                shouldRetry = true;
            }
            catch (Exception ex)
            {
                // Unclassified exceptions return null without setting NetNotAvl, so callers see a
                // plain failure rather than an outage.
                LogDll.WriteErrorLog(ex.Message + "..Network Unavailable at the moment");
                result = null;
                return result;
            }
            if (!shouldRetry)
            {
                result = null;
                return result;
            }
            // The attachment path refreshes with RefreshAdminTok, whereas the calendar method uses
            // RefreshO. A false result skips the second request.
            if (!RefreshAdminTok())
            {
                LogDll.WriteErrorLog("Failes to refresh application token");
                result = null;
                return result;
            }
            try
            {
                // The second and final attempt. Any exception here is only logged, with no further
                // classification and no change to NetNotAvl.
                AttachmentCollectionResponse ret2 = await ConstantsDll.graphClient.Users[Uid].Messages[id].Attachments.WithUrl(attachmentCollection.OdataNextLink).GetAsync(null, default(CancellationToken));
                attachmentCollection = ret2;
                result = attachmentCollection;
                return result;
            }
            catch (Exception e2)
            {
                // The exception is formatted through the shared ConstantsDll.TWELVE template
                // before logging.
                string str2 = string.Format(ConstantsDll.TWELVE, e2);
                LogDll.WriteErrorLog("Creating Attachment file from GetAllForAttachments" + str2 + "(Re-try Scenario)");
            }
            // Reached only when the second attempt threw; the caller gets null as on every other
            // failure.
            result = null;
            return result;
        }

        /// <summary>
        /// Returns the first page of calendars for the Me endpoint, or null on failure. It applies
        /// the same classification and single-retry scheme as GetAttachmentListNextPage.
        /// </summary>
        public async Task<CalendarCollectionResponse> GetCalendarFoldersRoot()
        {
            CalendarCollectionResponse result;
            bool shouldRetry = false;
            try
            {
                // Top = 8 caps the page at eight calendars. A mailbox with more returns an
                // OdataNextLink that this method does not follow.
                CalendarCollectionResponse calendarCollection = await ConstantsDll.graphClient.Me.Calendars.GetAsync((RequestConfiguration<CalendarsRequestBuilder.CalendarsRequestBuilderGetQueryParameters> config) => config.QueryParameters.Top = new int?(8), default(CancellationToken));
                result = calendarCollection;
                return result;
            }
            catch (ODataError odarEx)
            {
                string Odeerrcode = odarEx.Error?.Code ?? "";
                string Odeerrmsg = odarEx.Error?.Message ?? "";
                LogDll.WriteErrorLog("OData Exception While Getting calender" + "\nErrorCode:" + Odeerrcode + "\nMessage:" + Odeerrmsg + "\nPlease ensure the ClientSecret and Access Permissions" + " are properly provisioned(Re-try Scenario)");
                // The same OData rule as the attachment path: only auth codes continue to the
                // retry, others return null.
                if (!IsAuthODataError(Odeerrcode))
                {
                    result = null;
                    return result;
                }
                shouldRetry = true;
            }
            catch (ServiceException serExc)
            {
                LogDll.WriteErrorLog(string.Format("Service Exception When Getting Calender.Code={0} Message {1}", serExc.ResponseStatusCode, serExc.Message));
                if (IsNetworkRelated(serExc))
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                // With IsNetworkRelated false, statuses other than 521 or 522 fall through with
                // shouldRetry still false, so the method returns null below.
                if (serExc.ResponseStatusCode == 521 || serExc.ResponseStatusCode == 522)
                {
                    shouldRetry = true;
                }
            }
            catch (HttpRequestException httpex)
            {
                LogDll.WriteErrorLog(httpex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (TaskCanceledException cancelex)
            {
                LogDll.WriteErrorLog("TaskCancel" + cancelex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (OperationCanceledException _dcex)
            {
                LogDll.WriteErrorLog("Userdetail timeout" + _dcex.Message + "Network Unavailable at the moment");
                ConstantsDll.NetNotAvl = true;
                result = null;
                return result;
            }
            catch (AggregateException aggex)
            {
                aggex = aggex.Flatten();
                LogDll.WriteErrorLog("Aggregate Exception inside Userdetail" + aggex.Message + "");
                bool isNetworkError = aggex.InnerExceptions.Any((Exception e) => e is HttpRequestException || e is AuthenticationRequiredException || e is InternalServerErrorException || e is TaskCanceledException || e is OperationCanceledException);
                if (isNetworkError)
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                if (aggex.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
                {
                    shouldRetry = true;
                }
            }
            catch (MsalClientException msex)
            {
                LogDll.WriteErrorLog(string.Concat(new string[]
                {
                    "MsalClientException when trying UserDetails. Code={0}; Message={1} , Retrying ",
                    msex.ErrorCode,
                    ":",
                    msex.Message,
                    "(Re-try Scenario)"
                }));
                string errorCode = msex.ErrorCode;
                bool isTokenError = errorCode == "token_expired_error" || errorCode == "invalid_grant";
                if (isTokenError)
                {
                    ConstantsDll.NetNotAvl = true;
                    result = null;
                    return result;
                }
                shouldRetry = true;
            }
            catch (Exception ex)
            {
                // The log text speaks of a retry, but this branch returns null at once without
                // setting NetNotAvl.
                LogDll.WriteErrorLog(ex.Message + "UnKnown Exception When Getting calender—-(Re-try Scenario)");
                result = null;
                return result;
            }
            if (!shouldRetry)
            {
                result = null;
                return result;
            }
            // The calendar retry refreshes through RefreshO rather than RefreshAdminTok; if it
            // reports failure, no second request is made.
            if (!RefreshO())
            {
                LogDll.WriteErrorLog("Failes to refresh application token");
                result = null;
                return result;
            }
            try
            {
                // The repeat uses the same Top = 8 query as the first attempt, so a success
                // returns the same page shape.
                CalendarCollectionResponse calendarCollection = await ConstantsDll.graphClient.Me.Calendars.GetAsync((RequestConfiguration<CalendarsRequestBuilder.CalendarsRequestBuilderGetQueryParameters> config) => config.QueryParameters.Top = new int?(8), default(CancellationToken));
                result = calendarCollection;
                return result;
            }
            catch (Exception ex2)
            {
                string str2 = string.Format(ConstantsDll.TWELVE, ex2);
                LogDll.WriteErrorLog("top_8_to_get_calender" + str2 + "(Re-try Scenario)");
            }
            // Only a failed second attempt reaches this point; its exception was logged above, and
            // the caller receives null.
            result = null;
            return result;
        }
    }
}

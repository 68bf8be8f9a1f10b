/*
 * Wraps Microsoft Graph read requests for mail folders, messages, raw message content, contacts,
 * contact folders, calendars and events. Each is issued either for the signed-in user (Me) or for
 * a given user ID (Users[...], the Admin variants), all through the shared static
 * ConstantsDll.graphClient. Paging works in pairs: a first-page method returns a collection
 * response, and the matching NextPage method takes that response and requests its OdataNextLink
 * through WithUrl. Each read catches only ServiceException and returns FormatOdataError's result
 * in place of the page, so other exceptions reach the caller. The classifier helpers sort error
 * codes, messages and exceptions into authentication or network failures by type, status code and
 * substring.
 */
using MacMBoxExport;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Fetches the first page of the signed-in user's top-level mail folders. On a
        /// ServiceException the method returns whatever FormatOdataError produces for this response
        /// type instead of a page.
        /// </summary>
        public async Task<MailFolderCollectionResponse> GetMailFoldersRoot()
        {
            MailFolderCollectionResponse result1 = null;
            try
            {
                // Every method in this file goes through the same static ConstantsDll.graphClient,
                // so replacing or reconfiguring that client changes all of them at once.
                return await ConstantsDll.graphClient.Me.MailFolders.GetAsync();
               
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Despite its name, folderID is the previous page of root folders, and only its
        /// OdataNextLink is used. Callers should call this only while the page they hold, from
        /// GetMailFoldersRoot or an earlier call, still carries a next link.
        /// </summary>
        public async Task<MailFolderCollectionResponse> GetMailFolsersRootNextPage(MailFolderCollectionResponse folderID)
        {
            MailFolderCollectionResponse result1 = null;
            try
            {                
                return await ConstantsDll.graphClient.Me.MailFolders.WithUrl(folderID.OdataNextLink).GetAsync();
                
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Lists the direct children of the folder whose ID is folToken. Walking a whole folder
        /// tree means calling this again with each returned folder's Id, plus
        /// GetMailFoldersChildNextPage for each extra page.
        /// </summary>
        public async Task<MailFolderCollectionResponse> GetMailFoldersChild(string folToken)
        {
            MailFolderCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.GetAsync();                
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        public async Task<MailFolderCollectionResponse> GetMailFoldersChildNextPage(MailFolderCollectionResponse folderID, string folToken)
        {
            MailFolderCollectionResponse result1 = null;
            try
            {
                // WithUrl replaces the path built from folToken with the next link itself, so
                // folToken does not change which page comes back; the link already names the
                // folder.
                return await ConstantsDll.graphClient.Me.MailFolders[folToken].ChildFolders.WithUrl(folderID.OdataNextLink).GetAsync();
             
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Downloads the raw content of one of the signed-in user's messages as a stream. Building
        /// the request with ToGetRequestInformation and sending it with SendPrimitiveAsync, rather
        /// than calling GetAsync, is what lets the disableRedirect option be attached to this
        /// single request.
        /// </summary>
        public async Task<Stream> GetMessageContent(string messID)
        {
            Stream result1 = null;
            try
            {
                var requestInfo = ConstantsDll.graphClient.Me.Messages[messID].Content.ToGetRequestInformation(  I=>
                {
                    I.Options.Add(disableRedirect);
                });
                // The stream is returned without being disposed, so reading and disposing it is
                // the caller's job. On a ServiceException, the Stream overload of FormatOdataError
                // supplies the return value.
                return await ConstantsDll.graphClient.RequestAdapter.SendPrimitiveAsync<Stream>(requestInfo);          
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError<Stream>(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Returns true only when code exactly matches one of five error codes; the comparison is
        /// case-sensitive. For example, "ErrorAccessDenied" gives true, while "erroraccessdenied",
        /// null or any other string gives false. ErrorExceededConnectionCount is in the list, so a
        /// connection-limit error is grouped with the authentication failures.
        /// </summary>
        public bool IsAuthODataError(string code)
        {
            bool result;
            if (!(code == "InvalidAuthenticationToken") && !(code == "ErrorAccessDenied") && !(code == "ErrorImpersonateUserDenied") && !(code == "authentication_expired") && !(code == "ErrorExceededConnectionCount"))
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Counts an exception as network-related in three cases: its direct inner exception is an
        /// HttpRequestException or SocketException, a SocketException sits two levels down, or it
        /// is a ServiceException with status 503. The exception's own type is never checked, so a
        /// bare HttpRequestException with no inner exception gives false. ex must not be null,
        /// because its InnerException is read directly.
        /// </summary>
        public bool IsNetworkRelated(System.Exception ex)
        {
            return ex.InnerException is HttpRequestException || ex.InnerException is SocketException || ex.InnerException?.InnerException is System.Net.Sockets.SocketException || (ex as ServiceException)?.ResponseStatusCode == 503;
        }

        /// <summary>
        /// Performs an ordinal, case-sensitive substring test: a message containing "Unauthorized"
        /// matches, but one containing only "unauthorized" does not. Null or empty messages return
        /// false before any search runs.
        /// </summary>
        public bool IsAuthRelatedMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return false;
            }
            return msg.Contains("Forbidden") || msg.Contains("Unauthorized") || msg.Contains("Impersonation") || msg.Contains("authentication_expired");
        }

        /// <summary>
        /// Unwraps at most one level: for an AggregateException, only its first inner exception is
        /// examined. A null ex leaves ex2 null, which falls through to an empty message and returns
        /// false.
        /// </summary>
        public bool IsAuthException(System.Exception ex)
        {
            System.Exception ex2 = (ex is AggregateException) ? ex.InnerException : ex;
            ServiceException se = ex2 as ServiceException;
            if (se != null)
            {
                // A ServiceException is judged only by status code, so a 500 whose message
                // contains "Forbidden" still returns false here.
                return se.ResponseStatusCode == 401 || se.ResponseStatusCode == 403;
            }
            Microsoft.Identity.Client.MsalServiceException ex3 = ex2 as Microsoft.Identity.Client.MsalServiceException;
            if (ex3 != null)
            {
                string errorCode = ex3.ErrorCode;
                // MSAL failures count only for these three error codes; any other
                // MsalServiceException returns false without its message being searched.
                return errorCode == "interaction_required" || errorCode == "invalid_grant" || errorCode == "consent_required";
            }
            // Reached only for exceptions that are neither ServiceException nor
            // MsalServiceException. This list adds "AADSTS" and "invalid_grant" to the terms
            // IsAuthRelatedMessage looks for.
            string msg = ((ex2 != null) ? ex2.Message : null) ?? string.Empty;
            return msg.Contains("Forbidden") || msg.Contains("Unauthorized") || msg.Contains("Impersonation") || msg.Contains("authentication_expired") || msg.Contains("AADSTS") || msg.Contains("invalid_grant");
        }

        /// <summary>
        /// Applies the same single-level AggregateException unwrap as IsAuthException. A
        /// ServiceException is handed to IsNetworkServiceException, which ignores the status code,
        /// so unlike IsNetworkRelated, a 503 alone does not count here. Other exceptions match on
        /// their own type, including TaskCanceledException, which HttpClient raises on a timeout.
        /// Null input returns false.
        /// </summary>
        public bool IsNetworkException(System.Exception ex)
        {
            System.Exception ex2 = (ex is AggregateException) ? ex.InnerException : ex;
            ServiceException ex3 = ex2 as ServiceException;
            if (ex3 != null)
            {
                return IsNetworkServiceException(ex3);
            }
            return ex2 is HttpRequestException || ex2 is SocketException || ex2 is TaskCanceledException || ex2?.InnerException is SocketException;
        }

        /// <summary>
        /// Checks only the inner exception chain, one and two levels deep; se must not be null.
        /// </summary>
        public bool IsNetworkServiceException(ServiceException se)
        {
            return se.InnerException is HttpRequestException || se.InnerException is SocketException || se.InnerException?.InnerException is SocketException;
        }

        /// <summary>
        /// Does the same raw-content download as GetMessageContent, with the same disableRedirect
        /// option, but for the mailbox of the user identified by uID. The returned stream is
        /// likewise the caller's to dispose.
        /// </summary>
        public async Task<Stream> GetMessageContentAdmin(string messID, string uID)
        {
            Stream result1 = null;
            try
            {

                var requestInfo2 = ConstantsDll.graphClient.Users[uID].Messages[messID].Content.ToGetRequestInformation(r =>
                {
                    r.Options.Add(disableRedirect);
                });
                return await ConstantsDll.graphClient.RequestAdapter.SendPrimitiveAsync<Stream>(requestInfo2);
                
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError<Stream>(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Returns the first page of messages in one of the signed-in user's folders. Later pages
        /// come from GetMailFromFoldersNextPage, given this response.
        /// </summary>
        public async Task<MessageCollectionResponse> GetMailFromFolders(string folderID)
        {
            MessageCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.GetAsync();
             
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Works the same way for the mailbox of userID; continue its pages with
        /// GetMailFromFoldersNextPageAdmin.
        /// </summary>
        public async Task<MessageCollectionResponse> GetMailFromFoldersAdmin(string folderID, string userID)
        {
            MessageCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[userID].MailFolders[folderID].Messages.GetAsync();
               
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Only messageCollectionResponse.OdataNextLink decides the request; the path built from
        /// folderID is replaced by WithUrl.
        /// </summary>
        public async Task<MessageCollectionResponse> GetMailFromFoldersNextPage(MessageCollectionResponse messageCollectionResponse, string folderID)
        {
            MessageCollectionResponse result1 = null;
            try
            {                
                return await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink).GetAsync();
                
            }
            catch (ServiceException ex2)
            {
                result1 =await  FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// The next link already carries the user and the folder, so uID and folderID do not change
        /// the target. Pass the page returned by GetMailFromFoldersAdmin or by a previous call.
        /// </summary>
        public async Task<MessageCollectionResponse> GetMailFromFoldersNextPageAdmin(MessageCollectionResponse messageCollectionResponse, string folderID, string uID)
        {
            MessageCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink).GetAsync();
            }
            catch (ServiceException ex2)
            {
                result1 =await FormatOdataError(ex2);
            }
            return result1;
        }


        /// <summary>
        /// Adds $count=true to the query, so the first page can also report the total number of
        /// contacts in OdataCount; GetContactsFromRoot does not ask for this.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromRootRead()
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.Contacts.GetAsync(config => config.QueryParameters.Count = true);
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        public async Task<ContactCollectionResponse> GetContactsFromRoot()
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.Contacts.GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Sends the same Users[uID].Contacts request as GetContactsFromRootAdmin, without a $count
        /// parameter, so no total is requested.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromRootAdminRead(string uID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].Contacts.GetAsync();
 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        public async Task<ContactCollectionResponse> GetContactsFromRootAdmin(string uID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].Contacts.GetAsync();
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// The result1 parameter here is the previous page, and its OdataNextLink alone picks the
        /// next page; result2 is only the fallback.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromRootNextPageAdmin(ContactCollectionResponse result1, string uID)
        {
            ContactCollectionResponse result2 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result2 = await FormatOdataError(ex2);
            }
            return result2;
        }

        /// <summary>
        /// Returns the first page of the signed-in user's contact folders; further pages come from
        /// GetContactsFoldersRootNextPage.
        /// </summary>
        public async Task<ContactFolderCollectionResponse> GetContactsFoldersRoot()
        {
            ContactFolderCollectionResponse result2 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.ContactFolders.GetAsync();
               
            }
            catch (ServiceException ex2)
            {
                result2 = await FormatOdataError(ex2);
            }
            return result2;
        }

        public async Task<ContactFolderCollectionResponse> GetContactsFoldersRootAdmin(string uID)
        {
            ContactFolderCollectionResponse result2 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].ContactFolders.GetAsync();
            }
            catch (ServiceException ex2)
            {
                result2 = await FormatOdataError(ex2);
            }
            return result2;
        }

        /// <summary>
        /// The request goes to result2.OdataNextLink, so result2 must be a contact-folder page that
        /// still has a next link.
        /// </summary>
        public async Task<ContactFolderCollectionResponse> GetContactsFoldersRootNextPage(ContactFolderCollectionResponse result2)
        {
            ContactFolderCollectionResponse result3 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result3 = await FormatOdataError(ex2);
            }
            return result3;
        }

        public async Task<ContactFolderCollectionResponse> GetContactsFoldersRootNextPageAdmin(ContactFolderCollectionResponse result2, string uID)
        {
            ContactFolderCollectionResponse result3 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
            }
            catch (ServiceException ex2)
            {
                result3 = await FormatOdataError(ex2);
            }
            return result3;
        }

        /// <summary>
        /// Works like GetContactsFromRootRead but is limited to one contact folder, again with
        /// $count=true so OdataCount can report that folder's total.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromFoldersRead(string folderID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.GetAsync(config => config.QueryParameters.Count = true);
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        public async Task<ContactCollectionResponse> GetContactsFromFolders(string folderID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Issues the same request as GetContactsFromFoldersAdmin, without $count.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromFoldersAdminRead(string folderID, string uID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync();
                
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        public async Task<ContactCollectionResponse> GetContactsFromFoldersAdmin(string folderID, string uID)
        {
            ContactCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.GetAsync();
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Follows the previous page's next link; folderID does not change the target, because
        /// WithUrl replaces the built path.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromFoldersNextPage(ContactCollectionResponse result1, string folderID)
        {
            ContactCollectionResponse result2 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
                
            }
            catch (ServiceException ex2)
            {
                result2 = await FormatOdataError(ex2);
            }
            return result2;
        }

        /// <summary>
        /// Follows the previous admin page's next link; uID and folderID do not change the target.
        /// </summary>
        public async Task<ContactCollectionResponse> GetContactsFromFoldersNextPageAdmin(ContactCollectionResponse result1, string folderID, string uID)
        {
            ContactCollectionResponse result2 = null;
            try
            {
                return await ConstantsDll.graphClient.Users[uID].ContactFolders[folderID].Contacts.WithUrl(result1.OdataNextLink).GetAsync();
            }
            catch (ServiceException ex2)
            {
                result2 = await FormatOdataError(ex2);
            }
            return result2;
        }

        /// <summary>
        /// Returns the first page of calendars for the user identified by uID; continue with
        /// GetCalendarFoldersRootNextPageAdmin.
        /// </summary>
        public async Task<CalendarCollectionResponse> GetCalendarFoldersRootAdmin(string uID)
        {
            CalendarCollectionResponse result = null;
            try
            {

                return await ConstantsDll.graphClient.Users[uID].Calendars.GetAsync();
        
            }
            catch (ServiceException ex2)
            {
                result = await FormatOdataError(ex2);
            }
            return result;
        }

        /// <summary>
        /// Although the builder starts from Me, the next link taken from calendarCollectionResponse
        /// decides which calendar list is read.
        /// </summary>
        public async Task<CalendarCollectionResponse> GetCalendarFoldersRootNextPage(CalendarCollectionResponse calendarCollectionResponse)
        {
            CalendarCollectionResponse result = null;
            try
            {
                return await ConstantsDll.graphClient.Me.Calendars.WithUrl(calendarCollectionResponse.OdataNextLink).GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result = await FormatOdataError(ex2);
            }
            return result;
        }

        /// <summary>
        /// Continues a calendar listing from its OdataNextLink; uID only selects the builder that
        /// WithUrl then replaces.
        /// </summary>
        public async Task<CalendarCollectionResponse> GetCalendarFoldersRootNextPageAdmin(CalendarCollectionResponse calendarCollectionResponse, string uID)
        {
            CalendarCollectionResponse result = null;
            try
            {

                return await ConstantsDll.graphClient.Users[uID].Calendars.WithUrl(calendarCollectionResponse.OdataNextLink).GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result = await FormatOdataError(ex2);
            }
            return result;
        }

        /// <summary>
        /// Returns the first page of events in one of the signed-in user's calendars, with
        /// $count=true so OdataCount can carry the calendar's total event count.
        /// </summary>
        public async Task<EventCollectionResponse> GetCalendarsFromFoldersRead(string folderID)
        {
            EventCollectionResponse result1 = null;
            try
            {

                return await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync(config => config.QueryParameters.Count = true);
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }

        /// <summary>
        /// Sends the same events request as GetCalendarsFromFoldersRead, without $count, so only
        /// the first page of events comes back.
        /// </summary>
        public async Task<EventCollectionResponse> GetCalendarsFromFolders(string folderID)
        {
            EventCollectionResponse result1 = null;
            try
            {
                return await ConstantsDll.graphClient.Me.Calendars[folderID].Events.GetAsync();
                 
            }
            catch (ServiceException ex2)
            {
                result1 = await FormatOdataError(ex2);
            }
            return result1;
        }
    }
}

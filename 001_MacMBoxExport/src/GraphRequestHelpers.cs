/*
 * Holds helpers shared by the Graph export readers: an exception type and a per-user cancellation
 * lookup. It also holds request settings that ask Graph for counted 999-item pages of contacts and
 * calendar events, predicates that decide whether a failure is worth retrying, and the CSS of HTML
 * exports. The settings methods change the RequestConfiguration they are given and are meant to be
 * passed as the configuration delegate of a Graph GET.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions;

namespace MacMBoxExport
{
    // A server-side failure that the Graph readers count as a network failure.
    public class InternalServerErrorException : Exception
    {
        public InternalServerErrorException(string message) : base(message)
        {
        }
    }

    // Users whose admin export was cancelled (GetMailFolderId stops walking their folders).
    public static class ExportCancellationManager
    {
        /// <summary>
        /// Keys ignore case, so "User@x" and "user@x" name the same user; only the presence of a
        /// key is read, never its bool value.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> cancelledUsers = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static bool IsCancellationRequested(string userId)
        {
            // A null id returns false here rather than reaching ContainsKey, which throws on a
            // null key.
            return userId != null && cancelledUsers.ContainsKey(userId);
        }
    }

    // Request settings and exception tests shared by the admin contact readers.
    public sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        public void ConfigureUserContactsCountFilter(RequestConfiguration<Microsoft.Graph.Users.Item.Contacts.ContactsRequestBuilder.ContactsRequestBuilderGetQueryParameters> config)
        {
            // Count asks Graph to return the total item count with the page, and Top 999 sets the
            // page size.
            config.QueryParameters.Count = true;
            config.QueryParameters.Top = 999;
            // Headers.Add adds to whatever is already in the configuration, so each configuration
            // should pass through this method once.
            config.Headers.Add("ConsistencyLevel", "eventual");
        }

        public void ConfigureUserContactsCountFilter2(RequestConfiguration<Microsoft.Graph.Users.Item.Contacts.ContactsRequestBuilder.ContactsRequestBuilderGetQueryParameters> config)
        {
            // The second name applies exactly the same settings as the first.
            ConfigureUserContactsCountFilter(config);
        }

        public bool ShouldRetryNetworkError3(Exception e)
        {
            // Unlike IsTransientEventsError, this also retries InternalServerErrorException, so
            // server-side failures of the contact readers are retried as network failures.
            return e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException || e is InternalServerErrorException;
        }
    }

    public partial class MailboxExporter
    {
        private static void ConfigureUserCalendarEventsCountFilterOrderby(RequestConfiguration<Microsoft.Graph.Users.Item.Calendars.Item.Events.EventsRequestBuilder.EventsRequestBuilderGetQueryParameters> config)
        {
            config.QueryParameters.Count = true;
            config.QueryParameters.Top = 999;
            // Events are ordered by start time, so the pages come back in chronological order.
            config.QueryParameters.Orderby = new[] { "start/dateTime" };
            config.Headers.Add("ConsistencyLevel", "eventual");
        }

        private static void ConfigureUserCalendarEventsCountFilterOrderby2(RequestConfiguration<Microsoft.Graph.Users.Item.Calendars.Item.Events.EventsRequestBuilder.EventsRequestBuilderGetQueryParameters> config)
        {
            ConfigureUserCalendarEventsCountFilterOrderby(config);
        }

        private static bool IsTransientEventsError(Exception e)
        {
            // Only transport errors and cancellations (HttpClient timeouts arrive as
            // TaskCanceledException) count as transient for events; Graph service errors do not.
            return e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException;
        }

        // Style sheet of the HTML page that an HTML export writes around each message.
        private static string HtmlExportCss()
        {
            // The rules target the body, the table of class "header" that holds the message
            // headers, and links.
            return "body{font-family:Helvetica,Arial,sans-serif;font-size:13px;margin:12px;}"
                + "table.header{border-collapse:collapse;margin-bottom:12px;}"
                + "table.header td{padding:2px 8px;vertical-align:top;}"
                + "a{color:#0645ad;}";
        }
    }
}

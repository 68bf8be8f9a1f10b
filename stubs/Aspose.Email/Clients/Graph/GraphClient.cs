// Stand-in for Aspose.Email (Aspose.Email.Clients.Graph: GraphClient / IGraphClient): own code over Microsoft.Graph's GraphServiceClient; not Aspose's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Microsoft.Kiota.Abstractions.Authentication;
using GraphModels = Microsoft.Graph.Models;

namespace Aspose.Email.Clients.Graph
{
    public enum ResourceType
    {
        Users,
        Groups
    }

    public class CalendarInfo
    {
        public string Name { get; set; }
        public string ItemId { get; internal set; }
    }

    public class CalendarInfoCollection : List<CalendarInfo>
    {
    }

    public interface IGraphClient
    {
        // Whose mailbox the calls work on: a user (ResourceId empty: the signed-in user) or a group.
        ResourceType Resource { get; set; }
        string ResourceId { get; set; }
        void ListFolders();
        CalendarInfoCollection ListCalendars();
        CalendarInfo CreateCalendar(CalendarInfo calendar);
        void CreateCalendarItem(string calendarId, MapiCalendar calendarItem);
    }

    // Makes the Microsoft Graph calls with the access tokens of the caller's token provider.
    public sealed class GraphClient : IGraphClient
    {
        private sealed class TokenSource : IAccessTokenProvider
        {
            internal ITokenProvider Provider;

            public AllowedHostsValidator AllowedHostsValidator { get; } = new AllowedHostsValidator(new[] { "graph.microsoft.com" });

            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
            {
                return Task.FromResult(Provider.GetAccessToken().Token);
            }
        }

        private const string BaseUrl = "https://graph.microsoft.com/v1.0";
        private readonly Microsoft.Graph.GraphServiceClient service;

        private GraphClient(ITokenProvider tokenProvider)
        {
            service = new Microsoft.Graph.GraphServiceClient(new BaseBearerTokenAuthenticationProvider(new TokenSource { Provider = tokenProvider }), BaseUrl);
        }

        public static IGraphClient GetClient(ITokenProvider tokenProvider, string tenantId)
        {
            return new GraphClient(tokenProvider);
        }

        public ResourceType Resource { get; set; }
        public string ResourceId { get; set; }

        private string Owner
        {
            get
            {
                if (Resource == ResourceType.Groups)
                    return BaseUrl + "/groups/" + Uri.EscapeDataString(ResourceId ?? string.Empty);
                return string.IsNullOrEmpty(ResourceId) ? BaseUrl + "/me" : BaseUrl + "/users/" + Uri.EscapeDataString(ResourceId);
            }
        }

        // Lists the mail folders (the code only checks that the call goes through).
        public void ListFolders()
        {
            // Unlike Aspose.Email's ListFolders, which returns the folders as a
            // GraphFolderInfoCollection, this one returns nothing and discards the response.
            service.Me.MailFolders.WithUrl(Owner + "/mailFolders").GetAsync().GetAwaiter().GetResult();
        }

        public CalendarInfoCollection ListCalendars()
        {
            var list = new CalendarInfoCollection();
            var page = service.Me.Calendars.WithUrl(Owner + "/calendars").GetAsync().GetAwaiter().GetResult();
            while (page != null)
            {
                foreach (var calendar in page.Value ?? new List<GraphModels.Calendar>())
                    list.Add(new CalendarInfo { Name = calendar.Name, ItemId = calendar.Id });
                page = string.IsNullOrEmpty(page.OdataNextLink) ? null
                    : service.Me.Calendars.WithUrl(page.OdataNextLink).GetAsync().GetAwaiter().GetResult();
            }
            return list;
        }

        public CalendarInfo CreateCalendar(CalendarInfo calendar)
        {
            var created = service.Me.Calendars.WithUrl(Owner + "/calendars")
                .PostAsync(new GraphModels.Calendar { Name = calendar.Name }).GetAwaiter().GetResult();
            return new CalendarInfo { Name = created.Name, ItemId = created.Id };
        }

        public void CreateCalendarItem(string calendarId, MapiCalendar calendarItem)
        {
            bool html = !string.IsNullOrEmpty(calendarItem.BodyHtml);
            var item = new GraphModels.Event
            {
                Subject = calendarItem.Subject,
                Body = new GraphModels.ItemBody
                {
                    ContentType = html ? GraphModels.BodyType.Html : GraphModels.BodyType.Text,
                    Content = html ? calendarItem.BodyHtml : calendarItem.Body
                },
                Start = When(calendarItem.StartDate),
                End = When(calendarItem.EndDate),
                IsAllDay = calendarItem.IsAllDay,
                Location = new GraphModels.Location { DisplayName = calendarItem.Location },
                Attendees = calendarItem.Attendees.AppointmentRecipients
                    .Where(r => !string.IsNullOrEmpty(r.EmailAddress))
                    .Select(r => new GraphModels.Attendee
                    {
                        EmailAddress = new GraphModels.EmailAddress { Address = r.EmailAddress, Name = r.DisplayName },
                        Type = GraphModels.AttendeeType.Required
                    }).ToList()
            };
            service.Me.Events.WithUrl(Owner + "/calendars/" + Uri.EscapeDataString(calendarId) + "/events")
                .PostAsync(item).GetAwaiter().GetResult();
        }

        private static GraphModels.DateTimeTimeZone When(DateTime time)
        {
            return new GraphModels.DateTimeTimeZone
            {
                DateTime = time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                TimeZone = "UTC"
            };
        }
    }
}

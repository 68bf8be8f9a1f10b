// Stand-in for Aspose.Email.Calendar (Appointment): own code that hands the iCalendar (RFC 5545) text on to Ical.Net; not Aspose's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;

namespace Aspose.Email.Calendar
{
    public class Appointment
    {
        public Appointment(string location, DateTime startDate, DateTime endDate, MailAddress organizer, MailAddressCollection attendees)
        {
            Location = location;
            StartDate = startDate;
            EndDate = endDate;
            Organizer = organizer;
            Attendees = attendees ?? new MailAddressCollection();
        }

        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public MailAddress Organizer { get; set; }
        public MailAddressCollection Attendees { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; } = string.Empty;
        internal string UniqueId = Guid.NewGuid().ToString();
        // The iCalendar RRULE value; null when the appointment does not recur.
        public string Recurrence { get; set; }

        public static Appointment Load(string filePath)
        {
            return FromEvent(Ics.Read(File.ReadAllText(filePath)));
        }

        // A meeting request: the appointment as a text/calendar view with METHOD:REQUEST.
        public AlternateView RequestApointment()
        {
            return new AlternateView(Ics.Write(ToEvent(), "REQUEST"), "text/calendar");
        }

        internal IcsEvent ToEvent()
        {
            // Recurrence passes in and out as plain RRULE text here; in Aspose.Email,
            // Appointment.Recurrence is a RecurrencePattern object, which this stub does not
            // model.
            return new IcsEvent
            {
                Uid = UniqueId, Summary = Summary, Description = Description, Location = Location, Start = StartDate, End = EndDate,
                Organizer = Organizer, Attendees = Attendees.ToList(), RRule = Recurrence
            };
        }

        internal static Appointment FromEvent(IcsEvent e)
        {
            var attendees = new MailAddressCollection();
            attendees.AddRange(e.Attendees);
            return new Appointment(e.Location, e.Start, e.End, e.Organizer, attendees)
            {
                Summary = e.Summary, Description = e.Description ?? string.Empty, UniqueId = e.Uid ?? Guid.NewGuid().ToString(), Recurrence = e.RRule
            };
        }
    }

    // One VEVENT, the part of iCalendar that appointments and calendar items carry.
    internal class IcsEvent
    {
        public string Uid;
        public string Summary;
        public string Location;
        public string Description;
        public DateTime Start;
        public DateTime End;
        public bool AllDay;
        public string RRule;
        public string[] Categories;
        public MailAddress Organizer;
        public List<MailAddress> Attendees = new List<MailAddress>();
    }

    // The iCalendar text is written and read by Ical.Net; Escape and Line serve the vCard text of MapiContact.
    internal static class Ics
    {
        public static string Escape(string s) => (s ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");

        // Writes "NAME:value" folded at 75 characters; nothing when the value is empty.
        public static void Line(StringBuilder sb, string name, string value, bool escape = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            var line = name + ":" + (escape ? Escape(value) : value);
            for (int i = 0; i < line.Length; i += 74)
            {
                sb.Append(i == 0 ? string.Empty : " ").Append(line, i, Math.Min(74, line.Length - i)).Append("\r\n");
            }
        }

        static string Text(string s) => string.IsNullOrEmpty(s) ? null : s;

        static CalDateTime Date(DateTime d, bool allDay) => allDay ? new CalDateTime(DateOnly.FromDateTime(d)) : new CalDateTime(d.ToUniversalTime(), true);

        public static string Write(IcsEvent e, string method)
        {
            var ev = new CalendarEvent
            {
                Uid = e.Uid ?? Guid.NewGuid().ToString(), DtStart = Date(e.Start, e.AllDay), DtEnd = Date(e.End, e.AllDay),
                Summary = Text(e.Summary), Location = Text(e.Location), Description = Text(e.Description)
            };
            if (e.Categories != null && e.Categories.Length > 0)
            {
                ev.Categories = e.Categories;
            }
            if (e.Organizer != null && !string.IsNullOrEmpty(e.Organizer.Address))
            {
                ev.Organizer = new Organizer("mailto:" + e.Organizer.Address) { CommonName = e.Organizer.DisplayName };
            }
            foreach (var a in e.Attendees.Where(a => a != null && !string.IsNullOrEmpty(a.Address)))
            {
                ev.Attendees.Add(new Attendee("mailto:" + a.Address) { CommonName = a.DisplayName, Role = "REQ-PARTICIPANT", Rsvp = true });
            }
            // A .msg item's recurrence pattern is a description ("every Monday ..."), not a rule: it is left out.
            try
            {
                if (!string.IsNullOrEmpty(e.RRule))
                {
                    ev.RecurrenceRule = new RecurrenceRule(e.RRule);
                }
            }
            catch (ArgumentException)
            {
            }
            var calendar = new Ical.Net.Calendar { ProductId = "-//MacMBoxExport//Aspose.Email stand-in//EN", Method = method };
            calendar.Events.Add(ev);
            return new CalendarSerializer().SerializeToString(calendar);
        }

        public static IcsEvent Read(string text)
        {
            var ev = Ical.Net.Calendar.Load(text).Events.First();
            return new IcsEvent
            {
                Uid = ev.Uid, Summary = ev.Summary, Location = ev.Location, Description = ev.Description, Start = Time(ev.DtStart), End = Time(ev.DtEnd),
                AllDay = ev.DtStart?.HasTime == false, RRule = ev.RecurrenceRule?.ToString(), Categories = ev.Categories.Count > 0 ? ev.Categories.ToArray() : null,
                Organizer = ev.Organizer == null ? null : Person(ev.Organizer.Value, ev.Organizer.CommonName),
                Attendees = ev.Attendees.Select(a => Person(a.Value, a.CommonName)).ToList()
            };
        }

        // UTC times are turned into local time, floating and TZID times are taken as written; a bare date is an all-day date.
        static DateTime Time(CalDateTime d) => d == null ? default : d.IsUtc ? d.AsUtc.ToLocalTime() : d.Value;

        static MailAddress Person(Uri value, string cn) => new MailAddress(Regex.Replace(value.OriginalString, "(?i)^mailto:", string.Empty), cn);
    }
}

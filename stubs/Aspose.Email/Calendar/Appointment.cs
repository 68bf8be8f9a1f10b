// Stand-in for Aspose.Email.Calendar (Appointment): own code that writes and reads iCalendar (RFC 5545) text; not Aspose's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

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

    internal static class Ics
    {
        public static string Escape(string s) => (s ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");

        static string Unescape(string s) => Regex.Replace(s, @"\\([\\;,nN])", m => m.Groups[1].Value == "n" || m.Groups[1].Value == "N" ? "\n" : m.Groups[1].Value);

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

        static string Date(DateTime d, bool allDay) => allDay ? d.ToString("yyyyMMdd") : d.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");

        public static string Write(IcsEvent e, string method)
        {
            var sb = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//MacMBoxExport//Aspose.Email stand-in//EN\r\n");
            Line(sb, "METHOD", method, false);
            sb.Append("BEGIN:VEVENT\r\n");
            Line(sb, "UID", e.Uid ?? Guid.NewGuid().ToString(), false);
            Line(sb, "DTSTAMP", Date(DateTime.UtcNow, false), false);
            Line(sb, e.AllDay ? "DTSTART;VALUE=DATE" : "DTSTART", Date(e.Start, e.AllDay), false);
            Line(sb, e.AllDay ? "DTEND;VALUE=DATE" : "DTEND", Date(e.End, e.AllDay), false);
            Line(sb, "SUMMARY", e.Summary);
            Line(sb, "LOCATION", e.Location);
            Line(sb, "DESCRIPTION", e.Description);
            if (e.Categories != null && e.Categories.Length > 0)
            {
                Line(sb, "CATEGORIES", string.Join(",", e.Categories.Select(Escape)), false);
            }
            if (e.Organizer != null && !string.IsNullOrEmpty(e.Organizer.Address))
            {
                Line(sb, "ORGANIZER;CN=\"" + e.Organizer.DisplayName + "\"", "mailto:" + e.Organizer.Address, false);
            }
            foreach (var a in e.Attendees.Where(a => a != null && !string.IsNullOrEmpty(a.Address)))
            {
                Line(sb, "ATTENDEE;CN=\"" + a.DisplayName + "\";ROLE=REQ-PARTICIPANT;RSVP=TRUE", "mailto:" + a.Address, false);
            }
            Line(sb, "RRULE", e.RRule, false);
            sb.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            return sb.ToString();
        }

        public static IcsEvent Read(string text)
        {
            var e = new IcsEvent();
            var lines = Regex.Replace(text, @"\r?\n[ \t]", string.Empty).Split('\n').Select(l => l.TrimEnd('\r'));
            bool inEvent = false;
            foreach (var line in lines)
            {
                if (line == "BEGIN:VEVENT") { inEvent = true; continue; }
                if (line == "END:VEVENT") break;
                int colon = QuotedIndexOf(line, ':');
                if (!inEvent || colon < 0) continue;
                var head = line.Substring(0, colon);
                var value = line.Substring(colon + 1);
                var name = head.Split(';')[0].ToUpperInvariant();
                switch (name)
                {
                    case "UID": e.Uid = value; break;
                    case "SUMMARY": e.Summary = Unescape(value); break;
                    case "LOCATION": e.Location = Unescape(value); break;
                    case "DESCRIPTION": e.Description = Unescape(value); break;
                    case "RRULE": e.RRule = value; break;
                    case "CATEGORIES": e.Categories = Regex.Split(value, @"(?<!\\),").Select(Unescape).ToArray(); break;
                    case "DTSTART": e.Start = ParseDate(value, out e.AllDay); break;
                    case "DTEND": e.End = ParseDate(value, out _); break;
                    case "ORGANIZER": e.Organizer = Person(head, value); break;
                    case "ATTENDEE": e.Attendees.Add(Person(head, value)); break;
                }
            }
            return e;
        }

        static int QuotedIndexOf(string s, char c)
        {
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                else if (s[i] == c && !quoted) return i;
            }
            return -1;
        }

        static MailAddress Person(string head, string value)
        {
            var cn = Regex.Match(head, "(?i);CN=(\"[^\"]*\"|[^;:]*)");
            var address = Regex.Replace(value, "(?i)^mailto:", string.Empty);
            return new MailAddress(address, cn.Success ? cn.Groups[1].Value.Trim('"') : string.Empty);
        }

        // UTC ("...Z") and floating or TZID times (taken as local time); a bare date is an all-day date.
        static DateTime ParseDate(string value, out bool allDay)
        {
            allDay = value.Length == 8;
            if (allDay)
            {
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            if (value.EndsWith("Z"))
            {
                return DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
            }
            return DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
        }
    }
}

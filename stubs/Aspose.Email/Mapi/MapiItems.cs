// Stand-in for Aspose.Email.Mapi (MapiContact, MapiCalendar, MapiTask): own code; vCard text written here, ICS text with Ical.Net, .msg written with MsgKit and read with MsgReader; not Aspose's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar;
using MsgReader.Outlook;
using MsgStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat
    {
        VCard
    }

    public enum AppointmentSaveFormat
    {
        Msg,
        Ics
    }

    public enum TaskSaveFormat
    {
        Msg
    }

    public class MapiElectronicAddress
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
        public string DisplayNamePrefix { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Generation { get; set; }
        public string Initials { get; set; }
        public string Nickname { get; set; }
        public string FileUnder { get; set; }
    }

    public class MapiContactElectronicAddress
    {
        public MapiContactElectronicAddress()
        {
        }

        public MapiContactElectronicAddress(string displayName, string addressType, string emailAddress)
        {
            DisplayName = displayName;
            AddressType = addressType;
            EmailAddress = emailAddress;
        }

        public string DisplayName { get; set; }
        public string OriginalDisplayName { get; set; }
        public string AddressType { get; set; }
        public string EmailAddress { get; set; }
        public string FaxNumber { get; set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; set; }
        public MapiContactElectronicAddress Email2 { get; set; }
        public MapiContactElectronicAddress Email3 { get; set; }
        public MapiContactElectronicAddress BusinessFax { get; set; }
        public string DefaultEmailAddress { get; set; }
    }

    public class MapiContactTelephonePropertySet
    {
        public string PrimaryTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
    }

    public class MapiContactPhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }

        internal bool IsEmpty => string.IsNullOrEmpty(Street + City + StateOrProvince + PostalCode + Country);
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress WorkAddress { get; set; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress HomeAddress { get; set; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress OtherAddress { get; set; } = new MapiContactPhysicalAddress();
    }

    public class MapiContactProfessionalPropertySet
    {
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string Title { get; set; }
        public string Profession { get; set; }
        public string Assistant { get; set; }
        public string ManagerName { get; set; }
        public string OfficeLocation { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public string[] Children { get; set; }
        public string Notes { get; set; }
        public string SpouseName { get; set; }
        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }
        public string InstantMessagingAddress { get; set; }
        public MapiContactGender Gender { get; set; }
    }

    public enum MapiContactGender
    {
        Unspecified,
        Female,
        Male
    }

    public class MapiContactEventPropertySet
    {
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
    }

    public class MapiContact : IMapiMessageItem, IDisposable
    {
        public MapiContact()
        {
        }

        public MapiContactNamePropertySet NameInfo { get; set; } = new MapiContactNamePropertySet();
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; } = new MapiContactElectronicAddressPropertySet();
        public MapiContactTelephonePropertySet Telephones { get; set; } = new MapiContactTelephonePropertySet();
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; } = new MapiContactPhysicalAddressPropertySet();
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; } = new MapiContactProfessionalPropertySet();
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; set; } = new MapiContactPersonalInfoPropertySet();
        public MapiContactEventPropertySet Events { get; set; } = new MapiContactEventPropertySet();
        public string[] Categories { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string MessageClass { get; set; } = "IPM.Contact";

        // Flat views over the property sets, as the Graph export code reads them.
        public string ConvertibleName => NameInfo.DisplayName;
        public string ConvertibleName3 => NameInfo.DisplayName;
        public string Email1Address => ElectronicAddresses.Email1?.EmailAddress;
        public string Email1AddressType => ElectronicAddresses.Email1?.AddressType;
        public string Email2Address => ElectronicAddresses.Email2?.EmailAddress;
        public string Email2AddressType => ElectronicAddresses.Email2?.AddressType;
        public string Email3Address => ElectronicAddresses.Email3?.EmailAddress;
        public string Email3AddressType => ElectronicAddresses.Email3?.AddressType;
        public string CompanyName => ProfessionalInfo.CompanyName;
        public string JobTitle => ProfessionalInfo.Title;
        public string GivenName => NameInfo.GivenName;
        public string MiddleName => NameInfo.MiddleName;
        public string Surname => NameInfo.Surname;
        public string BusinessTelephoneNumber => Telephones.BusinessTelephoneNumber;
        public string MobileTelephoneNumber => Telephones.MobileTelephoneNumber;
        public string ContactAddressPostalCode => PhysicalAddresses.WorkAddress?.PostalCode;
        public string PersonalHomePage => PersonalInfo.PersonalHomePage;
        public List<byte> ThumbnailPhoto { get; set; }
        public List<byte> BodyContent => null;

        public void Dispose()
        {
        }

        // Contacts are saved as vCard (the only format the code asks for).
        public void Save(string filePath)
        {
            Save(filePath, ContactSaveFormat.VCard);
        }

        public void Save(string filePath, ContactSaveFormat format)
        {
            File.WriteAllText(filePath, ToVCard());
        }

        internal string ToVCard()
        {
            var sb = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            var n = NameInfo;
            var fn = n.DisplayName ?? string.Join(" ", new[] { n.GivenName, n.MiddleName, n.Surname }.Where(s => !string.IsNullOrEmpty(s)));
            Ics.Line(sb, "FN", fn ?? string.Empty);
            sb.Append("N:").Append(string.Join(";", new[] { n.Surname, n.GivenName, n.MiddleName, n.DisplayNamePrefix, n.Generation }.Select(Ics.Escape))).Append("\r\n");
            Ics.Line(sb, "NICKNAME", n.Nickname);
            if (!string.IsNullOrEmpty(ProfessionalInfo.CompanyName) || !string.IsNullOrEmpty(ProfessionalInfo.DepartmentName))
            {
                sb.Append("ORG:").Append(Ics.Escape(ProfessionalInfo.CompanyName)).Append(';').Append(Ics.Escape(ProfessionalInfo.DepartmentName)).Append("\r\n");
            }
            Ics.Line(sb, "TITLE", ProfessionalInfo.Title);
            Ics.Line(sb, "ROLE", ProfessionalInfo.Profession);
            foreach (var e in new[] { ElectronicAddresses.Email1, ElectronicAddresses.Email2, ElectronicAddresses.Email3 })
            {
                Ics.Line(sb, "EMAIL;TYPE=INTERNET", e?.EmailAddress);
            }
            var t = Telephones;
            Ics.Line(sb, "TEL;TYPE=PREF", t.PrimaryTelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=WORK,VOICE", t.BusinessTelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=WORK,VOICE", t.Business2TelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=HOME,VOICE", t.HomeTelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=HOME,VOICE", t.Home2TelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=CELL", t.MobileTelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=VOICE", t.OtherTelephoneNumber);
            Ics.Line(sb, "TEL;TYPE=WORK,FAX", ElectronicAddresses.BusinessFax?.FaxNumber);
            AppendAdr(sb, "WORK", PhysicalAddresses.WorkAddress);
            AppendAdr(sb, "HOME", PhysicalAddresses.HomeAddress);
            AppendAdr(sb, "OTHER", PhysicalAddresses.OtherAddress);
            Ics.Line(sb, "URL;TYPE=WORK", PersonalInfo.BusinessHomePage);
            Ics.Line(sb, "URL;TYPE=HOME", PersonalInfo.PersonalHomePage);
            Ics.Line(sb, "X-SPOUSE", PersonalInfo.SpouseName);
            Ics.Line(sb, "X-IM", PersonalInfo.InstantMessagingAddress);
            Ics.Line(sb, "NOTE", string.IsNullOrEmpty(Body) ? PersonalInfo.Notes : Body);
            if (Events.Birthday > DateTime.MinValue)
            {
                sb.Append("BDAY:").Append(Events.Birthday.ToString("yyyy-MM-dd")).Append("\r\n");
            }
            if (Events.WeddingAnniversary > DateTime.MinValue)
            {
                sb.Append("X-ANNIVERSARY:").Append(Events.WeddingAnniversary.ToString("yyyy-MM-dd")).Append("\r\n");
            }
            if (Categories != null && Categories.Length > 0)
            {
                sb.Append("CATEGORIES:").Append(string.Join(",", Categories.Select(Ics.Escape))).Append("\r\n");
            }
            if (ThumbnailPhoto != null && ThumbnailPhoto.Count > 0)
            {
                sb.Append("PHOTO;ENCODING=b:").Append(Convert.ToBase64String(ThumbnailPhoto.ToArray())).Append("\r\n");
            }
            sb.Append("END:VCARD\r\n");
            return sb.ToString();
        }

        static void AppendAdr(StringBuilder sb, string type, MapiContactPhysicalAddress a)
        {
            if (a != null && !a.IsEmpty)
            {
                sb.Append("ADR;TYPE=").Append(type).Append(":;;").Append(string.Join(";", new[] { a.Street, a.City, a.StateOrProvince, a.PostalCode, a.Country }.Select(Ics.Escape))).Append("\r\n");
            }
        }

        internal static MapiContact FromStorage(MsgStorage.Message msg)
        {
            var c = msg.Contact;
            var contact = new MapiContact { Subject = msg.Subject, Body = msg.BodyText };
            contact.NameInfo = new MapiContactNamePropertySet
            {
                DisplayName = c.DisplayName, DisplayNamePrefix = c.Prefix, GivenName = c.GivenName, MiddleName = c.MiddleName,
                Surname = c.SurName, Generation = c.Generation, Initials = c.Initials
            };
            contact.ProfessionalInfo = new MapiContactProfessionalPropertySet { CompanyName = c.Company, DepartmentName = c.Department, Title = c.Function, Profession = c.Profession };
            contact.Telephones = new MapiContactTelephonePropertySet
            {
                PrimaryTelephoneNumber = c.PrimaryTelephoneNumber, BusinessTelephoneNumber = c.BusinessTelephoneNumber, Business2TelephoneNumber = c.BusinessTelephoneNumber2,
                HomeTelephoneNumber = c.HomeTelephoneNumber, Home2TelephoneNumber = c.HomeTelephoneNumber2, MobileTelephoneNumber = c.CellularTelephoneNumber,
                OtherTelephoneNumber = c.OtherTelephoneNumber
            };
            // The address type is always "SMTP" here, whatever type the stored contact gives.
            // Aspose reports the type that is stored in the .msg, so an Exchange address there
            // would not show as "SMTP".
            if (!string.IsNullOrEmpty(c.Email1EmailAddress)) contact.ElectronicAddresses.Email1 = new MapiContactElectronicAddress(c.Email1DisplayName, "SMTP", c.Email1EmailAddress);
            if (!string.IsNullOrEmpty(c.Email2EmailAddress)) contact.ElectronicAddresses.Email2 = new MapiContactElectronicAddress(c.Email2DisplayName, "SMTP", c.Email2EmailAddress);
            if (!string.IsNullOrEmpty(c.Email3EmailAddress)) contact.ElectronicAddresses.Email3 = new MapiContactElectronicAddress(c.Email3DisplayName, "SMTP", c.Email3EmailAddress);
            contact.PhysicalAddresses.WorkAddress = new MapiContactPhysicalAddress { Street = c.BusinessAddressStreet, City = c.BusinessAddressCity, StateOrProvince = c.BusinessAddressState, PostalCode = c.BusinessAddressPostalCode, Country = c.BusinessAddressCountry };
            contact.PhysicalAddresses.HomeAddress = new MapiContactPhysicalAddress { Street = c.HomeAddressStreet, City = c.HomeAddressCity, StateOrProvince = c.HomeAddressState, PostalCode = c.HomeAddressPostalCode, Country = c.HomeAddressCountry };
            contact.PhysicalAddresses.OtherAddress = new MapiContactPhysicalAddress { Street = c.OtherAddressStreet, City = c.OtherAddressCity, StateOrProvince = c.OtherAddressState, PostalCode = c.OtherAddressPostalCode, Country = c.OtherAddressCountry };
            // Only the spouse name, business home page and IM address are read here.
            // PersonalHomePage, Notes, Gender, Children, Nickname, Categories and ThumbnailPhoto
            // stay empty after loading, whereas Aspose fills them from the stored message.
            contact.PersonalInfo = new MapiContactPersonalInfoPropertySet { SpouseName = c.SpouseName, BusinessHomePage = c.BusinessHomePage, InstantMessagingAddress = c.InstantMessagingAddress };
            contact.Events = new MapiContactEventPropertySet { Birthday = c.Birthday?.LocalDateTime ?? DateTime.MinValue, WeddingAnniversary = c.WeddingAnniversary?.LocalDateTime ?? DateTime.MinValue };
            return contact;
        }
    }

    public class MapiCalendarTimeZone
    {
        public string KeyName { get; set; }
    }

    public class MapiCalendarAttendees
    {
        public MapiRecipientCollection AppointmentRecipients { get; set; } = new MapiRecipientCollection();
        public bool ResponseRequested { get; set; }
    }

    // RecurrencePattern holds the iCalendar RRULE value (null when the item does not recur).
    public class MapiCalendarEventRecurrence
    {
        public string RecurrencePattern { get; set; }
    }

    public class MapiCalendar : IMapiMessageItem, IDisposable
    {
        public MapiCalendar()
        {
        }

        public string Subject { get; set; }
        public string Location { get; set; }
        public string Body { get; set; } = string.Empty;
        public string BodyHtml { get; set; }
        public BodyContentType BodyType => string.IsNullOrEmpty(BodyHtml) ? BodyContentType.PlainText : BodyContentType.Html;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsAllDay { get; set; }
        public string[] Categories { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderDelta { get; set; }
        public string ReminderFileParameter { get; set; }
        public string Billing { get; set; }
        public string Mileage { get; set; }
        public MapiCalendarTimeZone StartDateTimeZone { get; set; }
        public MapiCalendarTimeZone EndDateTimeZone { get; set; }
        public MapiElectronicAddress Organizer { get; set; }
        public MapiCalendarAttendees Attendees { get; set; } = new MapiCalendarAttendees();
        public MapiRecipientCollection Recipients { get; set; } = new MapiRecipientCollection();
        public MapiCalendarEventRecurrence Recurrence { get; set; } = new MapiCalendarEventRecurrence();
        internal string Uid;

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            if (contentType == BodyContentType.Html)
            {
                BodyHtml = content;
                Body = MailMessage.HtmlToText(content);
            }
            else
            {
                Body = content;
            }
        }

        public void Dispose()
        {
        }

        // The code names its files .ics when it saves a calendar item without a format.
        public void Save(string filePath)
        {
            Save(filePath, AppointmentSaveFormat.Ics);
        }

        public void Save(string filePath, AppointmentSaveFormat format)
        {
            using var stream = File.Create(filePath);
            Save(stream, format);
        }

        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            if (format == AppointmentSaveFormat.Ics)
            {
                var bytes = Encoding.UTF8.GetBytes(ToIcs(null));
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            // The .msg written here carries only the organizer, subject, location, start and end,
            // the all-day flag, the bodies and the attendees. Categories, the reminder,
            // recurrence, billing, mileage and time zones are left out, unlike Aspose, which
            // writes these item properties into the .msg.
            using var appt = new MsgKit.Appointment(new MsgKit.Sender(Organizer?.EmailAddress ?? string.Empty, Organizer?.DisplayName ?? string.Empty), Subject ?? string.Empty, false)
            {
                Location = Location ?? string.Empty,
                MeetingStart = StartDate.ToUniversalTime(),
                MeetingEnd = EndDate.ToUniversalTime(),
                AllDay = IsAllDay,
                BodyText = Body ?? string.Empty
            };
            if (!string.IsNullOrEmpty(BodyHtml))
            {
                appt.BodyHtml = BodyHtml;
            }
            foreach (var r in Attendees.AppointmentRecipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)))
            {
                appt.Recipients.AddTo(r.EmailAddress, r.DisplayName);
            }
            appt.Save(stream);
        }

        internal IcsEvent ToEvent()
        {
            return new IcsEvent
            {
                Uid = Uid,
                Summary = Subject,
                Location = Location,
                Description = Body,
                Start = StartDate,
                End = EndDate,
                AllDay = IsAllDay,
                RRule = Recurrence?.RecurrencePattern,
                Categories = Categories,
                Organizer = Organizer == null ? null : new MailAddress(Organizer.EmailAddress, Organizer.DisplayName),
                Attendees = Attendees.AppointmentRecipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)).Select(r => new MailAddress(r.EmailAddress, r.DisplayName)).ToList()
            };
        }

        internal string ToIcs(string method) => Ics.Write(ToEvent(), method);

        internal static MapiCalendar FromEvent(IcsEvent e)
        {
            var cal = new MapiCalendar
            {
                Uid = e.Uid,
                Subject = e.Summary,
                Location = e.Location,
                Body = e.Description ?? string.Empty,
                StartDate = e.Start,
                EndDate = e.End,
                IsAllDay = e.AllDay,
                Categories = e.Categories,
                Recurrence = new MapiCalendarEventRecurrence { RecurrencePattern = e.RRule }
            };
            if (e.Organizer != null)
            {
                cal.Organizer = new MapiElectronicAddress { EmailAddress = e.Organizer.Address, DisplayName = e.Organizer.DisplayName };
                cal.Recipients.Add(e.Organizer.Address, e.Organizer.DisplayName, MapiRecipientType.MAPI_ORIG);
            }
            foreach (var a in e.Attendees)
            {
                cal.Attendees.AppointmentRecipients.Add(a.Address, a.DisplayName, MapiRecipientType.MAPI_TO);
                cal.Recipients.Add(a.Address, a.DisplayName, MapiRecipientType.MAPI_TO);
            }
            return cal;
        }

        internal static MapiCalendar FromIcs(string ics, MapiMessage m)
        {
            var cal = FromEvent(Ics.Read(ics));
            if (string.IsNullOrEmpty(cal.Subject)) cal.Subject = m.Subject;
            if (string.IsNullOrEmpty(cal.Body)) cal.Body = m.Body ?? string.Empty;
            return cal;
        }

        internal static MapiCalendar FromStorage(MsgStorage.Message msg, MapiMessage m)
        {
            var a = msg.Appointment;
            // The all-day flag, categories and reminder are not read from the .msg, so IsAllDay
            // stays false and ReminderSet stays off. Aspose reads these properties when it
            // converts a stored appointment.
            var cal = new MapiCalendar
            {
                Subject = m.Subject,
                Location = a.Location,
                Body = m.Body ?? string.Empty,
                BodyHtml = m.BodyHtml,
                StartDate = a.Start.HasValue ? a.Start.Value.LocalDateTime : DateTime.MinValue,
                EndDate = a.End.HasValue ? a.End.Value.LocalDateTime : DateTime.MinValue,
                Recurrence = new MapiCalendarEventRecurrence { RecurrencePattern = string.IsNullOrEmpty(a.RecurrencePattern) ? null : a.RecurrencePattern }
            };
            if (!string.IsNullOrEmpty(m.SenderEmailAddress))
            {
                cal.Organizer = new MapiElectronicAddress { EmailAddress = m.SenderEmailAddress, DisplayName = m.SenderName };
                cal.Recipients.Add(m.SenderEmailAddress, m.SenderName, MapiRecipientType.MAPI_ORIG);
            }
            foreach (var r in m.Recipients)
            {
                cal.Attendees.AppointmentRecipients.Add(r);
                cal.Recipients.Add(r);
            }
            return cal;
        }
    }

    public class MapiTask : IMapiMessageItem, IDisposable
    {
        public MapiTask()
        {
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }

        public void Dispose()
        {
        }

        public void Save(string filePath, TaskSaveFormat format)
        {
            using var stream = File.Create(filePath);
            Save(stream, format);
        }

        public void Save(Stream stream, TaskSaveFormat format)
        {
            using var task = new MsgKit.Task(new MsgKit.Sender(string.Empty, string.Empty), Subject ?? string.Empty, false)
            {
                BodyText = Body ?? string.Empty
            };
            if (StartDate != DateTime.MinValue)
            {
                task.StartDate = StartDate.ToUniversalTime();
            }
            if (DueDate != DateTime.MinValue)
            {
                task.DueDate = DueDate.ToUniversalTime();
            }
            task.Save(stream);
        }
    }
}

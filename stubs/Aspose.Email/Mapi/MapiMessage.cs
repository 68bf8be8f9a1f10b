// Stand-in for Aspose.Email.Mapi (MapiMessage, MapiAttachment, MAPI properties): own code; writes .msg with MsgKit, reads .msg with MsgReader; not Aspose's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MsgReader.Outlook;
using MsgStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email.Mapi
{
    public enum BodyContentType
    {
        PlainText = 1,
        Text = 1,
        Rtf = 2,
        Html = 3
    }

    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x1,
        MSGFLAG_UNMODIFIED = 0x2,
        MSGFLAG_SUBMIT = 0x4,
        MSGFLAG_UNSENT = 0x8,
        MSGFLAG_HASATTACH = 0x10,
        MSGFLAG_FROMME = 0x20
    }

    public enum MapiRecipientType
    {
        MAPI_ORIG = 0,
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    public static class MapiPropertyTag
    {
        public const long PR_MESSAGE_FLAGS = 0x0E070003;
        public const long PR_DISPLAY_NAME_W = 0x3001001F;
        public const long PR_ATTACH_DATA_BIN = 0x37010102;
        public const long PR_ATTACH_EXTENSION_W = 0x3703001F;
        public const long PR_ATTACH_FILENAME_W = 0x3704001F;
        public const long PR_ATTACH_METHOD = 0x37050003;
        public const long PR_ATTACH_LONG_FILENAME_W = 0x3707001F;
        public const long PR_ATTACH_MIME_TAG_W = 0x370E001F;
        public const long PR_ATTACH_CONTENT_ID = 0x3712001E;
        public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
        public const long PR_ATTACH_FLAGS = 0x37140003;
    }

    public class MapiConversionOptions
    {
        public static MapiConversionOptions UnicodeFormat => new MapiConversionOptions();
    }

    // TNEF is not written: a calendar body stays a text/calendar part in either case.
    public class MailConversionOptions
    {
        public bool ConvertAsTnef { get; set; }
    }

    public interface IMapiMessageItem
    {
    }

    public class MapiProperty
    {
        public MapiProperty(long tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public long Tag { get; }
        internal object Value;

        public string GetString() => Value as string ?? Value?.ToString();
        public long GetLong() => Convert.ToInt64(Value);
    }

    // Keyed by the full tag (id << 16 | type); a bare id (up to 0xFFFF) matches the property of that id.
    public class MapiPropertyCollection : Dictionary<long, MapiProperty>
    {
        public new bool ContainsKey(long tag) => Find(tag) != null;

        public new MapiProperty this[long tag]
        {
            get => Find(tag) ?? throw new KeyNotFoundException(tag.ToString("X"));
            set => base[tag] = value;
        }

        internal void Set(long tag, object value)
        {
            if (value != null)
            {
                base[tag] = new MapiProperty(tag, value);
            }
        }

        internal MapiProperty Find(long tag)
        {
            if (TryGetValue(tag, out var p))
            {
                return p;
            }
            return tag <= 0xFFFF ? Values.FirstOrDefault(v => (v.Tag >> 16) == tag) : null;
        }
    }

    public class MapiAttachment
    {
        internal MapiAttachment(string fileName, byte[] data, string mimeTag, string contentId, bool embedded)
        {
            LongFileName = fileName ?? string.Empty;
            BinaryData = data ?? Array.Empty<byte>();
            MimeTag = mimeTag;
            Properties.Set(MapiPropertyTag.PR_ATTACH_LONG_FILENAME_W, LongFileName);
            Properties.Set(MapiPropertyTag.PR_ATTACH_FILENAME_W, FileName);
            Properties.Set(MapiPropertyTag.PR_DISPLAY_NAME_W, LongFileName);
            Properties.Set(MapiPropertyTag.PR_ATTACH_EXTENSION_W, Extension);
            Properties.Set(MapiPropertyTag.PR_ATTACH_MIME_TAG_W, mimeTag);
            Properties.Set(MapiPropertyTag.PR_ATTACH_METHOD, (long)(embedded ? AttachmentMethod.Embedded : AttachmentMethod.ByValue));
            Properties.Set(MapiPropertyTag.PR_ATTACH_DATA_BIN, BinaryData);
            if (!string.IsNullOrEmpty(contentId))
            {
                Properties.Set(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W, contentId);
                Properties.Set(MapiPropertyTag.PR_ATTACH_FLAGS, 4L);
            }
        }

        public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();
        public string LongFileName { get; }
        public string FileName => LongFileName;
        public string DisplayName => LongFileName;
        public string Extension => Path.GetExtension(LongFileName);
        public string MimeTag { get; }
        public byte[] BinaryData { get; }
        internal string ContentId => GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W);
        public bool IsInline => !string.IsNullOrEmpty(ContentId);

        public string GetPropertyString(long tag) => Properties.Find(tag)?.GetString();

        public long? GetPropertyLong(long tag)
        {
            var p = Properties.Find(tag);
            return p != null && (p.Value is long || p.Value is int) ? p.GetLong() : (long?)null;
        }

        public void Save(string filePath)
        {
            File.WriteAllBytes(filePath, BinaryData);
        }

        public void Save(Stream stream)
        {
            stream.Write(BinaryData, 0, BinaryData.Length);
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    public class MapiRecipient
    {
        public MapiRecipient(string emailAddress, string displayName, MapiRecipientType recipientType)
        {
            EmailAddress = emailAddress;
            DisplayName = string.IsNullOrEmpty(displayName) ? emailAddress : displayName;
            RecipientType = recipientType;
        }

        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public MapiRecipientType RecipientType { get; set; }
    }

    public class MapiRecipientCollection : List<MapiRecipient>
    {
        public void Add(string address, string displayName, MapiRecipientType recipientType)
        {
            Add(new MapiRecipient(address, displayName, recipientType));
        }
    }

    public class MapiMessage : IMapiMessageItem, IDisposable
    {
        public MapiMessage()
        {
        }

        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        // Aspose gives an empty string, not null, for a message without an HTML body
        string bodyHtml;
        public string BodyHtml { get => bodyHtml ?? string.Empty; set => bodyHtml = value; }
        /// <summary>
        /// Only Html or PlainText comes out here, chosen by whether BodyHtml is empty; Aspose can
        /// also report Rtf for a message whose body is RTF.
        /// </summary>
        public BodyContentType BodyType => !string.IsNullOrEmpty(BodyHtml) ? BodyContentType.Html : BodyContentType.PlainText;
        public string SenderEmailAddress { get; set; }
        internal string SenderName;
        public DateTime DeliveryTime { get; set; }
        public DateTime ClientSubmitTime { get; set; }
        public MapiMessageFlags Flags { get; private set; }
        internal MapiRecipientCollection Recipients = new MapiRecipientCollection();
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();
        public string DisplayTo => Display(MapiRecipientType.MAPI_TO);
        public string DisplayCc => Display(MapiRecipientType.MAPI_CC);

        internal string InternetMessageId;
        // A calendar item carried by the message (ICS text), a contact or a task read from a .msg.
        internal string CalendarText;
        internal MapiCalendar Calendar;
        internal MapiContact Contact;

        string Display(MapiRecipientType type) => string.Join("; ", Recipients.Where(r => r.RecipientType == type).Select(r => r.DisplayName));

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags = flags;
        }

        public void Dispose()
        {
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return FromMailMessage(message, MapiConversionOptions.UnicodeFormat);
        }

        /// <summary>
        /// The options argument is ignored in this stub, whereas in Aspose it chooses whether the
        /// resulting message uses Unicode or ANSI string properties.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            var m = new MapiMessage
            {
                Subject = message.Subject ?? string.Empty,
                Body = message.Body ?? string.Empty,
                BodyHtml = message.HtmlBody,
                SenderEmailAddress = message.From?.Address,
                SenderName = message.From?.DisplayName,
                DeliveryTime = message.Date,
                ClientSubmitTime = message.Date,
                InternetMessageId = message.MessageId,
                Flags = MapiMessageFlags.MSGFLAG_UNMODIFIED
            };
            foreach (var a in message.To) m.Recipients.Add(a.Address, a.DisplayName, MapiRecipientType.MAPI_TO);
            foreach (var a in message.CC) m.Recipients.Add(a.Address, a.DisplayName, MapiRecipientType.MAPI_CC);
            foreach (var a in message.Bcc) m.Recipients.Add(a.Address, a.DisplayName, MapiRecipientType.MAPI_BCC);
            foreach (var a in message.Attachments)
            {
                m.Attachments.Add(new MapiAttachment(a.Name, a.Data, a.ContentType.MediaType, a.ContentId, a.ContentType.MediaType == "message/rfc822"));
            }
            foreach (var r in message.LinkedResources)
            {
                m.Attachments.Add(new MapiAttachment(r.ContentType.Name ?? r.ContentId, r.Data, r.ContentType.MediaType, r.ContentId, false));
            }
            var cal = message.AlternateViews.FirstOrDefault(v => string.Equals(v.ContentType.MediaType, "text/calendar", StringComparison.OrdinalIgnoreCase));
            if (cal != null)
            {
                m.CalendarText = cal.Text;
            }
            if (m.Attachments.Count > 0)
            {
                m.Flags |= MapiMessageFlags.MSGFLAG_HASATTACH;
            }
            return m;
        }

        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            var mail = new MailMessage
            {
                Subject = Subject,
                Body = Body,
                HtmlBody = bodyHtml,
                Date = ClientSubmitTime != DateTime.MinValue ? ClientSubmitTime : DeliveryTime,
                MessageId = InternetMessageId
            };
            if (!string.IsNullOrEmpty(SenderEmailAddress))
            {
                mail.From = new MailAddress(SenderEmailAddress, SenderName);
            }
            foreach (var r in Recipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)))
            {
                var list = r.RecipientType == MapiRecipientType.MAPI_CC ? mail.CC : r.RecipientType == MapiRecipientType.MAPI_BCC ? mail.Bcc : mail.To;
                list.Add(new MailAddress(r.EmailAddress, r.DisplayName == r.EmailAddress ? string.Empty : r.DisplayName));
            }
            foreach (var a in Attachments)
            {
                var cid = a.ContentId;
                if (!string.IsNullOrEmpty(cid) && BodyHtml != null && BodyHtml.Contains("cid:" + cid))
                {
                    mail.LinkedResources.Add(new LinkedResource(a.BinaryData, a.MimeTag ?? MimeKit.MimeTypes.GetMimeType(a.LongFileName), cid, a.LongFileName));
                }
                else
                {
                    mail.Attachments.Add(new Attachment(a.LongFileName, a.BinaryData, a.MimeTag ?? MimeKit.MimeTypes.GetMimeType(a.LongFileName)) { ContentId = cid });
                }
            }
            var ics = CalendarText ?? Calendar?.ToIcs("REQUEST");
            if (ics != null)
            {
                mail.AlternateViews.Add(new AlternateView(ics, "text/calendar"));
            }
            return mail;
        }

        // The typed item the message holds: a calendar item, a contact, or the message itself.
        public IMapiMessageItem ToMapiMessageItem()
        {
            if (Calendar == null && CalendarText != null)
            {
                Calendar = MapiCalendar.FromIcs(CalendarText, this);
            }
            return (IMapiMessageItem)Calendar ?? (IMapiMessageItem)Contact ?? this;
        }

        public void Save(string filePath)
        {
            using var stream = File.Create(filePath);
            Save(stream);
        }

        public void Save(Stream stream)
        {
            var cal = ToMapiMessageItem() as MapiCalendar;
            if (cal != null)
            {
                cal.Save(stream, AppointmentSaveFormat.Msg);
                return;
            }
            using var email = new MsgKit.Email(new MsgKit.Sender(SenderEmailAddress ?? string.Empty, SenderName ?? string.Empty), Subject ?? string.Empty,
                (Flags & MapiMessageFlags.MSGFLAG_UNSENT) != 0);
            Fill(email, this);
            email.Save(stream);
        }

        // Copies the common fields into a MsgKit item (mail, appointment or task).
        internal static void Fill(MsgKit.Email email, MapiMessage m)
        {
            foreach (var r in m.Recipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)))
            {
                var type = r.RecipientType == MapiRecipientType.MAPI_CC ? MsgKit.Enums.RecipientType.Cc : r.RecipientType == MapiRecipientType.MAPI_BCC ? MsgKit.Enums.RecipientType.Bcc : MsgKit.Enums.RecipientType.To;
                email.Recipients.AddRecipient(r.EmailAddress, r.DisplayName, MsgKit.Enums.AddressType.Smtp, type);
            }
            email.BodyText = m.Body ?? string.Empty;
            if (!string.IsNullOrEmpty(m.BodyHtml))
            {
                email.BodyHtml = m.BodyHtml;
            }
            if (m.ClientSubmitTime != DateTime.MinValue)
            {
                email.SentOn = m.ClientSubmitTime.ToUniversalTime();
            }
            if (m.DeliveryTime != DateTime.MinValue)
            {
                email.ReceivedOn = m.DeliveryTime.ToUniversalTime();
            }
            if (!string.IsNullOrEmpty(m.InternetMessageId))
            {
                email.InternetMessageId = "<" + m.InternetMessageId.Trim('<', '>') + ">";
            }
            foreach (var a in m.Attachments)
            {
                var cid = a.ContentId;
                email.Attachments.Add(new MemoryStream(a.BinaryData), string.IsNullOrEmpty(a.LongFileName) ? "attachment" : a.LongFileName, -1, !string.IsNullOrEmpty(cid), cid);
            }
        }

        public static MapiMessage Load(string filePath)
        {
            using var stream = File.OpenRead(filePath);
            return Load(stream);
        }

        public static MapiMessage Load(Stream stream)
        {
            if (stream.CanSeek && stream.Position == stream.Length)
            {
                stream.Position = 0;
            }
            using var msg = new MsgStorage.Message(stream, FileAccess.Read, true);
            return FromStorage(msg);
        }

        static MapiMessage FromStorage(MsgStorage.Message msg)
        {
            var m = new MapiMessage
            {
                Subject = msg.Subject ?? string.Empty,
                Body = msg.BodyText ?? string.Empty,
                BodyHtml = msg.BodyHtml,
                SenderEmailAddress = msg.Sender?.Email,
                SenderName = msg.Sender?.DisplayName
            };
            var sent = msg.SentOn;
            var received = msg.ReceivedOn ?? sent;
            m.ClientSubmitTime = sent.HasValue ? sent.Value.LocalDateTime : DateTime.MinValue;
            m.DeliveryTime = received.HasValue ? received.Value.LocalDateTime : m.ClientSubmitTime;
            var flags = msg.GetMapiProperty("0E07");
            if (flags is int f)
            {
                m.Flags = (MapiMessageFlags)f;
            }
            var headers = msg.TransportMessageHeaders;
            if (!string.IsNullOrEmpty(headers))
            {
                var id = Regex.Match(headers, @"(?im)^Message-ID:\s*(\S+)");
                if (id.Success)
                {
                    m.InternetMessageId = id.Groups[1].Value.Trim('<', '>');
                }
            }
            foreach (var r in msg.Recipients)
            {
                var type = r.Type == RecipientType.Cc ? MapiRecipientType.MAPI_CC : r.Type == RecipientType.Bcc ? MapiRecipientType.MAPI_BCC : MapiRecipientType.MAPI_TO;
                m.Recipients.Add(r.Email ?? r.DisplayName, r.DisplayName, type);
            }
            foreach (var a in msg.Attachments)
            {
                if (a is MsgStorage.Attachment att)
                {
                    m.Attachments.Add(new MapiAttachment(att.FileName, att.Data, att.MimeType ?? MimeKit.MimeTypes.GetMimeType(att.FileName ?? string.Empty), att.ContentId, false));
                }
                else if (a is MsgStorage.Message inner)
                {
                    using var ms = new MemoryStream();
                    inner.Save(ms);
                    m.Attachments.Add(new MapiAttachment((inner.Subject ?? "message") + ".msg", ms.ToArray(), "application/vnd.ms-outlook", null, true));
                }
            }
            if (msg.Appointment != null)
            {
                m.Calendar = MapiCalendar.FromStorage(msg, m);
            }
            else if (msg.Contact != null)
            {
                m.Contact = MapiContact.FromStorage(msg);
            }
            return m;
        }
    }
}

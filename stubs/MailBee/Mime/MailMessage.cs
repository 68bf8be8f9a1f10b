// Stand-in for MailBee.NET (MailBee.Mime.MailMessage): own code over MimeKit's MimeMessage; not MailBee's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace MailBee.Mime
{
    public class MailMessage
    {
        public MailMessage()
        {
            Mime = new MimeMessage();
        }

        internal MailMessage(MimeMessage message)
        {
            Mime = message;
        }

        internal MimeMessage Mime { get; private set; }

        /// <summary>The Date header in local time; DateTime.MinValue when there is none.</summary>
        public DateTime Date
        {
            get { return Mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : Mime.Date.LocalDateTime; }
        }

        /// <summary>The first From mailbox.</summary>
        public EmailAddress From
        {
            get
            {
                return new EmailAddress(Mime.From.Mailboxes.FirstOrDefault());
            }
        }

        public string Subject
        {
            get { return Mime.Subject ?? string.Empty; }
        }

        public AttachmentCollection Attachments
        {
            get { return new AttachmentCollection(Mime); }
        }

        public bool LoadMessage(string filename)
        {
            Mime = MimeMessage.Load(filename);
            return true;
        }

        public bool LoadMessage(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                Mime = MimeMessage.Load(stream);
            }
            return true;
        }

        public bool LoadMessage(Stream stream)
        {
            Mime = MimeMessage.Load(stream);
            return true;
        }

        /// <summary>Writes the message as RFC 822 text at the stream's position; the position is left after it.</summary>
        public bool SaveMessage(Stream stream)
        {
            Mime.WriteTo(stream);
            return true;
        }
    }

    /// <summary>A mailbox; empty strings when there is none.</summary>
    public class EmailAddress
    {
        private readonly MailboxAddress mailbox;

        internal EmailAddress(MailboxAddress mailbox)
        {
            this.mailbox = mailbox;
            DisplayName = mailbox == null ? string.Empty : mailbox.Name ?? string.Empty;
            Email = mailbox == null ? string.Empty : mailbox.Address ?? string.Empty;
        }

        public string DisplayName { get; private set; }

        public string Email { get; private set; }

        /// <summary>"Name" &lt;address&gt; as in a header.</summary>
        public override string ToString()
        {
            return mailbox == null ? string.Empty : mailbox.ToString();
        }
    }

    public class Attachment
    {
        internal Attachment(MimeEntity entity)
        {
            Filename = NameOf(entity);
        }

        public string Filename { get; private set; }

        internal static string NameOf(MimeEntity entity)
        {
            return (entity.ContentDisposition == null ? null : entity.ContentDisposition.FileName) ?? entity.ContentType.Name ?? string.Empty;
        }
    }

    /// <summary>The message's attachments, read live from the MIME tree.</summary>
    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly MimeMessage message;

        internal AttachmentCollection(MimeMessage message)
        {
            this.message = message;
        }

        public int Count
        {
            get { return message.Attachments.Count(); }
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return message.Attachments.Select(entity => new Attachment(entity)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Takes every attachment of that file name out of the message.</summary>
        public void Remove(string filename)
        {
            HashSet<MimeEntity> doomed = new HashSet<MimeEntity>(message.Attachments.Where(entity => Attachment.NameOf(entity) == filename));
            RemoveFrom(message.Body, doomed);
        }

        private static void RemoveFrom(MimeEntity entity, HashSet<MimeEntity> doomed)
        {
            Multipart multipart = entity as Multipart;
            if (multipart == null)
            {
                return;
            }
            for (int i = multipart.Count - 1; i >= 0; i--)
            {
                if (doomed.Contains(multipart[i]))
                {
                    multipart.RemoveAt(i);
                }
                else
                {
                    RemoveFrom(multipart[i], doomed);
                }
            }
        }
    }
}

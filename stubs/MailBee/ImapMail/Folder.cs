// Stand-in for MailBee.NET (MailBee.ImapMail folders, envelopes, flags): own code over MailKit; not MailBee's code.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using System.Text;

namespace MailBee.ImapMail
{
    [Flags]
    public enum FolderFlags
    {
        None = 0,
        Inbox = 1,
        Sent = 2,
        Trash = 4,
        Drafts = 8,
        Archive = 16,
        Spam = 32,
        Custom1 = 64,
        Custom2 = 128,
        Custom3 = 256,
        Custom4 = 512
    }

    [Flags]
    public enum SystemMessageFlags
    {
        None = 0,
        Seen = 1
    }

    public class Folder
    {
        internal Folder(IMailFolder folder)
        {
            Name = folder.FullName;
            RawName = EncodeName(folder.FullName);
            Delimiter = folder.DirectorySeparator.ToString();
            FolderAttributes a = folder.Attributes;
            if ((a & FolderAttributes.Inbox) != 0 || string.Equals(Name, "INBOX", StringComparison.OrdinalIgnoreCase))
            {
                Flags |= FolderFlags.Inbox;
            }
            if ((a & FolderAttributes.Sent) != 0)
            {
                Flags |= FolderFlags.Sent;
            }
            if ((a & FolderAttributes.Trash) != 0)
            {
                Flags |= FolderFlags.Trash;
            }
            if ((a & FolderAttributes.Drafts) != 0)
            {
                Flags |= FolderFlags.Drafts;
            }
            if ((a & FolderAttributes.Archive) != 0)
            {
                Flags |= FolderFlags.Archive;
            }
            if ((a & FolderAttributes.Junk) != 0)
            {
                Flags |= FolderFlags.Spam;
            }
        }

        /// <summary>Full name, decoded.</summary>
        public string Name { get; private set; }

        /// <summary>Full name as the server sends it (modified UTF-7).</summary>
        public string RawName { get; private set; }

        public string Delimiter { get; private set; }

        /// <summary>Special-use flags the server gave; Custom1-4 are never set by a server.</summary>
        internal FolderFlags Flags { get; private set; }

        /// <summary>IMAP's modified UTF-7 (RFC 3501 5.1.3).</summary>
        private static string EncodeName(string name)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < name.Length)
            {
                if (name[i] >= 0x20 && name[i] <= 0x7e)
                {
                    result.Append(name[i] == '&' ? "&-" : name[i].ToString());
                    i++;
                    continue;
                }
                int start = i;
                while (i < name.Length && (name[i] < 0x20 || name[i] > 0x7e))
                {
                    i++;
                }
                string base64 = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(name.Substring(start, i - start)));
                result.Append('&').Append(base64.TrimEnd('=').Replace('/', ',')).Append('-');
            }
            return result.ToString();
        }
    }

    public class FolderCollection : List<Folder>
    {
    }

    /// <summary>UID, flags and envelope (subject, sender, date) of one message.</summary>
    public class Envelope
    {
        internal Envelope(IMessageSummary summary)
        {
            Uid = summary.UniqueId.Id;
            Flags = new MessageFlagSet(summary.Flags ?? MessageFlags.None);
            MimeKit.MailboxAddress from = summary.Envelope == null ? null : summary.Envelope.From.Mailboxes.FirstOrDefault();
            From = new MailBee.Mime.EmailAddress(from);
            Subject = (summary.Envelope == null ? null : summary.Envelope.Subject) ?? string.Empty;
            Date = summary.Envelope == null || summary.Envelope.Date == null ? DateTime.MinValue : summary.Envelope.Date.Value.LocalDateTime;
        }

        public long Uid { get; private set; }

        public MessageFlagSet Flags { get; private set; }

        public MailBee.Mime.EmailAddress From { get; private set; }

        public string Subject { get; private set; }

        public DateTime Date { get; private set; }
    }

    public class EnvelopeCollection : List<Envelope>
    {
    }

    public class MessageFlagSet
    {
        private static readonly MessageFlags[] SystemFlags = { MessageFlags.Answered, MessageFlags.Flagged, MessageFlags.Deleted, MessageFlags.Seen, MessageFlags.Draft };
        private readonly MessageFlags flags;

        internal MessageFlagSet(MessageFlags flags)
        {
            this.flags = flags;
        }

        /// <summary>The flags in IMAP form, e.g. "\Seen \Flagged".</summary>
        public override string ToString()
        {
            List<string> names = new List<string>();
            foreach (MessageFlags flag in SystemFlags)
            {
                if ((flags & flag) != 0)
                {
                    names.Add("\\" + flag);
                }
            }
            return string.Join(" ", names);
        }

        public static string SystemFlagsToString(SystemMessageFlags flags)
        {
            // Only Seen carries over here; MailBee's SystemMessageFlags also has Answered,
            // Flagged, Deleted and Draft.
            return new MessageFlagSet((flags & SystemMessageFlags.Seen) != 0 ? MessageFlags.Seen : MessageFlags.None).ToString();
        }

        /// <summary>System flags of an IMAP flag list such as "(\Seen \Answered)"; keywords are left out.</summary>
        internal static MessageFlags Parse(string text)
        {
            MessageFlags result = MessageFlags.None;
            foreach (string token in (text ?? string.Empty).Split(new[] { ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries))
            {
                MessageFlags flag;
                if (token.StartsWith("\\") && Enum.TryParse(token.Substring(1), true, out flag) && Array.IndexOf(SystemFlags, flag) >= 0)
                {
                    result |= flag;
                }
            }
            return result;
        }
    }
}

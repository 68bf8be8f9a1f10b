// Stand-in for MailBee.NET (MailBee.ImapMail.Imap): own code over MailKit's ImapClient; not MailBee's code.
using System;
using System.Collections.Generic;
using System.Net;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MailBee.Mime;

namespace MailBee.ImapMail
{
    /// <summary>
    /// An IMAP session. Failures throw (MailKit's exceptions, or "Not yet connected to the server." /
    /// "Not yet logged in." when the session is not that far); successes return true.
    /// Message numbers are 1-based; with indexIsUid they are UIDs.
    /// </summary>
    public class Imap : IDisposable
    {
        // TLS as a plain SslStream does it: the certificate chain is checked, revocation lists are not fetched.
        private readonly ImapClient client = new ImapClient { CheckCertificateRevocation = false };
        private IMailFolder selected;

        /// <summary>Milliseconds to wait for the server.</summary>
        public int Timeout
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        public bool IsLoggedIn
        {
            get { return client.IsAuthenticated; }
        }

        /// <summary>Messages in the selected folder.</summary>
        public int MessageCount
        {
            get { return Selected().Count; }
        }

        /// <summary>Port 993 is SSL from the start; other ports use STARTTLS when the server offers it.</summary>
        public bool Connect(string serverName, int port)
        {
            try
            {
                client.Connect(serverName, port, SecureSocketOptions.Auto);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // The error names the server that could not be reached.
                throw new System.Net.Sockets.SocketException((int)ex.SocketErrorCode, ex.Message + " (" + serverName + ":" + port + ")");
            }
            return true;
        }

        public bool Login(string accountName, string password)
        {
            return Login(accountName, password, AuthenticationMethods.Auto, AuthenticationOptions.None, null);
        }

        /// <summary>With SaslOAuth2 the password is the XOAUTH2 key of <see cref="OAuth2.GetXOAuthKeyStatic"/>.</summary>
        public bool Login(string accountName, string password, AuthenticationMethods authMethods, AuthenticationOptions authOptions, SaslMechanism saslMethod)
        {
            Connected();
            if (saslMethod != null)
            {
                client.Authenticate(saslMethod);
            }
            else if (authMethods == AuthenticationMethods.SaslOAuth2)
            {
                client.Authenticate(new SaslMechanismOAuth2(accountName, OAuth2.TokenFromXOAuthKey(password)));
            }
            else if ((authOptions & AuthenticationOptions.PreferCramMd5) != 0 && client.AuthenticationMechanisms.Contains("CRAM-MD5"))
            {
                client.Authenticate(new SaslMechanismCramMd5(accountName, password));
            }
            else
            {
                client.Authenticate(new NetworkCredential(accountName, password));
            }
            return true;
        }

        public bool Disconnect()
        {
            selected = null;
            if (client.IsConnected)
            {
                client.Disconnect(true);
            }
            return true;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>Opens the folder (full name) read-write.</summary>
        public bool SelectFolder(string folderName)
        {
            return Open(folderName, FolderAccess.ReadWrite);
        }

        /// <summary>Opens the folder (full name) read-only.</summary>
        public bool ExamineFolder(string folderName)
        {
            return Open(folderName, FolderAccess.ReadOnly);
        }

        /// <summary>All folders of the personal namespace.</summary>
        public FolderCollection DownloadFolders()
        {
            LoggedIn();
            FolderCollection folders = new FolderCollection();
            foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]))
            {
                folders.Add(new Folder(folder));
            }
            return folders;
        }

        /// <summary>The first folder of the list that has the flag, or null.</summary>
        public Folder GetSpecialFolder(FolderCollection folders, FolderFlags flag)
        {
            foreach (Folder folder in folders)
            {
                if ((folder.Flags & flag) != 0)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>Creates the folder (full name), and any missing parent on the way.</summary>
        public bool CreateFolder(string folderName)
        {
            LoggedIn();
            FolderNamespace ns = client.PersonalNamespaces[0];
            string[] parts = folderName.Split(ns.DirectorySeparator);
            IMailFolder parent = client.GetFolder(ns);
            for (int i = 0; i < parts.Length - 1; i++)
            {
                IMailFolder next;
                try
                {
                    next = client.GetFolder(string.Join(ns.DirectorySeparator, parts, 0, i + 1));
                }
                catch (FolderNotFoundException)
                {
                    next = parent.Create(parts[i], false);
                }
                parent = next;
            }
            parent.Create(parts[parts.Length - 1], true);
            return true;
        }

        public MailMessage DownloadEntireMessage(long index, bool indexIsUid)
        {
            IMailFolder folder = Selected();
            MimeKit.MimeMessage message = indexIsUid ? folder.GetMessage(new UniqueId((uint)index)) : folder.GetMessage((int)index - 1);
            return new MailMessage(message);
        }

        /// <summary>Flags and envelopes of the messages in an IMAP set such as "5", "1:10" or "1,3".</summary>
        public EnvelopeCollection DownloadEnvelopes(string messageIndexSet, bool indexIsUid)
        {
            IMailFolder folder = Selected();
            UniqueIdSet set;
            if (!UniqueIdSet.TryParse(messageIndexSet, out set))
            {
                throw new ArgumentException("Not a message set: " + messageIndexSet, "messageIndexSet");
            }
            FetchRequest request = new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Envelope);
            IList<IMessageSummary> summaries;
            if (indexIsUid)
            {
                summaries = folder.Fetch(set, request);
            }
            else
            {
                List<int> indexes = new List<int>();
                foreach (UniqueId id in set)
                {
                    indexes.Add((int)id.Id - 1);
                }
                summaries = folder.Fetch(indexes, request);
            }
            EnvelopeCollection envelopes = new EnvelopeCollection();
            foreach (IMessageSummary summary in summaries)
            {
                envelopes.Add(new Envelope(summary));
            }
            return envelopes;
        }

        /// <summary>Appends the message to the folder (full name) with IMAP flags such as "\Seen" and the date as its internal date.</summary>
        public bool UploadMessage(MailMessage message, string folderName, string flags, DateTime dateTime)
        {
            LoggedIn();
            IMailFolder folder = client.GetFolder(folderName);
            MessageFlags messageFlags = MessageFlagSet.Parse(flags);
            if (dateTime == DateTime.MinValue)
            {
                folder.Append(new AppendRequest(message.Mime, messageFlags));
            }
            else
            {
                folder.Append(new AppendRequest(message.Mime, messageFlags, new DateTimeOffset(dateTime)));
            }
            return true;
        }

        private bool Open(string folderName, FolderAccess access)
        {
            LoggedIn();
            IMailFolder folder = client.GetFolder(folderName);
            folder.Open(access);
            selected = folder;
            return true;
        }

        private IMailFolder Selected()
        {
            LoggedIn();
            if (selected == null || !selected.IsOpen)
            {
                throw new InvalidOperationException("No folder selected.");
            }
            return selected;
        }

        private void Connected()
        {
            if (!client.IsConnected)
            {
                throw new InvalidOperationException("Not yet connected to the server.");
            }
        }

        private void LoggedIn()
        {
            Connected();
            if (!client.IsAuthenticated)
            {
                throw new InvalidOperationException("Not yet logged in.");
            }
        }
    }
}

// Stand-in for Aspose.Email (Aspose.Email.Clients.Imap: ImapClient and its folder/message/page types): own code over MailKit; not Aspose's code.
using System;
using System.Collections.Generic;
using System.IO;
using MailKit;
using MailKit.Security;
using MimeKit;

namespace Aspose.Email.Clients.Imap
{
    [Flags]
    public enum ImapMessageFlags
    {
        IsRead = 1,
        Deleted = 2
    }

    public class ImapFolderInfo
    {
        internal ImapFolderInfo(string name, int totalMessageCount)
        {
            Name = name;
            TotalMessageCount = totalMessageCount;
        }

        // The folder's full name, parents joined by the server's delimiter.
        public string Name { get; }
        public int TotalMessageCount { get; }
    }

    public class ImapFolderInfoCollection : List<ImapFolderInfo>
    {
    }

    public class ImapMessageInfo
    {
        internal ImapMessageInfo(string uniqueId, bool isRead)
        {
            UniqueId = uniqueId;
            IsRead = isRead;
        }

        public string UniqueId { get; }
        public bool IsRead { get; }
    }

    public class ImapMessageInfoCollection : List<ImapMessageInfo>
    {
    }

    public class PageSettings
    {
        // Oldest message first when true, newest first when false.
        public bool AscendingSorting { get; set; }
    }

    public class ImapPageInfo : PageInfo
    {
        internal ImapPageInfo(int itemsPerPage, int pageOffset) : base(itemsPerPage, pageOffset)
        {
        }

        public ImapMessageInfoCollection Items { get; } = new ImapMessageInfoCollection();
    }

    // An IMAP client: it connects and signs in when made (its callers catch a failed sign-in around the constructor),
    // again on use after the connection dropped, and then works on the server through MailKit. Folder operations take full folder names.
    public class ImapClient : IDisposable
    {
        private sealed class Connection : IConnection
        {
            internal MailKit.Net.Imap.ImapClient Imap;
        }

        private readonly string host;
        private readonly int port;
        private readonly string username;
        private readonly string password;
        private Connection connection;
        private IMailFolder selected;

        public ImapClient(string host, int port, string username, string password)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            // The client connects and signs in right away with the default SecurityOptions, so a
            // SecurityOptions value set after construction is used only when Open has to
            // reconnect. Aspose's ImapClient lets callers set SecurityOptions after construction
            // and before its first use, which means it connects later than this stub does.
            Open();
        }

        // Milliseconds a network operation may take.
        public int Timeout { get; set; } = 100000;

        public SecurityOptions SecurityOptions { get; set; } = SecurityOptions.Auto;

        // The token this client signs in with; a client made with a password has none.
        public string AccessToken { get; private set; }

        public IConnection CurrentConnection
        {
            get
            {
                Open();
                return connection;
            }
        }

        public string Delimiter
        {
            get
            {
                var imap = Open();
                if (imap.PersonalNamespaces.Count > 0)
                    return imap.PersonalNamespaces[0].DirectorySeparator.ToString();
                return imap.Inbox.DirectorySeparator.ToString();
            }
        }

        public ImapFolderInfo CurrentFolder => selected == null ? null : new ImapFolderInfo(selected.FullName, selected.Count);

        private MailKit.Net.Imap.ImapClient Open()
        {
            if (connection != null && connection.Imap.IsConnected && connection.Imap.IsAuthenticated)
            {
                connection.Imap.Timeout = Timeout;
                return connection.Imap;
            }
            DropConnection();
            // TLS as a plain SslStream does it: the certificate chain is checked, revocation lists are not fetched.
            var imap = new MailKit.Net.Imap.ImapClient { CheckCertificateRevocation = false };
            try
            {
                imap.Timeout = Timeout;
                imap.Connect(host, port, SecurityOptions == SecurityOptions.SSLExplicit ? SecureSocketOptions.StartTls : SecureSocketOptions.Auto);
                imap.Authenticate(username, password);
            }
            catch
            {
                imap.Dispose();
                throw;
            }
            connection = new Connection { Imap = imap };
            return imap;
        }

        private void DropConnection()
        {
            selected = null;
            if (connection == null)
                return;
            try
            {
                if (connection.Imap.IsConnected)
                    connection.Imap.Disconnect(true);
            }
            catch (Exception)
            {
                // The server already closed it.
            }
            connection.Imap.Dispose();
            connection = null;
        }

        private IMailFolder Selected()
        {
            Open();
            if (selected == null || !selected.IsOpen)
                throw new InvalidOperationException("No folder is selected. Call SelectFolder first.");
            return selected;
        }

        private static UniqueId Uid(string uniqueId)
        {
            return new UniqueId(uint.Parse(uniqueId));
        }

        private static ImapFolderInfoCollection Infos(IEnumerable<IMailFolder> folders)
        {
            var list = new ImapFolderInfoCollection();
            foreach (var folder in folders)
                list.Add(new ImapFolderInfo(folder.FullName, folder.Count));
            return list;
        }

        public void SelectFolder(string folderName)
        {
            var folder = Open().GetFolder(folderName);
            folder.Open(FolderAccess.ReadWrite);
            selected = folder;
        }

        public bool ExistFolder(string folderName)
        {
            try
            {
                Open().GetFolder(folderName);
                return true;
            }
            catch (FolderNotFoundException)
            {
                return false;
            }
        }

        public void CreateFolder(string folderName)
        {
            var imap = Open();
            string delimiter = Delimiter;
            int cut = folderName.LastIndexOf(delimiter, StringComparison.Ordinal);
            IMailFolder parent = cut > 0
                ? imap.GetFolder(folderName.Substring(0, cut))
                : imap.GetFolder(imap.PersonalNamespaces[0]);
            parent.Create(cut > 0 ? folderName.Substring(cut + delimiter.Length) : folderName, true);
        }

        // The top-level folders.
        public ImapFolderInfoCollection ListFolders()
        {
            var imap = Open();
            return Infos(imap.GetFolder(imap.PersonalNamespaces[0]).GetSubfolders(StatusItems.Count, false));
        }

        // The folders directly under folderName (the caller walks deeper levels itself).
        public ImapFolderInfoCollection ListFolders(string folderName, bool withStatus)
        {
            return Infos(Open().GetFolder(folderName).GetSubfolders(withStatus ? StatusItems.Count : StatusItems.None, false));
        }

        public ImapFolderInfo GetFolderInfo(string folderName)
        {
            var folder = Open().GetFolder(folderName);
            if (!folder.IsOpen)
                folder.Status(StatusItems.Count);
            return new ImapFolderInfo(folder.FullName, folder.Count);
        }

        public ImapPageInfo ListMessagesByPage(int itemsPerPage, PageSettings settings)
        {
            return ListMessagesByPage(new PageInfo(itemsPerPage, 0), settings);
        }

        // One page of the selected folder's messages, in the order the settings ask for.
        public ImapPageInfo ListMessagesByPage(PageInfo pageInfo, PageSettings settings)
        {
            var folder = Selected();
            var page = new ImapPageInfo(pageInfo.ItemsPerPage, pageInfo.PageOffset);
            int total = folder.Count;
            page.SetTotal(total);
            long skip = (long)page.PageOffset * page.ItemsPerPage;
            if (skip >= total || page.PageOffset < 0)
                return page;
            int first = (int)skip;
            int last = (int)Math.Min(total - 1, skip + page.ItemsPerPage - 1);
            bool ascending = settings == null || settings.AscendingSorting;
            if (!ascending)
            {
                int newestFirst = total - 1 - last;
                last = total - 1 - first;
                first = newestFirst;
            }
            var summaries = new List<IMessageSummary>(folder.Fetch(first, last, new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Flags)));
            summaries.Sort((a, b) => ascending ? a.Index.CompareTo(b.Index) : b.Index.CompareTo(a.Index));
            foreach (var summary in summaries)
            {
                bool seen = summary.Flags.HasValue && summary.Flags.Value.HasFlag(MessageFlags.Seen);
                page.Items.Add(new ImapMessageInfo(summary.UniqueId.Id.ToString(), seen));
            }
            return page;
        }

        public MailMessage FetchMessage(string uniqueId)
        {
            using (var stream = Selected().GetStream(Uid(uniqueId)))
                return MailMessage.Load(stream);
        }

        // Appends the message to the folder and returns its UID there (empty when the server does not say).
        public string AppendMessage(string folderName, MailMessage message)
        {
            var folder = Open().GetFolder(folderName);
            MimeMessage mime;
            using (var stream = new MemoryStream())
            {
                message.Save(stream, SaveOptions.DefaultEml);
                stream.Position = 0;
                mime = MimeMessage.Load(stream);
            }
            var uid = folder.Append(new AppendRequest(mime, MessageFlags.None));
            return uid.HasValue ? uid.Value.Id.ToString() : string.Empty;
        }

        public void AddMessageFlags(string uniqueId, ImapMessageFlags flags)
        {
            var add = MessageFlags.None;
            if (flags.HasFlag(ImapMessageFlags.IsRead))
                add |= MessageFlags.Seen;
            if (flags.HasFlag(ImapMessageFlags.Deleted))
                add |= MessageFlags.Deleted;
            Selected().Store(Uid(uniqueId), new StoreFlagsRequest(StoreAction.Add, add) { Silent = true });
        }

        // Moves a message of the selected folder and returns its UID in the destination (empty when the server does not say).
        public string MoveMessage(string uniqueId, string destinationFolder)
        {
            var folder = Selected();
            var uid = folder.MoveTo(Uid(uniqueId), connection.Imap.GetFolder(destinationFolder));
            return uid.HasValue ? uid.Value.Id.ToString() : string.Empty;
        }

        // Expunges the messages flagged deleted in the selected folder.
        public void CommitDeletes()
        {
            Selected().Expunge();
        }

        public void Dispose()
        {
            DropConnection();
        }
    }
}

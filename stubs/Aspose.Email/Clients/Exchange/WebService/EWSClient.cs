// Stand-in for Aspose.Email (EWSClient / IEWSClient): it stands in for an Exchange server too, keeping the mailboxes on
// this machine, since no served package speaks EWS; own code, not Aspose's code.
//
// The store: the folder named by the environment variable EWS_STANDIN_ROOT holds one folder per server host name
// (the host of the EWS URL, e.g. outlook.office365.com), and that one folder per mailbox, named by its address
// (alice@example.com). A mailbox folder holds a text file "account" with "password=..." (and, for OAuth sign-in,
// "token=...") lines, and the mailbox's own folders as directories. Items are files: messages .eml (a read one starts
// with the mbox "Status: RO" header), appointments .ics, contacts .contact and tasks .task; a contact or task file
// has one "Property.Path: value" line for each property set on it (\n and \\ escaped). Folder and item URIs are
// "ews://<host>/<mailbox>/<folder path>[/<file>]".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using MimeKit;
using MimeKit.Utils;

namespace Aspose.Email.Clients.Exchange.WebService
{
    public enum ItemChoice
    {
        PrimarySmtpAddress,
        SmtpAddress,
        PrincipalName
    }

    public interface IEWSClient : IExchangeClientBase
    {
        bool UseSlashAsFolderSeparator { get; set; }
        ExchangeMailboxInfo GetMailboxInfo();
        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);
        void ImpersonateUser(ItemChoice itemChoice, string id);
        void ResetImpersonation();
        ExchangeFolderInfo GetFolderInfo(string folderUri);
        ExchangeFolderInfoCollection ListSubFolders(string folderUri);
        ExchangeFolderInfoCollection ListSubFolders(ExchangeFolderInfo folder);
        bool FolderExists(string parentFolderUri, string folderName);
        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, object permissions, string folderClass);
        ExchangeMessagePageInfo ListMessagesByPage(string folderUri, int itemsPerPage);
        ExchangeMessagePageInfo ListMessagesByPage(string folderUri, PageInfo pageInfo);
        string[] ListItems(string folderUri);
        MailMessage FetchMessage(string uniqueUri);
        Appointment FetchAppointment(string uniqueUri);
        MapiContact GetContact(string uniqueUri);
        MapiTask[] FetchMapiTasks(IEnumerable<string> uniqueUris);
        string AppendMessage(string folderUri, MailMessage message);
        string AppendMessage(string folderUri, MapiMessage message, bool markAsSent);
        string CreateItem(string folderUri, IMapiMessageItem item);
        string CreateAppointment(Appointment appointment);
        void SetReadFlag(string uniqueUri, bool isRead);
        void DeleteItem(string uniqueUri, DeletionOptions deletionOptions);
    }

    public static class EWSClient
    {
        public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials)
        {
            var oauth = credentials as OAuthNetworkCredential;
            if (oauth != null)
                return new LocalExchangeClient(mailboxUri, null, null, oauth.AccessToken);
            var credential = credentials.GetCredential(new Uri(mailboxUri), "Basic");
            return new LocalExchangeClient(mailboxUri, credential.UserName, credential.Password, null);
        }

        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password)
        {
            return new LocalExchangeClient(mailboxUri, username, password, null);
        }

        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password, string domain)
        {
            // The domain argument is dropped in this stub, so the user name alone, with any
            // "DOMAIN\" part cut off by SignIn, picks the mailbox; Aspose.Email passes the domain
            // on with the credentials.
            return new LocalExchangeClient(mailboxUri, username, password, null);
        }
    }

    // One signed-in session on a mailbox of the local store (see the top of the file).
    internal sealed class LocalExchangeClient : IEWSClient
    {
        private const string Scheme = "ews://";
        private const string RootName = "Top of Information Store";
        private static readonly string[] WellKnownFolders = { "Inbox", "Deleted Items", "Contacts", "Calendar", "Tasks" };

        private readonly string host;
        private readonly string hostDir;
        private readonly string loginMailbox;
        private string mailbox;

        internal LocalExchangeClient(string url, string username, string password, string token)
        {
            host = new Uri(url).Host.ToLowerInvariant();
            string root = Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT");
            hostDir = string.IsNullOrEmpty(root) ? null : Path.GetFullPath(Path.Combine(root, host));
            if (hostDir == null || !Directory.Exists(hostDir))
                throw new WebException("The remote name could not be resolved: '" + host + "'", WebExceptionStatus.NameResolutionFailure);

            loginMailbox = SignIn(hostDir, username, password, token);
            if (loginMailbox == null)
                throw new WebException("The request failed with HTTP status 401: Unauthorized.", WebExceptionStatus.ProtocolError);
            OpenMailbox(loginMailbox);
            LocalExchangeEndpoint.Serve(host);
        }

        // The mailbox of the host's folder that the credentials open, or null.
        internal static string SignIn(string hostDir, string username, string password, string token)
        {
            string user = username ?? string.Empty;
            if (user.IndexOf('\\') >= 0)
                user = user.Substring(user.IndexOf('\\') + 1);
            foreach (var dir in Directory.GetDirectories(hostDir).OrderBy(d => d, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(dir);
                var account = ReadAccount(dir);
                bool signedIn = token != null
                    ? account.Contains("token=" + token)
                    : (string.Equals(name, user, StringComparison.OrdinalIgnoreCase)
                       || (user.IndexOf('@') < 0 && name.StartsWith(user + "@", StringComparison.OrdinalIgnoreCase)))
                      && account.Contains("password=" + password);
                if (signedIn)
                    return name;
            }
            return null;
        }

        /// <summary>
        /// Timeout is only stored in this stub and no operation here waits on it, while
        /// Aspose.Email applies it to the requests it sends to the server.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public bool UseSlashAsFolderSeparator { get; set; }

        private static List<string> ReadAccount(string mailboxDir)
        {
            string file = Path.Combine(mailboxDir, "account");
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).ToList() : new List<string>();
        }

        private string FindMailbox(string address)
        {
            var dir = Directory.GetDirectories(hostDir)
                .FirstOrDefault(d => string.Equals(Path.GetFileName(d), (address ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (dir == null)
                throw new InvalidOperationException("ErrorNonExistentMailbox: The SMTP address has no mailbox associated with it: " + address);
            return Path.GetFileName(dir);
        }

        // A mailbox always has its default folders, as on an Exchange server.
        private void OpenMailbox(string name)
        {
            foreach (var folder in WellKnownFolders)
                Directory.CreateDirectory(Path.Combine(hostDir, name, folder));
            mailbox = name;
        }

        public void ImpersonateUser(ItemChoice itemChoice, string id)
        {
            // The itemChoice argument is ignored in this stub: the id is always matched, without
            // case, against the names of the host's mailbox folders. Aspose.Email uses it to tell
            // the server whether the id is a primary SMTP address, an SMTP address or a principal
            // name.
            OpenMailbox(FindMailbox(id));
        }

        public void ResetImpersonation()
        {
            mailbox = loginMailbox;
        }

        public ExchangeMailboxInfo GetMailboxInfo()
        {
            return MailboxInfo(mailbox);
        }

        public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
        {
            return MailboxInfo(FindMailbox(mailboxAddress));
        }

        private ExchangeMailboxInfo MailboxInfo(string name)
        {
            string rootDir = Path.Combine(hostDir, name);
            return new ExchangeMailboxInfo
            {
                RootUri = UriOf(rootDir),
                ContactsUri = UriOf(Path.Combine(rootDir, "Contacts")),
                CalendarUri = UriOf(Path.Combine(rootDir, "Calendar")),
                TasksUri = UriOf(Path.Combine(rootDir, "Tasks"))
            };
        }

        // ---- URIs and paths ----

        private string UriOf(string path)
        {
            return Scheme + host + "/" + Path.GetRelativePath(hostDir, path).Replace(Path.DirectorySeparatorChar, '/');
        }

        private string PathOf(string uri)
        {
            string prefix = Scheme + host + "/";
            if (uri == null || !uri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            var parts = uri.Substring(prefix.Length).Split('/');
            if (parts.Any(p => p.Length == 0 || p == "." || p == ".."))
                return null;
            return Path.Combine(hostDir, Path.Combine(parts));
        }

        private string FolderDir(string folderUri)
        {
            string dir = PathOf(folderUri);
            if (dir == null || !Directory.Exists(dir))
                throw new InvalidOperationException("ErrorFolderNotFound: The specified folder could not be found in the store: " + folderUri);
            return dir;
        }

        private string ItemFile(string uniqueUri)
        {
            string file = PathOf(uniqueUri);
            if (file == null || !File.Exists(file) || ItemType(file) == null)
                throw new InvalidOperationException("ErrorItemNotFound: The specified object was not found in the store: " + uniqueUri);
            return file;
        }

        private static MessageInfoType? ItemType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".eml": return MessageInfoType.EMail;
                case ".ics": return MessageInfoType.Appointment;
                case ".contact": return MessageInfoType.Contact;
                case ".task": return MessageInfoType.Task;
                default: return null;
            }
        }

        private static List<string> ItemFiles(string dir)
        {
            var files = Directory.GetFiles(dir).Where(f => ItemType(f) != null).ToList();
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        private string[] FolderNames(string folderName)
        {
            return folderName.Split(UseSlashAsFolderSeparator ? '/' : '\\');
        }

        private static string Child(string dir, string name)
        {
            return Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
        }

        // ---- folders ----

        private ExchangeFolderInfo FolderInfo(string dir)
        {
            bool isRoot = string.Equals(Path.GetDirectoryName(dir), hostDir, StringComparison.Ordinal);
            return new ExchangeFolderInfo
            {
                Uri = UriOf(dir),
                DisplayName = isRoot ? RootName : Path.GetFileName(dir),
                TotalCount = ItemFiles(dir).Count
            };
        }

        public ExchangeFolderInfo GetFolderInfo(string folderUri)
        {
            return FolderInfo(FolderDir(folderUri));
        }

        public ExchangeFolderInfoCollection ListSubFolders(string folderUri)
        {
            var list = new ExchangeFolderInfoCollection();
            foreach (var dir in Directory.GetDirectories(FolderDir(folderUri)).OrderBy(d => Path.GetFileName(d), StringComparer.OrdinalIgnoreCase))
                list.Add(FolderInfo(dir));
            return list;
        }

        public ExchangeFolderInfoCollection ListSubFolders(ExchangeFolderInfo folder)
        {
            return ListSubFolders(folder.Uri);
        }

        public bool FolderExists(string parentFolderUri, string folderName)
        {
            return FolderExists(parentFolderUri, folderName, out _);
        }

        // Looks the folder (a path of names when it holds the separator) up under the parent.
        public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo)
        {
            folderInfo = null;
            string dir = FolderDir(parentFolderUri);
            foreach (var name in FolderNames(folderName))
            {
                dir = Child(dir, name);
                if (dir == null)
                    return false;
            }
            folderInfo = FolderInfo(dir);
            return true;
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
        {
            string dir = FolderDir(parentFolderUri);
            var names = FolderNames(folderName);
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Trim().Length == 0 || names[i] == "." || names[i] == ".." || names[i].IndexOf('/') >= 0)
                    throw new InvalidOperationException("ErrorInvalidFolderName: The folder name is not valid: " + folderName);
                string existing = Child(dir, names[i]);
                if (existing != null && i == names.Length - 1)
                    throw new InvalidOperationException("ErrorFolderExists: A folder with the specified name already exists: " + folderName);
                dir = existing ?? Directory.CreateDirectory(Path.Combine(dir, names[i])).FullName;
            }
            return FolderInfo(dir);
        }

        // The permissions and folder class are not kept: every folder of the store takes every kind of item.
        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, object permissions, string folderClass)
        {
            return CreateFolder(parentFolderUri, folderName);
        }

        // ---- listing items ----

        public ExchangeMessagePageInfo ListMessagesByPage(string folderUri, int itemsPerPage)
        {
            return ListMessagesByPage(folderUri, new PageInfo(itemsPerPage, 0));
        }

        // One page of the folder's items, oldest first.
        public ExchangeMessagePageInfo ListMessagesByPage(string folderUri, PageInfo pageInfo)
        {
            var files = ItemFiles(FolderDir(folderUri));
            var page = new ExchangeMessagePageInfo(pageInfo.ItemsPerPage, pageInfo.PageOffset);
            page.SetTotal(files.Count);
            if (page.PageOffset >= 0)
            {
                foreach (var file in files.Skip(page.PageOffset * page.ItemsPerPage).Take(page.ItemsPerPage))
                    page.Items.Add(MessageInfo(file));
            }
            return page;
        }

        public string[] ListItems(string folderUri)
        {
            return ItemFiles(FolderDir(folderUri)).Select(UriOf).ToArray();
        }

        private ExchangeMessageInfo MessageInfo(string file)
        {
            var info = new ExchangeMessageInfo
            {
                UniqueUri = UriOf(file),
                MessageInfoType = ItemType(file).Value,
                Date = File.GetLastWriteTime(file)
            };
            switch (info.MessageInfoType)
            {
                case MessageInfoType.EMail:
                    HeaderList headers;
                    using (var stream = File.OpenRead(file))
                        headers = HeaderList.Load(stream);
                    info.Subject = headers[HeaderId.Subject];
                    info.IsRead = (headers["Status"] ?? string.Empty).IndexOf('R') >= 0;
                    DateTimeOffset date;
                    if (DateUtils.TryParse(headers[HeaderId.Date] ?? string.Empty, out date))
                        info.Date = date.LocalDateTime;
                    InternetAddressList from;
                    if (InternetAddressList.TryParse(headers[HeaderId.From] ?? string.Empty, out from) && from.Mailboxes.Any())
                        info.From = new MailAddress(from.Mailboxes.First().Address, from.Mailboxes.First().Name);
                    break;
                case MessageInfoType.Appointment:
                    var appointment = Appointment.Load(file);
                    info.Subject = appointment.Summary;
                    info.Date = appointment.StartDate;
                    break;
                case MessageInfoType.Contact:
                    info.Subject = ReadPlain<MapiContact>(file).Subject;
                    break;
                case MessageInfoType.Task:
                    info.Subject = ReadPlain<MapiTask>(file).Subject;
                    break;
            }
            return info;
        }

        // ---- reading items ----

        private string ItemFile(string uniqueUri, MessageInfoType type)
        {
            string file = ItemFile(uniqueUri);
            if (ItemType(file) != type)
                throw new InvalidOperationException("ErrorInvalidOperation: The item is not of type " + type + ": " + uniqueUri);
            return file;
        }

        // Any item comes as a message, as EWS hands out an item's MIME content: an appointment with its iCalendar, a
        // contact with its vCard, a task with its subject and body.
        public MailMessage FetchMessage(string uniqueUri)
        {
            string file = ItemFile(uniqueUri);
            switch (ItemType(file))
            {
                case MessageInfoType.Appointment:
                    var appointment = Appointment.Load(file);
                    var invitation = new MailMessage { Subject = appointment.Summary ?? string.Empty, Body = appointment.Description, From = appointment.Organizer };
                    invitation.AddAlternateView(appointment.RequestApointment());
                    return invitation;
                case MessageInfoType.Contact:
                    var contact = ReadPlain<MapiContact>(file);
                    var card = new MailMessage { Subject = contact.Subject ?? contact.NameInfo.DisplayName ?? string.Empty };
                    card.AddAttachment(new Attachment(card.Subject + ".vcf", Encoding.UTF8.GetBytes(contact.ToVCard()), "text/vcard"));
                    return card;
                case MessageInfoType.Task:
                    var task = ReadPlain<MapiTask>(file);
                    return new MailMessage { Subject = task.Subject ?? string.Empty, Body = task.Body ?? string.Empty };
            }
            var mime = MimeMessage.Load(file);
            mime.Headers.Remove("Status");
            using (var stream = new MemoryStream())
            {
                mime.WriteTo(stream);
                stream.Position = 0;
                return MailMessage.Load(stream);
            }
        }

        public Appointment FetchAppointment(string uniqueUri)
        {
            return Appointment.Load(ItemFile(uniqueUri, MessageInfoType.Appointment));
        }

        public MapiContact GetContact(string uniqueUri)
        {
            return ReadPlain<MapiContact>(ItemFile(uniqueUri, MessageInfoType.Contact));
        }

        public MapiTask[] FetchMapiTasks(IEnumerable<string> uniqueUris)
        {
            return uniqueUris.Select(u => ReadPlain<MapiTask>(ItemFile(u, MessageInfoType.Task))).ToArray();
        }

        // ---- writing items ----

        private static string NewItemName(string extension)
        {
            return DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + extension;
        }

        private string WriteMessage(string dir, MailMessage message, bool isRead)
        {
            string file = Path.Combine(dir, NewItemName(".eml"));
            using (var stream = File.Create(file))
            {
                if (isRead)
                {
                    var status = Encoding.ASCII.GetBytes("Status: RO\r\n");
                    stream.Write(status, 0, status.Length);
                }
                message.Save(stream, SaveOptions.DefaultEml);
            }
            return UriOf(file);
        }

        private string WriteItem(string dir, IMapiMessageItem item)
        {
            var contact = item as MapiContact;
            var task = item as MapiTask;
            var calendar = item as MapiCalendar;
            var message = item as MapiMessage;
            string file;
            if (contact != null)
                WritePlain(contact, file = Path.Combine(dir, NewItemName(".contact")));
            else if (task != null)
                WritePlain(task, file = Path.Combine(dir, NewItemName(".task")));
            else if (calendar != null)
                calendar.Save(file = Path.Combine(dir, NewItemName(".ics")), AppointmentSaveFormat.Ics);
            else if (message != null)
                return WriteMessage(dir, message.ToMailMessage(new MailConversionOptions()), (message.Flags & MapiMessageFlags.MSGFLAG_READ) != 0);
            else
                throw new NotSupportedException("ErrorInvalidOperation: The item kind is not supported: " + item);
            return UriOf(file);
        }

        // Appends the message unread and returns its URI.
        public string AppendMessage(string folderUri, MailMessage message)
        {
            return WriteMessage(FolderDir(folderUri), message, false);
        }

        // Stores the item the message holds (a message keeps its read flag). A message is always kept as sent.
        public string AppendMessage(string folderUri, MapiMessage message, bool markAsSent)
        {
            return WriteItem(FolderDir(folderUri), message.ToMapiMessageItem());
        }

        public string CreateItem(string folderUri, IMapiMessageItem item)
        {
            return WriteItem(FolderDir(folderUri), item);
        }

        // Stores the appointment in the mailbox's calendar and returns its URI.
        public string CreateAppointment(Appointment appointment)
        {
            var mail = new MailMessage();
            mail.AddAlternateView(appointment.RequestApointment());
            var item = MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat).ToMapiMessageItem();
            return WriteItem(FolderDir(GetMailboxInfo().CalendarUri), item);
        }

        public void SetReadFlag(string uniqueUri, bool isRead)
        {
            string file = ItemFile(uniqueUri, MessageInfoType.EMail);
            var mime = MimeMessage.Load(file);
            mime.Headers.Remove("Status");
            if (isRead)
                mime.Headers.Insert(0, new Header("Status", "RO"));
            mime.WriteTo(file);
        }

        public void DeleteItem(string uniqueUri, DeletionOptions deletionOptions)
        {
            // The deletionOptions argument is ignored in this stub. An item outside "Deleted
            // Items" is always moved there, and one already in it is deleted outright, whereas
            // Aspose.Email lets the options choose a permanent delete.
            string file = ItemFile(uniqueUri);
            string mailboxDir = Path.GetDirectoryName(file);
            while (!string.Equals(Path.GetDirectoryName(mailboxDir), hostDir, StringComparison.Ordinal))
                mailboxDir = Path.GetDirectoryName(mailboxDir);
            string deleted = Path.Combine(mailboxDir, "Deleted Items");
            Directory.CreateDirectory(deleted);
            if (string.Equals(Path.GetDirectoryName(file), deleted, StringComparison.Ordinal))
                File.Delete(file);
            else
                File.Move(file, Path.Combine(deleted, Path.GetFileName(file)));
        }

        public void Dispose()
        {
        }

        // ---- the plain form of contacts and tasks ----

        private static bool IsValue(Type type)
        {
            return type == typeof(string) || type == typeof(string[]) || type == typeof(byte[]) || type.IsPrimitive || type.IsEnum || type == typeof(DateTime);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    sb.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    sb.Append(text[i]);
                }
            }
            return sb.ToString();
        }

        private static IEnumerable<PropertyInfo> Stored(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        private static void WritePlain(object item, string file)
        {
            var sb = new StringBuilder();
            Flatten(item, string.Empty, sb, 0);
            File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
        }

        // One line for each value set on the item and its property sets.
        private static void Flatten(object obj, string prefix, StringBuilder sb, int depth)
        {
            foreach (var p in Stored(obj.GetType()))
            {
                object value = p.GetValue(obj);
                var type = p.PropertyType;
                if (value == null || (type.IsValueType && value.Equals(Activator.CreateInstance(type))))
                    continue;
                if (type == typeof(string[]))
                {
                    foreach (var s in (string[])value)
                        sb.Append(prefix).Append(p.Name).Append(": ").Append(Escape(s ?? string.Empty)).Append('\n');
                }
                else if (IsValue(type))
                {
                    string text = value is byte[] bytes ? Convert.ToBase64String(bytes)
                        : value is DateTime time ? time.ToString("o", CultureInfo.InvariantCulture)
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                    sb.Append(prefix).Append(p.Name).Append(": ").Append(Escape(text)).Append('\n');
                }
                else if (type.IsClass && depth < 3)
                {
                    Flatten(value, prefix + p.Name + ".", sb, depth + 1);
                }
            }
        }

        private static T ReadPlain<T>(string file) where T : new()
        {
            var item = new T();
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int colon = line.IndexOf(": ", StringComparison.Ordinal);
                if (colon < 0)
                    continue;
                var names = line.Substring(0, colon).Split('.');
                object target = item;
                PropertyInfo p = null;
                for (int i = 0; i < names.Length; i++)
                {
                    p = Stored(target.GetType()).FirstOrDefault(q => q.Name == names[i]);
                    if (p == null)
                        throw new InvalidDataException(file + ": unknown property " + line.Substring(0, colon));
                    if (i == names.Length - 1)
                        break;
                    object next = p.GetValue(target);
                    if (next == null)
                    {
                        next = Activator.CreateInstance(p.PropertyType);
                        p.SetValue(target, next);
                    }
                    target = next;
                }
                p.SetValue(target, Parse(p.PropertyType, Unescape(line.Substring(colon + 2)), p.GetValue(target)));
            }
            return item;
        }

        private static object Parse(Type type, string text, object current)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(string[]))
                return ((string[])current ?? new string[0]).Concat(new[] { text }).ToArray();
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace MacMBoxExport
{
    using System;
    using System.Collections.Generic;
    using Google.Apis.Gmail.v1;
    using Google.Apis.Gmail.v1.Data;
    using Google.Apis.Util;

    /// <summary>
    /// SOURCE provider that reads mail out of Gmail through the Gmail REST API. It lets a mailbox be
    /// exported without a password: only the signed-in Google account (or a delegated mailbox) is needed.
    ///
    /// Gmail has no message sequence numbers and no folder structure the way IMAP does, so this class maps
    /// that model onto Gmail's label model:
    ///   - A "folder" is a <see cref="Label"/> and the selected folder is served by walking every message
    ///     id carrying that label once (<see cref="LoadMessageIds(string, string)"/>).
    ///   - Message pointers are 1-based positions (<see cref="IdForSequence"/>) because the exporter drives
    ///     a sequential 1..Count loop; the position is resolved back to a real Gmail message id on demand.
    ///
    /// This provider is read-only: write operations are refused through <see cref="ThrowWriteNotSupported"/>.
    /// </summary>
    public static class GmailApiSource
    {
        /// <summary>Gmail user literal: the authenticated account, accepted anywhere an address is.</summary>
        private const string GmailUser = "me";

        /// <summary>The connected Gmail service, or null when not connected.</summary>
        private static GmailService _service;

        /// <summary>The mailbox being delegated, or null when using the signed-in account.</summary>
        private static string _delegatedUser;

        /// <summary>Label of the folder currently being walked.</summary>
        private static string _currentLabelId;

        /// <summary>Display name of the folder currently being walked.</summary>
        private static string _currentLabelName;

        /// <summary>Message ids of the currently selected folder.</summary>
        private static List<string> _currentMessageIds = new List<string>();

        /// <summary>Cached labels, indexed by their name (case-insensitive).</summary>
        private static readonly Dictionary<string, Label> LabelsByName =
            new Dictionary<string, Label>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True while connected.
        /// </summary>
        public static bool IsConnected => _service != null;

        /// <summary>
        /// Display name of the currently selected folder, or null when none is selected.
        /// </summary>
        public static string CurrentFolderName => _currentLabelName;

        /// <summary>
        /// Number of messages in the currently selected folder.
        /// </summary>
        public static int MessageCount => _currentMessageIds.Count;

        /// <summary>
        /// Connects using the already signed-in OAuth credential, or as the delegated mailbox when one is set.
        /// Returns true on success.
        /// </summary>
        public static bool Connect()
        {
            // Once a delegated mailbox is set, every Connect goes back to it. UseSignedInAccount
            // must be called first to reach the signed-in account.
            if (_delegatedUser != null)
                return ConnectAsUser(_delegatedUser);

            try
            {
                if (!GmailOAuthSource.IsSignedIn)
                {
                    LogDll.WriteErrorLog("GmailApiSource.Connect: not signed in - sign in with Google or Live first");
                    return false;
                }

                // Disposes the previous service and empties the label and id caches, so positions
                // and labels from an earlier account never resolve against this one. Disconnect
                // leaves _delegatedUser untouched.
                Disconnect();
                _service = new GmailService(new GmailService.Initializer {
                    HttpClientInitializer = GmailOAuthSource.Credential,
                    ApplicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1,
                });

                // Labels must be loaded before any folder call, because ResolveLabel and
                // ListFolders read only this cache.
                RefreshLabels();
                return true;
            }
            catch (Exception ex)
            {
                string exceptionText = string.Format(ConstantsDll.EXCEPTIONERRORFORMAT, ex);
                bool exitCode = LogDll.WriteErrorLog(string.Concat(
                    "GmailApiSource.Connect method: Connecting to Gmail API failed. ",
                    exceptionText, ConstantsDll.CALLSTACKNOTPRINTED));
                // If RefreshLabels throws after the service was built, the service is dropped so
                // IsConnected reports false. The label cache is already empty from Disconnect.
                _service = null;
                return false;
            }
        }

        /// <summary>
        /// Connects as a specific mailbox with service-account domain-wide delegation.
        /// </summary>
        public static bool ConnectAsUser(string userEmail)
        {
            try
            {
                Disconnect();
                // This is set before the attempt, so after a failure _delegatedUser stays set and
                // the next Connect retries the same delegation.
                _delegatedUser = userEmail;
                _service = new GmailService(new GmailService.Initializer
                {
                    HttpClientInitializer = GmailWorkspaceAdmin.CreateUserInitializer(userEmail),
                    ApplicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1,
                });

                RefreshLabels();
                return true;
            }
            catch (Exception ex)
            {
                string exceptionText = string.Format(ConstantsDll.EXCEPTIONERRORFORMAT, ex);
                LogDll.WriteErrorLog("GmailApiSource.ConnectAsUser method: delegating as '" + userEmail +
                    "' failed. " + exceptionText + ConstantsDll.CALLSTACKNOTPRINTED);
                _service = null;
                return false;
            }
        }

        /// <summary>The mailbox being delegated, or null when using the signed-in account.</summary>
        public static string DelegatedUser => _delegatedUser;

        /// <summary>
        /// Returns to the signed-in (OAuth) account after a ConnectAsUser.
        /// </summary>
        public static void UseSignedInAccount()
        {
            _delegatedUser = null;
        }

        /// <summary>
        /// Closes the connection and clears the label and message cache. Never throws.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                // Dispose failures are swallowed; the finally block still resets all state, so a
                // reconnect always starts empty.
                _service?.Dispose();
            }
            catch
            {
                // Ignore: Connect calls Disconnect unconditionally.
            }
            finally
            {
                _service = null;
                _currentLabelId = null;
                _currentLabelName = null;
                // The list is replaced rather than cleared, so a list reference taken earlier is
                // not changed underneath its holder.
                _currentMessageIds = new List<string>();
                lock (LabelsByName)
                {
                    LabelsByName.Clear();
                }
            }
        }

        /// <summary>
        /// Reloads the label list, indexed by the label name used to address a folder.
        /// </summary>
        private static void RefreshLabels()
        {
            // The network call runs outside the lock, so a slow request does not hold up readers
            // of the cache.
            ListLabelsResponse response = _service.Users.Labels.List(GmailUser).Execute();
            lock (LabelsByName)
            {
                LabelsByName.Clear();
                // With no labels returned the cache stays empty, and every folder lookup then
                // fails.
                if (response.Labels == null)
                    return;

                foreach (Label label in response.Labels)
                {
                    // Labels with blank names are skipped. Names that differ only in case collapse
                    // to one entry, and the last one listed wins.
                    if (!string.IsNullOrWhiteSpace(label.Name))
                        LabelsByName[label.Name] = label;
                }
            }
        }

        /// <summary>
        /// Lists the labels that act as folders, sorted by name.
        ///
        /// Category labels and the CHAT / UNREAD labels are not folders and are dropped.
        /// </summary>
        public static List<string> ListFolders()
        {
            EnsureConnected();

            List<string> folders = new List<string>();
            lock (LabelsByName)
            {
                foreach (Label label in LabelsByName.Values)
                {
                    // Non-folder labels map to null and are left out.
                    string name = ImapNameFor(label);
                    if (name != null)
                        folders.Add(name);
                }
            }

            // An ordinal case-insensitive sort keeps the order independent of culture.
            folders.Sort(StringComparer.OrdinalIgnoreCase);
            return folders;
        }

        /// <summary>
        /// Maps a Gmail label to the display name the rest of the exporter uses, or null for a label that is
        /// not a folder (Gmail's CATEGORY_* / CHAT / UNREAD labels).
        /// </summary>
        /// <remarks>
        /// The Gmail system labels are given fixed folder names; user labels keep their own name.
        /// </remarks>
        private static string ImapNameFor(Label label)
        {
            if (label == null || string.IsNullOrWhiteSpace(label.Id))
                return null;

            // System label ids are compared upper-cased; user labels fall through to their own
            // name below.
            switch (label.Id.ToUpperInvariant())
            {
                // INBOX keeps its upper-case IMAP name, unlike the other system folders.
                case "INBOX":     return "INBOX";
                case "SENT":      return "Sent";
                case "SPAM":      return "Junk";
                case "TRASH":     return "Trash";
                case "DRAFT":     return "Drafts";
                case "STARRED":   return "Starred";
                case "IMPORTANT": return "Important";
            }

            // These labels tag messages that also live in other folders, so they are not listed as
            // folders of their own.
            if (label.Id.StartsWith("CATEGORY_", StringComparison.Ordinal) ||
                label.Id.Equals("CHAT", StringComparison.Ordinal) ||
                label.Id.Equals("UNREAD", StringComparison.Ordinal))
            {
                return null;
            }

            return label.Name;
        }

        /// <summary>
        /// Number of messages in the given folder, or 0 when it cannot be read.
        /// </summary>
        public static int GetFolderMessageCount(string folderName)
        {
            try
            {
                EnsureConnected();
                Label label = ResolveLabel(folderName);
                if (label == null)
                    return 0;

                // A fresh Get is made for the count instead of trusting the cached label. A
                // missing MessagesTotal counts as 0.
                Label detail = _service.Users.Labels.Get(GmailUser, label.Id).Execute();
                // A missing count is reported as 0 messages.
                return detail?.MessagesTotal ?? 0;
            }
            catch (Exception ex)
            {
                string exceptionText = string.Format(ConstantsDll.EXCEPTIONERRORFORMAT, ex);
                LogDll.WriteErrorLog("GmailApiSource.GetFolderMessageCount method: Getting folder count failed. " +
                    exceptionText + ConstantsDll.CALLSTACKNOTPRINTED);
                return 0;
            }
        }

        /// <summary>
        /// The provider's name for the Trash/Bin folder.
        /// </summary>
        public static string TrashFolderName()
        {
            // Same name ImapNameFor gives the TRASH label.
            return "Trash";
        }

        /// <summary>
        /// Selects folder by name and walks every message it carries.
        /// </summary>
        public static bool SelectFolder(string folderName)
        {
            EnsureConnected();
            Label label = ResolveLabel(folderName);
            if (label == null)
            {
                LogDll.WriteErrorLog("GmailApiSource.SelectFolder method: No Gmail label matches folder '" +
                    folderName + "'." + ConstantsDll.CALLSTACKNOTPRINTED);
                return false;
            }

            _currentLabelId = label.Id;
            // This stores the name the caller passed, not the label's own name, so
            // CurrentFolderName echoes "Junk" for the SPAM label.
            _currentLabelName = folderName;
            // The whole id list is held in memory: one request per 500 ids, so a folder of 1,200
            // messages takes 3 pages.
            _currentMessageIds = LoadMessageIds(label.Id, null);
            return true;
        }

        /// <summary>
        /// Finds a cached label by its name, or by the display name <see cref="ImapNameFor"/> gives it.
        /// </summary>
        private static Label ResolveLabel(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
                return null;

            // Normalises both separator styles and strips edges, e.g. "\Work\Clients/" becomes
            // "Work/Clients", the nested-label form Gmail names use.
            string wanted = folderName.Replace('\\', '/').Trim().Trim('/');
            lock (LabelsByName)
            {
                // The exact label name is tried first, then the mapped display name. A user label
                // literally named "Junk" or "Sent" therefore wins over the system label that maps
                // to that name.
                if (LabelsByName.TryGetValue(wanted, out Label exact))
                    return exact;

                foreach (Label label in LabelsByName.Values)
                {
                    string display = ImapNameFor(label);
                    if (display != null && string.Equals(display, wanted, StringComparison.OrdinalIgnoreCase))
                        return label;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the 1-based positions of the messages in the currently selected folder.
        /// Search criteria are not applied (see <see cref="TranslateCriteria"/>).
        /// </summary>
        public static List<long> Search(string criteria)
        {
            EnsureConnected();

            // TranslateCriteria returns null for every input, so the id list from SelectFolder is
            // reused and the positions stay the same.
            string query = TranslateCriteria(criteria);
            if (query != null)
                _currentMessageIds = LoadMessageIds(_currentLabelId, query);

            // Positions run 1..Count; an empty or unselected folder yields an empty list.
            List<long> pointers = new List<long>(_currentMessageIds.Count);
            for (int pos = 1; pos <= _currentMessageIds.Count; pos++)
                pointers.Add(pos);

            return pointers;
        }

        /// <summary>
        /// Translates IMAP SEARCH criteria into a Gmail query.
        /// </summary>
        /// <remarks>
        /// Blank / ALL means "every message in the folder". Any other criteria is logged as unsupported and
        /// every message in the folder is counted.
        /// </remarks>
        private static string TranslateCriteria(string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
                return null;

            string upper = criteria.Trim().ToUpperInvariant();
            // "1:*" is the IMAP range for every message, treated like ALL.
            if (upper == "ALL" || upper == "1:*")
                return null;

            bool queryOk = LogDll.WriteErrorLog("GmailApiSource.Search method: Search criteria '" + criteria +
                "' is not supported by the Gmail API source, so it counts every message in the folder " +
                "(Gmail has no equivalent of IMAP SEARCH)." + ConstantsDll.CALLSTACKNOTPRINTED);

            return null;
        }

        /// <summary>
        /// Walks every id carrying the label (optionally narrowed by the query), following page tokens.
        /// </summary>
        private static List<string> LoadMessageIds(string labelId, string query)
        {
            List<string> ids = new List<string>();
            // With no folder selected there is no label to filter on, so nothing is listed.
            if (string.IsNullOrWhiteSpace(labelId))
                return ids;

            string pageToken = null;
            do
            {
                UsersResource.MessagesResource.ListRequest listRequest = _service.Users.Messages.List(GmailUser);
                listRequest.LabelIds = new Repeatable<string>(new string[] { labelId });
                // 500 is the page size requested per call; fewer pages mean fewer round trips.
                listRequest.MaxResults = 500;
                // Without this, a label-filtered list skips messages in Spam and Trash, so the
                // Junk and Trash folders would walk as empty.
                listRequest.IncludeSpamTrash = true;
                listRequest.PageToken = pageToken;
                if (!string.IsNullOrWhiteSpace(query))
                    listRequest.Q = query;

                ListMessagesResponse response = listRequest.Execute();
                if (response.Messages != null)
                {
                    foreach (Message message in response.Messages)
                        ids.Add(message.Id);
                }

                // The loop ends only when Gmail returns no next-page token.
                pageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));

            return ids;
        }

        /// <summary>
        /// Resolves a 1-based folder position back to the real Gmail message id at that position.
        /// An out-of-range position is reported rather than guessed at.
        /// </summary>
        private static string IdForSequence(long sequenceNumber)
        {
            int index = (int)(sequenceNumber - 1);
            // Positions are only meaningful against the list loaded by the last SelectFolder.
            // Selecting another folder or reconnecting remaps every position, so the caller must
            // not carry pointers across a selection. Position 1 maps to index 0.
            if (index < 0 || index >= _currentMessageIds.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(sequenceNumber),
                    "Sequence number " + sequenceNumber + " is outside the range of folder '" +
                    _currentLabelName + "'.");
            }

            return _currentMessageIds[index];
        }

        /// <summary>
        /// Metadata flags for the message at the 1-based position.
        /// </summary>
        /// <remarks>
        /// Uses the metadata format so only the small envelope block is transferred here; the full MIME is
        /// fetched separately by <see cref="DownloadEntireMessage"/>.
        /// </remarks>
        public static SourceEnvelope DownloadEnvelope(long sequenceNumber)
        {
            EnsureConnected();
            string id = IdForSequence(sequenceNumber);

            UsersResource.MessagesResource.GetRequest getRequest = _service.Users.Messages.Get(GmailUser, id);
            // The metadata format carries labelIds without the body, which is all the read and
            // flag state needs.
            getRequest.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
            Message message = getRequest.Execute();

            // A message with no labels counts as read and unflagged.
            IList<string> labels = message.LabelIds ?? new List<string>();
            return new SourceEnvelope
            {
                Uid = message.Id,
                IsRead = !labels.Contains("UNREAD"),
                IsFlagged = labels.Contains("STARRED"),
            };
        }

        /// <summary>
        /// Entire message as MailBee MailMessage.
        /// </summary>
        /// <remarks>
        /// The raw field holds the complete MIME message, base64URL-encoded by Gmail; it is decoded and
        /// loaded into MailBee unchanged.
        /// </remarks>
        public static MailBee.Mime.MailMessage DownloadEntireMessage(long sequenceNumber)
        {
            EnsureConnected();
            string id = IdForSequence(sequenceNumber);

            UsersResource.MessagesResource.GetRequest getRequest = _service.Users.Messages.Get(GmailUser, id);
            getRequest.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;
            Message message = getRequest.Execute();

            // An empty raw field is reported here instead of loading an empty message.
            if (string.IsNullOrEmpty(message.Raw))
                throw new InvalidOperationException("GmailApiSource: message '" + id + "' returned no raw content.");

            byte[] rfc822Bytes = Base64UrlDecode(message.Raw);

            MailBee.Mime.MailMessage mbMail = new MailBee.Mime.MailMessage();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(rfc822Bytes))
            {
                // The stream is disposed once loading returns, so the loaded message must not
                // depend on it afterwards.
                mbMail.LoadMessage(stream);
            }

            return mbMail;
        }

        /// <summary>
        /// Aspose MailMessage plus read state for the message at the 1-based position.
        /// </summary>
        public static Aspose.Email.MailMessage DownloadMessageAspose(long sequenceNumber, ref bool isRead)
        {
            EnsureConnected();
            string id = IdForSequence(sequenceNumber);

            UsersResource.MessagesResource.GetRequest getRequest = _service.Users.Messages.Get(GmailUser, id);
            getRequest.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;
            Message message = getRequest.Execute();

            if (string.IsNullOrEmpty(message.Raw))
                throw new InvalidOperationException("GmailApiSource: message '" + id + "' returned no raw content.");

            IList<string> labels = message.LabelIds ?? new List<string>();
            // isRead is written before decoding, so the caller's value changes even if decoding or
            // loading then throws.
            isRead = !labels.Contains("UNREAD");

            byte[] rfc822Bytes = Base64UrlDecode(message.Raw);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(rfc822Bytes))
            {
                // Load finishes before the using block disposes the stream.
                return Aspose.Email.MailMessage.Load(stream);
            }
        }

        /// <summary>
        /// Decodes Gmail's base64URL (RFC 4648 par 5) text, restoring the '+' '/' characters
        /// .NET's <see cref="Convert.FromBase64String"/> expects, and re-adding padding if it was stripped.
        /// </summary>
        private static byte[] Base64UrlDecode(string value)
        {
            // Padding example: 6 remaining characters give 6 % 4 = 2, so "==" is added; 7 give 3,
            // so "=" is added. A remainder of 0 needs nothing. A remainder of 1 is never valid
            // base64 and is passed through for FromBase64String to reject with a FormatException.
            string text = value.Replace('-', '+').Replace('_', '/');
            switch (text.Length % 4)
            {
                case 2: text += "=="; break;
                case 3: text += "="; break;
            }

            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// Refuses a write operation: this source is read-only.
        /// </summary>
        public static void ThrowWriteNotSupported(string operation)
        {
            // This always throws; callers reaching a write path stop here.
            throw new NotSupportedException("Gmail API source is read-only: the Gmail API cannot perform '" +
                operation + "'. Switch source to IMAP to change messages.");
        }

        /// <summary>Refuses a call made while not connected rather than silently exporting nothing.</summary>
        private static void EnsureConnected()
        {
            // Every public read goes through this, so a missing Connect fails loudly instead of
            // exporting zero messages.
            if (_service == null)
                throw new InvalidOperationException("GmailApiSource: not connected - call Connect() first.");
        }

        /// <summary>
        /// Provider-neutral metadata for one message.
        /// </summary>
        public sealed class SourceEnvelope
        {
            /// <summary>Gmail message id.</summary>
            public string Uid;

            /// <summary>True when the message does not carry the UNREAD label.</summary>
            public bool IsRead;

            /// <summary>
            /// True when the message carries Gmail's STARRED label.
            /// </summary>
            public bool IsFlagged;
        }
    }
}

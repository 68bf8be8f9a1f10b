/*
 * Connects to a Gmail account through the installed-app OAuth flow, keeps one shared service
 * client and a name-keyed label cache, and writes messages into the mailbox under labels built
 * from folder paths. LoginAsync must succeed first: it stores the service and credential in static
 * fields and fills the label cache, which the other public operations rely on through
 * EnsureLoggedIn. Uploads resolve a folder path to a label by reusing a cached system label,
 * creating missing nested user labels, or nesting under INBOX or [Gmail]. The message is then
 * serialized to RFC 822 bytes and sent with messages.insert. API calls go through retry loops with
 * doubling delays that repeat only failures judged transient, and LogoutAsync revokes and deletes
 * the token and drops the shared state.
 */
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using MailBee.Mime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    /// <summary>
    /// Signs in to Gmail with OAuth, creates labels and uploads messages into them.
    /// </summary>
    public static class GmailOAuthHelper
    {
        // The 'me' alias is everywhere the Gmail REST API expects, so we keep a
        // local constant rather than hard-coding it in every call.
        private const string GmailUser = "me";

        /// <summary>
        /// Key under which the OAuth token is saved in the file store when the caller passes a
        /// blank key.
        /// </summary>
        private const string DefaultTokenKey = "gmail-user";

        // Labels Gmail reserves for its own use.
        private static readonly HashSet<string> ReservedLabelNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "INBOX", "SPAM", "TRASH", "UNREAD", "STARRED", "IMPORTANT", "SENT", "DRAFT", "CHAT", "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS"
        };

        /// <summary>
        /// Used both as the mapped value for the All Mail style folders and as the second entry of
        /// FallbackParentLabels.
        /// </summary>
        private const string GmailNamespaceLabel = "[Gmail]";

        private const string ImapNamespaceLabel = "[IMAP]";

        /// <summary>
        /// Maps system folder names to the Gmail system label they stand for.
        /// </summary>
        private static readonly Dictionary<string, string> SystemLabelIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "INBOX", "INBOX" },
            { '[' + GmailNamespaceLabel + ']', GmailNamespaceLabel },
            { "[Gmail]/All Mail", GmailNamespaceLabel },
            { "[Gmail]/All_Mail", GmailNamespaceLabel },
            { "[Gmail]/Bin", "TRASH" },
            { "[Gmail]/Drafts", "DRAFT" },
            { "[Gmail]/Important", "IMPORTANT" },
            { "[Gmail]/Sent Mail", "SENT" },
            { "[Gmail]/Sent_Mail", "SENT" },
            { "[Gmail]/Spam", "SPAM" },
            { "[Gmail]/Starred", "STARRED" },
            { "[Gmail]/Trash", "TRASH" },
            { "[IMAP]", ImapNamespaceLabel },
            { "[IMAP]/Archive", ImapNamespaceLabel },
            { "[IMAP]/Deleted Messages", "TRASH" },
            { "[IMAP]/Drafts", "DRAFT" },
            { "[IMAP]/Junk", "SPAM" },
            { "[IMAP]/Sent", "SENT" },
            { "[IMAP]/Trash", "TRASH" }
        };

        /// <summary>
        /// Set only by a LoginAsync that gets past AuthorizeAsync and cleared by DisposeServices;
        /// IsLoggedIn tests only this field, while EnsureLoggedIn also requires _credential.
        /// </summary>
        private static GmailService? _gmailService;
        private static UserCredential? _credential;
        /// <summary>
        /// Token store, folder and key come from the last LoginAsync; DisposeServices leaves them
        /// set, and the next LoginAsync overwrites them.
        /// </summary>
        private static FileDataStore? _tokenStore;
        private static string? _tokenStoragePath;
        private static string? _tokenUserKey;
        /// <summary>
        /// Serializes LoginAsync and LogoutAsync so neither rebuilds or drops the shared service
        /// while the other is in the middle of it; other operations do not take it.
        /// </summary>
        private static readonly SemaphoreSlim LoginLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Label name to label, compared case-insensitively, rebuilt wholesale from labels.list and
        /// read by TryResolveSystemLabel and TryCreateFolderPathAsync; every access locks on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, Label> LabelCache = new Dictionary<string, Label>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Number of retries after the first try, shared by ExecuteWithRetryAsync and
        /// UploadRawMessageAsync. With 3 and a 1 s start delay a call runs at most four times,
        /// waiting 1, 2 and 4 seconds in between; 0 disables retries.
        /// </summary>
        public static int MaxRetryAttempts = 3;
        public static TimeSpan InitialRetryDelay = TimeSpan.FromSeconds(1d);

        /// <summary>
        /// Parents a label path is nested under, in order, when it cannot be
        /// created as given.
        /// </summary>
        private static readonly string[] FallbackParentLabels = new string[] { "INBOX", GmailNamespaceLabel };

        /// <summary>
        /// Last labels.create failure seen while building a folder path, carried
        /// as the inner exception when no attempt succeeds.
        /// </summary>
        private static Exception? _lastCreateFailure;

        /// <summary>
        /// Resolve a Gmail system-owned label (INBOX, [Gmail]/All&nbsp;Mail,
        /// [Gmail]/Sent&nbsp;Mail, [IMAP]/Archive, ...) to its cached label without
        /// ever calling labels.create.
        /// </summary>
        private static Label? TryResolveSystemLabel(string folderName)
        {
            // Returns null for blank input; CreateFolderAsync then fails in NormalizeFolderName.
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return null;
            }

            // Same slash handling as NormalizeFolderName but without segment cleanup, so
            // '\[Gmail]\Spam\' becomes '[Gmail]/Spam' and matches, while a doubled slash inside
            // the path does not.
            string normalized = folderName.Replace('\\', '/').Trim().Trim('/');
            if (!SystemLabelIds.TryGetValue(normalized, out string? labelId))
            {
                return null;
            }

            // The map yields a label Id, not a name, so the name-keyed cache is scanned for a
            // label with that Id. If the last labels.list returned no such label, null comes back
            // and CreateFolderAsync treats the folder as an ordinary path.
            lock (LabelCache)
            {
                foreach (Label label in LabelCache.Values)
                {
                    if (label != null && string.Equals(label.Id, labelId, StringComparison.OrdinalIgnoreCase))
                    {
                        return label;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the logged in Gmail service.
        /// </summary>
        public static GmailService GmailService
        {
            get
            {
                // EnsureLoggedIn throws InvalidOperationException until LoginAsync has succeeded,
                // so this return only runs with a live service.
                EnsureLoggedIn();
                return _gmailService!;
            }
        }

        /// <summary>
        /// True as soon as a service object exists; it checks neither the credential nor whether
        /// the token is still valid.
        /// </summary>
        public static bool IsLoggedIn => _gmailService != null;

        /// <summary>
        /// Set from the profile call in LoginAsync and reset to null by DisposeServices.
        /// </summary>
        public static string? LoggedInEmailAddress { get; private set; }

        /// <summary>
        /// Validates and trims the inputs, then under LoginLock drops any previous session,
        /// authorizes through the stored token or the browser, builds the Gmail client, reads the
        /// profile address and fills the label cache. Returns the account's email address. Any
        /// failure after the lock is taken disposes the half-built session and rethrows.
        /// </summary>
        public static async Task<string> LoginAsync(string clientId, string clientSecret, string tokenStoragePath, string tokenUserKey = DefaultTokenKey, CancellationToken cancellationToken = default, bool forceInteractiveLogin = true)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException("OAuth 2.0 Client ID is required. It should look like 123456789012-abc12345def.apps.googleusercontent.com.", nameof(clientId));
            }

            if (string.IsNullOrWhiteSpace(clientSecret))
            {
                throw new ArgumentException("OAuth 2.0 Client Secret is required.", nameof(clientSecret));
            }

            if (string.IsNullOrWhiteSpace(tokenStoragePath))
            {
                throw new ArgumentException("Token storage path is required.", nameof(tokenStoragePath));
            }

            clientId = clientId.Trim();
            clientSecret = clientSecret.Trim();
            tokenStoragePath = tokenStoragePath.Trim();

            // Checked after trimming, so surrounding whitespace in a pasted ID is tolerated, while
            // anything else, such as a bare project number, is rejected before any network call.
            if (!clientId.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("OAuth 2.0 Client ID should end with .apps.googleusercontent.com. Copy it from the Desktop app OAuth client in Google Cloud, not the Gmail API service ID or the project number.", nameof(clientId));
            }

            // The wait honours the token; a cancelled wait throws before the try block, so a lock
            // that was never acquired is not released.
            await LoginLock.WaitAsync(cancellationToken);
            try
            {
                // Dispose any previously created service before building a new one.
                DisposeServices();

                // FileDataStore writes its token files into this folder; creating it when it
                // already exists is harmless.
                _ = Directory.CreateDirectory(tokenStoragePath);

                // Read, label management and message insert cover the getProfile, labels.list,
                // labels.create and messages.insert calls made here.
                IEnumerable<string> scopes = new[] {
                    GmailService.Scope.GmailReadonly,
                    GmailService.Scope.GmailLabels,
                    GmailService.Scope.GmailInsert
                };

                var clientSecrets = new ClientSecrets
                {
                    ClientId = clientId!,
                    ClientSecret = clientSecret!
                };

                _tokenStoragePath = tokenStoragePath;
                // A blank key falls back to DefaultTokenKey, so a login with a blank key and one
                // with the default key share one stored token.
                _tokenUserKey = string.IsNullOrWhiteSpace(tokenUserKey) ? DefaultTokenKey : tokenUserKey.Trim();
                // fullPath: true makes the store use the folder exactly as given rather than a
                // folder under the user's application data directory.
                _tokenStore = new FileDataStore(_tokenStoragePath, fullPath: true);

                // A forced interactive login wipes the saved token so the Google
                // consent screen is shown again.
                if (forceInteractiveLogin)
                {
                    // Must follow the assignment of _tokenStore, because ClearStoredTokenAsync
                    // does nothing while that field is null.
                    await ClearStoredTokenAsync(_tokenUserKey);
                }

                var flowInitializer = new GoogleAuthorizationCodeFlow.Initializer
                {
                    ClientSecrets = clientSecrets,
                    Scopes = scopes,
                    DataStore = _tokenStore
                };

                if (forceInteractiveLogin)
                {
                    // Asks Google to show the consent screen even for an account that has already
                    // granted access.
                    flowInitializer.Prompt = "consent";
                }

                var codeFlow = new GoogleAuthorizationCodeFlow(flowInitializer);

                var receiver = new LocalServerCodeReceiver();

                var broker = new AuthorizationCodeInstalledApp(codeFlow, receiver);

                // Uses the saved token for this key when one exists; otherwise opens the browser,
                // receives the code on a local loopback listener and saves the new token in
                // _tokenStore.
                _credential = await broker.AuthorizeAsync(_tokenUserKey, cancellationToken);

                // The credential is the HTTP initializer, so every request carries the access
                // token and refreshes it when needed.
                _gmailService = new GmailService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = _credential,
                    ApplicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1
                });

                UsersResource.GetProfileRequest profileRequest = _gmailService.Users.GetProfile(GmailUser);
                // Goes through the retry wrapper, so transient failures here are repeated before
                // the login counts as failed.
                Profile? profile = await ExecuteWithRetryAsync(ct => profileRequest.ExecuteAsync(ct), cancellationToken);

                LoggedInEmailAddress = profile?.EmailAddress;

                // Fills the cache that TryResolveSystemLabel and TryCreateFolderPathAsync read; a
                // failure here is only logged, so login can still succeed with an empty cache.
                await RefreshLabelCacheAsync(cancellationToken);

                return LoggedInEmailAddress!;
            }
            catch
            {
                // Clears the service, credential, address and label cache so a failed login does
                // not leave IsLoggedIn true.
                DisposeServices();
                throw;
            }
            finally
            {
                // Runs on every path, including the rethrow above.
                _ = LoginLock.Release();
            }
        }

        /// <summary>
        /// Deletes the token for the key, then empties the whole store folder, so tokens saved
        /// under other keys in that folder go too. Each step logs and swallows its own failure, so
        /// the second runs even if the first fails and login continues either way.
        /// </summary>
        private static async Task ClearStoredTokenAsync(string tokenUserKey)
        {
            try
            {
                if (_tokenStore != null && !string.IsNullOrWhiteSpace(tokenUserKey))
                {
                    await _tokenStore.DeleteAsync<TokenResponse>(tokenUserKey);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Clearing the stored Gmail token failed: {0}", ex);
                _ = LogDll.WriteErrorLog(ConstantsDll.BUGHEAD + message + " (DeleteAsync)");
            }

            try
            {
                if (_tokenStore != null)
                {
                    await _tokenStore.ClearAsync();
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Clearing the stored Gmail token failed: {0}", ex);
                _ = LogDll.WriteErrorLog(ConstantsDll.BUGHEAD + message + " (ClearAsync)");
            }
        }

        /// <summary>
        /// Revokes the current credential from Google, wipes the persisted token
        /// store and drops the service clients. The next login will then always
        /// prompt for consent again.
        /// </summary>
        public static async Task LogoutAsync()
        {
            // Not cancellable; waits for any running login to finish before tearing down.
            await LoginLock.WaitAsync();
            try
            {
                // Revocation is tried only when a refresh token is held, and its failure is
                // ignored so the local cleanup below still runs.
                if (_credential?.Token != null
                    && !string.IsNullOrWhiteSpace(_credential.Token.RefreshToken))
                {
                    try
                    {
                        _ = await _credential.RevokeTokenAsync(CancellationToken.None);
                    }
                    catch
                    {
                        // best effort - the token may already be invalid
                    }
                }

                if (_tokenStore != null && !string.IsNullOrWhiteSpace(_tokenUserKey))
                {
                    // Unlike in ClearStoredTokenAsync this delete is not guarded, so a store
                    // failure reaches the caller, though the finally block still disposes the
                    // services.
                    await _tokenStore.DeleteAsync<TokenResponse>(_tokenUserKey);
                }

                if (!string.IsNullOrWhiteSpace(_tokenStoragePath) && Directory.Exists(_tokenStoragePath))
                {
                    try
                    {
                        // Removes the whole token folder, including tokens saved under any other
                        // key.
                        Directory.Delete(_tokenStoragePath, recursive: true);
                    }
                    catch
                    {
                        // non-fatal - a stale on-disk folder is harmless once the
                        // token entry and services have been cleared
                    }
                }
            }
            finally
            {
                // Runs even when the token deletion throws, so the in-memory session always ends.
                DisposeServices();
                _ = LoginLock.Release();
            }
        }

        /// <summary>
        /// Drops the service and cache without taking LoginLock and without touching stored tokens,
        /// so a later LoginAsync with forceInteractiveLogin false can reuse the saved token.
        /// </summary>
        public static void Dispose() => DisposeServices();

        /// <summary>
        /// Returns the label for a folder path: a cached system label when the path names one,
        /// otherwise the leaf of the path created level by level. If Gmail refuses the path, it is
        /// retried nested under each FallbackParentLabels entry in order; when every try fails it
        /// throws with the last recorded create failure as inner exception.
        /// </summary>
        public static async Task<Label> CreateFolderAsync(string folderName, CancellationToken cancellationToken = default)
        {
            EnsureLoggedIn();

            // A system-owned label already exists; never round-trip it through
            // labels.create.
            Label? existing = TryResolveSystemLabel(folderName);
            if (existing != null)
            {
                return existing;
            }

            // Throws ArgumentException for blank input or for a path with no segment left after
            // cleanup, so the length check below is a second guard.
            string path = NormalizeFolderName(folderName);
            string[] parts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                throw new ArgumentException("A Gmail label path with at least one segment is required.");
            }

            if (parts.Length > 1)
            {
                // Worked case: '[IMAP]/Work' is not mapped itself, but its first segment '[IMAP]'
                // is, so it becomes 'INBOX/[IMAP]/Work' before any create. 'INBOX/Work' is left as
                // is because INBOX is the first fallback parent, and a single-segment path is
                // never rewritten here.
                if (SystemLabelIds.ContainsKey(parts[0]) && !string.Equals(parts[0], FallbackParentLabels[0], StringComparison.OrdinalIgnoreCase))
                {
                    parts = Nest(FallbackParentLabels[0], parts);
                    _ = LogDll.WriteErrorLog("CreateFolderAsync: Leading path segment is system-owned and is nested under a fallback parent. Input '" + folderName + "' normalized to '" + string.Join("/", parts) + "'.");
                }
            }

            // Full path first.
            Label? created = await TryCreateFolderPathAsync(parts, cancellationToken);
            if (created != null)
            {
                return created;
            }

            // Then nested under each fallback parent in turn.
            foreach (string parentLabel in FallbackParentLabels)
            {
                // For 'INBOX/[IMAP]/Work' the INBOX try is skipped and only
                // '[Gmail]/INBOX/[IMAP]/Work' is tried.
                if (string.Equals(parts[0], parentLabel, StringComparison.OrdinalIgnoreCase))
                {
                    // The path already lives under this parent; retrying the
                    // identical path would accomplish nothing.
                    continue;
                }

                string[] nested = Nest(parentLabel, parts);
                created = await TryCreateFolderPathAsync(nested, cancellationToken);
                if (created != null)
                {
                    _ = LogDll.WriteErrorLog("CreateFolderAsync: '" + string.Join("/", parts) + "' fell back to under '" + string.Join("/", nested) + "'.");
                    return created;
                }
            }

            // Static and not reset here, so it holds the failure last recorded by any
            // TryCreateFolderPathAsync call, or null if none recorded one.
            Exception? fallbackFailure = _lastCreateFailure;

            throw new InvalidOperationException(
                "Gmail refused to create label '" + string.Join("/", parts) + "'. "
                + "The path is system-owned or filtered out of labels.list by the active OAuth scopes, "
                + "so the folder must live under an existing label and cannot be created directly.",
                fallbackFailure);
        }

        /// <summary>
        /// Prepends a parent label to a segment path.
        /// </summary>
        private static string[] Nest(string parent, string[] parts)
        {
            // For parent 'INBOX' and ['Work','Sub'] the result is ['INBOX','Work','Sub']; the
            // input array is left unchanged.
            string[] nested = new string[parts.Length + 1];
            nested[0] = parent;
            Array.Copy(parts, 0, nested, 1, parts.Length);
            return nested;
        }

        /// <summary>
        /// Walks a normalized label path, creating every label Gmail does not
        /// know yet. Returns null when Gmail refuses one of them.
        /// </summary>
        private static async Task<Label?> TryCreateFolderPathAsync(string[] parts, CancellationToken cancellationToken)
        {
            string currentPath = string.Empty;
            Label? currentLabel = null;

            foreach (string part in parts)
            {
                // Gmail nests labels by slash-separated names, so ['Work','Sub'] visits 'Work' and
                // then 'Work/Sub', and each missing prefix is created before its child; the label
                // of the last prefix is returned.
                string nextPath = string.IsNullOrEmpty(currentPath) ? part : currentPath + "/" + part;
                Label? resolved;
                lock (LabelCache)
                {
                    // A cache hit means the label exists and no create call is made; the cache is
                    // only as fresh as the last labels.list.
                    LabelCache.TryGetValue(nextPath, out resolved);
                }

                if (resolved == null)
                {
                    // New labels are shown both in the label list and in the message list.
                    Label newLabel = new Label
                    {
                        Name = nextPath,
                        LabelListVisibility = "labelShow",
                        MessageListVisibility = "show",
                        Type = "user"
                    };

                    try
                    {
                        // The retry wrapper already repeats transient failures, so exceptions
                        // reaching the handlers below are permanent or have used up the retries.
                        // Created labels are not added to the cache, so a later path sharing this
                        // prefix finds it only after a refresh or through the clash branch below.
                        resolved = await ExecuteWithRetryAsync(ct => _gmailService!.Users.Labels.Create(newLabel, GmailUser).ExecuteAsync(ct), cancellationToken);
                    }
                    catch (GoogleApiException gApiEx)
                    {
                        // Only the first error's reason is checked. When it reports a name clash,
                        // the cache is reloaded and the label looked up again, so a label that
                        // already exists is reused instead of failing the walk.
                        string reason = gApiEx.Error?.Errors?.FirstOrDefault()?.Reason ?? string.Empty;
                        if (reason.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0
                            || reason.IndexOf("conflict", StringComparison.OrdinalIgnoreCase) >= 0
                            || reason.IndexOf("duplicate", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            await RefreshLabelCacheAsync(cancellationToken);
                            lock (LabelCache)
                            {
                                LabelCache.TryGetValue(nextPath, out resolved);
                            }
                        }

                        // Any other refusal, or a clash the reload could not resolve, ends this
                        // attempt with null and records the exception for CreateFolderAsync's
                        // final error.
                        if (resolved == null)
                        {
                            _ = LogDll.WriteErrorLog("TryCreateFolderPathAsync: createLabel('" + nextPath + "') rejected by Gmail: " + reason);
                            _lastCreateFailure = gApiEx;
                            return null;
                        }
                    }
                    catch (Exception outerEx)
                    {
                        // Non-Google errors, such as cancellation or network failures that
                        // outlasted the retries, are logged and escape CreateFolderAsync without
                        // trying the fallback parents.
                        _ = LogDll.WriteErrorLog("TryCreateFolderPathAsync: createLabel('" + nextPath + "') raised " + outerEx.GetType().Name + ": " + outerEx.Message);
                        throw;
                    }
                }

                // Advancing only after a prefix resolves keeps currentPath equal to a label Gmail
                // has.
                currentPath = nextPath;
                currentLabel = resolved;
            }

            return currentLabel;
        }

        /// <summary>
        /// Lists every label and replaces the cache with those that have a name. Unlike
        /// RefreshLabelCacheAsync, failures reach the caller and the list is returned; a null
        /// Labels property yields an empty list and an empty cache.
        /// </summary>
        public static async Task<IReadOnlyList<Label>> GetAllLabelsAsync(CancellationToken cancellationToken = default)
        {
            EnsureLoggedIn();

            UsersResource.LabelsResource.ListRequest request = _gmailService!.Users.Labels.List(GmailUser);
            ListLabelsResponse response = await ExecuteWithRetryAsync(ct => request.ExecuteAsync(ct), cancellationToken);

            List<Label> labels = response.Labels != null ? response.Labels.ToList() : new List<Label>();

            lock (LabelCache)
            {
                LabelCache.Clear();
                foreach (Label label in labels)
                {
                    if (!string.IsNullOrWhiteSpace(label.Name))
                    {
                        LabelCache[label.Name] = label;
                    }
                }
            }

            return labels;
        }

        /// <summary>
        /// Same rebuild as GetAllLabelsAsync, but failures are logged and swallowed. The cache is
        /// cleared only after a response has arrived, so a failed call keeps the previous entries.
        /// </summary>
        private static async Task RefreshLabelCacheAsync(CancellationToken cancellationToken)
        {
            try
            {
                UsersResource.LabelsResource.ListRequest request = _gmailService!.Users.Labels.List(GmailUser);
                ListLabelsResponse response = await ExecuteWithRetryAsync(ct => request.ExecuteAsync(ct), cancellationToken);

                lock (LabelCache)
                {
                    LabelCache.Clear();
                    if (response.Labels != null)
                    {
                        foreach (Label label in response.Labels)
                        {
                            if (!string.IsNullOrWhiteSpace(label.Name))
                            {
                                // A later label whose name matches an earlier one
                                // case-insensitively overwrites it.
                                LabelCache[label.Name] = label;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = LogDll.WriteErrorLog("Gmail label cache refresh failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes a folder path into a Gmail label path: backslashes become
        /// '/', runs of '/' collapse, control and invisible characters are
        /// replaced, segments are trimmed and empty segments are dropped.
        /// </summary>
        private static string NormalizeFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentException("A Gmail label path with at least one segment is required.", nameof(folderName));
            }

            // Worked case: '\Work//Sub.\' becomes '/Work//Sub./', then 'Work//Sub.' after trimming
            // slashes, 'Work/Sub.' after collapsing, and 'Work/Sub' once the segment's trailing
            // dot is trimmed.
            string normalized = folderName.Replace('\\', '/').Trim();
            // Each of these characters becomes a space inside a segment and disappears if it ends
            // up at a segment edge, where the trim below removes it.
            char[] sanitizeChars = { Convert.ToChar(0x0000FEFF), Convert.ToChar(0x0000A0), '\0', '\n', '\r', '\t', (char)160 };
            normalized = normalized.Trim('/');

            // Collapse back-to-back "/" so no empty segment reaches Gmail.
            while (normalized.Contains("//"))
            {
                // Repeats because one Replace pass turns '///' into '//'.
                normalized = normalized.Replace("//", "/");
            }

            string[] parts = normalized.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            var collapsed = new List<string>();

            foreach (string segment in parts)
            {
                string cleaned = segment;
                foreach (char c in sanitizeChars)
                {
                    cleaned = cleaned.Replace(c, ' ');
                }

                cleaned = cleaned.Trim();
                // Dots are stripped after whitespace, so a segment made only of dots and spaces is
                // dropped.
                cleaned = cleaned.Trim('.');

                if (!string.IsNullOrWhiteSpace(cleaned)) { collapsed.Add(cleaned); }
            }

            if (collapsed.Count == 0)
            {
                // Reached when every segment was empty after cleanup, as with '/ . /'.
                throw new ArgumentException("A Gmail label path with at least one segment is required.", nameof(folderName));
            }

            return string.Join("/", collapsed);
        }

        /// <summary>
        /// The folder is resolved first, creating its label if needed, before the message is
        /// serialized; a blank folder name means no custom label.
        /// </summary>
        public static async Task<Message> UploadMessageAsync(MailMessage mailMessage, string folderName, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            if (mailMessage == null)
            {
                throw new ArgumentNullException(nameof(mailMessage));
            }

            string? labelId = await ResolveLabelIdAsync(folderName, cancellationToken);

            using (var memoryStream = new MemoryStream())
            {
                // Saving leaves the stream at its end; rewinding to 0 makes the whole message the
                // upload body and the position that retries return to.
                _ = mailMessage.SaveMessage(memoryStream);
                memoryStream.Position = 0;

                return await UploadRawMessageAsync(memoryStream, labelId, addToInbox, markAsRead, cancellationToken);
            }
        }

        /// <summary>
        /// The label's Id is used as given without checking it against Gmail; a null label leaves
        /// only the labels the addToInbox and markAsRead flags add.
        /// </summary>
        public static async Task<Message> UploadMessageAsync(MailMessage mailMessage, Label? destinationLabel, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            if (mailMessage == null)
            {
                throw new ArgumentNullException(nameof(mailMessage));
            }

            using (var memoryStream = new MemoryStream())
            {
                _ = mailMessage.SaveMessage(memoryStream);
                memoryStream.Position = 0;

                return await UploadRawMessageAsync(memoryStream, destinationLabel?.Id, addToInbox, markAsRead, cancellationToken);
            }
        }

        public static async Task<Message> UploadMessageAsync(Aspose.Email.MailMessage mailMessage, string folderName, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            if (mailMessage == null)
            {
                throw new ArgumentNullException(nameof(mailMessage));
            }

            string? labelId = await ResolveLabelIdAsync(folderName, cancellationToken);

            using (var memoryStream = new MemoryStream())
            {
                // Same flow as the MailBee overload, with the message written as EML by its own
                // Save method.
                mailMessage.Save(memoryStream, Aspose.Email.SaveOptions.DefaultEml);
                memoryStream.Position = 0;

                return await UploadRawMessageAsync(memoryStream, labelId, addToInbox, markAsRead, cancellationToken);
            }
        }

        public static async Task<Message> UploadMessageAsync(Aspose.Email.MailMessage mailMessage, Label? destinationLabel, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            if (mailMessage == null)
            {
                throw new ArgumentNullException(nameof(mailMessage));
            }

            using (var memoryStream = new MemoryStream())
            {
                mailMessage.Save(memoryStream, Aspose.Email.SaveOptions.DefaultEml);
                memoryStream.Position = 0;
                return await UploadRawMessageAsync(memoryStream, destinationLabel?.Id, addToInbox, markAsRead, cancellationToken);
            }
        }

        /// <summary>
        /// A blank path throws ArgumentNullException and a missing file FileNotFoundException. The
        /// label is resolved before the file is opened, and the file stream is seekable, so
        /// transient upload failures are retried from its start.
        /// </summary>
        public static async Task<Message> UploadEmlFileAsync(string emlFilePath, string folderName, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(emlFilePath))
            {
                throw new ArgumentNullException(nameof(emlFilePath));
            }

            if (!File.Exists(emlFilePath))
            {
                throw new FileNotFoundException("The EML file was not found.", emlFilePath);
            }

            string? labelId = await ResolveLabelIdAsync(folderName, cancellationToken);
            using (FileStream stream = File.OpenRead(emlFilePath))
            {
                return await UploadRawMessageAsync(stream, labelId, addToInbox, markAsRead, cancellationToken);
            }
        }

        /// <summary>
        /// Uploads a complete RFC 822 message from a caller provided stream.
        /// A seekable stream is rewound before each retry after a transient
        /// failure; a non-seekable stream is not retried.
        /// </summary>
        public static async Task<Message> UploadRawMessageAsync(Stream rfc822Stream, string? labelId = null, bool addToInbox = false, bool markAsRead = true, CancellationToken cancellationToken = default)
        {
            EnsureLoggedIn();

            if (rfc822Stream == null)
            {
                throw new ArgumentNullException(nameof(rfc822Stream));
            }

            // Worked case: labelId X with addToInbox true and markAsRead false gives [X, INBOX,
            // UNREAD]; Distinct drops the repeat when labelId is already INBOX, and with no labels
            // LabelIds is sent as null.
            var labelIds = new List<string>();
            if (!string.IsNullOrWhiteSpace(labelId))
            {
                labelIds.Add(labelId);
            }

            if (addToInbox)
            {
                labelIds.Add("INBOX");
            }

            if (!markAsRead)
            {
                labelIds.Add("UNREAD");
            }

            var message = new Message
            {
                LabelIds = labelIds.Count > 0 ? labelIds.Distinct().ToList() : null
            };

            // Retries restart from the position at entry, not from zero, so the stream may start
            // the message partway in.
            long startingPosition = rfc822Stream.CanSeek ? rfc822Stream.Position : 0L;
            int attempt = 0;
            TimeSpan delay = InitialRetryDelay;

            while (true)
            {
                if (rfc822Stream.CanSeek)
                {
                    // Rewinds before every pass, including the first, since a failed upload may
                    // have consumed part of the stream.
                    rfc822Stream.Position = startingPosition;
                }

                UsersResource.MessagesResource.InsertMediaUpload request = _gmailService!.Users.Messages.Insert(message, GmailUser, rfc822Stream, "message/rfc822");
                // Gmail sets the message's internal date from its Date header, so imported mail
                // keeps its own date rather than the upload time.
                request.InternalDateSource = UsersResource.MessagesResource.InsertMediaUpload.InternalDateSourceEnum.DateHeader;

                IUploadProgress progress = await request.UploadAsync(cancellationToken);

                if (progress.Status == UploadStatus.Completed)
                {
                    return request.ResponseBody ?? throw new InvalidOperationException("Gmail returned no response body for the uploaded message.");
                }

                if (progress.Status == UploadStatus.Failed)
                {
                    Exception? exception = progress.Exception;

                    // Retried only while attempts remain, the failure is transient and the stream
                    // can be rewound; otherwise the failure is wrapped and thrown.
                    if (attempt < MaxRetryAttempts && IsTransientFailure(exception) && rfc822Stream.CanSeek)
                    {
                        _ = LogDll.WriteErrorLog("Gmail upload hit a transient failure (attempt " + (attempt + 1) + " of " + MaxRetryAttempts + "). Retrying in " + delay.TotalSeconds + " s.");

                        await Task.Delay(delay, cancellationToken);
                        attempt++;
                        // With the defaults the waits are 1, 2 and 4 seconds.
                        delay = TimeSpan.FromMilliseconds(delay.TotalMilliseconds * 2d);
                        continue;
                    }

                    throw new InvalidOperationException("Gmail Insert failed.", exception);
                }

                // Any status other than Completed or Failed is treated as an error rather than
                // waited on.
                throw new InvalidOperationException("Gmail Insert ended in an unexpected state: " + progress.Status);
            }
        }

        /// <summary>
        /// Returns null for a blank folder so the upload carries no custom label; otherwise finds
        /// or creates the label through CreateFolderAsync.
        /// </summary>
        private static async Task<string?> ResolveLabelIdAsync(string? folderName, CancellationToken cancellationToken)
        {
            EnsureLoggedIn();

            if (string.IsNullOrWhiteSpace(folderName))
            {
                return null;
            }

            Label label = await CreateFolderAsync(folderName, cancellationToken);
            return label.Id;
        }

        /// <summary>
        /// Runs an API call, retrying transient failures up to MaxRetryAttempts times with a delay
        /// that doubles each time. A non-transient failure, or one after the last retry, is
        /// rethrown unchanged. The wait honours the token, so cancellation during a delay throws
        /// OperationCanceledException.
        /// </summary>
        private static async Task<T> ExecuteWithRetryAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken)
        {
            int attempt = 0;
            TimeSpan delay = InitialRetryDelay;

            while (true)
            {
                try
                {
                    return await operation(cancellationToken);
                }
                catch (Exception ex)
                {
                    if (attempt >= MaxRetryAttempts || !IsTransientFailure(ex))
                    {
                        throw;
                    }

                    _ = LogDll.WriteErrorLog("Gmail request hit a transient failure (attempt " + (attempt + 1) + " of " + MaxRetryAttempts + "). Retrying in " + delay.TotalSeconds + " s.");

                    await Task.Delay(delay, cancellationToken);
                    attempt++;
                    delay = TimeSpan.FromMilliseconds(delay.TotalMilliseconds * 2d);
                }
            }
        }

        /// <summary>
        /// Decides whether a Gmail failure is worth retrying. Cancellations are
        /// never retried; network level failures, timeouts, rate limits and
        /// Google backend errors are.
        /// </summary>
        private static bool IsTransientFailure(Exception? ex)
        {
            if (ex == null)
            {
                return false;
            }

            // A Google error is judged only by its status code, even when it wraps a network
            // error, and only one level of wrapping is looked at here.
            var googleEx = ex as GoogleApiException ?? (ex.InnerException as GoogleApiException);
            if (googleEx != null)
            {
                switch ((int)googleEx.HttpStatusCode)
                {
                    // 401 and 403 count as transient only when the first error's reason is
                    // userRateLimitExceeded; any other reason fails at once.
                    case 401: // token problem, transient only when rate limited
                    case 403: // scope / permission problem, transient only when rate limited
                    {
                        string reason = googleEx.Error?.Errors?.FirstOrDefault()?.Reason ?? string.Empty;
                        return string.Equals(reason, "userRateLimitExceeded", StringComparison.OrdinalIgnoreCase);
                    }
                    case 408:
                    case 429:
                    case 500:
                    case 502:
                    case 503:
                    case 504:
                        return true;
                    default:
                        return false;
                }
            }

            // TaskCanceledException derives from OperationCanceledException; a cancellation is
            // never retried.
            if (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                return false;
            }

            if (ex is HttpRequestException || ex is IOException || ex is SocketException)
            {
                return true;
            }

            // Otherwise walks the inner-exception chain, so a network error wrapped in another
            // exception still counts as transient.
            return ex.InnerException != null && IsTransientFailure(ex.InnerException);
        }

        private static void EnsureLoggedIn()
        {
            // Both fields are required; DisposeServices clears them together.
            if (_gmailService == null || _credential == null)
            {
                throw new InvalidOperationException("Please logged in first before any Gmail API operation.");
            }
        }

        /// <summary>
        /// Leaves the token store, its folder and key untouched, so stored tokens survive; the
        /// label cache is cleared under its lock.
        /// </summary>
        private static void DisposeServices()
        {
            if (_gmailService != null)
            {
                _gmailService.Dispose();
                _gmailService = null;
            }

            _credential = null;
            LoggedInEmailAddress = null;

            lock (LabelCache)
            {
                LabelCache.Clear();
            }
        }
    }
}

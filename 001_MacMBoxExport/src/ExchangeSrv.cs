/*
 * Keeps one process-wide EWS session for the migration target and moves folders, messages and
 * contacts into that mailbox. SignIn builds the client from ExchangeSettings, impersonates the
 * configured target mailbox when it differs from the signed-in user, and stores the mailbox root
 * and contacts Uris. EnsureFolderPath and EnsureContactsFolder build on those Uris, checking a
 * lock-guarded cache before they list or create child folders. AppendItem and CreateContactItem
 * write into the returned Uri, re-signing in on auth failures and backing off on transient ones,
 * which are recognised by text matching. SignIn must precede folder and item calls, and Reset
 * undoes the process-wide TLS and certificate changes that sign-in makes.
 */
using System;
using System.Linq;

namespace MacMBoxExport
{
    /// <summary>
    /// EWS client for the migration target, either classic on-prem Exchange
    /// or Exchange Online. Holds the sign-in state, resolves slash-separated
    /// folder paths to EWS folder Uri's, appends messages with
    /// EWSClient.AppendMessage and creates contacts with EWSClient.CreateItem.
    ///
    /// Folder Uri's are cached per path under the service mailbox root so
    /// the folder management traffic (paths are re-used for every message
    /// in a folder) stays at one ListSubFolders/CreateFolder per missing
    /// path rather than one per message.
    /// </summary>
    public static class ExchangeSrv
    {
        // Most recent sign-in failure (null when the last attempt succeeded
        // or when no attempt has been made). SignIn() never shows UI — the
        // frontend decides how to present the error after getting false.
        public static string LastSignInError { get; private set; }

        /// <summary>
        /// Null means no session. Only SignIn and Reset assign it, and every thread reads it
        /// without taking _gate, so a re-sign-in on one worker replaces the client for all of them.
        /// </summary>
        private static Aspose.Email.Clients.Exchange.WebService.IEWSClient _client;
        /// <summary>
        /// Root folder Uri of the current target mailbox, whether impersonated or the account's
        /// own. EnsureFolderPath starts from it. The cache keys do not include the mailbox, so the
        /// cache must be cleared whenever this changes.
        /// </summary>
        private static string _rootUri;
        /// <summary>
        /// Default contacts folder of the target mailbox, taken from the same mailbox info as
        /// _rootUri. EnsureContactsFolder throws while it is blank.
        /// </summary>
        private static string _contactsUri;

        // Object gate for _folderCache: the worker threads call EnsureFolderPath
        // concurrently, and a single Dictionary<,> may only be written from
        // one thread at a time. Every read and clear also goes through this
        // lock to keep the dictionary consistent.
        private static readonly object _gate = new object();
        /// <summary>
        /// Keys are a prefix plus backslash-joined sanitized segments, for example
        /// "mailbox:\Inbox\Projects", and values are folder Uri strings. The case-insensitive
        /// comparer matches FindChild's case-insensitive display-name match, so "Inbox" and "INBOX"
        /// resolve to the same cached folder.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> _folderCache =
            new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        // ---------------- session ----------------

        public static Aspose.Email.Clients.Exchange.WebService.IEWSClient Client
        {
            // The live client, or null before sign-in and after Reset. It can be replaced at any
            // moment by a re-sign-in inside AppendItem or CreateContactItem.
            get { return _client; }
        }

        /// <summary>
        /// Checks only that a client exists. An expired token still reads as signed in and surfaces
        /// later as an auth failure in the write loops.
        /// </summary>
        public static bool IsSignedIn
        {
            get { return _client != null; }
        }

        /// <summary>
        /// Null until a successful SignIn and after Reset.
        /// </summary>
        public static string RootUri
        {
            get { return _rootUri; }
        }

        /// <summary>
        /// Returns true only after a client was created and a non-empty root Uri was read. The item
        /// write loops also call it to recover from auth failures, so it has to rebuild everything
        /// from settings alone.
        /// </summary>
        public static bool SignIn()
        {
            LastSignInError = null;
            try
            {
                // Starts from a clean state: the old client is disposed, the folder cache is
                // cleared and the global hooks are restored. The settings are kept so the same
                // URL, credentials and target mailbox are used again.
                Reset(true);

                var url = ExchangeSettings.Url;
                if (string.IsNullOrWhiteSpace(url))
                    throw new InvalidOperationException("No Exchange URL configured. Choose the migration endpoint before signing in.");

                // The hooks are installed before the client exists so its first request already
                // sees the widened TLS flags and the scoped certificate callback.
                InstallCertificateHook();
                ConfigureSecurityProtocols();

                _client = CreateClient(url);
                // Failures to set the timeout or the separator are only logged. Sign-in goes on
                // with the library defaults.
                TryConfigureClient();

                // When a different target mailbox is configured, this impersonates it first. A
                // refused impersonation throws with guidance text, and the catch below turns that
                // into LastSignInError.
                var info = GetMailboxInfoForTarget();
                if (info == null)
                    throw new InvalidOperationException("EWS returned no mailbox information for the target account.");

                _rootUri = info.RootUri;
                _contactsUri = info.ContactsUri;

                if (string.IsNullOrEmpty(_rootUri))
                    throw new InvalidOperationException("EWS returned an empty mailbox Uri — the account probably has no reachable root.");

                return true;
            }
            catch (Exception ex)
            {
                // LastSignInError is set before Reset, which leaves it alone, so a caller that
                // gets false can still read the reason.
                LastSignInError = DescribeSignInFailure(ex);
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                // The second Reset disposes any client built before the failure, so IsSignedIn is
                // false after every failed attempt.
                Reset(true);
                return false;
            }
        }

        /// <summary>
        /// Makes the admin's chosen mailbox the migration target (impersonation), as ExchangeSourceSrv.SelectMailbox
        /// does for the source.
        /// </summary>
        public static bool SelectTargetMailbox(string smtpAddress)
        {
            // Keeps the current client and credentials and only changes which mailbox the session
            // acts on.
            try
            {
                if (_client == null)
                {
                    LastSignInError = "Exchange EWS session is not signed in.";
                    return false;
                }
                // A blank address clears the target, so GetMailboxInfoForTarget falls back to the
                // signed-in account's own mailbox.
                ExchangeSettings.TargetMailbox = string.IsNullOrWhiteSpace(smtpAddress) ? null : smtpAddress.Trim();
                // Cached folder Uris belong to the previous mailbox, and the keys carry no mailbox
                // identity, so they must be dropped before switching.
                lock (_gate) { _folderCache.Clear(); }
                // Drops any earlier impersonation so that a cleared or self target reads the
                // account's own mailbox. A failure is logged and the switch continues.
                try { _client.ResetImpersonation(); }
                catch (Exception ex) { LogDll.WriteErrorLog(ex + Constants.vbCrLf); }

                // When no info or no root comes back, the method returns false and the stored Uris
                // are left unchanged.
                var info = GetMailboxInfoForTarget();
                if (info == null || string.IsNullOrWhiteSpace(info.RootUri))
                {
                    LastSignInError = "Exchange EWS did not return mailbox information for '" + smtpAddress + "'.";
                    return false;
                }
                _rootUri = info.RootUri;
                _contactsUri = info.ContactsUri;
                return true;
            }
            catch (Exception ex)
            {
                // Unlike SignIn, a failure here leaves the client in place, so the session stays
                // signed in with its earlier mailbox.
                LastSignInError = DescribeSignInFailure(ex);
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                return false;
            }
        }

        /// <summary>
        /// Picks the credential type from AuthMode. OAuth wraps the stored bearer token, and every
        /// other mode builds a NetworkCredential from user, password and domain.
        /// </summary>
        private static Aspose.Email.Clients.Exchange.WebService.IEWSClient CreateClient(string url)
        {
            if (ExchangeSettings.AuthMode == ExchangeAuthMode.OAuth)
            {
                if (string.IsNullOrWhiteSpace(ExchangeSettings.OAuthToken))
                    throw new InvalidOperationException("No OAuth access token. Sign in to the Microsoft account again.");

                // The token is passed as stored and is not refreshed here. An expired token shows
                // up later as an auth failure.
                return Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(url,
                    new Aspose.Email.Clients.OAuthNetworkCredential(ExchangeSettings.OAuthToken));
            }

            var credential = CreateNetworkCredential();
            return Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(url, credential);
        }

        private static System.Net.NetworkCredential CreateNetworkCredential()
        {
            string userName = (ExchangeSettings.User ?? string.Empty).Trim();
            string password = ExchangeSettings.Password ?? string.Empty;
            string domain = (ExchangeSettings.Domain ?? string.Empty).Trim();

            // Support the DOMAIN\user and user@domain forms.
            int slash = userName.IndexOf('\\');
            if (slash > 0 && slash < userName.Length - 1)
            {
                if (domain.Length == 0)
                {
                    domain = userName.Substring(0, slash).Trim();
                    userName = userName.Substring(slash + 1).Trim();
                }
            }

            if (userName.IndexOf('@') >= 0)
                domain = string.Empty;

            // The two-argument constructor is used so the credential carries no domain at all.
            if (domain.Length == 0)
                return new System.Net.NetworkCredential(userName, password);

            return new System.Net.NetworkCredential(userName, password, domain);
        }

        /// <summary>
        /// Each setting has its own try, so a failure on the first one does not skip the second.
        /// The cast exposes Timeout, which the EWS interface itself does not declare.
        /// </summary>
        private static void TryConfigureClient()
        {
            try { ((Aspose.Email.Clients.Exchange.IExchangeClientBase)_client).Timeout = ExchangeSettings.TimeoutMilliseconds; }
            catch (Exception ex) { LogDll.WriteErrorLog(ex + Constants.vbCrLf); }

            // Folder paths are still walked one segment at a time, and SanitizeFolderName replaces
            // '/' inside names, so no segment handed to the client contains the separator.
            try { _client.UseSlashAsFolderSeparator = true; }
            catch (Exception ex) { LogDll.WriteErrorLog(ex + Constants.vbCrLf); }
        }

        private static Aspose.Email.Clients.Exchange.ExchangeMailboxInfo GetMailboxInfoForTarget()
        {
            var target = ExchangeSettings.TargetMailbox;
            if (string.IsNullOrWhiteSpace(target) || string.Equals(target, ExchangeSettings.User, StringComparison.OrdinalIgnoreCase))
                return _client.GetMailboxInfo();

            try
            {
                // Impersonation stays in effect on _client for later folder and item calls until
                // ResetImpersonation, which SelectTargetMailbox and Reset call.
                _client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.PrimarySmtpAddress, target.Trim());
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                // The original exception is kept as the inner exception, so the log and
                // DescribeSignInFailure still see the server's fault text.
                throw new InvalidOperationException("The signed-in account cannot impersonate '" + target + "'. Ask the Exchange administrator to grant ApplicationImpersonation to this account, then sign in again.", ex);
            }

            // Reads the target mailbox's info by its trimmed address while the impersonation is
            // active.
            return _client.GetMailboxInfo(target.Trim());
        }

        /// <summary>
        /// Enumerates searchable Exchange mailboxes on the normalized migration
        /// endpoint with a direct EWS request and keeps only mailboxes that
        /// can be migration targets.
        /// </summary>
        public static bool TryGetAdminMailboxes(out System.Collections.Generic.List<ExchangeAdminMailbox> mailboxes)
        {
            // Assigned before the try so that the out parameter is always a non-null list, empty
            // on every failure path.
            mailboxes = new System.Collections.Generic.List<ExchangeAdminMailbox>();
            LastSignInError = null;

            try
            {
                // The URL is normalised and validated before use, then written back to the
                // settings so a later SignIn uses the same form.
                var normalized = ExchangeSettings.NormalizeUrl(ExchangeSettings.Url);
                if (string.IsNullOrWhiteSpace(normalized))
                    throw new InvalidOperationException("No Exchange URL configured. Choose the migration endpoint before signing in.");
                var urlError = ExchangeSettings.ValidateUrl(normalized);
                if (!string.IsNullOrWhiteSpace(urlError)) throw new InvalidOperationException(urlError);
                ExchangeSettings.Url = normalized;

                // The raw HttpWebRequest below relies on the same process-wide ServicePointManager
                // settings, so the TLS flags and certificate hook are needed here too.
                InstallCertificateHook();
                ConfigureSecurityProtocols();
                mailboxes = GetSearchableMailboxesViaSoap(normalized);
                // Keeps target-capable mailboxes and removes duplicates by trimmed,
                // case-insensitive address, keeping the first occurrence. It then sorts by display
                // name, or by address when the name is blank, with the address breaking ties.
                mailboxes = mailboxes
                    .Where(IsExchangeMigrationTargetMailbox)
                    .GroupBy(m => m.PrimarySmtpAddress.Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(m => string.IsNullOrWhiteSpace(m.DisplayName) ? m.PrimarySmtpAddress : m.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(m => m.PrimarySmtpAddress, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // An empty list after filtering counts as a failure, so callers never get true
                // together with no choices.
                if (mailboxes.Count == 0)
                    throw new InvalidOperationException("Exchange mailbox discovery returned no migration target mailboxes. This lookup uses EWS UserConfiguration's PublicMailSearchInfo.SearchableMailboxes; if that cmdlet-backed collection is not populated on this tenant, enter the target mailbox manually or use PowerShell Get-Recipient diagnostics.");

                return true;
            }
            catch (Exception ex)
            {
                LastSignInError = DescribeAdminMailboxEnumerationFailure(ex);
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                mailboxes.Clear();
                return false;
            }
            finally
            {
                // Without a session, this call's hook changes are undone right away. With a
                // session, the hooks belong to that session (both installers return early when
                // already active) and stay until Reset.
                if (_client == null)
                {
                    RemoveCertificateHook();
                    RestoreSecurityProtocols();
                }
            }
        }

        /// <summary>
        /// Posts the fixed UserConfigurationRequest XML to the EWS URL and reads the reply. EWS
        /// error codes in the reply become InvalidOperationException messages. Each
        /// searchableMailboxesCollectionItemType element that has a primary address becomes one
        /// ExchangeAdminMailbox.
        /// </summary>
        private static System.Collections.Generic.List<ExchangeAdminMailbox> GetSearchableMailboxesViaSoap(string url)
        {
            const string body =
                "<UserConfigurationRequest>" +
                  "<UserConfigurationName Name=\"PublicMailSearchInfo\"/>" +
                  "<ConfigurationNamespace>PublicManagement</ConfigurationNamespace>" +
                  "<TargetUserConfiguration>PublicMailSearchInfoTargetUC</TargetUserConfiguration>" +
                  "<Projection NamesOnly=\"false\">searchableMailboxesCollection.AdminDisplayName, searchableMailboxesCollection.AdminGuid</Projection>" +
                "</UserConfigurationRequest>";
            string soapMessage = body;
            var postData = System.Text.Encoding.UTF8.GetBytes(soapMessage);
            // This runs independently of _client, so mailboxes can be listed before any SignIn.
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Accept = "text/xml";
            request.UserAgent = "ElnoNor/1.0";
            // Timeout limits connecting and waiting for the response, and ReadWriteTimeout limits
            // stream reads and writes. Both use the same configured value.
            request.Timeout = ExchangeSettings.TimeoutMilliseconds;
            request.ReadWriteTimeout = ExchangeSettings.TimeoutMilliseconds;
            request.KeepAlive = true;
            request.ContentLength = postData.Length;

            if (ExchangeSettings.AuthMode == ExchangeAuthMode.OAuth)
            {
                if (string.IsNullOrWhiteSpace(ExchangeSettings.OAuthToken))
                    throw new InvalidOperationException("No OAuth access token. Sign in to the Microsoft account again.");

                // OAuth sends the trimmed token as a Bearer header. A blank token fails above
                // before any request goes out.
                request.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + ExchangeSettings.OAuthToken.Trim();
            }
            else
            {
                // The same credential is registered for Negotiate, NTLM and Basic on this URL, so
                // whichever scheme the server challenges with gets answered. PreAuthenticate and
                // connection sharing let the authenticated connection be reused.
                var credential = CreateNetworkCredential();
                var credentialCache = new System.Net.CredentialCache();
                var uri = new Uri(url);
                credentialCache.Add(uri, "Negotiate", credential);
                credentialCache.Add(uri, "NTLM", credential);
                credentialCache.Add(uri, "Basic", credential);
                request.Credentials = credentialCache;
                request.PreAuthenticate = true;
                request.UnsafeAuthenticatedConnectionSharing = true;
            }

            // The body has to be written before GetResponse, and its length must match the
            // ContentLength set above.
            using (var requestStream = request.GetRequestStream())
                requestStream.Write(postData, 0, postData.Length);

            string xml;
            try
            {
                // A null response stream reads as Stream.Null, giving an empty string, which the
                // check below reports as an empty response.
                using (var response = (System.Net.HttpWebResponse)request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(responseStream ?? System.IO.Stream.Null, System.Text.Encoding.UTF8))
                    xml = reader.ReadToEnd();
            }
            catch (System.Net.WebException wex)
            {
                // HTTP error statuses arrive as WebException. When the error body carries
                // ResponseCode or MessageText, the message becomes "EWS mailbox-search lookup
                // failed (code): text". Otherwise the original exception is rethrown so its status
                // text reaches DescribeAdminMailboxEnumerationFailure.
                var responseBody = ReadWebExceptionBody(wex);
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    var code = FindXmlValue(responseBody, "ResponseCode");
                    var message = FindXmlValue(responseBody, "MessageText");
                    if (!string.IsNullOrWhiteSpace(code) || !string.IsNullOrWhiteSpace(message))
                        throw new InvalidOperationException("EWS mailbox-search lookup failed" +
                            (string.IsNullOrWhiteSpace(code) ? string.Empty : " (" + code + ")") +
                            (string.IsNullOrWhiteSpace(message) ? string.Empty : ": " + message), wex);
                }
                throw;
            }

            if (string.IsNullOrWhiteSpace(xml))
                throw new InvalidOperationException("EWS returned an empty UserConfiguration response.");

            // Parsing throws on non-XML replies such as HTML pages, and the caller's catch turns
            // that into a message.
            var doc = System.Xml.Linq.XDocument.Parse(xml);
            // Element names are matched by local name only, so namespace prefixes in the reply do
            // not matter. Without a response-message element, no status check is made.
            var responseMessage = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "UserConfigurationResponseMessage");
            if (responseMessage != null)
            {
                var responseClass = (string)responseMessage.Attribute("ResponseClass");
                var code = responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode")?.Value;
                var message = responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageText")?.Value;
                // Fails when ResponseClass is anything but Success, including when the attribute
                // is missing, or when a non-blank ResponseCode is not NoError.
                if (!string.Equals(responseClass, "Success", StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrWhiteSpace(code) && !string.Equals(code, "NoError", StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException("EWS mailbox-search lookup failed" +
                        (string.IsNullOrWhiteSpace(code) ? string.Empty : " (" + code + ")") +
                        (string.IsNullOrWhiteSpace(message) ? string.Empty : ": " + message));
            }

            var list = new System.Collections.Generic.List<ExchangeAdminMailbox>();
            // Items are searched anywhere in the tree. Entries without a primary address are
            // skipped, because the address is the dedupe and impersonation key.
            foreach (var item in doc.Descendants().Where(e => e.Name.LocalName == "searchableMailboxesCollectionItemType"))
            {
                var primary = item.Elements().FirstOrDefault(e => e.Name.LocalName == "PrimarySmtpAddress")?.Value;
                var display = item.Elements().FirstOrDefault(e => e.Name.LocalName == "DisplayName")?.Value;
                var guid = item.Elements().FirstOrDefault(e => e.Name.LocalName == "Guid")?.Value;
                var referenceId = item.Elements().FirstOrDefault(e => e.Name.LocalName == "ReferenceId")?.Value;
                var isExternal = item.Elements().FirstOrDefault(e => e.Name.LocalName == "IsExternalMailbox")?.Value;
                var isGroup = item.Elements().FirstOrDefault(e => e.Name.LocalName == "IsMembershipGroup")?.Value;
                if (string.IsNullOrWhiteSpace(primary)) continue;

                bool external, group;
                // A missing or non-boolean value leaves false, so such entries count as internal,
                // non-group mailboxes.
                bool.TryParse(isExternal, out external);
                bool.TryParse(isGroup, out group);
                list.Add(new ExchangeAdminMailbox
                {
                    DisplayName = (display ?? string.Empty).Trim(),
                    PrimarySmtpAddress = primary.Trim(),
                    Guid = (guid ?? string.Empty).Trim(),
                    ReferenceId = (referenceId ?? string.Empty).Trim(),
                    IsExternalMailbox = external,
                    IsMembershipGroup = group
                });
            }

            return list;
        }

        /// <summary>
        /// Rejects entries without an address, membership groups and external mailboxes, then
        /// rejects any entry whose name, address or reference id contains one of the markers below.
        /// </summary>
        private static bool IsExchangeMigrationTargetMailbox(ExchangeAdminMailbox mailbox)
        {
            if (mailbox == null || string.IsNullOrWhiteSpace(mailbox.PrimarySmtpAddress))
                return false;

            if (mailbox.IsMembershipGroup) return false;
            if (mailbox.IsExternalMailbox) return false;

            // PublicMailSearchInfo can otherwise include service provisioning
            // objects and public-folder aggregate mailboxes. Exclude
            // infrastructure objects whose name, primary address, or reference
            // id identifies them as service/system mailboxes rather than user
            // mail stores.
            string surface = ((mailbox.DisplayName ?? string.Empty).Trim()
                + "\n" + (mailbox.PrimarySmtpAddress ?? string.Empty).Trim()
                + "\n" + (mailbox.ReferenceId ?? string.Empty).Trim()).ToLowerInvariant();

            // The markers are lowercase because the combined text is lowercased, and the match is
            // an ordinal substring test. A display name of "Discovery Search Mailbox" becomes
            // "discovery search mailbox" and is excluded. "migration." needs the dot, so a plain
            // "Migration" name passes.
            string[] infrastructureMarkers =
            {
                "systemmailbox",
                "discoverysearchmailbox",
                "arbitration",
                "migration.",
                "federatedemail.",
                "healthmailbox",
                "exchangecontrolpanel",
                "exchangesystem",
                "systemattendant",
                "scheduledassistant",
                "system mailbox",
                "discovery search mailbox",
                "internet mail migration service",
                "exchange control panel"
            };

            // The fields are joined with "\n", and no marker contains a newline, so a match can
            // never span the end of one field and the start of the next.
            for (int i = 0; i < infrastructureMarkers.Length; i++)
            {
                if (surface.IndexOf(infrastructureMarkers[i], StringComparison.Ordinal) >= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the error response after reading it. Any read failure gives an empty string, so
        /// the caller simply rethrows the original WebException.
        /// </summary>
        private static string ReadWebExceptionBody(System.Net.WebException ex)
        {
            try
            {
                if (ex?.Response == null) return string.Empty;
                using (var response = ex.Response)
                using (var stream = response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream ?? System.IO.Stream.Null, System.Text.Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Returns the first element with that local name anywhere in the document. A body that is
        /// not XML, such as an HTML error page, gives an empty string instead of an exception.
        /// </summary>
        private static string FindXmlValue(string xml, string localName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xml)) return string.Empty;
                var doc = System.Xml.Linq.XDocument.Parse(xml);
                return doc.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value ?? string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Checks the full exception text, inner exceptions included, in order: a 404 first, then
        /// an unknown service principal, then the general sign-in descriptions. The raw-text
        /// fallback is used only when DescribeSignInFailure yields blank text.
        /// </summary>
        private static string DescribeAdminMailboxEnumerationFailure(Exception ex)
        {
            var text = ex == null ? string.Empty : ex.ToString();
            if (Has(text, "404") || Has(text, "Not Found") || Has(text, "page_not_found"))
                return "EWS mailbox-search lookup returned HTTP 404. Common causes on new tenants: Exchange Management/RBAC has not propagated yet, the account still has the Company Administrator default assigned-role gap, the checked-in role assignment does not carry the custom Set-UserMailboxSearch role into the service principal token, or the URL/base path is not recognized by this endpoint. Wait for EXO replication/token refresh and sign in again before chasing the code.";
            if (Has(text, "UnknownUser") && (Has(text, "Principal") || Has(text, "unknown user") || Has(text, "unknown principal")))
                return "EWS mailbox-search lookup could not resolve the service principal in Exchange. The observed Exchange shape is MICROSOFT.EXCHANGE.SERVICEPRINCIPALS.SOAP/<ObjectId>@<tenant>, even when Entra exposes 00000002-0000-0ff1-ce00-000000000000/outlook.office365.com as the app surface. Create/sync the Exchange UnknownUser service principal per the admin guide and retry.";
            var signInText = DescribeSignInFailure(ex);
            if (!string.IsNullOrWhiteSpace(signInText))
                return signInText;
            return "EWS admin mailbox enumeration failed: " + text;
        }

        // ---------------- lifecycle ----------------

        /// <summary>
        /// Drops the client and the folder cache, restores the process-wide
        /// hooks, and clears the settings unless keepSettings is set.
        /// </summary>
        public static void Reset(bool keepSettings = false)
        {
            // The cache is cleared under the lock first, so no worker reads folder Uris for a
            // client that is about to go away.
            lock (_gate) { _folderCache.Clear(); }
            try
            {
                if (_client != null)
                {
                    // Impersonation is reset before Dispose and any error is ignored. Dispose
                    // errors are logged, and the fields below are cleared in every case.
                    try { _client.ResetImpersonation(); } catch { }
                    _client.Dispose();
                }
            }
            catch (Exception ex) { LogDll.WriteErrorLog(ex + Constants.vbCrLf); }
            _client = null;
            _rootUri = null;
            _contactsUri = null;
            // Restores the process-wide certificate callback and TLS flags. Only a Reset without
            // keepSettings also clears ExchangeSettings, so SignIn's own Reset(true) calls keep
            // the credentials.
            RemoveCertificateHook();
            RestoreSecurityProtocols();
            if (!keepSettings) ExchangeSettings.Clear();
        }

        // ---------------- folders ----------------

        /// <summary>
        /// Resolves (creating as needed) a folder under the mailbox root
        /// from a slash-separated path. Leading/trailing separators, empty
        /// segments, and characters EWS rejects in display names are
        /// tolerated.
        ///
        /// leafFolderClass — when non-null AND the leaf segment is created
        /// rather than found — is set as the created leaf folder's class
        /// (e.g. "IPF.Appointment") at creation time.
        /// </summary>
        public static string EnsureFolderPath(string path, string leafFolderClass = null)
        {
            // The "mailbox:" key prefix keeps these cache entries apart from contacts paths with
            // the same segment names. A blank path returns the root Uri itself.
            if (_client == null)
                throw new InvalidOperationException("Not signed in to Exchange (EWS).");
            return EnsureFolderPathUnder(_rootUri, "mailbox:", path, leafFolderClass);
        }

        /// <summary>
        /// Ensures an optional contact root/path under the mailbox contacts
        /// folder. Contact records must live under an EWS contacts-class
        /// folder, unlike mail/calendar/notes which can live under the
        /// normal mailbox root.
        /// </summary>
        public static string EnsureContactsFolder(string runRootFolder, bool useDefaultFolder)
        {
            if (_client == null)
                throw new InvalidOperationException("Not signed in to Exchange (EWS).");
            // Contacts need the mailbox's contacts Uri as their base. Without it no contacts path
            // can be resolved.
            if (string.IsNullOrWhiteSpace(_contactsUri))
                throw new InvalidOperationException("EWS did not expose a contacts folder for this mailbox.");

            // Returns the default contacts folder when asked to or when no run folder is given.
            // Otherwise, for "Migrated/Run1", "Migrated" is found or created without a class and
            // only "Run1", if newly created, gets IPF.Contact.
            if (useDefaultFolder || string.IsNullOrWhiteSpace(runRootFolder))
                return _contactsUri;

            return EnsureFolderPathUnder(_contactsUri, "contacts:", runRootFolder, "IPF.Contact");
        }

        /// <summary>
        /// For "/Inbox//Projects/" the segments are ["Inbox","Projects"] and the keys are
        /// "mailbox:\Inbox" and then "mailbox:\Inbox\Projects". A cache hit skips the server, and a
        /// miss lists or creates the child under the current parent. The lock covers only
        /// dictionary access, so two workers may resolve the same segment at once, and the last
        /// write wins.
        /// </summary>
        private static string EnsureFolderPathUnder(string baseUri, string cachePrefix, string path, string leafFolderClass)
        {
            if (string.IsNullOrWhiteSpace(baseUri))
                throw new InvalidOperationException("Mailbox root Uri is empty.");

            var segments = SplitPath(path);
            // Paths such as null, "" or "///" have no segments and map to the base folder itself.
            if (segments.Count == 0) return baseUri;

            var parent = baseUri;
            string key = cachePrefix ?? string.Empty;
            for (int i = 0; i < segments.Count; i++)
            {
                // Only the final segment receives leafFolderClass. Intermediate folders are found
                // or created without a class.
                bool leaf = (i == segments.Count - 1);
                // Sanitized segments never contain a backslash, so the backslash-joined key is
                // unambiguous.
                key = key + "\\" + segments[i];

                string cached;
                lock (_gate) { _folderCache.TryGetValue(key, out cached); }
                if (cached != null) { parent = cached; continue; }

                string uri = GetOrCreateChild(parent, segments[i], leaf ? leafFolderClass : null);

                lock (_gate) { _folderCache[key] = uri; }
                parent = uri;
            }
            return parent;
        }

        /// <summary>
        /// Splits a folder path (or a bare name) into EWS-safe display
        /// name segments.
        /// </summary>
        public static System.Collections.Generic.List<string> SplitPath(string path)
        {
            // Splits on both '/' and '\', drops empty pieces and sanitizes each one. A
            // whitespace-only piece survives the split and becomes FallbackFolderName, so "A/ /B"
            // gives ["A", fallback, "B"].
            if (string.IsNullOrWhiteSpace(path))
                return new System.Collections.Generic.List<string>();

            var raw = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return raw.Select(SanitizeFolderName).Where(s => s.Length > 0).ToList();
        }

        /// <summary>
        /// Finds a direct child folder by display name, creating it when
        /// missing. If CreateFolder reports failure but the folder exists
        /// afterwards (concurrent creation), the existing folder is used;
        /// only if it is still absent does the original error propagate.
        ///
        /// When folderClass is non-null, a freshly CREATED folder is tagged
        /// with that class via the CreateFolder(URL, DisplayName, Permissions,
        /// Class) overload; a folder merely FOUND keeps whatever class it
        /// already has.
        /// </summary>
        private static string GetOrCreateChild(string parentUri, string name, string folderClass)
        {
            // Costs one ListSubFolders call before any create. An existing folder is returned with
            // whatever class it already has.
            var existing = FindChild(parentUri, name);
            if (existing != null) return existing;

            try
            {
                Aspose.Email.Clients.Exchange.ExchangeFolderInfo created;
                // The four-argument overload passes null permissions together with the class.
                // Without a class, the plain two-argument form is used.
                if (!string.IsNullOrEmpty(folderClass))
                    created = _client.CreateFolder(parentUri, name, null, folderClass);
                else
                    created = _client.CreateFolder(parentUri, name);

                var uri = UriOf(created);
                if (!string.IsNullOrEmpty(uri)) return uri;
                throw new InvalidOperationException("EWS CreateFolder returned no folder for '" + name + "'.");
            }
            catch (Exception ex)
            {
                // Any failure, including the no-Uri case above, is followed by a second lookup. If
                // another worker created the folder in the meantime, that folder is used. If it is
                // still missing, the original exception propagates.
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                var afterward = FindChild(parentUri, name);
                if (afterward != null) return afterward;
                throw;
            }
        }

        /// <summary>
        /// Trims leading/trailing spaces and dots, replaces characters EWS
        /// rejects in display names, and bounds the length. Empty or
        /// unusable names fall back to a safe placeholder so a single odd
        /// folder name cannot abort a whole mailbox's migration.
        /// </summary>
        public static string SanitizeFolderName(string value)
        {
            // Blank input maps straight to the fallback name, so callers always get a usable
            // segment.
            if (string.IsNullOrWhiteSpace(value)) return ExchangeSettings.FallbackFolderName;

            // EWS rejects these in a display name.
            var chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                if (c == '\\' || c == '/' || char.IsControl(c))
                    chars[i] = '_';
            }

            // The trims run in order: "Name . " becomes "Name ." after Trim, "Name " after
            // TrimEnd('.'), and "Name" after the final Trim. Control characters and slashes were
            // already turned into '_', so a single value "A/B" becomes "A_B".
            var cleaned = new string(chars).Trim().TrimEnd('.').Trim();
            // Cutting to MaxFolderNameLength is followed by another Trim, so the cut does not
            // leave trailing spaces. A name that ends up empty falls back.
            if (cleaned.Length > ExchangeSettings.MaxFolderNameLength)
                cleaned = cleaned.Substring(0, ExchangeSettings.MaxFolderNameLength).Trim();
            return cleaned.Length == 0 ? ExchangeSettings.FallbackFolderName : cleaned;
        }

        /// <summary>
        /// Compares display names case-insensitively and returns the first match. Listing errors
        /// are logged and treated as not found, so GetOrCreateChild goes on to try a create.
        /// </summary>
        private static string FindChild(string parentUri, string name)
        {
            try
            {
                var subs = _client.ListSubFolders(parentUri);
                if (subs == null) return null;
                foreach (var sub in subs)
                {
                    if (sub == null) continue;
                    if (string.Equals(sub.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                        return UriOf(sub);
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
            }
            return null;
        }

        /// <summary>
        /// Null when either the folder or its Uri is missing. Callers treat null as not found or as
        /// a failed create.
        /// </summary>
        private static string UriOf(Aspose.Email.Clients.Exchange.ExchangeFolderInfo folder)
        {
            if (folder == null) return null;
            object uri = folder.Uri;
            return uri == null ? null : uri.ToString();
        }

        /// <summary>
        /// The EWS FolderClass a created leaf folder must carry so EWSClient
        /// will accept items of a given Outlook container class. Returns the
        /// class itself for the known item folder classes and null for any
        /// other class, in which case CreateFolder's two-argument form is
        /// used and the class is left unset.
        /// </summary>
        public static string FolderClassFor(string pstContainerClass)
        {
            // Only exact, case-sensitive matches after trimming are mapped, so "ipf.contact",
            // "IPF.Note" and sub-classes such as "IPF.Appointment.X" all return null.
            if (string.IsNullOrWhiteSpace(pstContainerClass)) return null;
            switch (pstContainerClass.Trim())
            {
                case "IPF.Contact":
                    return "IPF.Contact";
                case "IPF.Appointment":
                    return "IPF.Appointment";
                case "IPF.Task":
                    return "IPF.Task";
                case "IPF.StickyNote":
                    return "IPF.StickyNote";
                case "IPF.Journal":
                    return "IPF.Journal";
                default:
                    return null;
            }
        }

        // ---------------- contacts ----------------
        // Contacts go to EWS as MapiContact through CreateItem. When Exchange
        // rejects one of the contact's properties, one retry uses a sanitized
        // copy that carries only validated fields.

        private static bool IsContactPropertyFailure(Exception ex)
        {
            // Matches the full exception text against the property errors that the sanitized retry
            // in CreateContactItem can get around.
            var text = ex == null ? string.Empty : ex.ToString();
            return Has(text, "AddressCountry") ||
                   Has(text, "Invalid_Email_SMTP_Address") ||
                   Has(text, "Could not find Exchange recipient for DN") ||
                   Has(text, "Contact properties");
        }

        private static string CleanExchangeContactText(string value, int maxLength = 0)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            var cleaned = new System.Text.StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (c == '\r' || c == '\n' || c == '\t' || !char.IsControl(c))
                    cleaned.Append(c);
            }

            var result = cleaned.ToString().Trim();
            if (maxLength > 0 && result.Length > maxLength)
                result = result.Substring(0, maxLength);
            return result;
        }

        private static bool IsValidExchangeEmail(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            var trimmed = value.Trim();
            try
            {
                var parsed = new System.Net.Mail.MailAddress(trimmed);
                return string.Equals(parsed.Address, trimmed, StringComparison.OrdinalIgnoreCase) &&
                       trimmed.IndexOf('@') > 0 &&
                       trimmed.LastIndexOf('.') > trimmed.IndexOf('@') + 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns null for an address that fails validation, which leaves that email slot empty on
        /// the safe contact. Valid ones are rebuilt as SMTP entries, with the address also used as
        /// the original display name.
        /// </summary>
        private static Aspose.Email.Mapi.MapiContactElectronicAddress BuildSafeElectronicAddress(
            Aspose.Email.Mapi.MapiContactElectronicAddress source)
        {
            if (source == null) return null;
            var email = CleanExchangeContactText(source.EmailAddress, 512);
            if (!IsValidExchangeEmail(email)) return null;
            return new Aspose.Email.Mapi.MapiContactElectronicAddress
            {
                AddressType = "SMTP",
                EmailAddress = email,
                OriginalDisplayName = email,
                DisplayName = CleanExchangeContactText(source.DisplayName, 256)
            };
        }

        /// <summary>
        /// Builds a new IPM.Contact carrying only the subject, name parts, validated emails,
        /// phones, professional fields and body, each cleaned and length-capped. Everything else on
        /// the source contact is left out, including photos, dates and categories.
        /// </summary>
        private static Aspose.Email.Mapi.MapiContact BuildExchangeSafeContact(Aspose.Email.Mapi.MapiContact source)
        {
            if (source == null) return null;

            var safe = new Aspose.Email.Mapi.MapiContact();
            safe.MessageClass = "IPM.Contact";
            var subject = CleanExchangeContactText(source.Subject, 255);
            safe.Subject = subject;

            if (source.NameInfo != null)
            {
                safe.NameInfo = new Aspose.Email.Mapi.MapiContactNamePropertySet
                {
                    DisplayName = CleanExchangeContactText(source.NameInfo.DisplayName, 128),
                    GivenName = CleanExchangeContactText(source.NameInfo.GivenName, 128),
                    MiddleName = CleanExchangeContactText(source.NameInfo.MiddleName, 128),
                    Surname = CleanExchangeContactText(source.NameInfo.Surname, 128),
                    Nickname = CleanExchangeContactText(source.NameInfo.Nickname, 128),
                    Initials = CleanExchangeContactText(source.NameInfo.Initials, 128),
                    DisplayNamePrefix = CleanExchangeContactText(source.NameInfo.DisplayNamePrefix, 128),
                    Generation = CleanExchangeContactText(source.NameInfo.Generation, 128)
                };
                // Only when the source had name info: a blank display name takes the cleaned
                // subject, so "Team Lead" as subject becomes the display name.
                if (string.IsNullOrWhiteSpace(safe.NameInfo.DisplayName))
                    safe.NameInfo.DisplayName = subject;
            }

            var electronic = new Aspose.Email.Mapi.MapiContactElectronicAddressPropertySet();
            if (source.ElectronicAddresses != null)
            {
                electronic.Email1 = BuildSafeElectronicAddress(source.ElectronicAddresses.Email1);
                electronic.Email2 = BuildSafeElectronicAddress(source.ElectronicAddresses.Email2);
                electronic.Email3 = BuildSafeElectronicAddress(source.ElectronicAddresses.Email3);
                // The default email is the first valid one in slot order. If Email1 fails
                // validation and Email2 passes, Email2's address becomes the default.
                var first = electronic.Email1 ?? electronic.Email2 ?? electronic.Email3;
                if (first != null) electronic.DefaultEmailAddress = first.EmailAddress;
            }
            safe.ElectronicAddresses = electronic;

            if (source.Telephones != null)
            {
                safe.Telephones = new Aspose.Email.Mapi.MapiContactTelephonePropertySet
                {
                    BusinessTelephoneNumber = CleanExchangeContactText(source.Telephones.BusinessTelephoneNumber, 128),
                    Business2TelephoneNumber = CleanExchangeContactText(source.Telephones.Business2TelephoneNumber, 128),
                    HomeTelephoneNumber = CleanExchangeContactText(source.Telephones.HomeTelephoneNumber, 128),
                    Home2TelephoneNumber = CleanExchangeContactText(source.Telephones.Home2TelephoneNumber, 128),
                    MobileTelephoneNumber = CleanExchangeContactText(source.Telephones.MobileTelephoneNumber, 128),
                    PrimaryTelephoneNumber = CleanExchangeContactText(source.Telephones.PrimaryTelephoneNumber, 128)
                };
            }

            if (source.ProfessionalInfo != null)
            {
                safe.ProfessionalInfo = new Aspose.Email.Mapi.MapiContactProfessionalPropertySet
                {
                    CompanyName = CleanExchangeContactText(source.ProfessionalInfo.CompanyName, 128),
                    DepartmentName = CleanExchangeContactText(source.ProfessionalInfo.DepartmentName, 128),
                    Title = CleanExchangeContactText(source.ProfessionalInfo.Title, 128),
                    Profession = CleanExchangeContactText(source.ProfessionalInfo.Profession, 128)
                };
            }

            // Leave Outlook physical-address blobs empty unless all fields are
            // explicitly validated. Exchange rejects malformed/country values
            // instead of skipping a single address property.
            safe.PhysicalAddresses = new Aspose.Email.Mapi.MapiContactPhysicalAddressPropertySet();

            // The body is capped at 256 * 1024 = 262,144 characters and set only when it is not
            // blank.
            var body = CleanExchangeContactText(source.Body, 256 * 1024);
            if (!string.IsNullOrWhiteSpace(body))
                safe.Body = body;
            return safe;
        }

        /// <summary>
        /// Creates a contact item via MapiContact + EWSClient.CreateItem.
        /// Returns the new item's Uri, or null on failure with error set.
        /// </summary>
        public static string CreateContactItem(string folderUri, Aspose.Email.Mapi.MapiMessage message, out Exception error)
        {
            // Converts the message to a MapiContact and creates it with the same retry rules as
            // AppendItem. It adds one extra retry on a sanitized copy when Exchange rejects
            // contact properties. Returns the item Uri, or null with error set.
            error = null;
            if (_client == null)
            {
                error = new InvalidOperationException("Not signed in to Exchange (EWS).");
                return null;
            }
            if (message == null)
            {
                error = new ArgumentNullException("message");
                return null;
            }

            Aspose.Email.Mapi.MapiContact contact = null;
            Aspose.Email.Mapi.MapiContact safe = null;
            Aspose.Email.Mapi.MapiContact itemToCreate = null;
            bool triedSanitized = false;
            try
            {
                // ToMapiMessageItem() returns the typed item (MapiContact for
                // a contact message).
                try
                {
                    // The 'as' cast gives null for messages that do not convert to a contact. That
                    // case is reported below instead of creating a wrong item type.
                    contact = message.ToMapiMessageItem() as Aspose.Email.Mapi.MapiContact;
                }
                catch (Exception ex)
                {
                    error = new InvalidOperationException("MapiContact conversion failed.", ex);
                    return null;
                }

                if (contact == null)
                {
                    error = new InvalidOperationException("This Aspose.Email build cannot emit a MapiContact. Contact creation is unsupported until the capable package loads; items will be rejected by Exchange as message type, not miscreated.");
                    return null;
                }

                itemToCreate = contact;

                // A zero or negative setting still allows one attempt.
                int maxAttempts = Math.Max(1, ExchangeSettings.MaxAttemptsPerItem);
                int attempt = 0;
                while (true)
                {
                    try
                    {
                        var uri = _client.CreateItem(folderUri, itemToCreate);
                        // An empty Uri counts as a failure without the transient check. It backs
                        // off and retries until the attempt limit.
                        if (!string.IsNullOrEmpty(uri)) return uri;
                        error = new InvalidOperationException("EWS CreateItem returned no item uri.");
                        if (attempt >= maxAttempts) return null;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        // Re-signing in replaces the shared client for every thread and clears the
                        // folder cache. The auth retry counts as an attempt but skips the back-off
                        // wait.
                        if (IsAuthFailure(ex))
                        {
                            LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                            if (attempt >= maxAttempts) return null;
                            if (!SignIn())
                            {
                                error = new InvalidOperationException("Exchange auth-failure recovery failed: " + LastSignInError, ex);
                                return null;
                            }
                            attempt += 1;
                            continue;
                        }
                        else
                        {
                            // The sanitized retry happens at most once, only for property errors
                            // and only when the rebuild succeeds. It also counts as an attempt and
                            // skips the wait.
                            if (!triedSanitized && IsContactPropertyFailure(ex))
                            {
                                try
                                {
                                    safe = BuildExchangeSafeContact(contact);
                                    if (safe != null)
                                    {
                                        triedSanitized = true;
                                        itemToCreate = safe;
                                        LogDll.WriteErrorLog("CONTACT CreateItem turning to retry on safe Contact struct.");
                                        attempt += 1;
                                        continue;
                                    }
                                }
                                catch (Exception rebuildEx) { LogDll.WriteErrorLog(rebuildEx + Constants.vbCrLf); }
                            }
                            // The network-down flag is set before the retry decision, whether or
                            // not the error is then retried.
                            if (IsNetworkFailure(ex)) ConstantsDll.NetNotAvl = true;
                            if (!IsTransient(ex) || attempt >= maxAttempts)
                            {
                                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                                return null;
                            }
                        }
                    }

                    // A server-supplied delay takes precedence. Otherwise the wait is Initial *
                    // Growth^attempt capped at the maximum, so 1000 ms with growth 2 gives 1000,
                    // 2000 and 4000 for attempts 0, 1 and 2. Auth and sanitized retries raise the
                    // attempt count and so lengthen later waits.
                    int backoff = BackOffMilliseconds(error) ?? (int)Math.Min(
                        ExchangeSettings.MaxBackOffMilliseconds,
                        ExchangeSettings.InitialBackOffMilliseconds * Math.Pow(ExchangeSettings.BackOffGrowth, attempt));
                    LogDll.WriteErrorLog("Exchange CreateItem attempt " + attempt + " failed; retrying in " + backoff + "ms: " + (error == null ? string.Empty : error.Message));
                    System.Threading.Thread.Sleep(backoff);
                    attempt += 1;
                }
            }
            finally
            {
                // Runs on every exit, success included, and disposes both the converted and the
                // sanitized contacts. The caller's MapiMessage is not disposed here.
                try { safe?.Dispose(); contact?.Dispose(); }
                catch { }
            }
        }

        // ---------------- item append ----------------

        /// <summary>
        /// Appends a message into a folder, retrying transient failures with
        /// capped exponential back-off and re-signing in on an auth failure.
        /// Returns the new message's Uri, or null on failure with error set.
        /// </summary>
        public static string AppendItem(string folderUri, Aspose.Email.Mapi.MapiMessage message, out Exception error)
        {
            // Returns the new message Uri, or null with error set. The caller keeps ownership of
            // the message.
            error = null;
            if (_client == null)
            {
                error = new InvalidOperationException("Not signed in to Exchange (EWS).");
                return null;
            }
            if (message == null)
            {
                error = new ArgumentNullException("message");
                return null;
            }

            // Because the limit check is attempt >= maxAttempts, a setting of 3 allows up to four
            // calls for a failure that stays transient: attempts 0 to 3, with waits after the
            // first three.
            int maxAttempts = Math.Max(1, ExchangeSettings.MaxAttemptsPerItem);
            int attempt = 0;
            while (true)
            {
                try
                {
                    var uri = _client.AppendMessage(folderUri, message, true);
                    if (!string.IsNullOrEmpty(uri)) return uri;
                    // Treated like a transient failure: the loop backs off and retries without
                    // classifying it.
                    error = new InvalidOperationException("EWS AppendMessage returned no message uri.");
                    if (attempt >= maxAttempts) return null;
                }
                catch (Exception ex)
                {
                    error = ex;

                    // The auth check comes first, so any fault text containing "401", including
                    // "401_Backoff", takes the re-sign-in path rather than the back-off path.
                    if (IsAuthFailure(ex))
                    {
                        LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                        if (attempt >= maxAttempts) return null;
                        // SignIn re-applies the configured target impersonation, so folderUri is
                        // appended into the same target mailbox afterwards.
                        if (!SignIn())
                        {
                            error = new InvalidOperationException("Exchange auth-failure recovery failed: " + LastSignInError, ex);
                            return null;
                        }
                        attempt += 1;
                        continue;
                    }
                    else
                    {
                        if (IsNetworkFailure(ex)) ConstantsDll.NetNotAvl = true;
                        // Errors that are neither auth nor transient end the item at once, after
                        // one log entry.
                        if (!IsTransient(ex) || attempt >= maxAttempts)
                        {
                            LogDll.WriteErrorLog(ex + Constants.vbCrLf);
                            return null;
                        }
                    }
                }

                // Same back-off as in CreateContactItem: a server delay first, otherwise capped
                // exponential growth on the attempt count.
                int backoff = BackOffMilliseconds(error) ?? (int)Math.Min(
                    ExchangeSettings.MaxBackOffMilliseconds,
                    ExchangeSettings.InitialBackOffMilliseconds * Math.Pow(ExchangeSettings.BackOffGrowth, attempt));
                LogDll.WriteErrorLog("Exchange AppendItem attempt " + attempt + " failed; retrying in " + backoff + "ms: " + (error == null ? string.Empty : error.Message));
                System.Threading.Thread.Sleep(backoff);
                attempt += 1;
            }
        }

        // ---------------- failure classification ----------------

        // The EWS stack reports most failures as plain WebExceptions with the
        // HTTP status in the message, plus structured EWS error codes inside
        // composite fault messages. Exceptions are classified by substring
        // match on their full text so the matching survives exception
        // wrapping.

        public static bool IsAuthFailure(Exception ex)
        {
            // Matches on the full ToString text, so codes hidden in inner exceptions or fault
            // details are still found. The bare "401" also matches unrelated text such as stack
            // traces that contain it.
            var text = ex == null ? string.Empty : ex.ToString();
            return Has(text, "401") || Has(text, "Unauthorized") || Has(text, "Invalid_Security_Token") ||
                   Has(text, "Unauthorized_Client") || Has(text, "SecurityExpired") || Has(text, "InvalidToken");
        }

        public static bool IsTransient(Exception ex)
        {
            var text = ex == null ? string.Empty : ex.ToString();
            // "500" is matched anywhere in the text, while 502, 503 and 504 match only as tokens
            // with a space on each side.
            return Has(text, "429") || Has(text, "408") || Has(text, "Timed out") ||
                   Has(text, "500") || Has(text, " 502 ") || Has(text, " 503 ") || Has(text, " 504 ") ||
                   Has(text, "Too many requests") || Has(text, "MailboxStoreDown") || Has(text, "Try again") ||
                   Has(text, "Timeout") || Has(text, "MailboxBackoff") ||
                   Has(text, "BackOffDelayMilliseconds") || Has(text, "401_Backoff");
        }

        public static bool IsNetworkFailure(Exception ex)
        {
            // These are WebExceptionStatus names, which appear in the exception text when a
            // connection, send or receive fails.
            var text = ex == null ? string.Empty : ex.ToString();
            return Has(text, "SendFailure") || Has(text, "ReceiveFailure") || Has(text, "ConnectFailure") ||
                   Has(text, "ProxyNameResolutionFailure") || Has(text, "NameResolutionFailure");
        }

        public static bool IsQuotaFailure(Exception ex)
        {
            // Matches HTTP 413 and storage-quota fault text, case-insensitively, anywhere in the
            // exception text.
            var text = ex == null ? string.Empty : ex.ToString();
            return Has(text, "413") || Has(text, "Request Entity Too Large") || Has(text, "insufficient_storage") ||
                   Has(text, "storesizequotaceilingreached");
        }

        public static bool IsSizeFailure(Exception ex)
        {
            // Matches message-size fault text, and "exceeds the maximum" anywhere in the exception
            // text.
            var text = ex == null ? string.Empty : ex.ToString();
            return Has(text, "RequestEntityTooLarge") || Has(text, "MessageTooBig") || Has(text, "MessageSubmissionBlocked") ||
                   Has(text, "exceeds the maximum");
        }

        /// <summary>
        /// Parses the number after "BackOffDelayMilliseconds" out of the
        /// fault text, capped at MaxBackOffMilliseconds.
        /// </summary>
        private static int? BackOffMilliseconds(Exception ex)
        {
            // For "...BackOffDelayMilliseconds: 2500..." it skips to the first digit after the
            // marker, reads "2500" and returns min(2500, MaxBackOffMilliseconds). Zero, or a
            // number too large for int, returns null, and the exponential back-off is used
            // instead.
            var text = ex == null ? string.Empty : ex.ToString();
            const string marker = "BackOffDelayMilliseconds";
            int at = text.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (at < 0) return null;

            var digits = new string(text.Skip(at).SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
            if (int.TryParse(digits, out int ms) && ms > 0)
                return Math.Min(ms, ExchangeSettings.MaxBackOffMilliseconds);
            return null;
        }

        private static string DescribeSignInFailure(Exception ex)
        {
            // Checks run in order and the first match wins. Text containing both "401" and
            // "SecurityExpired" gets the auth-rejected message, and the impersonation message is
            // reached only through its own keywords when none of the first branch's codes appear.
            var text = ex == null ? string.Empty : ex.ToString();
            if (Has(text, "401") || Has(text, "Unauthorized") || Has(text, "AccessDenied") || Has(text, "403") || Has(text, "Forbidden") || Has(text, "Unauthorized_Client"))
                return "Exchange auth was rejected. For Microsoft 365, refresh OAuth and confirm the app has the EWS full-access scope plus ApplicationImpersonation if target is someone else.";
            if (Has(text, "SecurityExpired") || Has(text, "InvalidToken"))
                return "The Exchange security token expired or is invalid. Refresh OAuth or restore the Windows session and sign in again.";
            if (Has(text, "ApplicationImpersonation") || Has(text, "impersonat") || Has(text, "401") || Has(text, "ErrorImpersonateUserDenied"))
                return "This account can sign in but cannot impersonate the target mailbox. Grant ApplicationImpersonation to the signed-in account.";
            if (Has(text, "non-XML content") || Has(text, "<html"))
                return "The endpoint answered with a non-EWS/maintenance page. For Microsoft 365 use https://outlook.office365.com/EWS/Exchange.asmx; classic Exchange users can try the mailbox server URL instead.";
            if (Has(text, "404") || Has(text, "Not Found"))
                return "The endpoint URL appears wrong. Try Exchange auto-discovery, auth again, and if EWS still 404s, confirm the mailbox/tenant endpoint supports EWS autodiscover.";
            if (Has(text, "ErrorServerBusy") || Has(text, "throttl") || Has(text, "429"))
                return "Exchange is backing off after too many server responses. Wait before retrying/signing in again.";
            if (Has(text, "MailboxStoreUnavailable") || Has(text, "ErrorMailboxStoreUnavailable") || Has(text, "MailboxMoveInProgress") || Has(text, "ErrorMailboxMoveInProgress") || Has(text, "MailboxStoreDown") || Has(text, "Service Unavailable"))
                return "The Exchange mailbox store is temporarily down or in backoff. Retry later; this is a service-side condition.";
            if (Has(text, "ConnectFailure") || Has(text, "NameResolutionFailure") || Has(text, "Unable to connect"))
                return "The Exchange server could not be reached. Check the network connection, proxy settings and the endpoint URL, then sign in again.";
            if (Has(text, "Timeout") || Has(text, "The operation has timed out") || Has(text, "TaskCanceled") || Has(text, "OperationCanceled") || Has(text, "did not respond"))
                return "The Exchange server did not answer in time. Retry later or sign in again.";
            if (Has(text, "PublicMailSearchInfo") || Has(text, "searchableMailboxesCollection"))
                return "Could not load tenant mailbox search endpoints. Sign in first or use manual mixed-mode entry.";
            if (ex != null) return ex.Message;
            return "Exchange signing failed. See the error log for details.";
        }

        private static bool Has(string haystack, string needle)
        {
            // Case-insensitive ordinal substring test. Callers pass an empty string for a null
            // exception, since the haystack must not be null.
            return haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // ---------------- process-wide safety hooks ----------------

        private static bool _securityProtocolChanged;
        private static System.Net.SecurityProtocolType _previousSecurityProtocol;

        private static void ConfigureSecurityProtocols()
        {
            // Saves the original flags only on the first change, so repeated sign-ins never save
            // an already widened value as the original. TLS 1.1 and 1.2 are ORed in, which keeps
            // protocols that were already enabled.
            if (_securityProtocolChanged) return;
            try
            {
                _previousSecurityProtocol = System.Net.ServicePointManager.SecurityProtocol;
                System.Net.ServicePointManager.SecurityProtocol = _previousSecurityProtocol
                    | System.Net.SecurityProtocolType.Tls11
                    | System.Net.SecurityProtocolType.Tls12;
                _securityProtocolChanged = true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
            }
        }

        private static void RestoreSecurityProtocols()
        {
            // Does nothing unless this class changed the flags, so settings that other code made
            // are left alone.
            if (!_securityProtocolChanged) return;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = _previousSecurityProtocol;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + Constants.vbCrLf);
            }
            finally
            {
                // Cleared even when restoring fails, so the next ConfigureSecurityProtocols saves
                // the flags afresh.
                _securityProtocolChanged = false;
            }
        }

        // Wraps the existing certificate-validation callback so certificate
        // errors are accepted only for the configured Exchange host.
        private static bool _certificateHookInstalled;
        private static System.Net.Security.RemoteCertificateValidationCallback _previousCertificateCallback;

        private static void InstallCertificateHook()
        {
            // Takes effect only when certificate errors are set to be ignored and is installed at
            // most once per session.
            if (ExchangeSettings.IgnoreCertificateErrors == false) return;
            if (_certificateHookInstalled) return;

            // Without a configured host there is nothing to scope the
            // override to.
            var targetHost = ExchangeSettings.Host;
            // Without a host, the hook is not installed and certificate validation stays as it
            // was.
            if (string.IsNullOrEmpty(targetHost)) return;

            // The earlier callback is also copied into a local, so the delegate keeps working
            // after RemoveCertificateHook clears the field.
            _previousCertificateCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
            var previous = _previousCertificateCallback;
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate (object sender,
                          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                          System.Security.Cryptography.X509Certificates.X509Chain chain,
                          System.Net.Security.SslPolicyErrors errors)
                {
                    // A certificate without errors is always accepted, whatever the host.
                    if (errors == System.Net.Security.SslPolicyErrors.None) return true;
                    var request = sender as System.Net.HttpWebRequest;
                    // Certificate errors are accepted only for HttpWebRequest senders whose host
                    // equals the configured host, compared case-insensitively and ignoring port
                    // and path.
                    if (request != null && string.Equals(request.RequestUri.Host, targetHost, StringComparison.OrdinalIgnoreCase))
                        return true;
                    // Any other sender or host is left to the earlier callback. With no earlier
                    // callback, the certificate is rejected.
                    if (previous != null) return previous(sender, certificate, chain, errors);
                    return false;
                };
            _certificateHookInstalled = true;
        }

        /// <summary>
        /// Puts back the callback saved at install time, which may be null, and only when this
        /// class installed the hook.
        /// </summary>
        private static void RemoveCertificateHook()
        {
            if (!_certificateHookInstalled) return;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = _previousCertificateCallback;
            _previousCertificateCallback = null;
            _certificateHookInstalled = false;
        }
    }
}

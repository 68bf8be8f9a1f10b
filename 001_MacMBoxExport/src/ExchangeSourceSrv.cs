/*
 * Manages one shared Exchange EWS session built on the Aspose client held in static fields. SignIn
 * tears down any old session, builds a credential from the settings, sets an optional certificate
 * override and TLS 1.2, creates the client, resolves the target mailbox (impersonating it when it
 * differs from the login account) and stores its RootUri. TryGetAdminMailboxes does not use the
 * client: it posts a raw SOAP GetSearchableMailboxes request, then filters, deduplicates and sorts
 * the result. SelectMailbox later switches the signed-in client to one of those mailboxes.
 * Failures are turned into user-facing text in LastSignInError and a false return instead of an
 * exception, and Reset releases the client and restores the previous certificate callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Aspose.Email.Clients.Exchange.WebService;

namespace MacMBoxExport
{
    public static class ExchangeSourceSrv
    {
        /// <summary>
        /// The single live session. Null means signed out, which is what IsSignedIn reports.
        /// </summary>
        private static Aspose.Email.Clients.Exchange.WebService.IEWSClient _client;
        /// <summary>
        /// Guards against installing the callback twice. A second install would save this class's
        /// own delegate as the previous one, and removal could then never restore the real
        /// original.
        /// </summary>
        private static bool _certificateHookInstalled;
        /// <summary>
        /// The process-wide callback that was in place before the hook. RemoveCertificateHook puts
        /// it back.
        /// </summary>
        private static System.Net.Security.RemoteCertificateValidationCallback _previousCertificateCallback;

        /// <summary>
        /// Set by SignIn, TryGetAdminMailboxes and SelectMailbox on failure. The first two clear it
        /// when they start; SelectMailbox does not clear it on success.
        /// </summary>
        public static string LastSignInError { get; private set; }
        /// <summary>
        /// Root folder URI of the selected mailbox. It is null after Reset or a failed SignIn.
        /// </summary>
        public static string RootUri { get; private set; }
        public static bool IsSignedIn { get { return _client != null; } }

        public static Aspose.Email.Clients.Exchange.WebService.IEWSClient Client
        {
            get { return _client; }
        }

        /// <summary>
        /// Returns true only when a client was created and the mailbox reports a non-empty root
        /// URI. On any failure the partial client is disposed and the reason is left in
        /// LastSignInError.
        /// </summary>
        public static bool SignIn()
        {
            LastSignInError = null;

            try
            {
                // Disposes any earlier session and removes its certificate hook first, so a failed
                // attempt always ends signed out rather than on a stale client.
                Reset();

                // Unlike TryGetAdminMailboxes, the URL is used as stored here, with no normalizing
                // or validation.
                string endpoint = ExchangeSourceSettings.Url;
                if (string.IsNullOrWhiteSpace(endpoint))
                    throw new System.InvalidOperationException("Exchange EWS URL is required.");

                // The hook and protocol flags must be in place before GetEWSClient, because
                // creating the client can already open the HTTPS connection.
                InstallCertificateHook();
                ConfigureSecurityProtocols();

                _client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(
                    endpoint,
                    CreateNetworkCredential());

                // A failure to set the timeout is only logged, and sign-in continues with the
                // client's default.
                TryConfigureClient();

                Aspose.Email.Clients.Exchange.ExchangeMailboxInfo mailboxInfo = GetMailboxInfoForTarget();
                if (mailboxInfo == null)
                    throw new System.InvalidOperationException("Exchange EWS did not return mailbox information.");

                RootUri = mailboxInfo.RootUri;
                if (string.IsNullOrEmpty(RootUri))
                    throw new System.InvalidOperationException("Exchange mailbox root uri is empty.");

                return true;
            }
            catch (Exception ex)
            {
                // Reset in the failure path also removes the certificate hook that this call
                // installed.
                LastSignInError = DescribeFailure(ex);
                LogDll.WriteErrorLog(ex + " exchange SourceSrv");
                Reset();
                return false;
            }
        }

        private static NetworkCredential CreateNetworkCredential()
        {
            string userName = ExchangeSourceSettings.User ?? string.Empty;
            string password = ExchangeSourceSettings.Password ?? string.Empty;
            string domain = (ExchangeSourceSettings.Domain ?? string.Empty).Trim();

            string trimmedUser = userName.Trim();
            int slashIndex = trimmedUser.IndexOf('\\');
            if (slashIndex > 0 && slashIndex < trimmedUser.Length - 1)
            {
                if (domain.Length == 0)
                {
                    domain = trimmedUser.Substring(0, slashIndex).Trim();
                    trimmedUser = trimmedUser.Substring(slashIndex + 1).Trim();
                }
            }

            // A user name containing '@' is treated as a UPN. The domain is dropped even if it was
            // configured or split off above.
            if (trimmedUser.IndexOf('@') >= 0)
            {
                domain = string.Empty;
            }

            // Uses the two-argument constructor when there is no domain, so no empty domain is
            // passed.
            return domain.Length == 0
                ? new NetworkCredential(trimmedUser, password)
                : new NetworkCredential(trimmedUser, password, domain);
        }

        private static void TryConfigureClient()
        {
            // The timeout is set through the IExchangeClientBase cast, in milliseconds from the
            // settings.
            try
            {
                ((Aspose.Email.Clients.Exchange.IExchangeClientBase)_client).Timeout = ExchangeSourceSettings.TimeoutMilliseconds;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + " exchange SourceSrv");
            }
        }

        /// <summary>
        /// Picks the mailbox to open. An empty target, or one equal to the configured User
        /// (case-insensitive, compared untrimmed), opens the login account's own mailbox without
        /// impersonation. Any other target is impersonated by primary SMTP address.
        /// </summary>
        private static Aspose.Email.Clients.Exchange.ExchangeMailboxInfo GetMailboxInfoForTarget()
        {
            string targetMailbox = ExchangeSourceSettings.TargetMailbox;
            if (string.IsNullOrWhiteSpace(targetMailbox) ||
                string.Equals(targetMailbox, ExchangeSourceSettings.User, StringComparison.OrdinalIgnoreCase))
            {
                return _client.GetMailboxInfo();
            }

            try
            {
                _client.ImpersonateUser(ItemChoice.PrimarySmtpAddress, targetMailbox.Trim());
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + " exchange SourceSrv");
                // Wraps the impersonation failure with guidance, keeping the original exception as
                // the inner one.
                throw new System.InvalidOperationException(
                    "Exchange EWS could not open mailbox '" + targetMailbox +
                    "'. Add delegate permission, set Administrator/impersonation rights, or leave the mailbox field empty when EWS credentials are on the target mailbox.",
                    ex);
            }

            // Impersonation is already active at this point, so the info request runs as the
            // target mailbox.
            return _client.GetMailboxInfo(targetMailbox.Trim());
        }

        /// <summary>
        /// Does nothing unless IgnoreCertificateErrors is on, Host is non-empty and no hook is
        /// installed. The delegate accepts chains with no policy errors. For requests to the
        /// configured host it accepts any errors. Other requests are passed to the previous
        /// callback, or rejected if there was none.
        /// </summary>
        private static void InstallCertificateHook()
        {
            if (!ExchangeSourceSettings.IgnoreCertificateErrors)
                return;
            if (_certificateHookInstalled)
                return;

            string host = ExchangeSourceSettings.Host;
            if (string.IsNullOrEmpty(host))
                return;

            _previousCertificateCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
            // The delegate captures this local copy, so clearing the field during removal does not
            // change how an installed delegate chains.
            System.Net.Security.RemoteCertificateValidationCallback previous = _previousCertificateCallback;

            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                         System.Security.Cryptography.X509Certificates.X509Chain chain,
                         System.Net.Security.SslPolicyErrors errors)
                {
                    if (errors == System.Net.Security.SslPolicyErrors.None)
                        return true;

                    // Only HttpWebRequest senders can be matched by host. Any other sender falls
                    // through to the previous callback.
                    HttpWebRequest request = sender as HttpWebRequest;
                    if (request != null && string.Equals(request.RequestUri.Host, host, StringComparison.OrdinalIgnoreCase))
                        return true;

                    if (previous != null)
                        return previous(sender, certificate, chain, errors);
                    return false;
                };

            _certificateHookInstalled = true;
        }

        /// <summary>
        /// Restores whatever callback was saved at install time. This also overwrites any callback
        /// set by other code after the hook was installed.
        /// </summary>
        private static void RemoveCertificateHook()
        {
            if (!_certificateHookInstalled)
                return;

            System.Net.ServicePointManager.ServerCertificateValidationCallback = _previousCertificateCallback;
            _previousCertificateCallback = null;
            _certificateHookInstalled = false;
        }

        private static void ConfigureSecurityProtocols()
        {
            try
            {
                // The OR adds TLS 1.2 to the protocols already enabled for the whole process
                // instead of replacing them. A failure is only logged.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex + " exchange SourceSrv");
            }
        }

        /// <summary>
        /// Lists the mailboxes the credentials can search, using raw SOAP rather than the client,
        /// so it works without SignIn. It returns false with an empty list and a message in
        /// LastSignInError on any failure.
        /// </summary>
        public static bool TryGetAdminMailboxes(out List<ExchangeSourceAdminMailbox> mailboxes)
        {
            mailboxes = new List<ExchangeSourceAdminMailbox>();
            LastSignInError = null;
            // Remembers whether a hook already existed, so the finally block removes only a hook
            // this call installed and leaves an active session's hook in place.
            bool hookWasAlreadyInstalled = _certificateHookInstalled;

            try
            {
                string endpoint = ExchangeSourceSettings.NormalizeUrl(ExchangeSourceSettings.Url);
                if (string.IsNullOrWhiteSpace(endpoint))
                    throw new System.InvalidOperationException("Exchange EWS URL is required.");

                string validationError = ExchangeSourceSettings.ValidateUrl(endpoint);
                if (!string.IsNullOrWhiteSpace(validationError))
                    throw new System.InvalidOperationException(validationError);

                // Writes the normalized URL back into the settings, so a later SignIn uses the
                // same endpoint.
                ExchangeSourceSettings.Url = endpoint;
                InstallCertificateHook();
                ConfigureSecurityProtocols();

                mailboxes = GetSearchableMailboxesViaSoap(endpoint);

                // Drops unusable entries, then keeps the first entry for each trimmed SMTP
                // address, compared case-insensitively. It orders by display name, or by SMTP when
                // the name is blank, with SMTP as the tie-breaker. For example, "b@x" and " B@X"
                // collapse into one entry.
                mailboxes = mailboxes
                    .Where(IsUsableSourceMailbox)
                    .GroupBy(m => m.PrimarySmtpAddress.Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(m => string.IsNullOrWhiteSpace(m.DisplayName) ? m.PrimarySmtpAddress : m.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(m => m.PrimarySmtpAddress, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // An empty list after filtering counts as a failure, so callers never get true
                // with no mailboxes.
                if (mailboxes.Count == 0)
                    throw new System.InvalidOperationException("Exchange EWS returned no searchable mailboxes.");

                return true;
            }
            catch (Exception ex)
            {
                LastSignInError = DescribeAdminEnumerationFailure(ex);
                LogDll.WriteErrorLog(ex + " exchange SourceSrv admin mailbox enumeration");
                // The list may already be partly filled when an exception is thrown, so it is
                // cleared to keep the false result consistent.
                mailboxes.Clear();
                return false;
            }
            finally
            {
                if (!hookWasAlreadyInstalled)
                    RemoveCertificateHook();
            }
        }

        /// <summary>
        /// Sends a fixed GetSearchableMailboxes envelope with an Exchange2013 version header, an
        /// empty search filter and no group expansion. The SOAP fault body is checked first, then
        /// the response class. The method returns one entry per SearchableMailbox element that has
        /// an SMTP address.
        /// </summary>
        private static List<ExchangeSourceAdminMailbox> GetSearchableMailboxesViaSoap(string url)
        {
            const string soap =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<soap:Header>" +
                "<t:RequestServerVersion xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\" Version=\"Exchange2013\" />" +
                "</soap:Header>" +
                "<soap:Body>" +
                "<GetSearchableMailboxes xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" " +
                "xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">" +
                "<SearchFilter></SearchFilter><ExpandGroupMembership>false</ExpandGroupMembership>" +
                "</GetSearchableMailboxes>" +
                "</soap:Body>" +
                "</soap:Envelope>";

            byte[] body = Encoding.UTF8.GetBytes(soap);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Accept = "text/xml";
            request.UserAgent = "elnonor";
            request.Timeout = ExchangeSourceSettings.TimeoutMilliseconds;
            request.ReadWriteTimeout = ExchangeSourceSettings.TimeoutMilliseconds;
            request.KeepAlive = true;
            // ContentLength must equal the UTF-8 byte count, which can differ from the string
            // length for non-ASCII text.
            request.ContentLength = body.Length;

            // The same credential is registered for NTLM, Negotiate and Basic, so whichever scheme
            // the server challenges with can be answered.
            NetworkCredential credential = CreateNetworkCredential();
            CredentialCache cache = new CredentialCache();
            Uri requestUri = new Uri(url);
            cache.Add(requestUri, "NTLM", credential);
            cache.Add(requestUri, "Negotiate", credential);
            cache.Add(requestUri, "Basic", credential);
            request.Credentials = cache;
            // PreAuthenticate and connection sharing let the authenticated connection be reused
            // instead of repeating the challenge on each request.
            request.PreAuthenticate = true;
            request.UnsafeAuthenticatedConnectionSharing = true;

            // The body must be fully written and the stream closed before GetResponse is called.
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            string responseText;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream() ?? Stream.Null)
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    responseText = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Non-success HTTP statuses arrive as WebException. If the fault body holds an EWS
                // ResponseCode or MessageText, these are surfaced; otherwise the original
                // exception is rethrown unchanged.
                string faultText = ReadWebExceptionBody(ex);
                if (!string.IsNullOrWhiteSpace(faultText))
                {
                    string resultCode = FindXmlValue(faultText, "ResponseCode");
                    string message = FindXmlValue(faultText, "MessageText");
                    if (!string.IsNullOrWhiteSpace(resultCode) || !string.IsNullOrWhiteSpace(message))
                    {
                        throw new System.InvalidOperationException(
                            "Exchange EWS GetSearchableMailboxes failed." +
                            (string.IsNullOrWhiteSpace(resultCode) ? string.Empty : " ResponseCode=" + resultCode + ".") +
                            (string.IsNullOrWhiteSpace(message) ? string.Empty : " MessageText=" + message),
                            ex);
                    }
                }
                throw;
            }

            if (string.IsNullOrWhiteSpace(responseText))
                throw new System.InvalidOperationException("Exchange EWS GetSearchableMailboxes returned an empty response.");

            // Malformed XML throws here and is reported through TryGetAdminMailboxes' catch.
            XDocument doc = XDocument.Parse(responseText);
            // Matched by local name only, so namespace prefixes do not matter. If the element is
            // missing, the status check is skipped and mailboxes are read directly.
            XElement responseMessage = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "GetSearchableMailboxesResponseMessage");
            if (responseMessage != null)
            {
                string responseClass = (string)responseMessage.Attribute("ResponseClass");
                string responseCode = responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode") == null
                    ? null
                    : responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode").Value;
                string messageText = responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageText") == null
                    ? null
                    : responseMessage.Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageText").Value;

                // Fails when ResponseClass is anything but Success (a missing attribute gives null
                // and fails), or when a ResponseCode is present and is not NoError. For example,
                // ResponseClass="Warning" fails even with NoError.
                if (!string.Equals(responseClass, "Success", StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrWhiteSpace(responseCode) && !string.Equals(responseCode, "NoError", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new System.InvalidOperationException(
                        "Exchange EWS GetSearchableMailboxes failed." +
                        (string.IsNullOrWhiteSpace(responseCode) ? string.Empty : " ResponseCode=" + responseCode + ".") +
                        (string.IsNullOrWhiteSpace(messageText) ? string.Empty : " MessageText=" + messageText));
                }
            }

            List<ExchangeSourceAdminMailbox> mailboxes = new List<ExchangeSourceAdminMailbox>();
            // Mailboxes are found anywhere in the document, but their fields come only from direct
            // children.
            foreach (XElement searchableMailbox in doc.Descendants().Where(e => e.Name.LocalName == "SearchableMailbox"))
            {
                string primarySmtpAddress = ChildValue(searchableMailbox, "PrimarySmtpAddress");
                string displayName = ChildValue(searchableMailbox, "DisplayName");
                string guid = ChildValue(searchableMailbox, "Guid");
                string referenceId = ChildValue(searchableMailbox, "ReferenceId");
                string externalMailboxText = ChildValue(searchableMailbox, "IsExternalMailbox");
                string membershipGroupText = ChildValue(searchableMailbox, "IsMembershipGroup");

                // Entries without an SMTP address are skipped, since the address is the dedupe and
                // selection key.
                if (string.IsNullOrWhiteSpace(primarySmtpAddress))
                    continue;

                bool isExternalMailbox;
                bool isMembershipGroup;
                // A missing or unparsable flag leaves the value false, so the entry is treated as
                // internal and not a group.
                bool.TryParse(externalMailboxText, out isExternalMailbox);
                bool.TryParse(membershipGroupText, out isMembershipGroup);

                mailboxes.Add(new ExchangeSourceAdminMailbox
                {
                    DisplayName = (displayName ?? string.Empty).Trim(),
                    PrimarySmtpAddress = primarySmtpAddress.Trim(),
                    Guid = (guid ?? string.Empty).Trim(),
                    ReferenceId = (referenceId ?? string.Empty).Trim(),
                    IsExternalMailbox = isExternalMailbox,
                    IsMembershipGroup = isMembershipGroup
                });
            }

            return mailboxes;
        }

        /// <summary>
        /// Returns the value of the first direct child with that local name, or null if there is
        /// none.
        /// </summary>
        private static string ChildValue(XElement node, string localName)
        {
            XElement child = node.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
            return child == null ? null : child.Value;
        }

        /// <summary>
        /// Rejects null entries, blank addresses, membership groups and external mailboxes. It also
        /// rejects any entry whose lower-cased display name, SMTP address or reference contains one
        /// of the terms below.
        /// </summary>
        private static bool IsUsableSourceMailbox(ExchangeSourceAdminMailbox mailbox)
        {
            if (mailbox == null || string.IsNullOrWhiteSpace(mailbox.PrimarySmtpAddress))
                return false;

            if (mailbox.IsMembershipGroup)
                return false;

            if (mailbox.IsExternalMailbox)
                return false;

            string display = (mailbox.DisplayName ?? string.Empty).Trim();
            string smtp = (mailbox.PrimarySmtpAddress ?? string.Empty).Trim();
            // "administrative group" is removed from the reference first, after lower-casing. This
            // stops legacy-DN style references from matching "admin" on their own. Display names
            // and SMTP addresses get no such removal.
            string reference = (mailbox.ReferenceId ?? string.Empty).Trim().ToLowerInvariant().Replace("administrative group", string.Empty);

            string combined = (display + " " + smtp + " " + reference).ToLowerInvariant();

            string[] exclude = new string[]
            {
                "discovery search mailbox",
                "discoverysearchmailbox",
                "arbitrationmailbox",
                "migration.",
                "system attendant",
                "mailbox manager",
                "audit",
                "coexistence",
                "operationalsecurity",
                "administrator",
                "admin"
            };

            foreach (string ex in exclude)
            {
                // Matching is ordinal but on lower-cased text, so it is effectively
                // case-insensitive. For example, a display name "Audit Team" is dropped by
                // "audit".
                if (combined.IndexOf(ex, StringComparison.Ordinal) >= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the error response body, or an empty string if there is no response or reading
        /// fails. The response is disposed here, so it cannot be read a second time.
        /// </summary>
        private static string ReadWebExceptionBody(WebException ex)
        {
            try
            {
                if (ex == null || ex.Response == null)
                    return string.Empty;

                using (WebResponse response = ex.Response)
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the text of the first element anywhere in the XML with that local name. Blank or
        /// unparsable input gives an empty string rather than an exception.
        /// </summary>
        private static string FindXmlValue(string xml, string localName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xml))
                    return string.Empty;

                XDocument doc = XDocument.Parse(xml);
                XElement element = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
                return element == null ? string.Empty : element.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks the full exception text, including inner exceptions, for authentication failures
        /// first, then for a scope rejection. Otherwise it falls back to DescribeFailure. The raw
        /// text is used only if that fallback message is blank.
        /// </summary>
        private static string DescribeAdminEnumerationFailure(Exception ex)
        {
            string text = ex == null ? string.Empty : ex.ToString();
            if (Contains(text, "401") || Contains(text, "Unauthorized") || Contains(text, "There was an error creating the SoapHttpClientProtocol instance"))
            {
                return
                    "Exchange admin mailbox listing is not bootstrapped yet. In this elnonor.exe build, " +
                    "AllMailboxes is enumerated through low-level SOAP after IIS accepts the session. " +
                    "Create a new import from this build, then click Connect Mail Services after credentials are entered. " +
                    "If it still fails, check that EWS for the user's account is enabled and that IIS Windows Authentication has Extended Protection Off when using NTLM.";
            }

            if (Contains(text, "NoAccountsBecauseScopeTooAnonymous"))
            {
                return
                    "Exchange rejects the AllMailboxes scope for this identity. Use another elnonor/account with AllMailboxes, or keep manual mailbox filters enabled.";
            }

            string message = DescribeFailure(ex);
            if (!string.IsNullOrWhiteSpace(message))
                return message;

            return "Exchange admin mailbox listing failed. Technical detail: " + text;
        }

        /// <summary>
        /// Case-insensitive substring test that returns false for a null or empty haystack.
        /// </summary>
        private static bool Contains(string haystack, string needle)
        {
            return !string.IsNullOrEmpty(haystack) && haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Switches the signed-in client to another mailbox and updates TargetMailbox and RootUri.
        /// A blank address, or the login user's own address, returns to the account's own mailbox.
        /// </summary>
        public static bool SelectMailbox(string smtpAddress)
        {
            try
            {
                if (_client == null)
                {
                    LastSignInError = "Exchange EWS session is not signed in.";
                    return false;
                }

                try
                {
                    // Clears any earlier impersonation first, so the previous target does not leak
                    // into the next request. A failure here is only logged.
                    _client.ResetImpersonation();
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog(ex + " exchange SourceSrv");
                }

                if (string.IsNullOrWhiteSpace(smtpAddress) ||
                    string.Equals(smtpAddress.Trim(), ExchangeSourceSettings.User, StringComparison.OrdinalIgnoreCase))
                {
                    ExchangeSourceSettings.TargetMailbox = null;
                    RootUri = _client.GetMailboxInfo().RootUri;
                    return true;
                }

                // Impersonation is by primary SMTP address, trimmed, matching how the addresses
                // were deduplicated.
                _client.ImpersonateUser(ItemChoice.PrimarySmtpAddress, smtpAddress.Trim());
                ExchangeSourceSettings.TargetMailbox = smtpAddress.Trim();

                Aspose.Email.Clients.Exchange.ExchangeMailboxInfo mailboxInfo = _client.GetMailboxInfo(smtpAddress.Trim());
                if (mailboxInfo == null || string.IsNullOrWhiteSpace(mailboxInfo.RootUri))
                {
                    LastSignInError = "Exchange EWS did not return mailbox information for '" + smtpAddress + "'.";
                    return false;
                }

                RootUri = mailboxInfo.RootUri;
                return true;
            }
            catch (Exception ex)
            {
                // Drops impersonation after a failure and ignores any secondary error. RootUri
                // keeps its previous value.
                try
                {
                    if (_client != null)
                        _client.ResetImpersonation();
                }
                catch
                {
                }

                LogDll.WriteErrorLog(ex + " exchange SourceSrv select mailbox");
                LastSignInError =
                    "Exchange EWS impersonation failed for mailbox '" + smtpAddress + "'. " +
                    DescribeFailure(ex) +
                    " If the account can see more mailboxes than it can open, review ExternalAdminConfig.json externalExchangeConfiguration.";
                return false;
            }
        }

        /// <summary>
        /// Disposes the client, ignoring any errors. The finally block always clears the session
        /// fields and removes the hook, even when disposal throws.
        /// </summary>
        public static void Reset()
        {
            try
            {
                if (_client != null)
                    ((IDisposable)_client).Dispose();
            }
            catch
            {
                // Ignore Aspose client disposal issues.
            }
            finally
            {
                _client = null;
                RootUri = null;
                RemoveCertificateHook();
            }
        }

        /// <summary>
        /// Works from the innermost exception's message. It maps text containing 401/Unauthorized,
        /// 403/Forbidden or 404/Not Found to guidance, checked in that order. Any other message is
        /// returned unchanged, and a null exception gives a fixed placeholder.
        /// </summary>
        private static string DescribeFailure(Exception ex)
        {
            if (ex == null)
                return "(unknown exchange source error)";

            string message = ex.GetBaseException().Message ?? string.Empty;
            if (message.IndexOf("401", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    "Exchange EWS rejected the username or password (HTTP 401). " +
                    "Enter the mailbox account credentials, or use a Windows login in DOMAIN\\User or user@domain form. " +
                    "If those are correct, check EWS Exchange Web Services permission, Basic/Negotiate auth, and account lockout or 2FA policy.";
            }

            if (message.IndexOf("403", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("Forbidden", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    "Exchange EWS denied access (HTTP 403). The account may authenticate but lack EWS permission, " +
                    "or the EWS URL is not allowed for this mailbox. Try https://mail.company.example/ews/exchange.asmx and use the mailbox credentials.";
            }

            if (message.IndexOf("404", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("Not Found", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    "Exchange EWS endpoint was not found (HTTP 404). Verify the EWS URL, usually https://mail.company.example/ews/exchange.asmx";
            }

            return message;
        }
    }
}

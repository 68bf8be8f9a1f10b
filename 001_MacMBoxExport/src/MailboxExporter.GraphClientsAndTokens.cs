/*
 * Builds and renews the Microsoft Graph clients for the source and destination accounts and
 * classifies Graph failures for retry and backoff. It also converts an Aspose mail message into
 * the Graph recipient, time and attachment shapes used when a message is created. Each client
 * sends a fixed bearer token taken from an MSAL AuthenticationResult in ConstantsDll. After a
 * Refresh*Token call, the matching CreateMSGraphObj* must run again before the new token is used.
 * Attachments are extracted by saving the message as a temporary EML file and reading its MIME
 * parts with MimeKit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        // Account whose token RefreshO/RefreshOTar renew when the silent renewal needs the user.
        public string emailNotifier1 = string.Empty;

        // GetMessageContent(Admin) read the message itself, not where a redirect would lead.
        private static readonly Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options.RedirectHandlerOption disableRedirect =
            new Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options.RedirectHandlerOption { MaxRedirect = 0 };

        // Logs a Graph service error of the older Graph layer; the caller gets no result.
        public Task<dynamic> FormatOdataError(ServiceException ex)
        {
            // The whole exception is formatted into the log through the ConstantsDll.TWELVE
            // template.
            LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, ex) + " in FormatOdataError");
            // A transport failure sets the shared NetNotAvl flag; other service errors are only
            // logged.
            if (IsGraphNetworkFailure(ex, ex.Message))
                ConstantsDll.NetNotAvl = true;
            // The null result lets callers treat the request as having produced nothing.
            return Task.FromResult<dynamic>(null);
        }

        public Task<T> FormatOdataError<T>(ServiceException ex)
        {
            LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, ex) + " in FormatOdataError");
            if (IsGraphNetworkFailure(ex, ex.Message))
                ConstantsDll.NetNotAvl = true;
            // The generic form gives default(T), which is null for reference types.
            return Task.FromResult(default(T));
        }

        // Creates the message in the destination folder as a draft (the Drafts folders of the source).
        public async Task<Message> CreateMessageMSGraphInDraft(Aspose.Email.MailMessage mailMessage, bool flag, string folderID)
        {
            // The flag argument moves to the fourth position here, after folderID; the last string
            // is the tag that log lines carry.
            return await CreateMessageMSGraphCore(mailMessage, true, folderID, flag, "Mac_CreateMessageMSGraphInDraft:");
        }

        // Renews the app-only token of the Office 365 admin source and rebuilds graphClient.
        public bool RefreshAdminTok()
        {
            try
            {
                // Only a 0 from Tab1ELogin1Admin counts as success; any other code, or an
                // exception, gives false.
                return Tab1ELogin1Admin().GetAwaiter().GetResult() == 0;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, ex) + " in RefreshAdminTok");
                return false;
            }
        }

        // Source Graph client from the token of the user's sign-in (ConstantsDll.result).
        public void CreateMSGraphObj()
        {
            // The token is copied into the provider now; a later refresh of ConstantsDll.result
            // does not reach this client until this method runs again. A null result throws here.
            ConstantsDll.graphClient = new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(new StaticTokenProvider(ConstantsDll.result.AccessToken)));
        }

        // Destination Graph clients from the token of the destination sign-in (ConstantsDll.resultTar).
        public void CreateMSGraphObjTar()
        {
            var provider = new BaseBearerTokenAuthenticationProvider(new StaticTokenProvider(ConstantsDll.resultTar.AccessToken));
            // Both destination fields refer to one client instance, so replacing it here updates
            // both.
            ConstantsDll.graphClientTar = new GraphServiceClient(provider);
            ConstantsDll.graphServiceClientTar = ConstantsDll.graphClientTar;
        }

        private GraphServiceClient GetGraphClient()
        {
            // Despite its general name, this returns the destination client.
            return ConstantsDll.graphClientTar;
        }

        public void RefreshGraphSourceToken(string loginHint)
        {
            // When renewal fails, RenewToken gives null and the previous result is kept.
            ConstantsDll.result = RenewToken(ConstantsDll.result, loginHint) ?? ConstantsDll.result;
            // iAsyncThreadRet is set to 1 whether or not the token was renewed.
            ConstantsDll.iAsyncThreadRet = 1;
        }

        public void RefreshGraphTarToken(string loginHint)
        {
            ConstantsDll.resultTar = RenewToken(ConstantsDll.resultTar, loginHint) ?? ConstantsDll.resultTar;
            ConstantsDll.iAsyncThreadRet = 1;
        }

        private static AuthenticationResult RenewToken(AuthenticationResult current, string loginHint)
        {
            try
            {
                // With no previous result, there is no cached account to pass to the silent
                // renewal.
                IAccount account = current == null ? null : current.Account;
                try
                {
                    // The silent renewal uses the MSAL token cache and needs no user action.
                    return ConstantsDll.clientApp.AcquireTokenSilent(ConstantsDll.scopes, account).ExecuteAsync().GetAwaiter().GetResult();
                }
                catch (MsalUiRequiredException)
                {
                    // The interactive sign-in pre-fills loginHint. Any failure here, including the
                    // user closing the prompt, falls to the outer catch and gives null.
                    return ConstantsDll.clientApp.AcquireTokenInteractive(ConstantsDll.scopes).WithLoginHint(loginHint).ExecuteAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, ex) + " in RenewToken");
                return null;
            }
        }

        private bool IsGraphRetryable(Exception ex, string msg)
        {
            // Throttling (429), any 5xx status and 401 count as retryable, so an expired token
            // also leads to a retry.
            if (ex is Microsoft.Kiota.Abstractions.ApiException aex && (aex.ResponseStatusCode == 429 || aex.ResponseStatusCode >= 500 || aex.ResponseStatusCode == 401))
                return true;
            // The message tests depend on the GraphRetryableErrors, GraphAuthErrors and
            // GraphNetworkErrors word lists.
            return ContainsAny(msg, GraphRetryableErrors) || ContainsAny(msg, GraphAuthErrors) || IsGraphNetworkFailure(ex, msg);
        }

        private int GetGraphRetryDelay(Exception ex, int attempt)
        {
            // The delay doubles per attempt and is capped at 30 s: attempt 0 gives 1000 ms,
            // attempt 3 gives 8000 ms, and attempt 5 would give 32000 ms, so it is capped to
            // 30000. The exception argument is not used.
            return (int)Math.Min(30000, 1000 * Math.Pow(2, attempt));
        }

        private static bool ContainsAny(string text, string[] words)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            // Only the message is upper-cased, so the match ignores case only when the listed
            // words are themselves upper-case.
            string upper = text.ToUpperInvariant();
            return words.Any(w => upper.Contains(w));
        }

        private static bool IsGraphNetworkFailure(Exception ex, string msg)
        {
            // TaskCanceledException is counted as a network failure because HttpClient reports
            // timeouts that way.
            return ex is System.Net.Http.HttpRequestException || ex is System.Net.Sockets.SocketException || ex is TaskCanceledException
                || ContainsAny(msg, GraphNetworkErrors);
        }

        private static List<Recipient> ToGraphRecipients(MailAddressCollection addresses)
        {
            var list = new List<Recipient>();
            // A null collection yields an empty list, not null.
            if (addresses == null)
                return list;
            foreach (MailAddress address in addresses)
            {
                list.Add(new Recipient { EmailAddress = new EmailAddress { Address = address.Address, Name = address.DisplayName } });
            }
            return list;
        }

        private static string ToGraphSystemTime(DateTime date)
        {
            // DateTime.MinValue stands for "no date" and yields null, so that no time is sent.
            if (date == DateTime.MinValue)
                return null;
            // The time is converted to UTC and written in ISO 8601 form with milliseconds and a
            // trailing Z.
            return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        private static List<FileAttachment> BuildFileAttachments(Aspose.Email.MailMessage mailMessage, string tag)
        {
            return ReadMimeParts(mailMessage, tag, false);
        }

        private static List<FileAttachment> BuildLinkedResourceAttachments(Aspose.Email.MailMessage mailMessage, string tag)
        {
            return ReadMimeParts(mailMessage, tag, true);
        }

        // Reads the attachments (or the inline linked resources) of the message through its EML form.
        private static List<FileAttachment> ReadMimeParts(Aspose.Email.MailMessage mailMessage, string tag, bool inline)
        {
            var list = new List<FileAttachment>();
            // A fresh GUID name keeps concurrent conversions from sharing a temp file.
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            try
            {
                // The message is saved as EML and reparsed with MimeKit so that each part's
                // disposition and Content-ID can be read.
                mailMessage.Save(temp, SaveOptions.DefaultEml);
                MimeKit.MimeMessage mime = MimeKit.MimeMessage.Load(temp);
                foreach (MimeKit.MimePart part in mime.BodyParts.OfType<MimeKit.MimePart>())
                {
                    // A part is inline when it is not marked as an attachment yet has a
                    // Content-ID. With inline false, only parts marked as attachments pass. With
                    // inline true, only inline parts pass. A body part with neither a disposition
                    // nor a Content-ID is skipped in both cases.
                    bool isInline = !part.IsAttachment && !string.IsNullOrEmpty(part.ContentId);
                    if (isInline != inline || (!inline && !part.IsAttachment))
                        continue;
                    using (var ms = new MemoryStream())
                    {
                        // DecodeTo undoes the transfer encoding (for example base64), so
                        // ContentBytes holds the raw file bytes.
                        part.Content.DecodeTo(ms);
                        list.Add(new FileAttachment
                        {
                            OdataType = "#microsoft.graph.fileAttachment",
                            Name = part.FileName ?? part.ContentId,
                            ContentType = part.ContentType.MimeType,
                            ContentBytes = ms.ToArray(),
                            ContentId = part.ContentId,
                            IsInline = inline
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, and the parts read before it are still returned.
                LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: attachments failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag);
            }
            finally
            {
                // The temp file is always removed; a failed delete is ignored.
                try { File.Delete(temp); } catch { }
            }
            return list;
        }

        // Bearer token of a sign-in that has already happened.
        private sealed class StaticTokenProvider : IAccessTokenProvider
        {
            private readonly string token;

            public StaticTokenProvider(string token)
            {
                this.token = token;
            }

            public AllowedHostsValidator AllowedHostsValidator { get; } = new AllowedHostsValidator();

            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
            {
                // Every request gets the same token whatever its URI; this provider never renews
                // it.
                return Task.FromResult(token);
            }
        }
    }
}

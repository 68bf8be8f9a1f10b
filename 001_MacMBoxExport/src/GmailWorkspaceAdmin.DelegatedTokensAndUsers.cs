/*
 * Gets OAuth access tokens for Google Workspace users under domain-wide delegation and uses them
 * to call the Admin Directory API. Begin sets the admin address and empties both caches, so it
 * runs before the other calls. GetAccessToken serves tokens from a cache keyed by subject and
 * scope, and mints new ones by signing with a local service-account key file or, when none is
 * found, through TokenFromServer. GetJson, used by ListUsers and CheckAccess, retries once with a
 * fresh token after HTTP 401. DelegatedTokenInitializer gives the Google client libraries the same
 * cache and retry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;

namespace MacMBoxExport
{
    /// <summary>Raised when a Google Workspace token or request fails; see <see cref="GmailWorkspaceAdmin.ListUsers"/>.</summary>
    public sealed class GmailWorkspaceAdminException : Exception
    {
        /// <summary>
        /// NotAuthorized marks a failure that comes from missing delegation rights rather than from
        /// a transient or other error, so callers can show the consent or admin-console steps.
        /// </summary>
        public GmailWorkspaceAdminException(string message, bool notAuthorized) : base(message)
        {
            NotAuthorized = notAuthorized;
        }
        public bool NotAuthorized { get; }
    }

    public static partial class GmailWorkspaceAdmin
    {
        public const string ScopeDirectoryUsers = "https://www.googleapis.com/auth/admin.directory.user.readonly";
        public const string ScopeGmailReadonly  = "https://www.googleapis.com/auth/gmail.readonly";

        /// <summary>Environment variable that names the service-account key file.</summary>
        const string LocalKeyVariable = "EMAILBACKUP_GWS_KEY_FILE";

        /// <summary>File name inside the per-user product directory.</summary>
        const string LocalKeyFileName = "GoogleWorkspaceKey.json";

        /// <summary>
        /// One shared client for all Directory calls; the 60-second timeout bounds each blocking
        /// request made by GetJson.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly Dictionary<string, CachedToken> TokenCache = new Dictionary<string, CachedToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Credentials built from the local key file, cached by (subject|scope).
        /// </summary>
        static readonly Dictionary<string, GoogleCredential> LocalCredentials = new Dictionary<string, GoogleCredential>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set only by Begin; ListUsers and CheckAccess use it as the delegated subject, and
        /// ConsentUrl puts it in the query string.
        /// </summary>
        public static string AdminEmail   { get; private set; }
        /// <summary>
        /// Filled by CheckAccess on failure and reset by Begin and at the start of each
        /// CheckAccess.
        /// </summary>
        public static string LastError    { get; private set; }
        public static bool   LastErrorIsNotAuthorized { get; private set; }

        /// <summary>
        /// The service-account key to sign JWTs with, when the admin has one. Null means server mode.
        /// </summary>
        public static string LocalKeyFile
        {
            get
            {
                // The environment variable wins, but only when it names a file that exists;
                // otherwise the search falls through to the per-user location.
                string file = System.Environment.GetEnvironmentVariable(LocalKeyVariable);
                if(!string.IsNullOrWhiteSpace(file))
                {
                    if(System.IO.File.Exists(file))
                        return file;
                }
                try
                {
                    // Builds a path of the form ~/Library/Application
                    // Support/<root>/<product>/GoogleWorkspaceKey.json. Any exception from
                    // resolving the folder is swallowed and treated as no key.
                    file = System.IO.Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                        "Library", "Application Support", ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, LocalKeyFileName);
                    if(System.IO.File.Exists(file))
                        return file;
                }
                catch
                {
                }
                // Null selects the server path in GetAccessToken. The lookup is repeated on every
                // read, so adding or removing the file takes effect on the next token request.
                return null;
            }
        }

        public static void Begin(string adminEmail)
        {
            // A null address becomes an empty string, so later string building never sees null.
            AdminEmail       = (adminEmail ?? string.Empty).Trim();
            LastError        = null;
            LastErrorIsNotAuthorized = false;
            // Both caches are emptied so tokens and credentials minted for a previous admin or key
            // are not reused.
            lock(TokenCache)
                TokenCache.Clear();
            lock(LocalCredentials)
                LocalCredentials.Clear();
        }

        /// <summary>The page the admin opens to approve the admin-portal OAuth consent screen.</summary>
        public static string ConsentUrl()
        {
            // Both values are escaped before being appended; the base constant is expected to
            // already hold a query string, since the first added parameter starts with '&'.
            return
                ConstantsDll.GWADM_CONSENT_URL +
                "&appkey=" + Uri.EscapeDataString(ConstantsDll.strEmailG ?? string.Empty) +
                "&email=" + Uri.EscapeDataString(AdminEmail ?? string.Empty);
        }

        /// <summary>
        /// Returns a token for <paramref name="subject"/> against the given OAuth scope.
        ///
        /// When the admin has his own key, the JWT is signed right here and <b>the server is never asked</b> (see
        /// <see cref="TokenFromLocalKey"/>). Otherwise the token comes from the server.
        /// </summary>
        public static string GetAccessToken(string subject, string scope, bool forceRefresh = false)
        {
            // The separator keeps subject and scope apart in one key, so "a"+"bc" and "ab"+"c"
            // give different entries.
            string key = subject + "\u001f" + scope;
            if(!forceRefresh)
            {
                lock(TokenCache)
                {
                    // A cached token is reused only while more than one minute of life remains. A
                    // token stored at 10:00 with a 50-minute expiry is served until 10:49 and
                    // refreshed after that.
                    if(TokenCache.TryGetValue(key, out CachedToken c) && c.ExpiresUtc > DateTime.UtcNow.AddMinutes(1))
                        return c.AccessToken;
                }
            }

            // The cache lock is not held here, so two threads missing at once may both fetch a
            // token; the later write simply replaces the earlier one.
            CachedToken token = (LocalKeyFile != null) ? TokenFromLocalKey(subject, scope) : TokenFromServer(subject, scope);

            lock(TokenCache)
                TokenCache[key] = token;
            return token.AccessToken;
        }

        /// <summary>
        /// Signs the service-account JWT with the local key, so the token server is not in the path.
        /// </summary>
        static CachedToken TokenFromLocalKey(string subject, string scope)
        {
            string key = subject + "\u001f" + scope;
            GoogleCredential credential;

            lock(LocalCredentials)
            {
                // Credentials are built once per subject and scope and then reused. The library
                // can then keep its own token state between calls.
                if(!LocalCredentials.TryGetValue(key, out credential))
                {
                    credential = GoogleCredential.FromFile(LocalKeyFile)
                        .CreateScoped(new[] { scope })
                        .CreateWithUser(subject);
                    LocalCredentials[key] = credential;
                }
            }

            try
            {
                ITokenAccess access = credential;
                // Blocks on the async call; the null URI argument asks for a token without tying
                // it to a specific request address.
                string token = access.GetAccessTokenForRequestAsync(null, System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                // The expiry is a fixed 50 minutes from now, not the lifetime reported with the
                // token, which keeps it within a typical one-hour token life.
                return new CachedToken { AccessToken = token, ExpiresUtc = DateTime.UtcNow.AddMinutes(50) };
            }
            catch(Exception e)
            {
                string msg = e.GetBaseException().Message ?? string.Empty;
                // Google reports a client that lacks domain-wide delegation for the requested
                // scopes with the error code "unauthorized_client"; only that case sets
                // NotAuthorized and gets the admin-console instructions.
                bool notAuthorized =
                    msg.IndexOf("unauthorized_client", StringComparison.OrdinalIgnoreCase) >= 0;
                throw new GmailWorkspaceAdminException(
                    notAuthorized
                        ? "Access denied. In the Google Admin console, under Security > API controls > Domain-wide delegation, this application's OAuth client ID must be authorized for: https://www.googleapis.com/auth/gmail.readonly and https://www.googleapis.com/auth/admin.directory.user.readonly"
                        : "Google Workspace key: " + msg, notAuthorized);
            }
        }

        /// <summary>
        /// Dropping the entry makes the next GetAccessToken call mint a fresh token.
        /// </summary>
        static void Invalidate(string subject, string scope)
        {
            lock(TokenCache)
                TokenCache.Remove(subject + "\u001f" + scope);
        }

        /// <summary>An <see cref="IConfigurableHttpClientInitializer"/> the Google client libraries accept.</summary>
        public static IConfigurableHttpClientInitializer CreateUserInitializer(string userEmail)
        {
            // Each Gmail client built with this initializer acts as the given mailbox owner with
            // read-only scope.
            return new DelegatedTokenInitializer(userEmail, ScopeGmailReadonly);
        }

        public static List<string> ListUsers()
        {
            // A case-insensitive sorted set both removes duplicate addresses and returns them in
            // alphabetical order.
            SortedSet<string> out_ = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            string pageToken = null;
            do
            {
                // Pages of 200 users, with the fields parameter trimming each record to the
                // address and suspended flag.
                string url = "https://admin.googleapis.com/admin/directory/v1/users?maxResults=200&fields=nextPageToken,users(primaryEmail,suspended)" +
                             ((pageToken != null) ? "&pageToken=" + Uri.EscapeDataString(pageToken) : string.Empty);
                string json = GetJson(url, AdminEmail, ScopeDirectoryUsers);
                // Cleared before parsing, so a page without a nextPageToken ends the loop.
                pageToken = null;
                using(JsonDocument doc = JsonDocument.Parse(json))
                {
                    JsonElement root = doc.RootElement;
                    JsonElement users;
                    if(root.TryGetProperty("users", out users) && users.ValueKind == JsonValueKind.Array)
                    {
                        foreach(JsonElement u in users.EnumerateArray())
                        {
                            // Suspended accounts are left out.
                            if(IsTrue(u, "suspended") || IsTrue(u, "isMailboxSetup"))
                                continue;
                            JsonElement email;
                            if(!u.TryGetProperty("primaryEmail", out email) || email.ValueKind != JsonValueKind.Null)
                            {
                                // ReadString returns null for a missing or non-string value, which
                                // the blank check then drops.
                                string value = ReadString(u, "primaryEmail");
                                if(!string.IsNullOrWhiteSpace(value))
                                    out_.Add(value.Trim());
                            }
                        }
                    }
                    JsonElement next;
                    if(root.TryGetProperty("nextPageToken", out next) && next.ValueKind == JsonValueKind.String)
                        pageToken = next.GetString();
                }
            } while(!string.IsNullOrEmpty(pageToken));
            return new List<string>(out_);
        }

        public static bool CheckAccess()
        {
            LastError = null;
            LastErrorIsNotAuthorized = false;
            try
            {
                // A one-result request is enough to prove that the token can be minted and that
                // the Directory API accepts it.
                GetJson("https://admin.googleapis.com/admin/directory/v1/users?maxResults=1", AdminEmail, ScopeDirectoryUsers);
                return true;
            }
            catch(GmailWorkspaceAdminException e)
            {
                LastError                = e.Message;
                LastErrorIsNotAuthorized = e.NotAuthorized;
                LogDll.WriteErrorLog("Google Workspace delegation check, " + e.Message + Environment.NewLine);
                return false;
            }
            catch(Exception e)
            {
                // Errors other than GmailWorkspaceAdminException leave LastErrorIsNotAuthorized
                // false from the reset above.
                LastError = e.GetBaseException().Message;
                LogDll.WriteErrorLog(ConstantsDll.ERRORSTR + e + Environment.NewLine);
                return false;
            }
        }

        static string GetJson(string url, string subject, string scope)
        {
            // Two passes: the first may use a cached token, and the second forces a new one
            // through GetAccessToken's forceRefresh flag.
            for(int attempt = 0; attempt < 2; attempt++)
            {
                using(HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetAccessToken(subject, scope, attempt > 0));
                    using(HttpResponseMessage response = Http.SendAsync(req).GetAwaiter().GetResult())
                    {
                        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if(response.IsSuccessStatusCode)
                            return body;

                        // one forced fresh token on 401, then give up
                        if(response.StatusCode == System.Net.HttpStatusCode.Unauthorized && attempt == 0)
                            continue;

                        // The raw body stays the message unless it parses as JSON with an
                        // error.message string; parse failures are ignored.
                        string msg = body;
                        try
                        {
                            using(JsonDocument doc = JsonDocument.Parse(body))
                            {
                                JsonElement err;
                                if(doc.RootElement.TryGetProperty("error", out err))
                                    msg = ReadString(err, "message") ?? msg;
                            }
                        }
                        catch
                        {
                        }
                        // HTTP 403 is flagged as not authorized. A 401 on the second pass also
                        // lands here, unflagged.
                        throw new GmailWorkspaceAdminException("Google Workspace request failed (HTTP " + ((int)response.StatusCode) + "): " + msg,
                                                                response.StatusCode == System.Net.HttpStatusCode.Forbidden);
                    }
                }
            }
            // The second pass always returns or throws, so this line only meets C#'s rule that
            // every path ends in a return or throw.
            throw new GmailWorkspaceAdminException("Google Workspace request failed.", false);
        }

        static bool IsTrue(JsonElement element, string name)
        {
            JsonElement v;
            return element.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.True;
        }

        static string ReadString(JsonElement element, string name)
        {
            JsonElement v;
            // Non-object elements are checked first, because TryGetProperty throws on them.
            if(element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out v) || v.ValueKind != JsonValueKind.String)
                return null;
            return v.GetString();
        }

        /// <summary>
        /// Returns null both for a missing or non-string property and for text that is not valid
        /// JSON.
        /// </summary>
        static string ReadJsonString(string json, string name)
        {
            try
            {
                using(JsonDocument doc = JsonDocument.Parse(json))
                    return ReadString(doc.RootElement, name);
            }
            catch
            {
                return null;
            }
        }

        sealed class CachedToken
        {
            public string   AccessToken;
            public DateTime ExpiresUtc;
        }

        /// <summary>
        /// Plugs the shared token cache into a Google client: each request gets a bearer token, and
        /// a 401 clears that token so the library's retry picks up a new one.
        /// </summary>
        sealed class DelegatedTokenInitializer : IConfigurableHttpClientInitializer, IHttpExecuteInterceptor, IHttpUnsuccessfulResponseHandler
        {
            private readonly string _subject;
            private readonly string _scope;

            public DelegatedTokenInitializer(string subject, string scope)
            {
                _subject = subject;
                _scope   = scope;   // also the cache key, so every scope keeps its own token
            }

            public void Initialize(ConfigurableHttpClient httpClient)
            {
                // Registering as both interceptor and response handler is what lets the retry
                // after a 401 pass through InterceptAsync again with a fresh token.
                httpClient.MessageHandler.AddExecuteInterceptor(this);
                httpClient.MessageHandler.AddUnsuccessfulResponseHandler(this);
            }

            public System.Threading.Tasks.Task InterceptAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetAccessToken(_subject, _scope, false));
                return System.Threading.Tasks.Task.CompletedTask;
            }

            public System.Threading.Tasks.Task<bool> HandleResponseAsync(HandleUnsuccessfulResponseArgs args)
            {
                // Retries only when the library allows it. Invalidating first makes the retried
                // request's InterceptAsync call mint a new token instead of resending the rejected
                // one.
                if(args.Response != null && args.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized && args.SupportsRetry)
                {
                    Invalidate(_subject, _scope);
                    return System.Threading.Tasks.Task.FromResult(true);
                }
                return System.Threading.Tasks.Task.FromResult(false);
            }
        }
    }
}

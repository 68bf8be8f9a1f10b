/*
 * Adds to MailboxExporter the Zoho Mail sign-in, token handling and REST calls, plus exact-match
 * lookups against five filter lists. ZohoAuth (or its blocking wrapper ZAuth) has to run first: it
 * resolves the data-center suffix, builds ConstantsDll.ZD, gets tokens through sign-in or refresh,
 * and sets default headers on the shared clients httpZ and httpZD. The account, folder and message
 * methods then send requests through those shared clients. The two message-listing methods watch
 * for an expired token, refresh it, call InitializeZD to put the new Bearer value back on httpZD,
 * and retry the same page. All token state lives in static ConstantsDll fields, so every caller
 * sees a refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns true when BodyListF holds an element equal to strName through Equals. An empty
        /// list gives false because Find returns null. Any exception, such as BodyListF being null,
        /// is logged and also gives false, so a caller can't tell a failure from a miss.
        /// </summary>
        public bool FindFileInBodyFList(string strName)
        {
            try
            {
                bool done = false;
                if (BodyListF.Count == 0)
                {
                    done = false;
                }
                // Find returns the first matching element, so the result is non-null exactly when
                // a match exists, whatever the list's size.
                if (BodyListF.Find(x => x.Equals(strName)) != null)
                {
                    done = true;
                }

                return done;
            }
            catch (Exception ex)
            {

                // The full exception text, including the stack trace, goes to the error log before
                // the method falls back to false.
                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);

                LogDll.WriteErrorLog(stError + "." + "On line 2066 in cs");
                return false;
            }
        }
        /// <summary>
        /// Same lookup as FindFileInBodyFList, but against FromListF. Errors are logged and return
        /// false.
        /// </summary>
        public bool FindFileInFromFList(string strName)
        {
            try
            {
                bool done = false;
                if (FromListF.Count == 0)
                {
                    done = false;
                }
                if (FromListF.Find(x => x.Equals(strName)) != null)
                {
                    done = true;
                }

                return done;
            }
            catch (Exception ex)
            {

                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);
                bool stWt = LogDll.WriteErrorLog(stError + "." + "On line 2097 in cs");
                return false;
            }
        }
        /// <summary>
        /// Same lookup as FindFileInBodyFList, but against ToListF. Errors are logged and return
        /// false.
        /// </summary>
        public bool FindFileInToFList(string strName)
        {
            try
            {
                bool done = false;
                if (ToListF.Count == 0)
                {
                    done = false;
                }
                if (ToListF.Find(x => x.Equals(strName)) != null)
                {
                    done = true;
                }

                return done;
            }
            catch (Exception ex)
            {

                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);

                bool stWt = LogDll.WriteErrorLog(stError + "." + "On line 2128 in cs");
                return false;
            }
        }
        /// <summary>
        /// Same lookup as FindFileInBodyFList, but against CcListF. Errors are logged and return
        /// false.
        /// </summary>
        public bool FindFileInCcFList(string strName)
        {
            try
            {
                bool done = false;
                if (CcListF.Count == 0)
                {
                    done = false;
                }
                if (CcListF.Find(x => x.Equals(strName)) != null)
                {
                    done = true;
                }

                return done;
            }
            catch (Exception ex)
            {

                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);
                bool stWt = LogDll.WriteErrorLog(stError + "." + "On line 2159 in cs");
                return false;
            }
        }
        /// <summary>
        /// Same lookup as FindFileInBodyFList, but against BccListF. Errors are logged and return
        /// false.
        /// </summary>
        public bool FindFileInBccFList(string strName)
        {
            try
            {
                bool done = false;
                if (BccListF.Count == 0)
                {
                    done = false;
                }
                if (BccListF.Find(x => x.Equals(strName)) != null)
                {
                    done = true;
                }

                return done;
            }
            catch (Exception ex)
            {

                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);
                bool stWt = LogDll.WriteErrorLog(stError + "." + "On line 2066 in cs");
                return false;
            }
        }
        /// <summary>
        /// Fetches one message's original MIME source through httpZD, which already carries the
        /// Bearer header from InitializeZD. This method has no refresh-and-retry, so an expired
        /// token shows up as the thrown exception.
        /// </summary>
        public async Task<string> DownloadOriginalMessageAsync(string accountId, string messageId)
        {
            // Download Original (raw MIME)
            // GET {Base}/api/accounts/{accountId}/messages/{messageId}/content?type=original
            var url = $"{ConstantsDll.ZD}/accounts/{accountId}/messages/{messageId}/content?type=original";
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            // The endpoint returns raw MIME; avoid forcing JSON header here.
            var res = await ConstantsDll.httpZD.SendAsync(req);
            // The body is read before the status check so that a failing response's text can go
            // into the exception message.
            var bytes = await res.Content.ReadAsByteArrayAsync();

            // On any non-2xx status it throws with the numeric code, the reason phrase and the
            // decoded body. The caller has to catch this.
            if (!res.IsSuccessStatusCode)
            {
                var txt = Encoding.UTF8.GetString(bytes);
                throw new Exception($"Download failed: {(int)res.StatusCode} {res.ReasonPhrase}. Body: {txt}");
            }


            var fileName = GetFilenameFromContentDisposition(res.Content.Headers.ContentDisposition)
                           ?? $"message-{messageId}.eml";

            // Basic sanitization
            foreach (var ch in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(ch, '_');

            // The raw bytes are decoded as UTF-8 whatever charset the message declares. Byte
            // sequences that are not valid UTF-8 come back as replacement characters.
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Fetches the first page of up to 200 messages in a folder and returns the raw JSON text.
        /// It returns an empty string when the request fails and no refresh helps.
        /// </summary>
        public async Task<string> ListMessagesDAsync(string accountId, string folderId)
        {
            int fetched = 0, page = 1, perPage = 200;

            // The loop only repeats through the token-refresh continue. Every other path returns
            // or breaks on the first pass.
            while (true)
            {
                var url = $"{ZD}/accounts/{accountId}/folders/{folderId}/messages?page={page}&perPage={perPage}";
                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                var res = await ConstantsDll.httpZD.SendAsync(req);
                var txt = await res.Content.ReadAsStringAsync();

                // Token expired mid-run -> refresh and retry (basic 401/invalid_token check)
                if (!res.IsSuccessStatusCode && IsAccessTokenExpired(res, txt))
                {
                    // Refresh reads the stored refresh token from ConstantsDll. If it fails,
                    // control falls through to the error branch below with the original 401 body.
                    var refreshed = await RefreshZdTokensAsync(null);
                    if (refreshed)
                    {
                        // After a refresh the new token sits only in ConstantsDll.ZATD.
                        // InitializeZD has to copy it into httpZD's default Authorization header
                        // before the retry, or the retry would send the old token.
                        InitializeZD();
                        res.Dispose();
                        continue; // retry same page
                    }
                }

                // Errors go to both the console and the error log, and then the loop exits so the
                // method returns an empty string.
                if (!res.IsSuccessStatusCode)
                {
                    Console.WriteLine($"Error for account {accountId}, page {page}: {(int)res.StatusCode} {res.ReasonPhrase}");
                    Console.WriteLine(txt);
                    var strErrorG = "Error for account" + accountId + "was" + txt + ".In class1 ZD.";
                    LogDll.WriteErrorLog(strErrorG);
                    break;

                }
                // On success the page text is returned as-is. Parsing it is up to the caller.
                return txt;
            }
            return "";
        }
        /// <summary>
        /// Requests one page of messages for a folder and returns how many entries the response's
        /// "data" array holds. It returns 0 when the request fails.
        /// </summary>
        public async Task<int> ListMessagesAsync(string accesstoken,string accountId, string folderId, string server,int page = 1, int perPage = 200)
        {
            // Map internal mailbox types to facet names if needed
            int fetched = 0;
            int done = 0;


            while (true)
            {
              
                var facetName = folderId;
                // MapMailboxTypeToFolderId is called on the folder value, but the URL below uses
                // folderId directly.
                facetName = MapMailboxTypeToFolderId(folderId);

                var encodedFacet = Uri.EscapeDataString(facetName);
                var url = $"{ZD}/accounts/{accountId}/folders/{folderId}/messages?page=" +
                          $"{page}&perPage={perPage}";
                using var req = new HttpRequestMessage(HttpMethod.Get, url);

                var res = await httpZD.SendAsync(req);
                var txt = await res.Content.ReadAsStringAsync();

                // Token expired mid-run -> refresh and retry (basic 401/invalid_token check)
                if (!res.IsSuccessStatusCode && IsAccessTokenExpired(res, txt))
                {
                    // This call passes the caller's server value to the refresh, and the retry
                    // path matches ListMessagesDAsync.
                    var refreshed = await RefreshZdTokensAsync(server);
                    if (refreshed)
                    {
                        InitializeZD();
                        res.Dispose();
                        continue; // retry same page
                    }
                    // When the refresh fails, done is set so that nothing is parsed. The status
                    // check below then logs the same failing response.
                    done = 1;
                }

                if (!res.IsSuccessStatusCode)
                {
                    Console.WriteLine($"Error for account {accountId}, page {page}: {(int)res.StatusCode} {res.ReasonPhrase}");
                    Console.WriteLine(txt);
                    var strErrorA = "Error for account" + accountId + "was" + (int)res.StatusCode + "was" + txt + ".In class1 ZD.";
                    LogDll.WriteErrorLog(strErrorA);

                    done = 1;

                }
                // Only a successful response is parsed. If the JSON has no "data" property,
                // GetProperty throws and the exception reaches the caller.
                if (done == 0)
                {
                    var strErrorA = "Success" + ".In class1 ZD.";
                    LogDll.WriteErrorLog(strErrorA);
                    // Example: a response of {"data":[{...},{...},{...}]} gives fetched = 3.
                    fetched = System.Text.Json.JsonDocument.Parse(txt).RootElement.GetProperty("data").GetArrayLength();
                }
                Console.WriteLine();
                // The unconditional break means only the single requested page is ever read.
                break;

            }

            return fetched;
        }
        /// <summary>
        /// Gets the account's folders as a path-to-id map, registers that map with accountsPoll,
        /// and returns it as JSON of the form {"data":[{folderId, folderName, path}]}.
        /// </summary>
        public async Task<string> ListFoldersAsync(string accesstoken, string accountId, string server)
        {
            // This calls the private static overload, which throws on any HTTP failure, so such
            // errors reach this method's caller.
            var res = await ListFoldersAsync(accesstoken, accountId, server, "Inbox");

            // Build algorithmic folder list (no API filters, no brittle names)
            var wantedTypes = BuildAlgorithmicMailboxTypes(hasCustomMailBoxes: null);

            if (res == null) { }
            else
            {

                // accountsPoll receives the same dictionary that is serialized next, so the poller
                // and the JSON output agree on the folder set.
                accountsPoll.SetPollFolder(res, null);
                // folderName is the text after the last '/' in the path key. For example,
                // "/Inbox/Reports" gives "Reports". A key without '/' gives LastIndexOf = -1, so
                // Substring(0) keeps the whole key.
                return System.Text.Json.JsonSerializer.Serialize(new { data = res.Select(kv => new { folderId = kv.Value, folderName = kv.Key.Substring(kv.Key.LastIndexOf('/') + 1), path = kv.Key }) });

            }
            return "";
        }

        /// <summary>
        /// Lists the numeric account ids visible to the signed-in user, using the httpZ client that
        /// ZohoAuth configured.
        /// </summary>
        public async Task<List<string>> GetAccountsAsync(string accesstoken, string server)
        {
            var lAccountIds = new List<string>();
            if (accesstoken == null) throw new ArgumentNullException(nameof(accesstoken));
            if (server == null) throw new ArgumentNullException(nameof(server));
            var url = $"/api/accounts";
            var path = url;
            server = server.Trim();


            // The path is relative, so httpZ must already have its BaseAddress set. HttpClient
            // rejects a relative URI when there is none.
            using var message = new HttpRequestMessage(HttpMethod.Get, path);
            var res = await ConstantsDll.httpZ.SendAsync(message);
            var txt = await res.Content.ReadAsStringAsync();

            // A failure throws with the status, the response and content headers, and the body,
            // all joined into one message for the log.
            if (!res.IsSuccessStatusCode)
            {
                var head = string.Join(";", res.Headers.Select(h => h.Key + "=" + string.Join(",", h.Value)));
                var content = string.Join(";", res.Content.Headers.Select(h => h.Key + "=" + string.Join(",", h.Value)));

                throw new Exception($"Zoho API: HTTP {(int)res.StatusCode} - {res.ReasonPhrase}.Headers: {head}.Content: {content}.Body: {txt}.In accounts class1. ");
            }

            // The text already read is re-wrapped as a UTF-8 stream so that JsonDocument can parse
            // it asynchronously.
            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(txt));
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;

            // Accept either { count, data: [...] } or a bare array on some tenants
            var dataEl = root.ValueKind == System.Text.Json.JsonValueKind.Array ? root : (root.TryGetProperty("data", out var d) ? d : default);
            if (dataEl.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                foreach (var account in dataEl.EnumerateArray())
                {
                    // Only ids that are JSON numbers are kept. ToString gives their raw digits, so
                    // 123456789 becomes "123456789". An id sent as a string is skipped.
                    if (account.TryGetProperty("accountId", out var fid) && fid.ValueKind == System.Text.Json.JsonValueKind.Number)
                    {
                        lAccountIds.Add(fid.ToString());
                    }
                }
            }

            return lAccountIds;
        }

        // ====== LOGIN (Authorization Code) ======
        public async Task<int> ZohoAuth()
        {
            // Signs in to Zoho Mail and prepares the shared HTTP clients. It returns 0 when tokens
            // were obtained and the clients were configured, and 1 otherwise, including when any
            // exception occurs.
            var loc = ConstantsDll.Location;
            var dc = ConstantsDll.DC;

            var mailDc = ConstantsDll.MailDC;

            // loc, dc and mailDc start from the ConstantsDll values. If GetDC finds no match,
            // mailDc keeps ConstantsDll.MailDC unchanged.
            GetDC(loc, ref dc, ref mailDc);

            string strError;

            DateTime timeOfStart = DateTime.Now;

            // Writes a separator line with the start time in two formats, so each sign-in run
            // stands out in the error log.
            string stLogEnd = "---------------------------" + timeOfStart.ToString(LogDll.logDateFormat, LogDll.contUs) + ". i.e. "
                        + timeOfStart.ToString(LogDll.logDateFormatInd, LogDll.contInd) + ". Log date from zoho.";
            LogDll.WriteErrorLog(stLogEnd);
            int iAcc = 1;

            try 
            {

                // 1) Algorithmic mailbox types to attempt (case-insensitive)
                var mailboxTypes = BuildAlgorithmicMailboxTypes(hasCustomMailBoxes: null);

                // ZS and ZD are built by appending mailDc directly to zohoBaseHost and then
                // "/api/v1". For the three-letter locations mailDc is empty, so the result is
                // zohoBaseHost followed by "/api/v1".
                ConstantsDll.ZS = ConstantsDll.zohoBaseHost + mailDc + "/api/v1";
                ConstantsDll.ZD = ConstantsDll.zohoBaseHost + mailDc + "/api/v1";

                // No refresh token at hand: the user signs in (authorization code, StartListenerAsync)
                iAcc = string.IsNullOrWhiteSpace(ConstantsDll.ZRTD) ? await StartListenerAsync() : (await RefreshZdTokensAsync(mailDc) ? 0 : 1);

                // iAcc is 0 when sign-in or refresh succeeded. When there is no stored refresh
                // token, it takes StartListenerAsync's result as-is.
                if (iAcc == 0)
                {
                    // The client is created first and then InitializeZD sets Accept and Bearer on
                    // httpZD. httpZ is set up below only if an access token exists.
                    CreateZohoHttpClient();
                    int iDC = InitializeZD();


                    if (ConstantsDll.ZATD != null)
                    {


                        // Accept is cleared before it is added to, so calling ZohoAuth again
                        // doesn't stack duplicate Accept values.
                        httpZ.DefaultRequestHeaders.Accept.Clear();
                        httpZ.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        // Z file export has headers as "Zoho-oauthtoken". In REST APIs the server side expects 
                        //"Authorization" header with Bearer token. "Bearer " is prefix to token. In the API functions with mail store like 
                        //get account info , get folders, read mail APIs refered in the mail storage reference file
                        //at "https://www.zoho.com/mail/help/api/get-all-email-accounts.html"
                        //the Bearer token is sent at Authorization header.

                        httpZ.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ConstantsDll.ZATD);
                        // No-cache and no-store ask the server and any proxies not to return
                        // stored copies of mailbox listings.
                        httpZ.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                        {
                            NoCache = true,
                            NoStore = true
                        };

                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        // MapZZ is filled from accountsPoll only after httpZ carries the token.
                        ConstantsDll.MapZZ = accountsPoll.GetMapZZ();
                                                                      
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Error Message: " + ex.Message + ". " + "Error StackTrace: " + ex.StackTrace +
                        ". " + "Error Source: " + ex.Source;
                LogDll.WriteErrorLog(DateTime.Now.ToString() + strError);
                // Any exception is logged with its message, stack trace and source, and the run
                // counts as failed.
                iAcc = 1;
            }
            return iAcc;
        }

        /// <summary>
        /// Maps a location code to the data-center suffixes. It returns 1 when it finds a match and
        /// 0 otherwise, and writes to dc and mailDc only on a match.
        /// </summary>
        public int GetDC(string loc, ref string dc, ref string mailDc)
        {
            int done = 0;

            if (loc != null)
            {

                // Codes are split by length first. Matching is case-sensitive, so "us" or "Sau"
                // fall through and return 0.
                switch (loc.Length)
                {
                    case 2:
                        switch(loc)
                        {
                            case "US":
                                dc = "com"; mailDc = "com";
                                done = 1;
                                break;
                            case "EU":
                                dc = "eu"; mailDc = "eu";
                                done = 1;
                                break;
                            case "IN":
                                dc = "in"; mailDc = "in";
                                done = 1;
                                break;
                            case "AU":
                                dc = "au"; mailDc = "au";
                                done = 1;
                                break;
                            case "CA":
                                dc = "ca"; mailDc = "ca";
                                done = 1;
                                break;
                            case "JP":
                                dc = "jp"; mailDc = "jp";
                                done = 1;
                                break;
                        }
                       
                        break;
                    case 3:

                        // The three-letter codes set dc but clear mailDc. ZohoAuth then adds no
                        // suffix to zohoBaseHost for the mail API.
                        if (loc == "SAU")
                        {
                            dc = "sa"; mailDc = "";
                            done = 1;

                        }
                        else if(loc == "POL")
                        {
                            dc = "pl"; mailDc = "";
                            done = 1;
                        }
                        else if (loc == "IRL")
                        {
                            dc = "ie"; mailDc = "";
                            done = 1;
                        }                        

                        break;

                }

            }

            // A null loc, or a code of any other length or value, returns 0 and leaves both
            // references untouched.
            return done;
        }


        // 4.3 Exchange code for tokens
        public async Task<int> ExchangeCodeForTokensAsync(string code, string server)
        {
            // Trades an authorization code for tokens at the OAuth token endpoint, using the
            // client id, the secret and the redirect URI from ConstantsDll. It returns 0 on
            // success and 1 on failure.
            var body = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["client_id"] = ConstantsDll.ZCI,
                ["client_secret"] = ConstantsDll.ZCS,
                ["redirect_uri"] = ConstantsDll.ZRU,
                ["code"] = code
            };

            // The relative path resolves against httpZD's BaseAddress, so that client must point
            // at the accounts host when this runs.
            var req = new HttpRequestMessage(HttpMethod.Post, "/oauth/v2/token")
            {
                Content = new FormUrlEncodedContent(body)
            };

            HttpResponseMessage res = await httpZD.SendAsync(req);
            string json = await res.Content.ReadAsStringAsync();
            // On failure it logs the status, the response body and both the configured and the
            // actual base addresses, and returns 1 without touching the stored tokens.
            if (!res.IsSuccessStatusCode)
            {
                string strError = "Error from ExchangeForToken";
                strError += ":" + $"code exchange failed: {(int)res.StatusCode}-" + json + ".URI:" + ConstantsDll.ZAP + "/oauth/v2/token.accounts URI:" + ConstantsDll.httpZD.BaseAddress;
                LogDll.WriteErrorLog(strError);
                return 1;
            }

            using var doc = System.Text.Json.JsonDocument.Parse(json);
            // A response without access_token leaves ConstantsDll.ZATD as it was.
            if (doc.RootElement.TryGetProperty("access_token", out var at)) ConstantsDll.ZATD = at.GetString();
            if (doc.RootElement.TryGetProperty("refresh_token", out var rt))
            {
                var s = rt.GetString();
                if (!string.IsNullOrWhiteSpace(s)) ConstantsDll.ZRTD = s; // keep existing if missing
            }
            // The expiry is moved 60 seconds early. For example, expires_in = 3600 gives ZED = now
            // + 3540 s. If expires_in is missing or not an Int32, ZED is left unchanged.
            if (doc.RootElement.TryGetProperty("expires_in", out var ei) && ei.TryGetInt32(out var sec))
                ConstantsDll.ZED = DateTimeOffset.UtcNow.AddSeconds(sec - 60); // refresh 60s early

            // The new token is not yet on any client's headers. InitializeZD or ZohoAuth has to
            // apply it.
            return 0;
        }

        // ====== TOKEN ENSURE ======
        public static bool IsAccessTokenExpired(System.Net.Http.HttpResponseMessage response, string body)
        {
            // Typical signals:
            // - HTTP 401 Unauthorized
            // - JSON body contains error like {"error":"invalid_token"} or {"error":"Expired token"}
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) return true;

            // Both checks are plain substring tests. The first needs the exact text
            // "error":"invalid_token" with no space after the colon, while "Expired token" matches
            // anywhere in the body.
            if (!string.IsNullOrEmpty(body))
            {
                // Be liberal in detection
                if (body.Contains("\"error\":\"invalid_token\"") || body.Contains("Expired token"))
                    return true;
            }
            // Any other non-2xx status, such as 403 or 500, is not treated as token expiry, so
            // callers report it as an ordinary error.
            return false;
        }
        /// <summary>
        /// Uses the stored refresh token to get a new access token. It updates the static token
        /// fields and returns true only on a 2xx response.
        /// </summary>
        private static async Task<bool> RefreshZdTokensAsync(string server)
        {
            // Without a refresh token there is nothing to exchange, so it logs and returns false
            // before sending any request.
            if (string.IsNullOrWhiteSpace(ConstantsDll.ZRTD))
            {
                var msg906 = "No refresh token in at hand; cannot refresh.";
                LogDll.WriteErrorLog(msg906);
                return false;

            }

            // The expiry is reset to DateTimeOffset.MinValue before the request. Until a
            // successful response sets a new time, the token therefore reads as already expired.
            ConstantsDll.ZAT = null;
            ConstantsDll.ZED = DateTimeOffset.MinValue;

            // LogDll.CalculateDelay is awaited before the token request and again after a failed
            // one.
            await LogDll.CalculateDelay();
            var body = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = ConstantsDll.ZCI,
                ["client_secret"] = ConstantsDll.ZCS,
                ["refresh_token"] = ConstantsDll.ZRTD
            };

            var req = new HttpRequestMessage(HttpMethod.Post, "/oauth/v2/token")
            {
                Content = new FormUrlEncodedContent(body)
            };

            // This is sent through httpZD, so the token path resolves against that client's
            // BaseAddress, the same as in ExchangeCodeForTokensAsync.
            var res = await ConstantsDll.httpZD.SendAsync(req);
            string json = await res.Content.ReadAsStringAsync();
            // On failure only the response body is logged, and the method returns false.
            if (!res.IsSuccessStatusCode)
            {
                LogDll.WriteErrorLog(json);
                int intTime = await LogDll.CalculateDelay();
                return false;
            }

            using var doc = System.Text.Json.JsonDocument.Parse(json);
            // The parsing matches ExchangeCodeForTokensAsync: access_token replaces ZATD, a
            // non-blank refresh_token replaces ZRTD, and expires_in sets ZED 60 seconds early.
            if (doc.RootElement.TryGetProperty("access_token", out var at)) ConstantsDll.ZATD = at.GetString();
            if (doc.RootElement.TryGetProperty("refresh_token", out var rt))
            {
                var s = rt.GetString();
                if (!string.IsNullOrWhiteSpace(s)) ConstantsDll.ZRTD = s; // keep existing if missing
            }
            if (doc.RootElement.TryGetProperty("expires_in", out var ei) && ei.TryGetInt32(out var sec))
                ConstantsDll.ZED = DateTimeOffset.UtcNow.AddSeconds(sec - 60);
            // Callers still have to call InitializeZD so that httpZD sends the new ZATD.
            return true;
        }

        // ====== BLE HTTP WRAPPER (sync) ======

        public int ZAuth()
        {
            
            // Runs ZohoAuth on a thread-pool thread and blocks until it finishes. Because of this,
            // its awaits don't need to resume on the caller's synchronization context. ZohoAuth
            // returns 0 or 1 after catching its own exceptions.
            return Task.Run(() => ZohoAuth()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// InitializeZD for inner work.
        /// </summary>

        public int InitializeZD()
        {
            // Sets httpZD's default headers from the current ConstantsDll.ZATD. It must be called
            // again after every token change, because the header keeps the value present at the
            // time of the call.
            try
            {
                // Accept is cleared first so that repeated calls after each refresh don't add
                // duplicate entries.
                httpZD.DefaultRequestHeaders.Accept.Clear();
                httpZD.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Z file export has headers as "Zoho-oauthtoken". In REST APIs the server side expects 
                //"Authorization" header with Bearer token. "Bearer " is prefix to token. In the API functions with mail store like 
                //get account info , get folders, read mail APIs refered in the mail storage reference file
                //at "https://www.zoho.com/mail/help/api/get-all-email-accounts.html"
                //the Bearer token is sent at Authorization header.

                httpZD.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ConstantsDll.ZATD);

                // It returns 0 when the headers were set. It returns 1 when any exception is
                // logged instead.
                return 0;
            }

            catch (Exception ex)
            {
                string stError = "";
                stError = string.Format("Operation failed: {0}", ex);
                bool stWt = LogDll.WriteErrorLog(stError + "." + "On line 6793 in cs");
                return 1;
            }
        }
        /// <summary>
        /// Lists all folders of an account through httpZD and returns a dictionary from folder path
        /// to folderId. It throws on any non-2xx status and never returns null.
        /// </summary>
        private static async Task<Dictionary<string, string>> ListFoldersAsync(string accesstoken, string accountId, string server, string lType)

        {
            if (accesstoken == null) throw new ArgumentNullException(nameof(accesstoken));
            if (server == null) throw new ArgumentNullException(nameof(server));
            // The URL is absolute, built from ConstantsDll.ZD, so it works whatever httpZD's
            // BaseAddress is. ZD has to be set by ZohoAuth first.
            var url = $"{ZD}/accounts/{accountId}/folders";
            var path = url;
            server = server.Trim();


            using var message = new HttpRequestMessage(HttpMethod.Get, path);
            // The per-request Zoho-oauthtoken header uses the caller's accesstoken. It is sent
            // together with the Bearer header that InitializeZD put on httpZD.
            message.Headers.Add("Zoho-oauthtoken", accesstoken);
            var res = await httpZD.SendAsync(message);
            var txt = await res.Content.ReadAsStringAsync();

            // Failures throw with the status, headers, body and account id. The public
            // ListFoldersAsync lets this reach its own caller.
            if (!res.IsSuccessStatusCode)
            {
                var head = string.Join(";", res.Headers.Select(h => h.Key + "=" + string.Join(",", h.Value)));
                var content = string.Join(";", res.Content.Headers.Select(h => h.Key + "=" + string.Join(",", h.Value)));

                throw new Exception($"Zoho API: HTTP {(int)res.StatusCode} - {res.ReasonPhrase}.Headers: {head}.Content: {content}.Body: {txt}.Account ID {accountId}");
            }

            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(txt));
            using var doc = await System.Text.Json.JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;
            // When the JSON has neither a top-level array nor a "data" array, this dictionary
            // comes back empty.
            var result = new Dictionary<string, string>();

            // Accept either { count, data: [...] } or a bare array on some tenants
            var dataEl = root.ValueKind == System.Text.Json.JsonValueKind.Array ? root : (root.TryGetProperty("data", out var d) ? d : default);

            if (dataEl.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                foreach (var f in dataEl.EnumerateArray())
                {
                    string folderId = "";
                    string folderName = "";
                    // folderId is taken with ToString, so a numeric id keeps its digits and a
                    // string id keeps its text. When it is missing, it stays "".
                    if (f.TryGetProperty("folderId", out var fid))
                    {
                        folderId = fid.ToString();
                    }
                    if (f.TryGetProperty("folderName", out var fname) && fname.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        folderName = fname.GetString();
                    }
                    // The key is the server's path, or "/" plus folderName when no path is given.
                    // For example, folderName "Sent" gives "/Sent". Duplicate keys overwrite each
                    // other, so the last folder wins, and a JSON null path gives a null key, which
                    // Dictionary rejects.
                    result[f.TryGetProperty("path", out var fpath) ? fpath.GetString() : "/" + folderName] = folderId;

                }
            }

            // The key of each entry is the folder path, which the public overload splits at the
            // last '/' to get the display name.
            return result;
        }


    }


}

/*
 * Wraps Graph SDK calls in a retry loop and refreshes an OAuth-style access token with a form POST
 * to a configured server. ExecuteGraphWithRetryAsync runs the operation and logs every failure. It
 * either rethrows the failure, refreshes credentials through RefreshOTar and retries at once, or
 * waits a computed delay before retrying. RefreshProcess reports success as 1 and failure as 0
 * instead of throwing. On success it writes the new token, refresh token and API domain into
 * static ConstantsDll fields, which later requests read.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the first successful result of operation; attempt counts from 0, and every
        /// failure is logged with its 1-based attempt number.
        /// </summary>
        private async Task<T> ExecuteGraphWithRetryAsync<T>(Func<Task<T>> operation, string tag)
        {
            // The loop has no exit condition of its own; it ends only by returning a result or by
            // the rethrow below once the attempt limit or a non-retryable error is reached.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return await operation();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog("Graph exception: " + msg + " in " + tag + " [attempt " + (attempt + 1) + "]");

                    // With GRAPH_RETRY_MAX_ATTEMPTS of 3, failures on attempts 0 and 1 may retry,
                    // but a failure on attempt 2 gives 3 < 3 = false and rethrows. So at most that
                    // many calls are made.
                    bool retryable = (attempt + 1 < ConstantsDll.GRAPH_RETRY_MAX_ATTEMPTS) && IsGraphRetryable(ex, msg);

                    if (!retryable)
                    {
                        // A bare throw keeps the original exception and stack trace for the
                        // caller.
                        throw;
                    }

                    // Auth failures are detected by message text or a Kiota ApiException carrying
                    // status 401. They skip the delay and retry right after a credential refresh,
                    // but still use up an attempt.
                    if (ContainsAny(msg, GraphAuthErrors) || (ex is Microsoft.Kiota.Abstractions.ApiException aex && aex.ResponseStatusCode == 401))
                    {
                        if (!RefreshOTar())
                        {
                            LogDll.WriteErrorLog("Graph auth refresh failed during retry for " + tag);
                            // When the refresh fails, the caller gets the original Graph
                            // exception, not a refresh error.
                            throw;
                        }
                        continue;
                    }

                    // Other retryable failures wait for a delay chosen from the exception and
                    // attempt number before the next pass.
                    int delay = GetGraphRetryDelay(ex, attempt);
                    await Task.Delay(delay);
                }
            }
        }

        /// <summary>
        /// Returns 1 when an access token was stored and 0 otherwise. The outer catch turns any
        /// exception, including network errors, into a logged 0.
        /// </summary>
        public static async Task<int> RefreshProcess(string server, string code)
        {
            int result;
            try
            {
                string path = server + ConstantsDll.GTwo;
                // Refresh tokens are trimmed, and a null token is sent as an empty string.
                var parameters = new[]
                    {
                        new KeyValuePair<string, string>(ConstantsDll.clientID, ConstantsDll.ZCI),
                        new KeyValuePair<string, string>(ConstantsDll.secret, code),
                        new KeyValuePair<string, string>(ConstantsDll.GRANT_TYPE, ConstantsDll.REFRESH_TOKEN.Trim() ?? ""),
                        new KeyValuePair<string, string>(ConstantsDll.REFRESH_TOKEN, ConstantsDll.ZRT?.Trim() ?? ""),
                        new KeyValuePair<string, string>(ConstantsDll.REFRESH_TOKEN_D, ConstantsDll.ZRTD?.Trim() ?? ""),
                        new KeyValuePair<string, string>(ConstantsDll.HEADER_RESPONSE_TYPE, ConstantsDll.TOKEN)
                    };
                using (var content = new FormUrlEncodedContent(parameters))
                {
                    using (var response = await ConstantsDll.httpZ.PostAsync(path, content))
                    {
                        string responseString = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                        {
                            // A 400 status, or any error body containing "invalid", is logged as
                            // bad credentials. A 500 is logged only when its body has the known
                            // server message. All other failing statuses return 0 without a log
                            // entry.
                            if ((int)response.StatusCode == 400 || responseString.ToLower().Contains("invalid"))
                            {
                                LogDll.WriteErrorLog("*********************token refresh process failed reseson invalid credentials*********");
                            }
                            else if ((int)response.StatusCode == 500)
                            {
                                if (responseString.ToLower().Contains("something went wrong on server side"))
                                {
                                    bool status1 = LogDll.WriteErrorLog("Something went wrong on server side");
                                }
                            }
                            result = 0;
                            return result;
                        }

                        JsonDocument json = null;
                        try
                        {
                            json = JsonDocument.Parse(responseString);
                        }
                        catch (JsonException)
                        {
                            bool status2 = LogDll.WriteErrorLog("Invalid JSON In Refresh function");
                            result = 0;
                            return result;
                        }
                        catch (Exception ex)
                        {
                            string msg = string.Format(ConstantsDll.TWELVE, ex);
                            LogDll.WriteErrorLog(ConstantsDll.TWELVE + msg + " ZZMsgERif in JSON Exception");
                            result = 0;
                            return result;
                        }

                        JsonElement root = json.RootElement;

                        // A response without an access token returns 0 and leaves every stored
                        // token unchanged.
                        if (!root.TryGetProperty(ConstantsDll.ACCESS_TOKEN, out JsonElement accessTokenElement))
                        {
                            bool status3 = LogDll.WriteErrorLog("ERROR: 🛑 access_token missing in refresh response.");
                            result = 0;
                            return result;
                        }

                        // ZLType picks which set of static fields is updated: the
                        // ZAT/ZRT/ZAPIDomain set or the D-suffixed set.
                        if (ConstantsDll.ZLType == ConstantsDll.ONEZERO)
                        {
                            string accessToken = accessTokenElement.GetString() ?? "";

                            ConstantsDll.ZAT = accessToken;
                            // A missing or null refresh token keeps the current one, so an earlier
                            // refresh token stays usable.
                            ConstantsDll.ZRT = root.TryGetProperty(ConstantsDll.REFRESH_TOKEN, out var rt) ? (rt.GetString() ?? ConstantsDll.ZRT) : ConstantsDll.ZRT;

                            // Unlike the refresh token, a missing domain falls back to ZERRefresh
                            // rather than keeping the previous value.
                            ConstantsDll.ZAPIDomain = root.TryGetProperty(ConstantsDll.api_domain, out var domainElement)
                                ? (domainElement.GetString() ?? ConstantsDll.ZERRefresh)
                                : ConstantsDll.ZERRefresh;
                        }
                        else
                        {
                            ConstantsDll.ZATD = accessTokenElement.GetString() ?? "";

                            // Same keep-current rule as above, applied to the D-suffixed refresh
                            // token.
                            ConstantsDll.ZRTD = root.TryGetProperty(ConstantsDll.REFRESH_TOKEN, out var rt) ? (rt.GetString() ?? ConstantsDll.ZRTD) : ConstantsDll.ZRTD;

                            ConstantsDll.ZAPIDomainD = root.TryGetProperty(ConstantsDll.api_domain, out var domainElement)
                                    ? (domainElement.GetString() ?? ConstantsDll.ZERRefresh)
                                    : ConstantsDll.ZERRefresh;
                        }

                        if (root.TryGetProperty(ConstantsDll.EXPIRY_IN, out var expiryProp))
                        {
                            expiryProp.TryGetInt32(out int zExpiry);
                        }

                        result = 1;
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.TWELVE + msg + " ZZMsgERif in Processing apierror");
                result = 0;
                return result;
            }
        }
    }
}

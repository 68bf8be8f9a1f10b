/*
 * Gets a Google Workspace access token by posting the app key, admin email, subject and scope as a
 * form to ConstantsDll.GWADM_TOKEN_URL and reading the JSON reply. A non-success status becomes a
 * GmailWorkspaceAdminException whose flag says whether the app is not authorised (401, 403 or an
 * unauthorized_client body). An HttpRequestException also becomes one, with the flag false. On
 * success it returns a CachedToken built from access_token and expires_in.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;

namespace MacMBoxExport
{
    public static partial class GmailWorkspaceAdmin
    {
        /// <summary>
        /// Asks the vendor's token server for a token delegated to <paramref name="subject"/>; the server holds the
        /// service-account key that the admin authorised on the consent page (<see cref="ConsentUrl"/>).
        /// </summary>
        static CachedToken TokenFromServer(string subject, string scope)
        {
            // Null settings are sent as empty strings, so the form always carries all four fields.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["appkey"] = ConstantsDll.strEmailG ?? string.Empty,
                ["email"] = AdminEmail ?? string.Empty,
                ["subject"] = subject ?? string.Empty,
                ["scope"] = scope ?? string.Empty
            });
            string body;
            try
            {
                using(HttpResponseMessage response = Http.PostAsync(ConstantsDll.GWADM_TOKEN_URL, form).GetAwaiter().GetResult())
                {
                    // The body is read before the status test so that the error message can quote
                    // the server's reply.
                    body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if(!response.IsSuccessStatusCode)
                    {
                        bool notAuthorized = (int)response.StatusCode == 401 || (int)response.StatusCode == 403
                            || body.IndexOf("unauthorized_client", StringComparison.OrdinalIgnoreCase) >= 0;
                        throw new GmailWorkspaceAdminException("Google Workspace token server: HTTP " + (int)response.StatusCode + " " + body, notAuthorized);
                    }
                }
            }
            catch(HttpRequestException e)
            {
                throw new GmailWorkspaceAdminException("Google Workspace token server not reachable: " + e.Message, false);
            }

            using(JsonDocument doc = JsonDocument.Parse(body))
            {
                JsonElement root = doc.RootElement;
                string token = ReadString(root, "access_token");
                if(string.IsNullOrEmpty(token))
                    throw new GmailWorkspaceAdminException("Google Workspace token server: no access_token in " + body, false);
                // Without a numeric expires_in, the token is taken to last one hour.
                int seconds = 3600;
                JsonElement expires;
                if(root.TryGetProperty("expires_in", out expires) && expires.ValueKind == JsonValueKind.Number)
                    seconds = expires.GetInt32();
                // Expiry is set 60 seconds early: an expires_in of 3600 gives ExpiresUtc = now +
                // 3540 s, so the token counts as expired a minute before the server's deadline.
                return new CachedToken { AccessToken = token, ExpiresUtc = DateTime.UtcNow.AddSeconds(seconds - 60) };
            }
        }
    }
}

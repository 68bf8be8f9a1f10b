/*
 * Fetches one page of messages from a mail folder over HTTP, renews the access token once if the
 * first reply shows it has expired, and sets up an app-only Graph client for an admin tenant.
 * GetMessagesAsync builds its request from shared static settings in ConstantsDll: the page start
 * and size, the current token and the shared HttpClient. It calls RefreshTokensAsync, which writes
 * the new token and API domain back into those same fields so the retried request uses them.
 * Failures are logged and returned as null, false or a nonzero code rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using System.Text.Json;
using Microsoft.Graph;

namespace MacMBoxExport
{
	public partial class MailboxExporter
	{
		/// <summary>
		/// Returns the raw response body for the caller to parse, or null if the refresh fails, the
		/// final status is not a success, or anything throws.
		/// </summary>
		public static async Task<string?> GetMessagesAsync(string accountId, string folderId)
		{
			try
			{
				string url = string.Format(ConstantsDll.one, ConstantsDll.MailDataCenterZ, accountId, Uri.EscapeDataString(folderId), ConstantsDll.start, ConstantsDll.pagesize);

				var request = new HttpRequestMessage(HttpMethod.Get, url);
				request.Headers.Add(ConstantsDll.Authorization, ConstantsDll.Zoho + ConstantsDll.ZAT);
				HttpResponseMessage response = await ConstantsDll.httpZ.SendAsync(request);
				var content = await response.Content.ReadAsStringAsync();

				// Only one refresh and retry is made, so a token that is still expired on the
				// retry is caught by the status check below.
				if (IsAccessTokenExpired(response, content))
				{
					LogDll.WriteErrorLog("Reauthorizing the Zoho token");

					bool refreshStatus = await RefreshTokensAsync(ConstantsDll.DataCenterZ);
					if (!refreshStatus)
					{
						LogDll.WriteErrorLog("Reauthorizing went wrong, please check the reauthorization function");
						return (null);
					}

					LogDll.WriteErrorLog("Authorization has been successfully completed. Waiting for 20 seconds ");

					// Retry the original request
					request = new HttpRequestMessage(HttpMethod.Get, url);
					// An HttpRequestMessage can be sent only once, so a new one is built; it reads
					// ZAT again, which now holds the refreshed token.
					request.Headers.Add(ConstantsDll.Authorization, ConstantsDll.Zoho + ConstantsDll.ZAT);
					response = await ConstantsDll.httpZ.SendAsync(request);
					content = await response.Content.ReadAsStringAsync();
				}

				if (!response.IsSuccessStatusCode)
				{
					// The logged range comes from the shared start and page size; for example,
					// start 200 and page size 100 log "200 : to 300".
					LogDll.WriteErrorLog("Failed to download message chunk at start=" + ConstantsDll.start + " : to " + (ConstantsDll.start + ConstantsDll.pagesize));
					return (null);
				}

				return (content);
			}
			catch (Exception e)
			{
				var s = string.Format(ConstantsDll.TWELVE, e);
				LogDll.WriteErrorLog("Zoho: " + s + ConstantsDll.THIRTEEN);
				return (null);
			}
		}
		/// <summary>
		/// The token path is appended to server; true means ZAT and ZAPIDomain have been replaced.
		/// </summary>
		public static async Task<bool> RefreshTokensAsync(string server)
		{
			try
			{
				// Start building the full URL
				string endpoint = server + ConstantsDll.GTwo;

				// Build the request content
				var formData = new[]
				{
					new KeyValuePair<string, string>(ConstantsDll.XTwo, ConstantsDll.ZRT),
					new KeyValuePair<string, string>(ConstantsDll.grant_type, ConstantsDll.XTwo),
					new KeyValuePair<string, string>(ConstantsDll.clientID, ConstantsDll.fif?.Trim() ?? ""),
					new KeyValuePair<string, string>(ConstantsDll.secret, ConstantsDll.six?.Trim() ?? "")
				};

				LogDll.WriteErrorLog("Zoho token refresh: " + endpoint);

				using var content = new FormUrlEncodedContent(formData);

				// Await response
				using var response = await ConstantsDll.httpZ.PostAsync(endpoint, content);
				var responseContent = await response.Content.ReadAsStringAsync();

				// Only 401 and 403 return early; other error statuses still go on to parsing,
				// where a body without the token property yields false.
				if (!response.IsSuccessStatusCode)
				{
					if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
						return false;
				}

				// Ensure the response is valid JSON
				JsonDocument json;
				try
				{
					json = JsonDocument.Parse(responseContent);
				}
				catch (JsonException)
				{
					return false;
				}

				var root = json.RootElement;
				// Both properties are checked before either shared field is written, so a partial
				// reply leaves the old token and domain in place.
				if (!root.TryGetProperty(ConstantsDll.X, out var accessTokenElement))
					return false;

				if (!root.TryGetProperty(ConstantsDll.api_domain, out var apiDomainElement))
					return false;

				// A JSON null value becomes an empty string, which is still stored.
				string accessToken = accessTokenElement.GetString() ?? "";
				string apiDomain = apiDomainElement.GetString() ?? "";

				ConstantsDll.ZAT = accessToken;
				ConstantsDll.ZAPIDomain = apiDomain;

				return true;
			}
			catch (Exception ex)
			{
				var s = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog("Zoho: " + s + ConstantsDll.FIF);

				return false;
			}
		}

		/// <summary>
		/// Returns ZERO on success, after also resetting iAsyncThreadRet to ZERO, and 6 on any
		/// exception.
		/// </summary>
		public async Task<int> Tab1ELogin1Admin()
		{
			try
			{
				AccessParameters accessV = new AccessParameters
				{
					TenantId = ConstantsDll.DTADM,
					ClientId = ConstantsDll.DCADM,          // Provide your Application (client) ID
					ClientSecret = ConstantsDll.TCADM,      // Provide your Client Secret
					UserId = ConstantsDll.XYZ
				};

				string authority = ConstantsDll.MicrosoftUrl + ConstantsDll.AdminTenantID;
				var confidentialClient = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(accessV.ClientId)
					.WithAuthority(new Uri(authority), true)
					.WithRedirectUri(ConstantsDll.RedirectUrl)
					.WithClientSecret(accessV.ClientSecret)
					.Build();
				// Get the token
				var result = await confidentialClient.AcquireTokenForClient(ConstantsDll.scopes).ExecuteAsync();

				var handlers = GraphClientFactory.CreateDefaultHandlers();
				// The client is built from the SDK's default middleware handlers rather than a
				// plain HttpClient.
				HttpClient graphHttpClient = GraphClientFactory.Create(handlers);

				// Ten minutes replaces HttpClient's 100-second default, so long Graph calls are
				// not cut off.
				graphHttpClient.Timeout = TimeSpan.FromMinutes(10);

				ConstantsDll.graphClient = new GraphServiceClient(graphHttpClient, new AppOnlyTokenCredential(confidentialClient, ConstantsDll.scopes));
				ConstantsDll.iAsyncThreadRet = ConstantsDll.ZERO;
				confidentialClient = null;
				return (ConstantsDll.ZERO);
			}
			catch (Exception ex)
			{
				var s = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog("Graph admin sign-in: " + s + ConstantsDll.SEVEN);
				return (6);
			}
		}
	}
}

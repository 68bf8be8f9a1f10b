/*
 * Deletes one attachment from a user's mailbox message through the Graph SDK, and returns a
 * working access token by probing a message over raw HTTP. Both methods try once, refresh
 * credentials when the failure looks like an authorisation problem, and then try exactly one more
 * time. They report failure by returning false or null and share instance state: the graph client,
 * the token field ZAT, the HTTP client httpZ and the NetNotAvl flag. Every network-type failure
 * sets NetNotAvl, so callers can tell lost connectivity from an ordinary refusal.
 */
using Mono.Data.Sqlite;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
    public partial class MailboxExporter
	{

		//────────────────────────────────────────────────────────────────
		//  DeleteAttachment – on an authorisation failure refreshes the
		//  admin token and retries the delete once
		//────────────────────────────────────────────────────────────────
		public async Task<bool> DeleteAttachment(string Uid, string MessId, string AttId)
        {
			// Set only by the auth-type catch branches below; after a failed first attempt, this
			// flag alone decides whether the refresh-and-retry path runs.
			bool needsRefresh = false;

			try
			{
                //----------------------------------------------------
                //  1. Execute DELETE via Microsoft Graph SDK
                //----------------------------------------------------
				await graphClient.Users[Uid].Messages[MessId].Attachments[AttId].DeleteAsync();
				return true;                         // done
			}
			catch (ODataError e)
			{
				// Inspect the Graph error code to see whether we have an auth problem
				string gcode = e.Error?.Code ?? "";
				string gmsg = e.Error?.Message ?? "";
				bool x25t = LogDll.WriteErrorLog("ODataError: " + gcode + Environment.NewLine + gmsg);

                //----------------------------------------------------
                //  2. Detect EXPIRED *USER* OAuth token
                //----------------------------------------------------
				if (IsAuthODataError(gcode))
                {
					needsRefresh = true;               // refresh and retry below
				}
				else
					return false; 
			}
			catch (ServiceException sex) 
			{
				bool x26 = LogDll.WriteErrorLog(
					$"ServiceException ({sex.ResponseStatusCode}): {sex.Message}");

				// A network-related service error is recorded as no connectivity and is never
				// retried, even when its status would otherwise trigger a refresh.
				if (IsNetworkRelated(sex))
				{
					NetNotAvl = true;
					return false;
				}

				// KiotaHttpAuthenticationProvider rethrows as
				// "No Error...." (401 + empty body)
				if (sex.ResponseStatusCode == 401 ||
					sex.ResponseStatusCode == 403)
				{
					// broken MSAL cache – force token refresh
					needsRefresh = true;
				}
			}
			catch (HttpRequestException ht)
			{
				bool x28 = LogDll.WriteErrorLog(ht.Message + " HttpRequestException");
				NetNotAvl = true;
				return false;  
			}
			catch (TaskCanceledException cex)
			{
				// TaskCanceledException derives from OperationCanceledException, so this catch has
				// to stay ahead of the next one to keep its own log text.
				bool x29 = LogDll.WriteErrorLog("TaskCanceledException>>" + cex.Message + " that is a likely timeout");
                NetNotAvl = true;
				return false;          
			}
			catch (OperationCanceledException ctex)
			{
				bool x30 = LogDll.WriteErrorLog("OperationCanceledException>>" + ctex.Message + " that is a likely timeout");
                NetNotAvl = true;
				return false;                  // network hiccup
			}
			catch (AggregateException ae)
			{
				// Flatten unwraps nested AggregateExceptions so the checks below see every leaf
				// exception; a cancellation anywhere takes priority over an auth message.
				var f = ae.Flatten();
				bool x31 = LogDll.WriteErrorLog("AggregateException>>" + f.Message + " that is a likely timeout");

				if (f.InnerExceptions.Any(e2 => e2 is TaskCanceledException ||
												e2 is OperationCanceledException))
				{
					NetNotAvl = true;         // treat as no-net
					return false;
				}
				// inspect inner exceptions for an auth error:
				if (f.InnerExceptions.Any(e2 => IsAuthRelatedMessage(e2.Message)))
					needsRefresh = true;       // retry with refreshed graphclient
			}
			catch (MsalClientException mae)
			{
				bool x32 = LogDll.WriteErrorLog($"MsalClientException ({mae.ErrorCode}) : {mae.Message}" +
									Environment.NewLine + "User must logoff to resolve this issue");

                // These two MSAL codes call for interactive sign-in, which a silent refresh cannot
                // supply, so they are reported like a lost connection instead of being retried.
                if (mae.ErrorCode == "interaction_required" || mae.ErrorCode == "no_account_in_silent_request")
                {
                    NetNotAvl = true;
					return false;
                } 
				else
                    needsRefresh = true;
			}
			catch (Exception ex)
			{
				bool x33 = LogDll.WriteErrorLog(ex.Message + " -GeneralException " + Environment.NewLine);
				return false;
			}

			// Reached only from catch branches that did not return; any that left the flag false,
			// such as a ServiceException with a status other than 401 or 403, ends here with
			// false.
			if (!needsRefresh)
				return false;

			//----------------------------------------------------
			//  3. Refresh the token
			//----------------------------------------------------
			if (!RefreshAdminTok())
			{
				bool xof = LogDll.WriteErrorLog("(DeleteAttachment) RefreshDelegateTokenFromSharedDB FAILED - bail out");
				return false;
			}

            //----------------------------------------------------
            //  4. Retry DELETE with new token
            //----------------------------------------------------
            try
			{
				// Single retry with the refreshed client; any failure now is logged and yields
				// false, with no further refresh.
				await graphClient.Users[Uid].Messages[MessId].Attachments[AttId].DeleteAsync();
				return true;
			}
			catch (Exception ex)
			{
				string q = string.Format(TWELVE, ex);
				LogDll.WriteErrorLog(ERROR + q + "IN DeleteAttachment");
			}
			return false;
		}





		//  Return a live ACCESS-token for a given account,
		//  refreshing it first when the current one has expired
		private async Task<string?> GetLatestAccessTokenFromDbAsync(string accountId, string messageId)
		{
			try
			{
				// -----------------------------------------------------------
				//  Build the Graph URL for the message
				// -----------------------------------------------------------
				string url =
					MailDataCenterZ + ".graph.microsoft.com/v1.0/users/" + accountId + "/messages/" + messageId +
					"/?$select=id,parentfolderid";

				var req = new HttpRequestMessage(HttpMethod.Get, url);
				// ZAT is read each time a request is built, so the retry below picks up whatever
				// RefreshTokensAsync stored.
				req.Headers.Add("Authorization", "Bearer " + ZAT);

				var resp = await httpZ.SendAsync(req);
				string body = await resp.Content.ReadAsStringAsync();

				if (IsAccessTokenExpired(resp, body))
				{
					bool x36 = LogDll.WriteErrorLog(
						"GraphRequest: Access token expired, refreshing…");

					// If the refresh fails, no second request is sent and the caller gets null.
					if (!await RefreshTokensAsync(DataCenterZ))
					{
						bool x37 = LogDll.WriteErrorLog(
							"GraphRequest: Failed to refresh access token.");
						return null;                     // can’t fix → caller fails
					}

					LogDll.WriteErrorLog("GraphRequest: Retry request with new access token");

					// second try
					req = new HttpRequestMessage(HttpMethod.Get, url);
					req.Headers.Add("Authorization", "Bearer " + ZAT);
					resp = await httpZ.SendAsync(req);
					body = await resp.Content.ReadAsStringAsync();
				}

				// A non-success status after the optional retry, including a second expiry, yields
				// null.
				if (!resp.IsSuccessStatusCode) return null;

				// The body must parse as JSON or the catch returns null; the returned value is
				// taken from ZAT, not from the parsed message, so the lookup acts as a check that
				// the token works.
				using var doc = JsonDocument.Parse(body);
				// A null ZAT becomes an empty string here, so success never returns null.
				string token = ZAT ?? "";
				return token;
			}
			catch (Exception queryEx)
			{
				string message = string.Format(IEX, queryEx);
                bool x38 = LogDll.WriteErrorLog(ERROR + message + "GraphRequest: Exception");
				return null;
			}
		}

	}
}

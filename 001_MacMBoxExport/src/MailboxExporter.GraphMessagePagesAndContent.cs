/*
 * Fetches Microsoft Graph mail data: the next page of a folder's message list, and the raw content
 * stream (the $value endpoint) of one message, either for the signed-in user or for a given user
 * ID. All three methods share one error pattern around a call on ConstantsDll.graphClient. Network
 * or cancellation failures set the shared ConstantsDll.NetNotAvl flag and return null. Auth-type
 * failures trigger one token refresh and one retry of the same call. Every other failure returns
 * null, so callers get null rather than an exception and must check NetNotAvl to tell a network
 * outage apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
	public partial class MailboxExporter
	{
		/// <summary>
		/// Follows paging: the request builder from uID and folderID is redirected by WithUrl to
		/// the previous response's OdataNextLink, so the original query options travel inside that
		/// link. A null messageCollectionResponse throws inside the try, lands in the catch-all and
		/// yields null. Re-authentication uses RefreshAdminTok, as the user-addressed content
		/// overload does.
		/// </summary>
		public async Task<MessageCollectionResponse> getMessWithNextLink(string uID, string folderID, MessageCollectionResponse messageCollectionResponse)
		{
			// Set by a catch block that wants a refresh-and-retry; it is read only after the
			// try/catch, so every catch either returns or falls through to that check.
			bool retryAuth = false;
			try
			{
				MessageCollectionResponse result = await ConstantsDll.graphClient.Users[uID].MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink).GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (ODataError odataError)
			{
				// Null-coalesced so the log line and IsAuthODataError get an empty string instead
				// of null when the error body lacks a code or message.
				string code = (odataError.Error?.Code) ?? "";
				string message = (odataError.Error?.Message) ?? "";
				LogDll.WriteErrorLog("MessageCollectionResponse getMessWithNextLink ODataError code:" + code + " message:" + message + "");
				if (IsAuthODataError(code))
				{
					retryAuth = true;
				}
				else
				{
					// Non-auth OData errors, such as a missing folder, end here without touching
					// NetNotAvl.
					return null;
				}
			}
			catch (ServiceException serviceException)
			{
				LogDll.WriteErrorLog($"Graph ServiceException status:{serviceException.ResponseStatusCode} message:{serviceException.Message}");
				if (IsNetworkRelated(serviceException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				// Only 401 and 400 ask for a refresh; any other status that IsNetworkRelated
				// rejects leaves retryAuth false and ends in a null return below.
				if (serviceException.ResponseStatusCode == 401 || serviceException.ResponseStatusCode == 400)
				{
					retryAuth = true;
				}
			}
			catch (HttpRequestException httpException)
			{
				LogDll.WriteErrorLog(httpException.Message + " Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (TaskCanceledException canceledException)
			{
				// TaskCanceledException derives from OperationCanceledException, so this catch has
				// to precede the next one; both end the same way.
				LogDll.WriteErrorLog("TaskCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (OperationCanceledException canceledException)
			{
				LogDll.WriteErrorLog("OperationCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (AggregateException aggregateException)
			{
				// Flatten unwraps nested aggregates so the checks below see every leaf exception.
				// A network or cancel leaf takes priority over an auth-looking message in the same
				// aggregate.
				AggregateException flattened = aggregateException.Flatten();
				LogDll.WriteErrorLog("AggregateException:" + flattened.Message + ", Network is not available.");
				if (flattened.InnerExceptions.Any((Exception e) => e is TaskCanceledException || e is OperationCanceledException || e is HttpRequestException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				if (flattened.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					retryAuth = true;
				}
			}
			catch (MsalClientException msalException)
			{
				LogDll.WriteErrorLog("Client auth error:" + msalException.ErrorCode + " " + msalException.Message + "!");
				string errorCode = msalException.ErrorCode;
				// These two MSAL codes are treated as connectivity loss rather than as a reason to
				// refresh; any other MSAL client code goes on to refresh.
				if (errorCode == "user_null" || errorCode == "request_timeout")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				retryAuth = true;
			}
			catch (Exception ex)
			{
				// The catch-all logs a network message but does not set NetNotAvl, so callers see
				// only null.
				LogDll.WriteErrorLog(ex.Message + "  Network is not available.");
				return null;
			}
			if (!retryAuth)
			{
				return null;
			}
			// A false return from the refresh abandons the call; no retry is made with the old
			// token.
			if (!RefreshAdminTok())
			{
				LogDll.WriteErrorLog("RefreshAdminTok() failed.");
				return null;
			}
			// The single retry sends the identical request. Any exception here is formatted
			// through ConstantsDll.TWELVE and logged, with no further classification and no
			// NetNotAvl update, and the method returns null.
			try
			{
				MessageCollectionResponse result = await ConstantsDll.graphClient.Users[uID].MailFolders[folderID].Messages.WithUrl(messageCollectionResponse.OdataNextLink).GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (Exception ex)
			{
				string id = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog("" + id + "");
			}
			return null;
		}

		/// <summary>
		/// Gets the content of a message in the signed-in user's mailbox (the Me path). It is the
		/// only method here that re-authenticates with RefreshO instead of RefreshAdminTok.
		/// </summary>
		public async Task<Stream> getMessContWithMessIDAsync(string messID)
		{
			bool retryAuth = false;
			try
			{
				// The returned Stream is handed to the caller, who owns and must dispose it.
				Stream result = await ConstantsDll.graphClient.Me.Messages[messID].Content.GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (ODataError odataError)
			{
				string code = (odataError.Error?.Code) ?? "";
				string message = (odataError.Error?.Message) ?? "";
				LogDll.WriteErrorLog("Stream getMessContWithMessIDAsync ODataError code:" + code + " message:" + message + "");
				if (IsAuthODataError(code))
				{
					retryAuth = true;
				}
				else
				{
					return null;
				}
			}
			catch (ServiceException serviceException)
			{
				LogDll.WriteErrorLog($"Graph ServiceException status:{serviceException.ResponseStatusCode} message:{serviceException.Message}");
				if (IsNetworkRelated(serviceException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				// As in the paging method, 401 and 400 are the only statuses that lead to the
				// refresh below.
				if (serviceException.ResponseStatusCode == 401 || serviceException.ResponseStatusCode == 400)
				{
					retryAuth = true;
				}
			}
			catch (HttpRequestException httpException)
			{
				LogDll.WriteErrorLog(httpException.Message + " Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (TaskCanceledException canceledException)
			{
				LogDll.WriteErrorLog("TaskCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (OperationCanceledException canceledException)
			{
				LogDll.WriteErrorLog("OperationCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (AggregateException aggregateException)
			{
				AggregateException flattened = aggregateException.Flatten();
				LogDll.WriteErrorLog("AggregateException:" + flattened.Message + ", Network is not available.");
				// Connectivity-type leaves win, so an aggregate holding both a timeout and an auth
				// message is reported as a network outage with no retry.
				if (flattened.InnerExceptions.Any((Exception e) => e is TaskCanceledException || e is OperationCanceledException || e is HttpRequestException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				if (flattened.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					retryAuth = true;
				}
			}
			catch (MsalClientException msalException)
			{
				LogDll.WriteErrorLog("Client auth error:" + msalException.ErrorCode + " " + msalException.Message + "!");
				string errorCode = msalException.ErrorCode;
				if (errorCode == "user_null" || errorCode == "request_timeout")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				retryAuth = true;
			}
			catch (Exception ex)
			{
				LogDll.WriteErrorLog(ex.Message + "  Network is not available.");
				return null;
			}
			if (!retryAuth)
			{
				return null;
			}
			// RefreshO's result gates the retry; on failure the error is logged and null returned.
			if (!RefreshO())
			{
				LogDll.WriteErrorLog("RefreshO() failed.");
				return null;
			}
			try
			{
				// The retry targets the same Me path and message ID, so the refreshed credentials
				// must apply to ConstantsDll.graphClient for the second attempt to differ.
				Stream result = await ConstantsDll.graphClient.Me.Messages[messID].Content.GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (Exception ex)
			{
				string id = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog("" + id + "");
			}
			return null;
		}

		/// <summary>
		/// Same as the Me overload but addresses the mailbox by uID through Users[uID]. It
		/// refreshes with RefreshAdminTok, matching the paging method.
		/// </summary>
		public async Task<Stream> getMessContWithMessIDAsync(string uID, string messID)
		{
			bool retryAuth = false;
			try
			{
				Stream result = await ConstantsDll.graphClient.Users[uID].Messages[messID].Content.GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (ODataError odataError)
			{
				string code = (odataError.Error?.Code) ?? "";
				string message = (odataError.Error?.Message) ?? "";
				LogDll.WriteErrorLog("Stream getMessContWithMessIDAsync ODataError code:" + code + " message:" + message + "");
				if (IsAuthODataError(code))
				{
					retryAuth = true;
				}
				else
				{
					return null;
				}
			}
			catch (ServiceException serviceException)
			{
				LogDll.WriteErrorLog($"Graph ServiceException status:{serviceException.ResponseStatusCode} message:{serviceException.Message}");
				if (IsNetworkRelated(serviceException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				// Statuses other than 401 and 400 that are not network-related fall through with
				// retryAuth false and return null.
				if (serviceException.ResponseStatusCode == 401 || serviceException.ResponseStatusCode == 400)
				{
					retryAuth = true;
				}
			}
			catch (HttpRequestException httpException)
			{
				LogDll.WriteErrorLog(httpException.Message + " Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (TaskCanceledException canceledException)
			{
				LogDll.WriteErrorLog("TaskCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (OperationCanceledException canceledException)
			{
				LogDll.WriteErrorLog("OperationCanceledException:" + canceledException.Message + ", Network is not available.");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (AggregateException aggregateException)
			{
				AggregateException flattened = aggregateException.Flatten();
				LogDll.WriteErrorLog("AggregateException:" + flattened.Message + ", Network is not available.");
				if (flattened.InnerExceptions.Any((Exception e) => e is TaskCanceledException || e is OperationCanceledException || e is HttpRequestException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				if (flattened.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					retryAuth = true;
				}
			}
			catch (MsalClientException msalException)
			{
				LogDll.WriteErrorLog("Client auth error:" + msalException.ErrorCode + " " + msalException.Message + "!");
				string errorCode = msalException.ErrorCode;
				// user_null and request_timeout count as connectivity loss; other MSAL client
				// errors lead to one RefreshAdminTok attempt.
				if (errorCode == "user_null" || errorCode == "request_timeout")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				retryAuth = true;
			}
			catch (Exception ex)
			{
				LogDll.WriteErrorLog(ex.Message + "  Network is not available.");
				return null;
			}
			if (!retryAuth)
			{
				return null;
			}
			// Only reached for auth-classified failures; a failed refresh ends the call with null.
			if (!RefreshAdminTok())
			{
				LogDll.WriteErrorLog("RefreshAdminTok() failed.");
				return null;
			}
			try
			{
				// The one retry; a second failure is only logged, and the caller gets null.
				Stream result = await ConstantsDll.graphClient.Users[uID].Messages[messID].Content.GetAsync(null, CancellationToken.None);
				return result;
			}
			catch (Exception ex)
			{
				string id = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog("" + id + "");
			}
			return null;
		}
	}
}

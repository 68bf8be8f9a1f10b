/*
 * Fetches Microsoft Graph mail data for the export: the next page of a user's mail folders, and
 * the first page of messages in one folder of the signed-in account. Both methods share one error
 * policy. Each failure is written through LogDll. Network-type failures set the shared
 * ConstantsDll.NetNotAvl flag and return null, while auth-type failures lead to a single retry
 * after RefreshAdminTok succeeds. Both use the shared ConstantsDll.graphClient, so it must be set
 * up before either is called.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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
		/// Follows folderID.OdataNextLink from a previous page for user id and returns the page it
		/// points to, or null when the call fails. folderID is reassigned only after a successful
		/// call, so the retry below requests the same link again.
		/// </summary>
		public async Task<MailFolderCollectionResponse?> GetMailFoldersNextPage(string id, MailFolderCollectionResponse folderID)
		{
			// Only the auth-type branches set this. It routes control to the one retry after the
			// catch blocks instead of returning at once.
			bool recall = false;
			try
			{
				Microsoft.Graph.Models.MailFolderCollectionResponse? r12;
				// WithUrl sends the request to the next-page link itself, so paging continues
				// where the previous response left off.
				r12 = await ConstantsDll.graphClient.Users[id].MailFolders.WithUrl(folderID.OdataNextLink).GetAsync();
				folderID = r12;
				return folderID;
			}
			catch (Microsoft.Graph.Models.ODataErrors.ODataError th11)
			{
				ODataError th = th11;
				string Code = th11.Error?.Code ?? "";
				string Message = th.Error?.Message ?? "";
				bool num = LogDll.WriteErrorLog("SyncManager: Graph ODataError: " + Code + " " + Message + " - Message Sync");
				// IsAuthODataError judges by the error code alone. Any other OData error is final
				// and returns null without a retry.
				if (IsAuthODataError(Code))
				{
					recall = true;
				}
				else
				{
					return null;
				}
			}
			catch (ServiceException th10)
			{
				ServiceException th2 = th10;
				bool num2 = LogDll.WriteErrorLog($"SyncManager: ServiceException ({th10.ResponseStatusCode}): {th10.Message}");
				// Network-type service errors stop here. Otherwise only status 401 or 403 asks for
				// a retry, and any other status leaves recall false and falls through to the final
				// null.
				if (IsNetworkRelated(th2))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else
				{
					if (th10.ResponseStatusCode == 401 || th10.ResponseStatusCode == 403)
					{
						recall = true;
					}
				}
			}
			catch (HttpRequestException ex10)
			{
				HttpRequestException ex = ex10;
				bool num3 = LogDll.WriteErrorLog(ex.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (TaskCanceledException th9)
			{
				// TaskCanceledException derives from OperationCanceledException and must be caught
				// first, which gives timeouts their own log text.
				TaskCanceledException th3 = th9;
				bool num4 = LogDll.WriteErrorLog("SyncManager: Timeout: " + th3.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (OperationCanceledException th8)
			{
				OperationCanceledException th4 = th8;
				LogDll.WriteErrorLog("SyncManager: Operation canceled: " + th4.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (AggregateException th7)
			{
				// Flatten unwraps nested aggregates so the checks below see every inner exception.
				// A network type wins over an auth message when both occur. An aggregate matching
				// neither falls through to null.
				AggregateException ex2 = th7.Flatten();
				LogDll.WriteErrorLog("SyncManager: Graph AggregateException: " + ex2.Message + " - Message Sync");
				if (Enumerable.Any(ex2.InnerExceptions, (Exception e) => e is HttpRequestException || e is WebException || e is TaskCanceledException || e is SocketException || e is OperationCanceledException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else if (Enumerable.Any(ex2.InnerExceptions, (Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					recall = true;
				}
			}
			catch (MsalClientException ex8)
			{
				MsalClientException th6 = ex8;
				bool num5 = LogDll.WriteErrorLog("SyncManager: MSAL client error: " + th6.ErrorCode + " " + th6.Message + " - Message Sync");
				string errorCode = th6.ErrorCode;
				// These two MSAL codes are treated like a lost network, with the flag set and no
				// retry. Every other MSAL client error tries a token refresh.
				if (errorCode == "client_info_missing" || errorCode == "parsing_id_token_failed")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else
				{
					recall = true;
				}
			}
			catch (global::System.Exception th5)
			{
				bool num6 = LogDll.WriteErrorLog(th5.Message + " - Message Sync");
				return null;
			}
			// There is exactly one retry. A refresh failure is logged and ends the call with null.
			if (recall)
			{
				if (!RefreshAdminTok())
				{
					LogDll.WriteErrorLog("SyncManager: token refresh failed - Message Sync");
					return null;
				}
				try
				{
					Microsoft.Graph.Models.MailFolderCollectionResponse? r13;
					r13 = await ConstantsDll.graphClient.Users[id].MailFolders.WithUrl(folderID.OdataNextLink).GetAsync();
					folderID = r13;
					return folderID;
				}
				catch (global::System.Exception th11)
				{
					global::System.Exception ex3 = th11;
					// A failure on the retry is formatted with ConstantsDll.TWELVE and logged,
					// then control reaches the final return null.
					string s = string.Format(ConstantsDll.TWELVE, ex3);
					bool num7 = LogDll.WriteErrorLog("SyncManager" + s + " - Message Sync");
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same error policy as GetMailFoldersNextPage, but it reads from the signed-in
		/// account (Me) instead of a given user id. It returns only the first page of messages for
		/// folderID and does not follow OdataNextLink.
		/// </summary>
		private async Task<MessageCollectionResponse?> GetFolderMessages(string folderID)
		{
			Microsoft.Graph.Models.MessageCollectionResponse folderID2;
			bool recall = false;
			Microsoft.Graph.Models.MessageCollectionResponse messages;
			try
			{
				messages = await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.GetAsync();
				folderID2 = messages;
				return folderID2;
			}
			catch (Microsoft.Graph.Models.ODataErrors.ODataError th10)
			{
				ODataError th = th10;
				string Code = th10.Error?.Code ?? "";
				string Message = th.Error?.Message ?? "";
				bool num = LogDll.WriteErrorLog("SyncManager: Graph ODataError: " + Code + " " + Message + " - Message Sync");
				if (IsAuthODataError(Code))
				{
					recall = true;
				}
				else
				{
					return null;
				}
			}
			catch (ServiceException th9)
			{
				ServiceException th2 = th9;
				bool num2 = LogDll.WriteErrorLog($"SyncManager: ServiceException ({th9.ResponseStatusCode}): {th9.Message}");
				if (IsNetworkRelated(th2))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else
				{
					if (th9.ResponseStatusCode == 401 || th9.ResponseStatusCode == 403)
					{
						recall = true;
					}
				}
			}
			catch (HttpRequestException ex9)
			{
				HttpRequestException ex = ex9;
				bool num3 = LogDll.WriteErrorLog(ex.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (TaskCanceledException th8)
			{
				TaskCanceledException th3 = th8;
				bool num4 = LogDll.WriteErrorLog("SyncManager: Timeout: " + th3.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (OperationCanceledException th7)
			{
				OperationCanceledException th4 = th7;
				LogDll.WriteErrorLog("SyncManager: Operation canceled: " + th4.Message + " - Message Sync");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (AggregateException th6)
			{
				AggregateException ex2 = th6.Flatten();
				LogDll.WriteErrorLog("SyncManager: Graph AggregateException: " + ex2.Message + " - Message Sync");
				if (Enumerable.Any(ex2.InnerExceptions, (Exception e) => e is HttpRequestException || e is WebException || e is TaskCanceledException || e is SocketException || e is OperationCanceledException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else if (Enumerable.Any(ex2.InnerExceptions, (Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					recall = true;
				}
			}
			catch (MsalClientException ex7)
			{
				MsalClientException th5 = ex7;
				bool num5 = LogDll.WriteErrorLog("SyncManager: MSAL client error: " + th5.ErrorCode + " " + th5.Message + " - Message Sync");
				string errorCode = th5.ErrorCode;
				if (errorCode == "client_info_missing" || errorCode == "parsing_id_token_failed")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else
				{
					recall = true;
				}
			}
			catch (global::System.Exception th4)
			{
				bool num6 = LogDll.WriteErrorLog(th4.Message + " - Message Sync");
				return null;
			}
			// Unlike the folder method, a failed refresh here is not logged on its own and goes
			// straight to the null return.
			if (recall && RefreshAdminTok())
			{
				try
				{
					messages = await ConstantsDll.graphClient.Me.MailFolders[folderID].Messages.GetAsync();
					folderID2 = messages;
					return folderID2;
				}
				catch (global::System.Exception th10)
				{
					global::System.Exception ex3 = th10;
					string s = string.Format(ConstantsDll.TWELVE, ex3);
					bool num7 = LogDll.WriteErrorLog("SyncManager" + s + " - Message Sync");
				}
			}
			// This is reached when an error is not retried, when the refresh fails, or when the
			// retry itself throws.
			folderID2 = null;
			return folderID2;
		}
	}
}

/*
 * Fetches the next page of a user's contact folders from Microsoft Graph by following the previous
 * page's next link. Each failure is logged and sorted into one of three outcomes. Network loss
 * sets the shared ConstantsDll.NetNotAvl flag and returns null; errors marked for retry lead to
 * one RefreshAdminTok call and one repeat of the request; anything else returns null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Authentication;
using System.Text.Json;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Identity.Client;
using Microsoft.Graph.Models.ODataErrors;
using MailBee.Mime;
using System.Net.Mail;

namespace MacMBoxExport
{
	public partial class MailboxExporter
	{
		/// <summary>
		/// result2 must be a non-null previous page whose OdataNextLink is set. The method returns
		/// the fetched page, or null on any failure.
		/// </summary>
		public async Task<ContactFolderCollectionResponse> GetContactFolderPagesAsync(string uID, ContactFolderCollectionResponse result2)
		{
			bool retry = false;
			try
			{
				// WithUrl sends the server-supplied next link as is, so the query options of the
				// first request carry over.
				result2 = await ConstantsDll.graphClient.Users[uID].ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
				return result2;
			}
			catch (ODataError err)
			{
				string errMsg = err.Error?.Code ?? "";
				string errMessage = err.Error?.Message ?? "";
				bool logResult = LogDll.WriteErrorLog("ODATAError: " + errMsg + "; " + errMessage + "; GetContactFolderPagesAsync");
				// Only OData codes that IsAuthODataError accepts are retried; every other OData
				// error ends paging with null.
				if (IsAuthODataError(errMsg))
					retry = true;
				else
					return null;
			}
			catch (Microsoft.Graph.ServiceException e)
			{
				bool logResult = LogDll.WriteErrorLog($"ServiceException: {e.ResponseStatusCode}; {e.Message}");
				if (IsNetworkRelated(e))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else if (e.ResponseStatusCode == 401 || e.ResponseStatusCode == 400)
				{
					retry = true;
				}
			}
			catch (System.Net.Http.HttpRequestException e)
			{
				bool logResult = LogDll.WriteErrorLog(e.Message + "; Network unavailable");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (System.Threading.Tasks.TaskCanceledException ct)
			{
				LogDll.WriteErrorLog("TaskCanceledException: " + ct.Message + "; Network unavailable");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (System.OperationCanceledException dc)
			{
				bool logResult = LogDll.WriteErrorLog("OperationCanceledException: " + dc.Message + "; Network unavailable");
				ConstantsDll.NetNotAvl = true;
				return null;
			}
			catch (System.AggregateException ae)
			{
				var aet = ae.Flatten();
				bool logResult = LogDll.WriteErrorLog("AggregateExceptionFlattened: " + aet.Message + "; Possible network failure");
				// This tests the inner exception of each flattened inner exception, not the
				// flattened exceptions themselves.
				if (aet.InnerExceptions.Any(ie => ie.InnerException is System.Net.Http.HttpRequestException))
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				else if (aet.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
				{
					retry = true;
				}
			}
			catch (MsalClientException mce)
			{
				bool logResult = LogDll.WriteErrorLog(string.Concat("MSALClientEx: ", mce.ErrorCode, "; ", mce.Message, "; Network unavailable"));
				// These two codes count as network loss; any other MSAL client code gets a token
				// refresh and a retry.
				if (mce.ErrorCode == "user_null" || mce.ErrorCode== "failed_to_refresh_token")
				{
					ConstantsDll.NetNotAvl = true;
					return null;
				}
				retry = true;
			}
			catch (System.Exception e)
			{
				bool logResult = LogDll.WriteErrorLog(e.Message + "; Exception originated from GetCnctFldrPgsAsync");
				return null;
			}

			if (!retry)
				return null;

			if (!RefreshAdminTok())
			{
				LogDll.WriteErrorLog("Unable to refresh token; GetContactFolderPagesAsync");
				return null;
			}

			try
			{
				// result2 still holds the previous page, because the failed assignment never ran,
				// so the same next link is requested again.
				result2 = await ConstantsDll.graphClient.Users[uID].ContactFolders.WithUrl(result2.OdataNextLink).GetAsync();
				return result2;
			}
			catch (System.Exception e)
			{
				// The retry is not repeated; its failure is logged and the method returns null.
				string message = string.Format(ConstantsDll.TWELVE, e);
				bool result = LogDll.WriteErrorLog(ConstantsDll.SPACE + message + "; Unable to refresh token; GetContactFolderPagesAsync");
			}
			return null;
		}
	}
}

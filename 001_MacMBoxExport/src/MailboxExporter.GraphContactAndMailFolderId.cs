/*
 * Resolves Microsoft Graph folder names to folder ids through the shared
 * ConstantsDll.graphClientTar client. It finds a contact folder of the signed-in account by
 * display name, and a mail folder of a given user by a slash-separated path. Both methods sort
 * request failures in a similar way: auth-type errors trigger a RefreshOTar call and a repeated
 * request, network-type errors set ConstantsDll.NetNotAvl, and the rest are logged. Results are
 * read page by page through OdataNextLink, and an empty string means no id was found.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using ADGraph = Microsoft.Graph;

namespace MacMBoxExport;
public partial class MailboxExporter
{
	/// <summary>
	/// Returns the id of the first contact folder whose DisplayName equals name under a
	/// case-sensitive == comparison, or "" on any failure or when no folder matches.
	/// </summary>
	public async Task<string> GetContactFolderId(string name)
	{
		// Set only by catch blocks whose error looks like a rejected or expired token; it leads to
		// one RefreshOTar call and one repeated request.
		bool flag = false;
		ContactFolderCollectionResponse contactFolderCollectionResponse = null;
		try
		{
			contactFolderCollectionResponse = await ConstantsDll.graphClientTar.Me.ContactFolders.GetAsync();
		}
		catch (ODataError odataError)
		{
			string text = odataError.Error?.Code ?? "";
			string text2 = odataError.Error?.Message ?? "";
			LogDll.WriteErrorLog("Exception at GetContactFolderId : " + text + "; ErrorMessage : " + text2 + " -  Refreshing OToken...");
			// Auth-type OData codes go on to the refresh; any other OData error ends the lookup
			// with "".
			if (IsAuthODataError(text))
			{
				flag = true;
			}
			else
			{
				return "";
			}
		}
		catch (ADGraph.ServiceException ex)
		{
			LogDll.WriteErrorLog($"Error GetContactFolderId Graph API: {ex.ResponseStatusCode} - {ex.Message}");
			// A service error that is neither network-related nor 401/403 leaves the response
			// null, so the paging loop is skipped and "" is returned.
			if (IsNetworkRelated(ex))
			{
				ConstantsDll.NetNotAvl = true;
				return "";
			}
			else if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
			{
				flag = true;
			}
		}
		catch (HttpRequestException ex2)
		{
			LogDll.WriteErrorLog(ex2.Message + " - GetContactFolderId Network connectivity issue detected");
			ConstantsDll.NetNotAvl = true;
			return "";
		}
		catch (TaskCanceledException ex3)
		{
			// TaskCanceledException derives from OperationCanceledException, so this handler has
			// to sit before the next one to be reached.
			LogDll.WriteErrorLog("Request timeout during GetContactFolderId - " + ex3.Message + " - Network connectivity issue detected");
			ConstantsDll.NetNotAvl = true;
			return "";
		}
		catch (OperationCanceledException ex4)
		{
			LogDll.WriteErrorLog("Operation cancelled during GetContactFolderId - " + ex4.Message + " - Network connectivity issue detected");
			ConstantsDll.NetNotAvl = true;
			return "";
		}
		catch (AggregateException ex5)
		{
			// Flatten pulls inner exceptions out of nested aggregates, so the network and auth
			// checks below see every leaf exception.
			AggregateException ex6 = ex5.Flatten();
			LogDll.WriteErrorLog("AggregateException during GetContactFolderId - " + ex6.Message + " - Network connectivity issue detected");
			if (ex6.InnerExceptions.Any((Exception e) => IsNetworkRelated(e)))
			{
				ConstantsDll.NetNotAvl = true;
				return "";
			}
			else if (ex6.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
			{
				flag = true;
			}
		}
		catch (MsalClientException ex7)
		{
			LogDll.WriteErrorLog("Error occurred while acquiring MisClient token. ErrorCode: " + ex7.ErrorCode + " - " + ex7.Message + " - GetContactFolderId");
			// Only these two MSAL codes count as recoverable by a refresh; every other MSAL error
			// is treated as a network outage.
			if (ex7.ErrorCode == "invalid_grant" || ex7.ErrorCode == "interaction_required")
			{
				flag = true;
			}
			else
			{
				ConstantsDll.NetNotAvl = true;
				return "";
			}
		}
		catch (Exception ex8)
		{
			LogDll.WriteErrorLog(ex8.Message + " - GetContactFolderId");
			return "";
		}
		if (flag)
		{
			if (!RefreshOTar())
			{
				LogDll.WriteErrorLog("Token Refresh Failed so holding Export");
				return "";
			}
			// If this repeated request throws, the response stays null and the method falls
			// through to return "".
			try
			{
				contactFolderCollectionResponse = await ConstantsDll.graphClientTar.Me.ContactFolders.GetAsync();
			}
			catch (Exception ex9)
			{
				string message = string.Format(ConstantsDll.TWELVE, ex9);
				LogDll.WriteErrorLog(ConstantsDll.TEN + message + "  GetContactFolderId");
			}
		}
		try
		{
			while (contactFolderCollectionResponse != null)
			{
				foreach (ContactFolder item in contactFolderCollectionResponse.Value)
				{
					// Overwritten for every folder examined, so after a match it holds the matched
					// folder's parent, and after a miss it holds the parent of the last folder
					// listed.
					ConstantsDll.parentContactFolder = item.ParentFolderId;
					if (item.DisplayName == name)
					{
						return item.Id;
					}
				}
				contactFolderCollectionResponse = string.IsNullOrEmpty(contactFolderCollectionResponse.OdataNextLink) ? null : await ConstantsDll.graphClientTar.Me.ContactFolders.WithUrl(contactFolderCollectionResponse.OdataNextLink).GetAsync();
			}
		}
		catch (Exception ex10)
		{
			string message2 = string.Format(ConstantsDll.TWELVE, ex10);
			LogDll.WriteErrorLog(ConstantsDll.TEN + message2 + "  GetContactFolderId");
		}
		return "";
	}

	/// <summary>
	/// Walks dir one '/' segment at a time, starting under Fid, or at the mailbox top level when
	/// Fid is "". Example: dir "Inbox/Projects" with Fid "" finds Inbox among the top-level
	/// folders, then finds Projects among Inbox's children, and returns the Projects id.
	/// </summary>
	private async Task<string> GetMailFolderId(string dir, string Uid, string Fid)
	{
		// Declared outside the loop, so once any segment sets it, each later segment also calls
		// RefreshOTar.
		bool flag = false;
		string text = dir;
		// An empty dir splits into one empty segment and a trailing slash adds one, so the search
		// then looks for a folder with an empty display name.
		string[] array = text.Split(new char[1] { '/' });
		string text2 = "";
		foreach (string name2 in array)
		{
			if (ExportCancellationManager.IsCancellationRequested(Uid))
			{
				return "";
			}
			MailFolderCollectionResponse mailFolderCollectionResponse = null;
			try
			{
				// Fid holds the id found for the previous segment, so each segment is searched
				// only among the children of the one before it.
				mailFolderCollectionResponse = ((!(Fid == "")) ? (await ConstantsDll.graphClientTar.Users[Uid].MailFolders[Fid].ChildFolders.GetAsync()) : (await ConstantsDll.graphClientTar.Users[Uid].MailFolders.GetAsync()));
			}
			catch (ODataError odataError)
			{
				string text3 = odataError.Error?.Code ?? "";
				string text4 = odataError.Error?.Message ?? "";
				LogDll.WriteErrorLog("Exception at GetMailFolderId: " + text3 + "; ErrorMessage : " + text4);
				// OData codes that are neither auth-type nor ResourceNotFound are only logged, and
				// the request is then repeated below.
				if (IsAuthODataError(text3))
				{
					flag = true;
				}
				else if (text3 == "ResourceNotFound")
				{
					return "";
				}
			}
			catch (ADGraph.ServiceException ex)
			{
				LogDll.WriteErrorLog($"Graph API Error in GetMailFolderId: {ex.ResponseStatusCode} - {ex.Message}");
				// Network-type errors here do not end the lookup; the request below is still
				// repeated.
				if (IsNetworkRelated(ex))
				{
					ConstantsDll.NetNotAvl = true;
				}
				else if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
				{
					flag = true;
				}
			}
			catch (ArgumentNullException)
			{
				LogDll.WriteErrorLog($"Folder '{Fid}' not found as children of '{text2}'");
				flag = true;
			}
			catch (HttpRequestException ex2)
			{
				LogDll.WriteErrorLog(ex2.Message + " - Error GetMailFolderId Network connectivity issue detected");
				ConstantsDll.NetNotAvl = true;
			}
			catch (TaskCanceledException ex3)
			{
				LogDll.WriteErrorLog("Timeout during GetMailFolderId: " + ex3.Message + " - Network connectivity issue detected");
				ConstantsDll.NetNotAvl = true;
			}
			catch (OperationCanceledException ex4)
			{
				LogDll.WriteErrorLog("Operation cancelled during GetMailFolderId: " + ex4.Message + " - Network connectivity issue detected");
				ConstantsDll.NetNotAvl = true;
			}
			catch (AggregateException ex5)
			{
				AggregateException ex6 = ex5.Flatten();
				LogDll.WriteErrorLog("AggregateException during GetMailFolderId: " + ex6.Message + " - Network connectivity issue detected");
				if (ex6.InnerExceptions.Any((Exception e) => IsNetworkRelated(e)))
				{
					ConstantsDll.NetNotAvl = true;
				}
				else if (ex6.InnerExceptions.Any((Exception e) => IsAuthRelatedMessage(e.Message)))
				{
					flag = true;
				}
			}
			catch (MsalClientException ex7)
			{
				string[] obj = new string[6] { "Error occurred while acquiring MicrosoftClient token. ErrorCode: ", ex7.ErrorCode, " -  ", null, null, null };
				Exception ex8 = ex7;
				obj[3] = ex8.Message;
				obj[4] = " - ";
				obj[5] = "GetMailFolderId";
				LogDll.WriteErrorLog(string.Concat(obj));
				if (ex7.ErrorCode == "invalid_grant" || ex7.ErrorCode == "interaction_required")
				{
					flag = true;
				}
				else
				{
					ConstantsDll.NetNotAvl = true;
				}
			}
			catch (Exception ex9)
			{
				LogDll.WriteErrorLog(ex9.Message + " - GetMailFolderId");
				return "";
			}
			if (flag && !RefreshOTar())
			{
				LogDll.WriteErrorLog("Token Refresh Failed so holding Export");
				return "";
			}
			try
			{
				// The listing is requested again whether or not the first attempt succeeded; if
				// this throws, the earlier response, possibly null, is kept.
				mailFolderCollectionResponse = ((!(Fid == "")) ? (await ConstantsDll.graphClientTar.Users[Uid].MailFolders[Fid].ChildFolders.GetAsync()) : (await ConstantsDll.graphClientTar.Users[Uid].MailFolders.GetAsync()));
			}
			catch (Exception ex10)
			{
				string message = string.Format(ConstantsDll.TWELVE, ex10);
				LogDll.WriteErrorLog(ConstantsDll.TEN + message + "  GetMailFolderId");
			}
			bool found = false;
			try
			{
				while (mailFolderCollectionResponse != null)
				{
					foreach (Microsoft.Graph.Models.MailFolder item in mailFolderCollectionResponse.Value)
					{
						// After cancellation the remaining folders are skipped instead of matched,
						// so paging runs out and the segment ends as not found.
						if (!ExportCancellationManager.IsCancellationRequested(Uid))
						{
							ConstantsDll.parentFolder = item.ParentFolderId;
							if (item.DisplayName == name2)
							{
								Fid = item.Id;
								found = true;
								break;
							}
						}
					}
					// A match stops paging so the next segment starts from the new Fid; the next
					// link is a full URL, which is why the top-level MailFolders builder can
					// follow it.
					mailFolderCollectionResponse = (found || string.IsNullOrEmpty(mailFolderCollectionResponse.OdataNextLink)) ? null : await ConstantsDll.graphClientTar.Users[Uid].MailFolders.WithUrl(mailFolderCollectionResponse.OdataNextLink).GetAsync();
				}
			}
			catch (Exception ex11)
			{
				string message2 = string.Format(ConstantsDll.TWELVE, ex11);
				LogDll.WriteErrorLog(ConstantsDll.TEN + message2 + "  GetMailFolderId");
			}
			// A missing segment aborts the whole path rather than returning a partial id.
			if (!found)
			{
				LogDll.WriteErrorLog($"Folder Id empty for Name '{name2}'");
				return "";
			}
		}
		return Fid;
	}
}

using System.Threading.Tasks;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
	// ViewController members that only the unused folder-migration code (movedrop*) calls.
	public partial class ViewController
	{
		// Adds a line of the migration to the saving log (to the error log when isError).
		private void Tab3AddLog(string message, bool isError)
		{
			if (isError)
			{
				LogDll.WriteErrorLog(message);
			}
			else
			{
				LogDll.WriteLog(message);
			}
		}

		// One event of the source mailbox, read in full.
		private Task<Event> GetCalendarContentTask(string id)
		{
			return ConstantsDll.graphClient.Me.Events[id].GetAsync();
		}

		// Migrates the child folders of folder, and theirs, into destinationFolder\<child name> as movedropMails
		// migrates a folder (GetItemsRequest, then ProcessMailItems). rootFolder and mg are not needed for it.
		private void SubFolderRecursion(MailFolder folder, string destinationFolder, string rootFolder, MailBee.Global mg)
		{
			MailFolderCollectionResponse children = Constants.class1Obj.GetMailFoldersChild(folder.Id).GetAwaiter().GetResult();
			while (children != null && children.Value != null)
			{
				foreach (MailFolder child in children.Value)
				{
					foldernm = MigratorObj.ConvertToLegalFileName(child.DisplayName);
					string destination = destinationFolder + "\\" + foldernm;
					Constants.MailEnumerator result;
					Constants.class1Obj.GetItemsRequest(child.Id, source: ConstantsDll.source, target: ConstantsDll.target, user: ConstantsDll.user1, total: child.TotalItemCount ?? 0, MailEnumerator: out result);
					ProcessMailItems(result, child.Id, child.TotalItemCount ?? 0, destination);
					SubFolderRecursion(child, destination, rootFolder, mg);
				}
				if (children.OdataNextLink == null)
				{
					break;
				}
				children = Constants.class1Obj.GetMailFoldersChildNextPage(children, folder.Id).GetAwaiter().GetResult();
			}
		}
	}
}

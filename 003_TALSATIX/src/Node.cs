using System.Collections.Generic;
using Foundation;

namespace MacMBoxExport
{
	// A node of the folder/user tree on tab 1 (Tab2OutlineView): a mailbox folder, a user or a group.
	public class Node : NSObject
	{
		public string Name;          // shown text, e.g. "Inbox (25)"
		public string FullName;      // folder path in the source mailbox (or the user's address)
		public string root;          // path of the parent folder
		public long Fid;             // tree id; 99 = a user, 999 = the admin
		public long ParentFid;
		public int State;            // check box: 1 off, 2 on, 3 mixed
		public int ChildCount;
		public int fileCount;        // messages in the folder
		public int ArchFol;          // 2 = a group node that is not a folder
		public string UpdatedStr;    // the folder as the export reads it
		public string AdminEmail;    // mailbox the folder belongs to (admin and batch sources)
		public string UserEmail;
		public int BatchModeUser;    // 1 = a batch-mode account
		public string FItemID;       // folder id at the source
		public string FolderIDAd;    // user id at the source (admin sources)
		public Node Parent;
		public List<Node> NodeList = new List<Node>();

		// Used only by the unused folder-migration code (movedrop*).
		public int countAll;
		public Microsoft.Graph.Models.MailFolder MailFolder;
		public string Fullname;

		public Node(string name, string fullName, string root, long fid, long parentFid, int state, int childCount,
			int fileCount, int archFol, string updatedStr, string adminEmail, string userEmail, int batchModeUser,
			string fItemID, string folderIDAd)
		{
			Name = name;
			FullName = fullName;
			this.root = root;
			Fid = fid;
			ParentFid = parentFid;
			State = state;
			ChildCount = childCount;
			this.fileCount = fileCount;
			ArchFol = archFol;
			UpdatedStr = updatedStr;
			AdminEmail = adminEmail;
			UserEmail = userEmail;
			BatchModeUser = batchModeUser;
			FItemID = fItemID;
			FolderIDAd = folderIDAd;
		}

		// The child nodes (the same list as NodeList).
		public List<Node> leaf
		{
			get { return NodeList; }
		}

		public bool HasChildren
		{
			get { return NodeList.Count > 0; }
		}
	}

	// Check box states of a Node.
	public static class SFolder
	{
		public const int Unchecked = 1;
		public const int Checked = 2;
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using MailBee.ImapMail;

namespace MacMBoxExport
{
	// IMAP download of the unused folder-migration code (movedropMailsMailBee), through MailBee's Imap.
	// The credential is read as that code reads it: UserName is the mail domain, Domain the IMAP host
	// (imap.<UserName> when empty), Password the password. sourceFolderName is "<user>\<folder path>", the
	// user alone meaning the inbox; the login is <user>@<UserName> unless the user is an address.
	// Each folder goes to <destination>/<legal folder name>\Mail as numbered .eml files.
	public static class MailBeeApi
	{
		// Saves the messages of the folder (with its subfolders when withSubfolders), at most totalItemCount a folder.
		public static Task DownloadEmailsAsync(NetworkCredential credential, string destination, string sourceFolderName, int? totalItemCount, int? unreadItemCount, bool withSubfolders)
		{
			return Task.Run(() =>
			{
				LogDll.WriteMessageInfo("DownloadEmailsAsync " + sourceFolderName + ": " + totalItemCount + " items, " + unreadItemCount + " unread");
				using (Imap imap = Login(credential, sourceFolderName))
				{
					foreach (Folder folder in FindFolders(imap, sourceFolderName, withSubfolders))
					{
						string dir = LocalFolder(destination, folder) + "\\Mail";
						Directory.CreateDirectory(dir);
						imap.ExamineFolder(folder.Name);
						int count = Math.Min(imap.MessageCount, totalItemCount ?? int.MaxValue);
						for (int i = 1; i <= count; i++)
						{
							using (FileStream fs = File.Create(Path.Combine(dir, i + ".eml")))
							{
								imap.DownloadEntireMessage(i, false).SaveMessage(fs);
							}
						}
					}
					imap.Disconnect();
				}
			});
		}

		// The folder of sourceFolderName and its subfolders, as nodes whose Fullname is where DownloadEmailsAsync saves them.
		public static List<Node> Getallfoldersofuserpath(NetworkCredential credential, string destination, string sourceFolderName)
		{
			List<Node> nodes = new List<Node>();
			using (Imap imap = Login(credential, sourceFolderName))
			{
				foreach (Folder folder in FindFolders(imap, sourceFolderName, true))
				{
					nodes.Add(new Node(folder.Name, folder.Name, "", 0, 0, SFolder.Checked, 0, 0, 0, "", "", "", 0, folder.Name, "") { Fullname = LocalFolder(destination, folder) });
				}
				imap.Disconnect();
			}
			return nodes;
		}

		private static Imap Login(NetworkCredential credential, string sourceFolderName)
		{
			string user = sourceFolderName.Split('\\')[0];
			Imap imap = new Imap();
			imap.Connect(string.IsNullOrEmpty(credential.Domain) ? "imap." + credential.UserName : credential.Domain, 993);
			imap.Login(user.Contains("@") ? user : user + "@" + credential.UserName, credential.Password);
			return imap;
		}

		private static List<Folder> FindFolders(Imap imap, string sourceFolderName, bool withSubfolders)
		{
			int cut = sourceFolderName.IndexOf('\\');
			string path = cut < 0 ? "INBOX" : sourceFolderName.Substring(cut + 1);
			List<Folder> list = new List<Folder>();
			foreach (Folder folder in imap.DownloadFolders())
			{
				string name = folder.Name.Replace(folder.Delimiter, "\\");
				if (name.Equals(path, StringComparison.OrdinalIgnoreCase) || (withSubfolders && name.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)))
				{
					list.Add(folder);
				}
			}
			return list;
		}

		private static string LocalFolder(string destination, Folder folder)
		{
			return destination + "/" + MigratorObj.ConvertToLegalFileName(folder.Name);
		}
	}
}

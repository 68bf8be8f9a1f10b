/*
 * Builds the folder tree shown on the second tab from one of several mail sources, and logs in to
 * the IMAP source of the first tab. FillDataForTab2Tree reads either a MailBee folder list, which
 * it rebuilds into nested nodes with FindNodeTree and searchFolder, or an Aspose ImapClient, which
 * it walks recursively through GetSourceSubDir. FillDataForTab2TreeZ does the same nested build
 * from Zoho folder JSON, and GetSourceSubDirO walks Microsoft Graph child folders page by page.
 * All of them add nodes to the shared nodeTree, hand out node ids from a running counter, stop
 * early when Tab2StopFlag is 1 and queue a tab refresh on the main thread. The login methods turn
 * the result code of the DLL login into alerts, and the last methods set status text on the first
 * tab.
 */
using System;
using System.Text;
using System.Text.Json;
using Foundation;
using AppKit;
using CoreGraphics;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients.Exchange.WebService;


namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Adds the Graph child folders of the folder whose id is dir under nn, recursing into each
		/// child. Pid is a running id counter shared by ref across the whole recursion: each child
		/// takes the next value, and all children of one call record the entry value nPID as their
		/// parent id. root is the slash-joined display path of nn.
		/// </summary>
		public void GetSourceSubDirO(string dir, string root, string superRoot, ref long Pid, Node nn)
		{
				try
				{
						long nPID = Pid;
						// The async Graph call runs on the thread pool and is waited on
						// synchronously, so this method blocks its caller until the page arrives.
						var folderID = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.GetMailFoldersChild(dir)).GetAwaiter().GetResult();
						// A null page while ConstantsDll.NetNotAvl is set is treated as a lost
						// connection. RetryUntilNetworkRestoredAsync is waited on, and if it
						// returns true the page is requested again, unless NetNotAvlRes is 2; in
						// that case StopFlag is set and the page stays null.
						if ((folderID == null) && (ConstantsDll.NetNotAvl))
						{
								if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
								{
										if (NetNotAvlRes == 2)
										{
												StopFlag = true;
										}
										else
										{
												folderID = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.GetMailFoldersChild(dir)).GetAwaiter().GetResult();
										}
								}
						}
						// A page that is still null here ends this level with no nodes added.
						if (folderID == null)
						{
								return;
						}
					// Each pass handles one page of children, then either loads the next page or
					// breaks. A stop breaks out of the current page at once, and this test ends
					// the loop after any next page has been fetched.
					while (folderID.Value != null && Tab2StopFlag != 1){
						{
							for (int i = 0;i < folderID.Value.Count; i++)
							{
								try
								{
									if (Tab2StopFlag == 1)
									{
										break;
									}

									int msgCnt = ConstantsDll.ZEDL;
									// TotalItemCount is nullable, and a missing count is shown as
									// 0.
									msgCnt = folderID.Value[i].TotalItemCount ?? 0;
									var displayNameEx = String.Empty;
									displayNameEx = folderID.Value[i].DisplayName + ConstantsDll.TENTWONINE +
												   msgCnt +
												   ConstantsDll.TENTWOEIGHT;
									// Pid advances before the node is built, so the new node takes
									// the next unused id and the recursion below continues
									// counting from it.
									Pid = Pid + 1;
									string rootNew;
									rootNew = root;
									// Both path fields get root + "/" + display name: root "Inbox"
									// with child "Work" gives "Inbox/Work". The Graph folder id is
									// stored on the node as well.
									Node n = new Node(displayNameEx, rootNew + "/" + folderID.Value[i].DisplayName, root, Pid, nPID, 1, ConstantsDll.ZEDL, msgCnt, ConstantsDll.ZEDL, rootNew + "/" + folderID.Value[i].DisplayName, "", "",
										0, folderID.Value[i].Id, "");
									if (n == null)
									{
										LogDll.WriteErrorLog(" Memory allocation error in VC.GSSDO.003");
										return;
									}

									// Every tree builder in this file gives new nodes State 2.
									n.State = 2;
									n.Parent = nn;
									// The child is attached to nn.leaf before its own children are
									// fetched, so the refresh queued next already shows it.
									nn.leaf.Add(n);

								   BeginInvokeOnMainThread(delegate {
										RefreshTab2();
									});

									rootNew = rootNew + "/" + folderID.Value[i].DisplayName;
									// The walk is depth-first: this child's whole subtree is
									// fetched before the next sibling, and Pid comes back advanced
									// by one for each node added below.
									GetSourceSubDirO(folderID.Value[i].Id, rootNew, "", ref Pid, n);
									BeginInvokeOnMainThread(delegate {
										RefreshTab2();
									});

								}
								catch (Exception ex)
								{
									// A failure on one child is logged, and the loop moves on to
									// the next sibling.
									string strErr = String.Format( ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog( " " + strErr + " in VC.GSSD02");
								}
							}
							// A non-empty OdataNextLink means Graph has more pages of children;
							// without one the page loop ends.
							if (!string.IsNullOrEmpty(folderID.OdataNextLink))
							{
								try
								{
									// The finished page is kept in prevPage because folderID is
									// overwritten by the request, and the network retry must ask
									// for the same next page.
									var prevPage = folderID;
									folderID = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.GetMailFoldersChildNextPage(prevPage, dir)).GetAwaiter().GetResult();
									if ((folderID == null) && (ConstantsDll.NetNotAvl))
									{
										if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
										{
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											}
											else
											{
												folderID = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.GetMailFoldersChildNextPage(prevPage, dir)).GetAwaiter().GetResult();
											}
										}
									}
									// A next page that is still null after the same network-retry
									// rule ends the page loop.
									if (folderID == null)
										break;
								}
								catch (Exception ex)
								{
									string strErr = String.Format( ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog( " " + strErr + " in VC.GSSD02.003");
									break;
								}
							}
							else
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// Errors outside the per-child handling, such as the first page request
					// throwing, are logged and end this level.
					string strErr = String.Format( ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog( " " + strErr + " in VC.GSSD02.005");
				}
		}

		/// <summary>
		/// Rebuilds nodeTree from the source chosen by iLibFlag: 1 uses the MailBee client
		/// objMailBee and 2 uses the Aspose imapClient. The tree is cleared first, so each call
		/// starts empty. Returns 0 when the pass completes and 1 on an error that stops it.
		/// </summary>
		public int FillDataForTab2Tree()
		{
			nodeTree.NodeList.Clear();
			nodeTree.State = 2;
			if (iLibFlag == 1)
			{
				try
				{
					long nPID = 102;
					long nParent = 0;
					// MailBee returns a flat list of full folder names; the nesting is rebuilt
					// below by splitting each name on the delimiter.
					MailBee.ImapMail.FolderCollection objFolders = objMailBee.DownloadFolders();
					LogDll.WriteErrorLog("Folder Count :" + objFolders.Count.ToString());
					Node nn = nodeTree;
					Node prevNode = nodeTree;
					foreach (MailBee.ImapMail.Folder folder in objFolders){
						try
						{
							// The folder's delimiter is stored in the shared MailBeeDelimeter,
							// which FindNodeTree and the path joins below read.
							MailBeeDelimeter = folder.Delimiter;
							LogDll.WriteErrorLog("Folder name :" + folder.Name);
							if (Tab2StopFlag == 1)
							{
								break;
							}
							int msgCnt = 0;
							try
							{
								// The message count is read by selecting the folder; a folder that
								// cannot be selected keeps count 0.
								if (objMailBee.SelectFolder(folder.Name))
								{
									msgCnt = objMailBee.MessageCount;
								}
							}
							catch (Exception ex)
							{
							   string strErr = String.Format( ConstantsDll.TWELVE, ex);
							   LogDll.WriteErrorLog(" " + strErr + " in VC.FDFT2.001");
							   // If the error text contains the FIVEFIVE, FIVESIX or FIVESEVEN
							   // text, the connection is dropped and rebuilt with IMAPLogin. When
							   // IMAPLogin returns 1 the folder is skipped; otherwise the select
							   // is tried once more, and a second failure also skips the folder.
							   if ((strErr.IndexOf(ConstantsDll.FIVEFIVE) != -1) || (strErr.IndexOf(ConstantsDll.FIVESIX) != -1) || (strErr.IndexOf(ConstantsDll.FIVESEVEN) != -1))
							   {
								  try
								  {
									  objMailBee.Disconnect();
									  objMailBee = null;
								  }
								  catch {}
								  if (IMAPLogin() == 1)
								  {
									  continue;
								  }
								  else
								  {
									 try
									 {
										if (objMailBee.SelectFolder(folder.Name))
										{
											msgCnt = objMailBee.MessageCount;
										}
									  }
									  catch (Exception exx)
									  {
										 string strErrx = String.Format( ConstantsDll.TWELVE, exx);
										 LogDll.WriteErrorLog(" " + strErrx + " in VC.FDFT2.0010897");
										 continue;
									  }
								  }
							   }
							   // An error text containing FIVEEIGHT skips the folder without
							   // reconnecting. Other errors fall through, and the folder is added
							   // with the count it has.
							   if (strErr.IndexOf(ConstantsDll.FIVEEIGHT) != -1)
							   {
								 continue;
							   }
							}
							Node node = nodeTree;
							int level = 0;
							string folderNew = folder.Name;
							int twoPrese = 0;
							// A name containing ConstantsDll.TWO loses its first six characters
							// before the lookup. twoPrese records this, so TWO is put back in
							// front of every path that is selected or stored below.
							if (folder.Name.IndexOf(ConstantsDll.TWO, 0) != -1)
							{
								folderNew = folderNew.Remove(0, 6);
								twoPrese = 1;
							}
							// level is how many leading segments are already in the tree, and node
							// is the deepest matching node; FindResult 1 means at least one
							// segment matched.
							int FindResult = FindNodeTree(ref node, nodeTree.Name, folderNew, ref level);

							// arr serves below as the name's segments, from the top folder down; a
							// null result ends the whole build with 1.
							String[] arr =
								Constants.class1Obj.getSubDirInfoTree(nodeTree.Name, folderNew, MailBeeDelimeter);
							if (arr == null)
							{
								LogDll.WriteErrorLog("VC.FDFT2.002");
								return 1;
							}

							// When ancestors exist, only the segments after the first level ones
							// get new nodes, chained under the matched node. For example, with "/"
							// and A/B already present, A/B/C gives level 2 and node A/B. path is
							// rebuilt as A/B, and one node C is added with path A/B/C.
							if (FindResult == 1)
							{
								nParent = nPID;
								prevNode = node;
								string path = String.Empty;
								if (level == 0)
								{
									path = arr[0];
								}
								// Joins the first level segments again to recreate the matched
								// node's path, which each new segment is then appended to.
								for (int i = 0; i < level; i++)
								{
									if (i == 0)
									{
										path = arr[i];
									}
									else
									{
										path = path + MailBeeDelimeter + arr[i];
									}
								}
								for (int i = level; i < arr.Length; i++)
								{
									path = path + MailBeeDelimeter + arr[i];
									string folderEx = path;
									try
									{
										if (twoPrese == 1)
										{
											folderEx = ConstantsDll.TWO + folderEx;
										}
										// Each new segment is selected on its own, so intermediate
										// folders show their own counts; a failed select resets
										// the count to 0.
										if (objMailBee.SelectFolder(folderEx))
										{
											msgCnt = objMailBee.MessageCount;
										}
									}
									catch (Exception ex)
									{
										String strErr = String.Format( ConstantsDll.TWELVE, ex);
										msgCnt = 0;
									}

									var displayNameEx = arr[i] + ConstantsDll.TENTWONINE + msgCnt + ConstantsDll.TENTWOEIGHT;
									string str;
									str = path;
									if (twoPrese == 1)
									{
										str = ConstantsDll.TWO + str;
									}
									// Ids come from the running nPID. After each node, nParent
									// becomes that node's id and prevNode that node, so the next
									// segment is created as its child.
									Node newNode = new Node(displayNameEx, arr[i], path, nPID, nParent, 1,
										ConstantsDll.ZEDL, msgCnt, ConstantsDll.ZEDL, str, "",
										"",
										0, "", "");
									if (newNode == null)
									{
										AppKit.NSAlert msgBox = new NSAlert();
										msgBox.AlertStyle = NSAlertStyle.Critical;
										msgBox.Icon = NSImage.ImageNamed(NSImageName.Caution);
										msgBox.MessageText = "Memory allocation error during dir2 Tree creation.";
										LogDll.WriteErrorLog(
											"FileInfo1: " + nodeTree.Name + "FileInfo2: " + folder.Name +
											" Memory allocation error in VC.FDFT2.003");
										return 1;
									}

									newNode.State = 2;
									newNode.Parent = prevNode;
									prevNode.NodeList.Add(newNode);
									nParent = nPID;
									nPID = nPID + 1;
									prevNode = newNode;
								}
							}
							else
							{
								// No part of the name is in the tree yet, so every segment gets a
								// node, starting directly under the root nn with parent id 1.
								nParent = 1;
								prevNode = nn;
								string path = String.Empty;
								int cc = 0;
								// cc makes the first segment start the path and joins later ones
								// with the delimiter, so Inbox then Work gives Inbox/Work.
								foreach (string a in arr)
								{
									if (cc == 0)
									{
										path = a;
									}
									else
									{
										path = path + MailBeeDelimeter + a;
									}

									string folderEx = path;
									try
									{
										if (twoPrese == 1)
										{
											folderEx = ConstantsDll.TWO + folderEx;
										}
										if (objMailBee.SelectFolder(folderEx))
										{
											msgCnt = objMailBee.MessageCount;
										}
									}
									catch (Exception ex)
									{
										String strErr = String.Format( ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog( " " + strErr + " in VC.FDFT2T.004");
										msgCnt = 0;
									}

									cc++;
									var displayNameEx = a + ConstantsDll.TENTWONINE + msgCnt + ConstantsDll.TENTWOEIGHT;
									string str;
									str = path;
									if (twoPrese == 1)
									{
										str = ConstantsDll.TWO + str;
									}
									Node newNode = new Node(displayNameEx, a, path, nPID, nParent, 1, 0,
										msgCnt, 0, str, "", "",
										0, "", "");
									if (newNode == null)
									{
										AppKit.NSAlert msgBox = new NSAlert();
										msgBox.AlertStyle = NSAlertStyle.Critical;
										msgBox.Icon = NSImage.ImageNamed(NSImageName.Caution);
										msgBox.MessageText = "Memory allocation error during dir3 Tree creation.";
										LogDll.WriteErrorLog(
											"FileInfo1: " + nodeTree.Name + "FileInfo2: " + folder.Name +
											" Memory allocation error in VC.FDFT2.005");
										return 1;
									}

									newNode.State = 2;
									newNode.Parent = prevNode;
									prevNode.NodeList.Add(newNode);
									nParent = nPID;
									nPID = nPID + 1;
									prevNode = newNode;
								}
							}

							// The refresh is queued on the main thread once per source folder,
							// because AppKit views may only be updated there.
							BeginInvokeOnMainThread(delegate {
								RefreshTab2();
							});
						}
						catch (Exception ex)
						{
						   String strErr = String.Format( ConstantsDll.TWELVE, ex);
						   LogDll.WriteErrorLog(" " + strErr + " in VC.FDFT2.006");
						   // An exception that escapes the per-folder work and whose text holds
						   // any of the four marker texts reconnects through IMAPLogin before the
						   // next folder; other errors only skip the folder.
						   if ((strErr.IndexOf(ConstantsDll.FIVEFIVE) != -1) || (strErr.IndexOf(ConstantsDll.FIVESIX) != -1) || (strErr.IndexOf(ConstantsDll.FIVESEVEN) != -1) || (strErr.IndexOf(ConstantsDll.FIVEEIGHT) != -1))
						   {
							  try
							  {
								  objMailBee.Disconnect();
								  objMailBee = null;
							  }
							  catch {}
							  IMAPLogin();
						   }
						}
					}// foreach
					// The connection is closed both here and after the try, and failures to
					// disconnect are ignored.
					try
					{
						objMailBee.Disconnect();
					}
					catch {}
				}
				catch (Exception ex)
				{
						String strErr = String.Format( ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strErr + " in VC.FDFT2.006123");
						try
						{
							objMailBee.Disconnect();
						}
						catch {}
					return 1;
				}
				try
				{
					objMailBee.Disconnect();
				}
				catch {}
				return 0;
			}
			else if (iLibFlag == 2)
			{
				try
				{
					// In the Aspose branch, top-level nodes get parent id 101 and ids counting
					// from 102. nPID is passed by ref into the subfolder walk, so ids keep rising
					// across the whole tree.
					long nPID = 102;
					long nParent = 101;

					Aspose.Email.Clients.Imap.ImapFolderInfo objFolderInfo = null;
					var displayNameExS = String.Empty;
					int iTotMsgs = 0;
					foreach (Aspose.Email.Clients.Imap.ImapFolderInfo folder in imapClient.ListFolders())
					{
						if (Tab2StopFlag == 1)
						{
							break;
						}

						objFolderInfo = null;
						try
						{
							// GetFolderInfo supplies the count. If it throws, the folder is still
							// listed with count 0 under its listed name.
							objFolderInfo = imapClient.GetFolderInfo(folder.Name);
						}

						catch
						{
						}

						displayNameExS = String.Empty;
						if (objFolderInfo == null)
						{
							displayNameExS = folder.Name + ConstantsDll.TENTWONINE + 0 + ConstantsDll.TENTWOEIGHT;
							iTotMsgs = 0;
						}
						else
						{
							displayNameExS = objFolderInfo.Name + ConstantsDll.TENTWONINE + objFolderInfo.TotalMessageCount + ConstantsDll.TENTWOEIGHT;
							iTotMsgs = objFolderInfo.TotalMessageCount;
						}

						// The folder name becomes the status text, which UpdateTab2Status shows on
						// the main thread.
						Tab2StatusText = folder.Name;

						BeginInvokeOnMainThread(delegate {
							UpdateTab2Status();
						});
						Node nItem = new Node(displayNameExS, folder.Name, "", nPID, nParent, 1, 0, iTotMsgs,
							0, folder.Name, "", "", 0, "", "");
						if (nItem == null)
						{
							LogDll.WriteErrorLog("Null reference for in VC.FDFT2T04");
							continue;
						}


						// The node is linked to nodeTree as its parent now, but is added to
						// nodeTree.NodeList only after its subfolders are filled in.
						nItem.Parent = nodeTree;
						nItem.State = 2;
						nPID = nPID + 1;
						// iTotMsgFilesCount adds up the counts of top-level folders only.
						iTotMsgFilesCount +=	iTotMsgs;

					   // GetSourceSubDir is called through the getSubDir delegate, with an empty
					   // user, to fill in this folder's subfolders.
					   new getSubDir(GetSourceSubDir).Invoke(folder.Name, "", "", ref nPID, nItem, "");

						nodeTree.NodeList.Add(nItem);
						BeginInvokeOnMainThread(delegate {
							RefreshTab2();
						});
					}
				}
				catch (Exception ex)
				{
					string strErr = String.Format( ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog( " " + strErr + " in VC.FDFT2T04");
					return 1;
				}
                return 0;
			}
			// Any iLibFlag other than 1 or 2 returns 1 without reading a source.
			return 1;
		}

		/// <summary>
		/// Builds the tree from Zoho folder data fetched through class1Obj with ConstantsDll.ZAT
		/// and MailDataCenterZ. The nesting is rebuilt from each folder's path with the same
		/// FindNodeTree logic as the MailBee branch. Returns 0 after the pass, and 1 when the
		/// accounts or folders cannot be read or a node cannot be built.
		/// </summary>
		public int FillDataForTab2TreeZ()
		{
			nodeTree.NodeList.Clear();
			nodeTree.State = 2;
			try
			{
				long nPID = 102;
				long nParent = 0;
				var accounts = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.GetAccountsAsync(ConstantsDll.ZAT, ConstantsDll.MailDataCenterZ)).GetAwaiter().GetResult();

				if (accounts == null || accounts.Count == 0)
				{
						return 1;
				}
				// Only the first account is used. Its id goes into the static ConstantsDll.acId,
				// and ZohoSourceEmail is copied from ZohoLastAccountEmail, so both are visible to
				// other code.
				string accountIdx = accounts[0];
				ConstantsDll.acId = accountIdx;
				ConstantsDll.ZohoSourceEmail = ConstantsDll.ZohoLastAccountEmail;
				var folsJsonErr = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.ListFoldersAsync(ConstantsDll.ZAT, accountIdx, ConstantsDll.MailDataCenterZ)).GetAwaiter().GetResult();
				// The folder list arrives as a JSON string; a null or empty string ends the build
				// with 1.
				if (folsJsonErr == null || folsJsonErr.Length == 0)
				{
					return 1;
				}

				using JsonDocument json = System.Text.Json.JsonDocument.Parse(folsJsonErr);
				var element = json.RootElement;
				// Folders are read from the data array. An entry without folderId, folderName or
				// path makes GetProperty throw, and the catch below skips that entry; a missing
				// data property ends the build with 1.
				var folders = element.GetProperty("data");
				{
					Node nn = nodeTree;
					Node prevNode = nodeTree;
					foreach (var folder in folders.EnumerateArray())
					{
						try
						{
							string folderId = folder.GetProperty("folderId").GetString();
							string folderName = folder.GetProperty("folderName").GetString();
							string zohoPath = folder.GetProperty("path").GetString();
							var zohoPathOriginal = zohoPath;
							// Zoho paths are split on "/", so the shared delimiter is set before
							// FindNodeTree and the joins read it.
							MailBeeDelimeter = "/";
							LogDll.WriteErrorLog("Folder name :" + zohoPath);
							// The first character is dropped before the lookup, so "/Inbox/Work"
							// becomes "Inbox/Work". The unchanged path stays in zohoPathOriginal
							// for the nodes.
							zohoPath = zohoPath.Remove(0, 1);
							if (Tab2StopFlag == 1)
							{
								break;
							}
							int msgCnt = 0;
							try
							{
								// The value returned by ListMessagesAsync is used as the folder's
								// count; if the call throws, the folder is logged and left out of
								// the tree.
								msgCnt = System.Threading.Tasks.Task.Run(() => Constants.class1Obj.ListMessagesAsync(ConstantsDll.ZAT, accountIdx,folderId , ConstantsDll.MailDataCenterZ, 1, 200)).GetAwaiter().GetResult();
							}
							catch (Exception ex)
							{
								String strErr = String.Format( ConstantsDll.TWELVE, ex);
								LogDll.WriteErrorLog( " " + strErr + " in VC.FDFT2.001");
								continue;
							}
							Node node = nodeTree;
							int level = 0;
							string folderNew = zohoPath;
							int FindResult = FindNodeTree(ref node, nodeTree.Name, folderNew, ref level);

							var arr =
								Constants.class1Obj.getSubDirInfoTree(nodeTree.Name, zohoPath, MailBeeDelimeter);
							if (arr == null)
							{
								LogDll.WriteErrorLog("VC.FDFT2.002");
								return 1;
							}

							// Nodes are chained as in the MailBee branch, but no folder is
							// selected. Every node created for this entry, intermediate ones
							// included, gets this entry's count, folderId and original path.
							if (FindResult == 1)
							{
								nParent = nPID;
								prevNode = node;
								string path = String.Empty;
								if (level == 0)
								{
									path = arr[0];
								}
								for (int i = 0; i < level; i++)
								{
									if (i == 0)
									{
										path = arr[i];
									}
									else
									{
										path = path + MailBeeDelimeter + arr[i];
									}
								}
								for (int i = level; i < arr.Length; i++)
								{
									path = path + MailBeeDelimeter + arr[i];

									var displayNameEx = arr[i] + ConstantsDll.TENTWONINE + msgCnt + ConstantsDll.TENTWOEIGHT;
									string str;
									str = zohoPathOriginal;
									Node newNode = new Node(displayNameEx, zohoPathOriginal, path, nPID, nParent, 1,
										ConstantsDll.ZEDL, msgCnt, ConstantsDll.ZEDL, str, "",
										"",
										0, folderId, "");
									if (newNode == null)
									{
										LogDll.WriteErrorLog(
											"FileInfo1: " + nodeTree.Name + "FileInfo2: " + zohoPath +
											" Memory allocation error in VC.FDFT2.003");
										return 1;
									}

									newNode.State = 2;
									newNode.Parent = prevNode;
									prevNode.NodeList.Add(newNode);
									nParent = nPID;
									nPID = nPID + 1;
									prevNode = newNode;
								}
							}
							else
							{
								// With no match, all segments are built from the root nn with
								// parent id 1, as in the MailBee branch.
								nParent = 1;
								prevNode = nn;
								string path = String.Empty;
								int cc = 0;
								foreach (string a in arr)
								{
									if (cc == 0)
									{
										path = a;
									}
									else
									{
										path = path + MailBeeDelimeter + a;
									}

									cc++;
									var displayNameEx = a + ConstantsDll.TENTWONINE + msgCnt + ConstantsDll.TENTWOEIGHT;
									string str;
									str = zohoPathOriginal;
									Node newNode = new Node(displayNameEx, zohoPathOriginal, path, nPID, nParent, 1, 0,
										msgCnt, 0, str, "", "",
										0, folderId, "");
									if (newNode == null)
									{
										LogDll.WriteErrorLog(
											"FileInfo1: " + nodeTree.Name + "FileInfo2: " + zohoPath +
											" Memory allocation error in VC.FDFT2.005");
										return 1;
									}

									newNode.State = 2;
									newNode.Parent = prevNode;
									prevNode.NodeList.Add(newNode);
									nParent = nPID;
									nPID = nPID + 1;
									prevNode = newNode;
								}
							}

							BeginInvokeOnMainThread(delegate {
								RefreshTab2();
							});
						}
						catch (Exception ex)
						{
						   String strErr = String.Format( ConstantsDll.TWELVE, ex);
						   LogDll.WriteErrorLog(" " + strErr + " in VC.FDFT2.006");
						   // Errors holding any of the four marker texts reset objMailBee and call
						   // IMAPLogin, as in the MailBee branch.
						   if ((strErr.IndexOf(ConstantsDll.FIVEFIVE) != -1) || (strErr.IndexOf(ConstantsDll.FIVESIX) != -1) || (strErr.IndexOf(ConstantsDll.FIVESEVEN) != -1) || (strErr.IndexOf(ConstantsDll.FIVEEIGHT) != -1))
						   {
							  try
							  {
								  objMailBee.Disconnect();
								  objMailBee = null;
							  }
							  catch {}
							  IMAPLogin();
						   }
						}
					}// foreach
				}

			}
			catch (Exception ex)
			{
					String strErr = String.Format( ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog(" " + strErr + " in VC.FDFT2.006123");
					try
					{
						objMailBee.Disconnect();
					}
					catch {}
				return 1;
			}
			// The MailBee connection is closed at the end of this Zoho build too, and a failing
			// Disconnect is ignored.
			try
			{
				objMailBee.Disconnect();
			}
			catch {}
			return 0;
		}

		/// <summary>
		/// Finds how much of a delimited folder name is already in the tree. It walks the prefixes
		/// A, A/B, A/B/C and stops at the first one not found. Returns 1 with node set to the
		/// deepest match and foundLevel to the number of matched segments. Returns
		/// ConstantsDll.ZEDL with node left null when even the first segment is missing, and 0
		/// after an exception. For example, with A and A/B present, A/B/C gives foundLevel 2 and
		/// node A/B.
		/// </summary>
		public int FindNodeTree(ref Node node, string root, string folder, ref int foundLevel)
		{
			try
			{
				string[] arr = folder.Split(MailBeeDelimeter, System.StringSplitOptions.None);
				int stringSplitLen = arr.Length;
				int found = 0;
				int i = 0;
				foundLevel = 0;
				Node nodePrev = null;
				string nodeFold = arr[i];
				while (i < stringSplitLen)
				{
					if (i == 0)
					{
						nodeFold = arr[0];
					}
					else
					{
						nodeFold = nodeFold + MailBeeDelimeter + arr[i];
					}

					found = 0;
					// node is replaced by the search result, so the next, longer prefix is
					// searched only inside the subtree just found.
					node = searchFolder(node, nodeFold, ref found);
					if (node == null)
					{
						found = 0;
						break;
					}
					else
					{
						nodePrev = node;
						foundLevel++;
						i++;
					}
				}
				if (foundLevel > 0)
				{
					node = nodePrev;
					return 1;
				}

				return ConstantsDll.ZEDL;
			}
			catch (Exception ex)
			{
				String strErr = String.Format( "{0} exception caught", ex);
				LogDll.WriteErrorLog( " " + strErr + " in VC.FNT001");
				return 0;
			}
		}

		/// <summary>
		/// Depth-first search for the first node whose root equals folder, checking node itself and
		/// then its leaf children in order. found is set to 1 on a hit, which tells each level to
		/// stop and pass the match up. Returns null when nothing matches or node is null.
		/// </summary>
		public Node searchFolder(Node node, string folder, ref int found)
		{
			try
			{
				if (node == null)
				{
					return null;
				}
				if (node.root == folder)
				{
					found = 1;
					return node;
				}

				if (node.HasChildren)
				{
					foreach (Node n in node.leaf)
					{
						Node x = searchFolder(n, folder, ref found);
						if (found == 1)
						{
							return x;
						}
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				string strErr = String.Format( "{0} exception caught", ex);
				LogDll.WriteErrorLog( " " + strErr + " in VC.searchFolder func");
				return null;
			}
		}

		/// <summary>
		/// Adds the subfolders that imapClient lists for dir under nn, recursing into each. Pid is
		/// shared by ref: each new node takes the next value, and the children of one call record
		/// the entry value nPID as their parent id. user is stored on every node created.
		/// </summary>
		public void GetSourceSubDir(string dir, string root, string superRoot, ref long Pid, Node nn, string user)
		{
			try
			{
				long nPID = Pid;
				Aspose.Email.Clients.Imap.ImapFolderInfo objFolderInfo = null;
				// Each listed child's full name e.Name is used for the count lookup, the node
				// paths and the recursion.
				foreach (Aspose.Email.Clients.Imap.ImapFolderInfo e in imapClient.ListFolders(dir, true))
				{
					try
					{
						if (Tab2StopFlag == 1)
						{
							break;
						}

						objFolderInfo = null;
						try
						{
							objFolderInfo = imapClient.GetFolderInfo(e.Name);
						}

						catch
						{
						}

						int msgCnt = ConstantsDll.ZEDL;
						var displayNameEx = String.Empty;
						string dis = e.Name;
						int i = -1;
						if (objFolderInfo == null)
						{
							// Remove drops i + 1 characters starting at ZEDL, where i is the index
							// of the last imapClient delimiter. A name with no delimiter is kept
							// whole.
							i = e.Name.LastIndexOf(imapClient.Delimiter);
							if (i != -1)
							{
								dis = e.Name.Remove(ConstantsDll.ZEDL, i + 1);
							}
							displayNameEx = dis + ConstantsDll.TENTWONINE + ConstantsDll.ZEDL +
							                ConstantsDll.TENTWOEIGHT;
						}
						else
						{
							i = objFolderInfo.Name.LastIndexOf(imapClient.Delimiter);
							if (i != -1)
							{
								dis = objFolderInfo.Name.Remove(ConstantsDll.ZEDL, i + 1);
							}
							displayNameEx = dis + ConstantsDll.TENTWONINE + objFolderInfo.TotalMessageCount + ConstantsDll.TENTWOEIGHT;
							msgCnt = objFolderInfo.TotalMessageCount;
						}

						Pid = Pid + 1;
						string checkStr = displayNameEx;
						// A display text containing ConstantsDll.TWO has six characters removed
						// starting at ZEDL. e.Name stays unchanged for the stored paths.
						if (checkStr.IndexOf(ConstantsDll.TWO, ConstantsDll.ZEDL) != -1)
						{
							checkStr = checkStr.Remove(ConstantsDll.ZEDL, 6);
						}
						Node nItem = new Node(checkStr, e.Name, e.Name, Pid, nPID, 1, ConstantsDll.ZEDL, msgCnt, ConstantsDll.ZEDL, e.Name, "",
							user,
							0, "", "");
						if (nItem == null)
						{
							LogDll.WriteErrorLog(" Memory allocation error in VC.GSSD01");
							return;
						}

						nItem.State = 2;
						nItem.Parent = nn;
						nn.leaf.Add(nItem);
						// The recursion runs before the refresh is queued, so each node's whole
						// subtree is loaded before the tree redraws for it.
						GetSourceSubDir(e.Name, "", "", ref Pid, nItem, user);
					   BeginInvokeOnMainThread(delegate {
							RefreshTab2();
						});
					}
					catch (Exception ex)
					{
						   // An error on one subfolder is logged, and the loop goes on to the
						   // next.
						   String strErr = String.Format( ConstantsDll.TWELVE, ex);
						   LogDll.WriteErrorLog(" " + strErr + " in VC.GSSD02");
					}
				}
			}
			catch (Exception ex)
			{
				String strErr = String.Format( ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog( " " + strErr + " in VC.GSSD03");
			}
		}

		/// <summary>
		/// Logs in through the DLL into the shared imapClient field, using the first-tab source
		/// settings. Result ZEDL returns ZEDL. Any other result returns 1 and first queues an alert
		/// on the main thread: 2 or 3 the login alert, 4 the timeout alert, 5 IMAPAlert. Other
		/// codes return 1 with no alert, and an exception is logged and returns 1.
		/// </summary>
		public int Tab1NextThread_Login()
		{
			try
			{
				int res = Constants.class1Obj.Tab1NextThread_LoginDll(ref imapClient, Tab1SourceEmail, Tab1SourcePass,
					Tab1SourceHost, Tab1SourcePort, selectedSource);

				if (res != ConstantsDll.ZEDL)
				{
					if (res == 2)
					{
						BeginInvokeOnMainThread(delegate {
							IMAPLoginAlert();
						});
					}

					if (res == 3)
					{
						BeginInvokeOnMainThread(delegate {
							IMAPLoginAlert();
						});
					}

					if (res == 4)
					{
						BeginInvokeOnMainThread(delegate {
							IMAPTimeOutAlert();
						});
					}

					if (res == 5)
					{
						BeginInvokeOnMainThread(delegate {
							IMAPAlert();
						});
					}

					return 1;
				}

				return ConstantsDll.ZEDL;
			}
			catch (Exception ex)
			{
				string strErr = String.Format( ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog( " " + strErr + " in VC.T1NT_L03");
				return 1;
			}
		}


        /// <summary>
        /// Same login through Tab1NextThread_LoginDll1, filling the caller's ImapClient. On failure
        /// it stores a readable reason in _lastLoginFailReason. When _batchLoginQuiet is set it
        /// then returns 1 without any alert.
        /// </summary>
        public int Tab1NextThread_Login(ref ImapClient imapClientObj)
        {
            try
            {
                int res = Constants.class1Obj.Tab1NextThread_LoginDll1(
                    ref imapClientObj, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource);

                if (res != ConstantsDll.ZEDL)
                {
                    // Codes 2 and 3 share one text and 4 gets the timeout text. Every other
                    // failure code, 5 included, gets the refused-connection text.
                    _lastLoginFailReason = res == 2 ? "wrong email address or password, or IMAP access is off"
                                         : res == 3 ? "wrong email address or password, or IMAP access is off"
                                         : res == 4 ? "the server did not answer in time"
                                         : "the server refused the connection";
                    if (_batchLoginQuiet) return 1;
                    if (res == 2)
                    {
                        BeginInvokeOnMainThread(delegate { IMAPLoginAlert(); });
                    }

                    if (res == 3)
                    {
                        BeginInvokeOnMainThread(delegate { IMAPLoginAlert(); });
                    }

                    if (res == 4)
                    {
                        BeginInvokeOnMainThread(delegate { IMAPTimeOutAlert(); });
                    }

                    if (res == 5)
                    {
                        BeginInvokeOnMainThread(delegate { IMAPAlert(); });
                    }

                    return 1;
                }

                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                string strErr = String.Format( ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog( " " + strErr + " in VC.T1NT_L0301");
                // After an exception the reason is the innermost exception's message.
                _lastLoginFailReason = ex.GetBaseException().Message;
                return 1;
            }
        }

		/// <summary>
		/// Stops the first-tab progress animation. Like the setters below, it changes an AppKit
		/// control, so it must run on the main thread.
		/// </summary>
		public void StopTab1ProgressBar()
		{
			Tab1ProgressBar.StopAnimation(this);
		}

		/// <summary>
		/// The three setters put fixed texts into Tab1ConnectionStatusText for a general failure,
		/// success, and a failure blamed on the login id or password.
		/// </summary>
		public void ChangeTab1StatusTextFailure()
		{
			Tab1ConnectionStatusText.StringValue = "Unable to connect.";
		}

		public void ChangeTab1StatusTextSuccess()
		{
			Tab1ConnectionStatusText.StringValue = "Connected";
		}

		public void ChangeTab1StatusTextFailed()
		{
			Tab1ConnectionStatusText.StringValue = "Connection failed. Please check login id or password.";
		}
	}
}

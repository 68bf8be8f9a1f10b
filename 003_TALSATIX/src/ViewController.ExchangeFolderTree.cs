/*
 * Builds the source-side folder tree (nodeTree) shown in Tab2, choosing one of three paths by
 * selectedSource. The two EWS source codes and the fallback branch walk an Exchange Web Services
 * mailbox through ClientSource. They list the folders under the root URI, then the folders of a
 * second fixed root grouped under one container node, and pass each folder's subfolders on to
 * CheckSubFolder. Source FO with the admin flag instead pages through Microsoft Graph users and,
 * for each user, adds mail folders (deeper levels via GetSourceSubDirAdmin), a Contacts node with
 * contact folders, and a My Calendars node with per-calendar event counts. Remote calls are
 * blocked on synchronously, RefreshTab2 is queued to the main thread as nodes appear, and
 * Tab2StopFlag is polled in the loops to end the walk early.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		#region Functionalities
		//Tab2 = Source Tab (Left tab on the current 2 Tab design)
		public int FillDataForTab2TreeEWS() {
			// The tree is rebuilt from scratch: the root's previous children are dropped and the
			// root is marked checked, matching the Checked state given to every node added below.
			// Returns: ConstantsDll.ONE at the end and when an EWS node or calendar step fails, 1
			// when the Graph user list or a Contacts or My Calendars node fails, and 0 only when
			// Tab2StopFlag ends the Graph walk after a user's contacts or calendar root.
			nodeTree.NodeList.Clear();
			nodeTree.State=SFolder.Checked;
			try {
				// Only these two source codes connect first; the final else branch relies on
				// ClientSource and mailboxInfoSource already being set.
				if ( selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY ) {
					{
						// An existing Exchange source connection is restored; otherwise a new EWS
						// client is built from the stored URI, user name, password and domain.
						if(IsExchangeSourceSelected()) {
							ExchangeSourceReconnect();
						}
						else
							ClientSource = EWSClient.GetEWSClient(strExchangeURIName, strMailUserName, Tab1SourcePass, strExchangeDomainName);
					}
					// Mailbox info is reused across calls and fetched only when none is stored
					// yet.
					if (mailboxInfoSource == null)
						mailboxInfoSource = ClientSource.GetMailboxInfo();
					// The calendar, contacts and task item lists are stored in fields; each has
					// its own try so that one failing list leaves the others and the folder walk
					// unaffected.
					try {
						uriCalendarList = ClientSource.ListItems(mailboxInfoSource.CalendarUri);
					}
					catch { }
					try {
						uriContactsList = ClientSource.ListItems(mailboxInfoSource.ContactsUri);
					} catch { }
					try {
						uriTaskList = ClientSource.ListItems(mailboxInfoSource.TasksUri);
					}
					catch { }
					// First pass: folders directly under the mailbox root become direct children
					// of nodeTree.
					String uri = mailboxInfoSource.RootUri;
					ExchangeFolderInfo folder = ClientSource.GetFolderInfo(uri);
					ExchangeFolderInfoCollection List = ClientSource.ListSubFolders(folder);
					Node SNode = nodeTree;
					// UID numbers this pass's nodes from 102, and ParentID always holds the UID of
					// the previously added folder: after the first folder, ParentID is 102 and UID
					// is 103.
					long UID = 102; long ParentID = 0;
					foreach (ExchangeFolderInfo item in List) {
						// A failure on one folder is swallowed so the remaining folders are still
						// listed.
						try {
							// Checked before each folder, so a stop request takes effect between
							// top-level folders.
							if(Tab2StopFlag==1)
							break;
							Node Dir = SNode;
							// The label joins the display name and TotalCount with two
							// ConstantsDll strings; the count is also passed as its own argument.
							Dir = new Node( item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, UID, ParentID, 1, 0, item.TotalCount, 0, item.DisplayName, "", "", 0, "", "");
							if (Dir == null) {
								NSAlert alert2 = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir2 Tree creation." };
								alert2.RunModal();
								LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
								return ConstantsDll.ONE;
							}
							Dir.State = SFolder.Checked; Dir.Parent = SNode; SNode.NodeList.Add(Dir);
							ParentID = UID; UID++;
							// Queued to the main thread so the outline can show each folder as it
							// is added while this method keeps listing subfolders.
							BeginInvokeOnMainThread(delegate {
								RefreshTab2();
							});
							// Deeper levels go to CheckSubFolder with this folder's node as
							// parent; the pass marker 0 here becomes 1 in the second pass.
							var SubDir = ClientSource.ListSubFolders(item);
							CheckSubFolder(item.DisplayName, Dir, null, ClientSource, SubDir, 0, "");
						}
						catch (Exception ex) {
						}
					}
					// Second pass over a fixed folder given by ConstantsDll.EIGHT; its folders are
					// grouped under one container node instead of sitting directly under nodeTree.
					uri = ConstantsDll.EIGHT;
					folder = ClientSource.GetFolderInfo(uri);
					ExchangeFolderInfoCollection List1 = ClientSource.ListSubFolders(folder);
					SNode = nodeTree;
					// UID and ParentID restart at the same values the first pass began with.
					UID = 102; ParentID = 0;
					int visited1 = 0;
					Node Dir1 = null;
					foreach (ExchangeFolderInfo item in List1) {
						try {
							visited1++;
							// The container is created only when the first folder is met, so an
							// empty list adds no container.
							if(visited1==1) {
								// The container has no item count and passes 2 where folder nodes
								// pass 0 or 1.
								Dir1 = new Node(ConstantsDll.TENTWOSIX,ConstantsDll.TENTWOSIX,ConstantsDll.TENTWOSIX, UID, ParentID, ConstantsDll.ONE, ConstantsDll.ZERO, ConstantsDll.ZERO, 2,ConstantsDll.TENTWOSIX,ConstantsDll.EMPTY,ConstantsDll.EMPTY,ConstantsDll.ZERO,ConstantsDll.EMPTY,ConstantsDll.EMPTY);
								Dir1.State = SFolder.Checked; Dir1.Parent = SNode; SNode.NodeList.Add(Dir1);
							}
							if(Tab2StopFlag==1)
							break;
							Node DirI = Dir1;
							// Built like a first-pass folder, but parented to the container and
							// flagged 1.
							DirI = new Node( item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, UID, ParentID, 1, 0, item.TotalCount,1, item.DisplayName, "", "", 0, "", "");
							if (DirI == null) {
								NSAlert alert2 = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir2 Tree creation." };
								alert2.RunModal();
								LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
								return ConstantsDll.ONE;
							}
							DirI.State = SFolder.Checked; DirI.Parent = Dir1; Dir1.NodeList.Add(DirI);
							ParentID = UID; UID++;
							BeginInvokeOnMainThread(delegate {
								RefreshTab2();
							});
							var SubDir = ClientSource.ListSubFolders(item);
							CheckSubFolder(item.DisplayName, DirI, null, ClientSource, SubDir, 1, "");
						}
						catch (Exception ex) {
						}
					}
				}
				else if ( selectedSource == ConstantsDll.FO && bIAmAdminFlagS) {
					// Graph admin path: the column header is relabeled on the main thread because
					// the top level of the tree now holds users.
					BeginInvokeOnMainThread(delegate {
						ChangeColumnName("Email Users");
					});
					string AccountUser="";
					UserCollectionResponse result = null;
					#region Users
					try {
						// Task.Run plus GetAwaiter().GetResult() runs the async Graph call on the
						// thread pool and blocks here until it ends, rethrowing the original
						// exception; a failure is logged and leaves result null.
						result = Task.Run(() => Constants.class1Obj.GetUsersItem()).GetAwaiter().GetResult();
					} catch (Exception ex) {
						string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TEWS001001");
					}
					// Retry pattern used for every Graph call below: only when the result is null
					// and ConstantsDll.NetNotAvl is set, wait in RetryUntilNetworkRestoredAsync;
					// if that returns true, NetNotAvlRes of 2 sets StopFlag with no retry and any
					// other value repeats the call once; false keeps the null.
					if (result == null && ConstantsDll.NetNotAvl) {
						if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
							if (NetNotAvlRes == 2) {
								StopFlag = true;
							} else
							{
								result = Task.Run(() => Constants.class1Obj.GetUsersItem()).GetAwaiter().GetResult();
							}
						}
					}
					#endregion
					// Without a first user page nothing can be built, so the method returns 1 with
					// only the cleared root.
					if (result == null) {
						LogDll.WriteErrorLog(" userCollectionResponse is null");
						return 1;
					}
					// Walks pages of users; the loop ends when a page has no next link or the next
					// page cannot be fetched.
					while (result.Value != null)
					{
						foreach (User user in result.Value)
						{
							Node Dir = null;
							try {
								// Users without a mail address get no node.
								if (user.Mail != null) {
									AccountUser = user.Mail;
									int Found = ConstantsDll.ZEDL;
									// The admin list filter applies when iOfficeAdminCount is not
									// ONE or the CSV button flag is ONE: a user is kept only if
									// some entry of OfficeAdminUserList equals the address after
									// trimming, ignoring case, with null entries compared as
									// empty.
									if(iOfficeAdminCount!=ConstantsDll.ONE ||iAdminCSVButtonClickFlagG==ConstantsDll.ONE) {
										foreach (string? AdminUser in Constants.class1Obj.OfficeAdminUserList) {
											if (string.Equals((AdminUser ?? string.Empty).Trim(), AccountUser.Trim(), StringComparison.OrdinalIgnoreCase)) {
												Found = ConstantsDll.ONE;
											}
										}
										if(Found==ConstantsDll.ZEDL)
											continue;
									}
									Node SNode;
									SNode = nodeTree;
									// Every user node gets the same id NINETYNINE and carries the
									// address and the Graph user id used by the later per-user
									// calls.
									Dir = new Node(AccountUser, AccountUser, AccountUser,ConstantsDll.NINETYNINE, ConstantsDll.ZEDL,ConstantsDll.ONE, ConstantsDll.ZEDL, 0, 0, AccountUser, AccountUser, "", 0, "",user.Id);
									if (Dir == null) {
										LogDll.WriteErrorLog(" Memory allocation error in VC.FDFT2.003012");
										continue;
									}
									Dir.State = SFolder.Checked; Dir.Parent = SNode; SNode.NodeList.Add(Dir);
									BeginInvokeOnMainThread(delegate {
										RefreshTab2();
									});
								}
							}
							catch (Exception ex) {
								string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
								LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TEWS.U01");
							}
							// Children are loaded only for users that got a node, and only when
							// iOfficeAdminCount is not ONE; otherwise users appear without
							// folders.
							if (Dir != null) {
								try {
									if (iOfficeAdminCount != ConstantsDll.ONE) {
										// The user is read again by id, and result1.Id keys all
										// later per-user calls.
										var result1 = ConstantsDll.graphClient.Users[user.Id].GetAsync().GetAwaiter().GetResult();
										if (result1 != null) {
											try {
												// Lists up to 100 child folders of the well-known
												// MsgFolderRoot; the response is discarded, and an
												// error is only logged without stopping this user.
												var requestBuilder = ConstantsDll.graphClient.Users[user.Id]
															.MailFolders["MsgFolderRoot"].ChildFolders;
												// Call the method to get childFolders
												requestBuilder.GetAsync(config =>
												{
													config.QueryParameters.Top = 100;
												}).GetAwaiter().GetResult();
											} catch (Exception ex) {
												string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.0043333");
											}
											MailFolderCollectionResponse folderID=null;
											// The folders placed in the tree come from
											// GetUserMailFolders, not from the request above.
											folderID = Task.Run(() => Constants.class1Obj.GetUserMailFolders(result1.Id)).GetAwaiter().GetResult();
											if(folderID==null &&ConstantsDll.NetNotAvl) {
												if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
													if (NetNotAvlRes == 2) {
														StopFlag = true;
													} else
													{
														folderID = Task.Run(() => Constants.class1Obj.GetUserMailFolders(result1.Id)).GetAwaiter().GetResult();
													}
												}
											}
											// Still null after the retry: continue moves on to the
											// next user, so this user gets no folders, contacts or
											// calendars.
											if (folderID == null) {
												LogDll.WriteErrorLog(" No mail folders returned for " + AccountUser +" in VC.FDFT2TEWS.U03");
												continue;
											}
											Node SNode1;
											SNode1 = Dir;
											// Numbering restarts at 102 for each user; UID goes by
											// ref into GetSourceSubDirAdmin, so nested folders
											// take numbers and the next top-level folder continues
											// after them.
											long UID = 102; long ParentID = 0;
											while (folderID.Value != null)
											{
												for (int i = 0; i < folderID.Value.Count; i++)
												{
													// This break leaves only the current page's loop;
													// the next page is still requested when a next link
													// exists.
													if(Tab2StopFlag==1)
													break;
													int CountFolder = 0;
													try {
														// TotalItemCount is nullable and a missing count
														// becomes 0; if reading it throws, it is logged and
														// read once more, and a second failure skips the
														// folder.
														CountFolder = folderID.Value[i].TotalItemCount.GetValueOrDefault();
													}
													catch (Exception ex) {
														string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.003");
														try {
															CountFolder = folderID.Value[i].TotalItemCount.GetValueOrDefault();
														}
														catch (Exception ex1) {
															ErrorString = string.Format(ConstantsDll.TWELVE, ex1);
															LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.004");
															continue;
														}
													}
													Node SNode2 = SNode1;
													// Besides name and count, the node stores the
													// address, the folder's Graph id and the user id.
													SNode2 = new Node(folderID.Value[i].DisplayName + ConstantsDll.TENTWONINE
																							 + CountFolder + ConstantsDll.TENTWOEIGHT, folderID.Value[i].DisplayName,
																							 folderID.Value[i].DisplayName, UID, ParentID, 1, 0, CountFolder, 0, folderID.Value[i].DisplayName,
																							 AccountUser, "", 0, folderID.Value[i].Id,user.Id);
													if (SNode2 == null) {
														LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + folderID.Value[i].DisplayName + " Memory allocation error in VC.FDFT2.003");
														return 1;
													}
													SNode2.State = SFolder.Checked; SNode2.Parent = SNode1; SNode1.NodeList.Add(SNode2);
													ParentID = UID; UID++;
													BeginInvokeOnMainThread(delegate {
														RefreshTab2();
													});
													// This folder's subfolders are added beneath its
													// node by GetSourceSubDirAdmin.
													GetSourceSubDirAdmin(folderID.Value[i].Id, folderID.Value[i].DisplayName, "", ref UID, SNode2, user.Id, AccountUser);
												}
												// With a next link, the next page is fetched,
												// keeping the current page for the retry; a null
												// page ends the paging.
												if (!string.IsNullOrEmpty(folderID.OdataNextLink))
												{
													try {
														var prevFolderID = folderID;
														folderID = Task.Run(() => Constants.class1Obj.GetMailFoldersNextPage(result1.Id, folderID)).GetAwaiter().GetResult();
														if (folderID == null && ConstantsDll.NetNotAvl) {
															if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																if (NetNotAvlRes == 2) {
																	StopFlag = true;
																} else
																{
																	folderID = Task.Run(() => Constants.class1Obj.GetMailFoldersNextPage(result1.Id, prevFolderID)).GetAwaiter().GetResult();
																}
															}
														}
														if (folderID == null) {
															break;
														}
													}catch (Exception ex) {
														string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.007");
														break;
													}
												}
												else
												{
													break;
												}

											}

											// SNode4 starts as the user node and becomes the
											// Contacts node once that is created; if the root
											// contacts cannot be read, contact folders attach
											// straight to the user node.
											Node SNode4 = SNode1;
											#region Contacts GetContactsFromRootAdmin
											try {
												int MessageCount4 = 0;
												ContactCollectionResponse result3 = null;
												try {
													// Root contacts are read only to get their count.
													result3 = Task.Run(() => Constants.class1Obj.GetContactsFromRootAdminRead(result1.Id)).GetAwaiter().GetResult();
												} catch (Exception ex) {
													string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + ErrorString + " in VC.1.040090");
												}
												if (result3 == null && ConstantsDll.NetNotAvl) {
													if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
														if (NetNotAvlRes == 2) {
															StopFlag = true;
														} else
														{
															result3 = Task.Run(() => Constants.class1Obj.GetContactsFromRootAdminRead(result1.Id)).GetAwaiter().GetResult();
														}
													}
												}
												if (result3 != null) {
													// Runs at most once because of the break: the
													// response's OdataCount is added a single time.
													while (result3.Value != null) {
														MessageCount4 += (int)result3.OdataCount;
														break;
													}
													string TreeString = "";
													TreeString = "Contacts" + ConstantsDll.TENTWONINE
																				+ MessageCount4 + ConstantsDll.TENTWOEIGHT;
													try {
														// The root Contacts node uses id Con0; it is added
														// to the user node's list while its Parent is set to
														// nodeTree.
														Node category0 = new Node(TreeString, "Contacts", "Contacts", ConstantsDll.ZERO, ConstantsDll.ZERO, 1, 0,
																			MessageCount4, 0, "Contacts", AccountUser, "", 0, "Con0",user.Id);
														if (category0 == null) {
															return 1;
														}
														category0.State = SFolder.Checked; category0.Parent = nodeTree; SNode1.NodeList.Add(category0);
														SNode4 = category0;
													} catch (Exception ex) {
														BeginInvokeOnMainThread(delegate {
															RefreshTab2();
														});
														string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.013");
														return 1;
													}
													BeginInvokeOnMainThread(delegate {
														RefreshTab2();
													});
												}
												BeginInvokeOnMainThread(delegate {
													RefreshTab2();
												});
											}
											catch (Exception ex) {
												string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.021");
											}
											#endregion contacts
											#region  Contacts folder
											// Contact folders are listed separately and each
											// becomes a child of SNode4.
											ContactFolderCollectionResponse result2 = null;
											try {
												result2 = Task.Run(() => Constants.class1Obj.GetContactsFoldersRootAdmin(result1.Id)).GetAwaiter().GetResult();
											}
											catch (Exception ex) {
												string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.02103");
											}
											if (result2 == null && ConstantsDll.NetNotAvl) {
												if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
													if (NetNotAvlRes == 2) {
														StopFlag = true;
													} else
													{
														result2 = Task.Run(() => Constants.class1Obj.GetContactsFoldersRootAdmin(result1.Id)).GetAwaiter().GetResult();
													}
												}
											}
											if (result2 != null) {
												while (result2.Value != null)
												{
													if(Tab2StopFlag==1)
													break;
													foreach (ContactFolder folder in result2.Value)
													{
														if(Tab2StopFlag==1)
														break;
														int MessageCount = 0;
														ContactCollectionResponse result4 = null;
														try {
															// Per-folder contact count; a null after the retry
															// skips that folder through continue.
															result4 = Task.Run(() => Constants.class1Obj.GetContactsFromFoldersAdminRead(folder.Id, result1.Id)).GetAwaiter().GetResult();
															if (result4 == null && ConstantsDll.NetNotAvl) {
																if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																	if (NetNotAvlRes == 2) {
																		StopFlag = true;
																	} else
																	{
																		result4 = Task.Run(() => Constants.class1Obj.GetContactsFromFoldersAdminRead(folder.Id, result1.Id)).GetAwaiter().GetResult();
																	}
																}
															}
															if (result4 == null)
																continue;
														} catch (Exception ex) {
															string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.021067");
														}
														if(result4!=null) {
															while(result4.Value!=null) {
																if(Tab2StopFlag==1)
																break;
																MessageCount+=(int) result4.OdataCount;
																break;
															}
															// A folder named exactly Contacts (case-sensitive)
															// gets no node of its own, as the root Contacts node
															// already stands for it.
															if(folder.DisplayName != "Contacts") {
																#region SubDir10 Contacts  not Contacts
																String TreeString="";
																TreeString = folder.DisplayName + ConstantsDll.TENTWONINE
																							 + MessageCount + ConstantsDll.TENTWOEIGHT;
																try {
																	Node category01 = new Node(TreeString, folder.DisplayName, folder.DisplayName, ConstantsDll.ZERO, ConstantsDll.ZERO, 1, 0,
																										MessageCount, 0, folder.DisplayName, AccountUser,"", 0, "Con" + folder.Id,user.Id);
																	if (category01 == null){
																		return 1;
																	}
																	category01.State = SFolder.Checked; category01.Parent = SNode4; SNode4.NodeList.Add(category01);
																}
																catch (Exception ex) {
																	string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
																	LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.021");
																	BeginInvokeOnMainThread(delegate {
																		RefreshTab2();
																	});
																	return 1;
																}
																#endregion
															}
														}
													}
													// Paging works as for mail folders: the previous
													// page is kept for the one retry, and null ends the
													// loop.
													if (!string.IsNullOrEmpty(result2.OdataNextLink))
													{
														var prevResult2 = result2;
														result2 = Task.Run(() => Constants.class1Obj.GetContactsFoldersRootNextPageAdmin(result2, result1.Id)).GetAwaiter().GetResult();
														if (result2 == null && ConstantsDll.NetNotAvl) {
															if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																if (NetNotAvlRes == 2) {
																	StopFlag = true;
																} else
																{
																	result2 = Task.Run(() => Constants.class1Obj.GetContactsFoldersRootNextPageAdmin(prevResult2, result1.Id)).GetAwaiter().GetResult();
																}
															}
														}
														if (result2 == null) {
															break;
														}
													}
													else
													{
														break;
													}
												}
											}
											#endregion
											BeginInvokeOnMainThread(new System.Action(() => {
												RefreshTab2();
											}));
											// A stop request here returns 0 at once, leaving this
											// user's calendars and all later users unlisted.
											if (Tab2StopFlag == ConstantsDll.ONE) {
												BeginInvokeOnMainThread(new System.Action(() => {
													RefreshTab2();
												}));
												return 0;
											}
											#region Calendar
											Node SNode5;
											SNode5 = null;
											try {
												// My Calendars parent node with count 0 and id Cal0,
												// added to the user node's list.
												SNode5 = new Node("My Calendars", "My Calendars", "My Calendars", ConstantsDll.ZERO, ConstantsDll.ZERO, 1, 0, 0, 0, "My Calendars", AccountUser, "", 0, "Cal0",user.Id);
												if (SNode5 == null) {
													return ConstantsDll.ONE;
												}
												SNode5.State = SFolder.Checked; SNode5.Parent = nodeTree; SNode1.NodeList.Add(SNode5);
											}
											catch (Exception ex) {
												string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.0025");
												return 1;
											}
											// Second stop check, before any calendar is listed.
											if(Tab2StopFlag==1)  {
												BeginInvokeOnMainThread(new System.Action(() => {
													RefreshTab2();
												}));
												return 0;
											}
											#endregion
											#region  Calendar Folders
											try {
												int MessageCount4 = 0;
												CalendarCollectionResponse calendarCollectionResponse = null;
												try {
													// Calendar list for this user, with the same logging
													// and retry as the other calls.
													calendarCollectionResponse = Task.Run(() => Constants.class1Obj.GetCalendarFoldersRootAdmin(result1.Id)).GetAwaiter().GetResult();
												} catch (Exception ex) {
													string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.0025098");
												}
												if (calendarCollectionResponse == null && ConstantsDll.NetNotAvl) {
													if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
														if (NetNotAvlRes == 2) {
															StopFlag = true;
														} else
														{
															calendarCollectionResponse = Task.Run(() => Constants.class1Obj.GetCalendarFoldersRootAdmin(result1.Id)).GetAwaiter().GetResult();
														}
													}
												}
												if (calendarCollectionResponse != null) {
													while (calendarCollectionResponse.Value != null)
													{
														if (Tab2StopFlag == 1)
															break;
														foreach (Calendar calendarFolder in calendarCollectionResponse.Value)
														{
															if(Tab2StopFlag==1)
															break;
															// Each calendar node starts with 0 in its label; the
															// count is filled in after its events are read, and
															// stays 0 if they cannot be.
															MessageCount4 = 0;
															string TreeString = "";
															TreeString = calendarFolder.Name + ConstantsDll.TENTWONINE
																							  + MessageCount4 + ConstantsDll.TENTWOEIGHT;
															Node category02 = null;
															try {
																category02 = new Node(TreeString, calendarFolder.Name, calendarFolder.Name, ConstantsDll.ZERO, ConstantsDll.ZERO, 1, 0,
																										MessageCount4, 0, calendarFolder.Name, AccountUser, "", 0, "Cal" + calendarFolder.Id,user.Id);
																if (category02 == null) {
																	return ConstantsDll.ONE;
																}
																category02.State = SFolder.Checked; category02.Parent = SNode5; SNode5.NodeList.Add(category02);
															}
															catch (Exception ex) {
																string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
																LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.030");
																return ConstantsDll.ONE;
															}
															EventCollectionResponse eventCollectionResponse = null;
															try {
																// Event collection for one calendar, used only for
																// its count.
																eventCollectionResponse = Task.Run(() => Constants.class1Obj.CalendarFoldersReadAdminAsync(result1.Id, calendarFolder.Id)).GetAwaiter().GetResult();
															}
															catch (Exception ex) {
																string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
																LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.03009");
															}
															if (eventCollectionResponse == null && ConstantsDll.NetNotAvl) {
																if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																	if (NetNotAvlRes == 2) {
																		StopFlag = true;
																	} else
																	{
																		eventCollectionResponse = Task.Run(() => Constants.class1Obj.CalendarFoldersReadAdminAsync(result1.Id, calendarFolder.Id)).GetAwaiter().GetResult();
																	}
																}
															}
															if (eventCollectionResponse != null) {
																while (eventCollectionResponse.Value != null)
																{
																	if (Tab2StopFlag == 1)
																		break;
																	// Runs at most once: the label and fileCount are
																	// rebuilt from OdataCount, so 12 events give a label
																	// of the name, 12 and the two ConstantsDll strings.
																	MessageCount4 += (int)eventCollectionResponse.OdataCount;
																	TreeString = calendarFolder.Name + ConstantsDll.TENTWONINE
																											+ MessageCount4 + ConstantsDll.TENTWOEIGHT;
																	category02.Name = TreeString;
																	category02.fileCount = MessageCount4;

																	BeginInvokeOnMainThread(delegate {
																		RefreshTab2();
																	});
																	break;
																}
															}
														}
														// Next calendar page as for the other lists; after a
														// page is fetched the tree is refreshed and the loop
														// repeats on the new page.
														if (!string.IsNullOrEmpty(calendarCollectionResponse.OdataNextLink))
														{
															var prevCalendarPage = calendarCollectionResponse;
															calendarCollectionResponse = Task.Run(() => Constants.class1Obj.GetCalendarFoldersRootNextPageAdmin(calendarCollectionResponse, result1.Id)).GetAwaiter().GetResult();
															if(calendarCollectionResponse == null && ConstantsDll.NetNotAvl) {
																if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																	if (NetNotAvlRes == 2) {
																		StopFlag = true;
																	} else
																	{
																		calendarCollectionResponse = Task.Run(() => Constants.class1Obj.GetCalendarFoldersRootNextPageAdmin(prevCalendarPage, result1.Id)).GetAwaiter().GetResult();
																	}
																}
															}
															if (calendarCollectionResponse == null) {
																break;
															}
														}
														else
														{
															break;
														}
														BeginInvokeOnMainThread(new System.Action(() => {
															RefreshTab2();
														}));
														continue;
													}
												}
											}
											catch (Exception ex) {
												string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.031");
												// Unlike the contacts sections, any calendar
												// exception ends the whole method with ONE.
												return ConstantsDll.ONE;
											}
											#endregion
										}
									}
								}
								catch (Exception ex) {
									// An error for one user is logged with the address, and the
									// loop goes on with the next user.
									string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" Folders of " + AccountUser + ": " + ErrorString+ " in VC.FDFT2TEWS.U02");
								}
							}
						}
						// A page without a next link is the last one.
						if(string.IsNullOrEmpty(result.OdataNextLink))
						break;
						#region NextPage usersSubInner
						try {
							var prevResult = result;
							// The next user page is requested from the current one; the previous
							// page is kept for the retry.
							result = Task.Run(() => Constants.class1Obj.GetAllGraphAccountsAsync(result)).GetAwaiter().GetResult();
							if (result == null && ConstantsDll.NetNotAvl) {
								if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
									if (NetNotAvlRes == 2) {
										StopFlag = true;
									} else
									{
										result = Task.Run(() => Constants.class1Obj.GetAllGraphAccountsAsync(prevResult)).GetAwaiter().GetResult();
									}
								}
							}
							if (result == null)
								break;
						} catch (Exception ex) {
							string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TO.007");
							break;
						}
						#endregion usersSubInner
					}
				}
				else
				{
					// Fallback branch: no connection is made, only the contacts list is refreshed,
					// and failures are swallowed without a log.
					try {
						uriContactsList = ClientSource.ListItems(mailboxInfoSource.ContactsUri);
						// Empty subfolder prefix passed to CheckSubFolder in the first pass.
						string pImapSubDir = "";
						String uri = mailboxInfoSource.RootUri;
						ExchangeFolderInfo folder = ClientSource.GetFolderInfo(uri);
						ExchangeFolderInfoCollection List = ClientSource.ListSubFolders(folder);
						Node SNode = nodeTree;
						long UID = 102; long ParentID = 0;
						foreach (ExchangeFolderInfo item in List) {
							try {
								if(Tab2StopFlag==1)
								break;
								Node Dir = SNode;
								Dir = new Node( item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, item.DisplayName, UID, ParentID, 1, 0, item.TotalCount, 0, item.DisplayName, "", "", 0, "", "");
								if (Dir == null) {
									NSAlert alert2 = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir2 Tree creation." };
									alert2.RunModal();
									LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
									return ConstantsDll.ONE;
								}
								Dir.State = SFolder.Checked; Dir.Parent = SNode; SNode.NodeList.Add(Dir);
								ParentID = UID; UID++;
								BeginInvokeOnMainThread(delegate {
									RefreshTab2();
								});
								var SubDir = ClientSource.ListSubFolders(item);
								CheckSubFolder(item.DisplayName, Dir, null, ClientSource, SubDir, 0, pImapSubDir);
							}
							catch (Exception ex) {
							}
						}
						try {
							uri = ConstantsDll.EIGHT;
							folder = ClientSource.GetFolderInfo(uri);
							ExchangeFolderInfoCollection List1 = ClientSource.ListSubFolders(folder);
							SNode = nodeTree;
							UID = 102; ParentID = 0;
							int visited1 = 0;
							Node Dir1 = null;
							foreach (ExchangeFolderInfo item in List1) {
								try {
									visited1++;
									if(visited1==1) {
										Dir1 = new Node(ConstantsDll.TENTWOSIX,ConstantsDll.TENTWOSIX,ConstantsDll.TENTWOSIX, UID, ParentID, ConstantsDll.ONE, ConstantsDll.ZERO, ConstantsDll.ZERO, 2,ConstantsDll.TENTWOSIX,ConstantsDll.EMPTY,ConstantsDll.EMPTY,ConstantsDll.ZERO,ConstantsDll.EMPTY,ConstantsDll.EMPTY);
										Dir1.State = SFolder.Checked; Dir1.Parent = SNode; SNode.NodeList.Add(Dir1);
									}
									if(Tab2StopFlag==1)
									break;
									Node DirI = Dir1;
									// Unlike the EWS branch, the third argument is prefixed with
									// ConstantsDll.NINEEIGHT.
									DirI = new Node( item.DisplayName + ConstantsDll.TENTWONINE + item.TotalCount + ConstantsDll.TENTWOEIGHT, item.DisplayName, ConstantsDll.NINEEIGHT+item.DisplayName, UID, ParentID, 1, 0, item.TotalCount,1, item.DisplayName, "", "", 0, "", "");
									if (DirI == null) {
										NSAlert alert2 = new NSAlert() { AlertStyle = NSAlertStyle.Critical, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Memory allocation error during dir2 Tree creation." };
										alert2.RunModal();
										LogDll.WriteErrorLog("FileInfo1: " + nodeTree.Name + "FileInfo2: " + item.DisplayName + " Memory allocation error in VC.FDFT2.003");
										return ConstantsDll.ONE;
									}
									DirI.State = SFolder.Checked; DirI.Parent = Dir1; Dir1.NodeList.Add(DirI);
									ParentID = UID; UID++;
									BeginInvokeOnMainThread(delegate {
										RefreshTab2();
									});
									var SubDir = ClientSource.ListSubFolders(item);
									CheckSubFolder(item.DisplayName, DirI, null, ClientSource, SubDir, 1, "");
								}
								catch (Exception ex) {
								}
							}
						}
						catch { }
					}
					catch { }
				}
			} catch(Exception ex) {
				// Logs anything that escapes the inner handlers; the method then still returns
				// ONE.
				string ErrorString = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" " + ErrorString + " in VC.FDFT2TEWS001");
			}
			// Reached after a full build and after a logged failure alike, so this value does not
			// tell them apart.
			return ConstantsDll.ONE;
		}
		#endregion Functionalities
	}
}

/*
 * Copies a user's contacts, calendar events and mail folders out of the source account, either
 * into a target account or into local folders, for each selected folder node. Each movedrop method
 * walks the list of leaf nodes in order. For each node it builds a destination path from path, dir
 * and the node's cleaned name and stores it in the shared parentFol field. It then pages through
 * the matching source items, pausing between calls. Progress goes to the Tab3 log, to counters in
 * ConstantsDll and MigratorStatusProp, and to the scan info file. The class1Obj object is shared
 * through Constants and does all of the remote reading and writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using Google.Apis.Http;
using MailBee.ImapMail;
using MailBee.Mime;
using MacMBoxExport;
using Microsoft.Graph.Models.ExternalConnectors;
using MailBee;
using System.Text.Unicode;
using Microsoft.Graph.Models;
using Aspose.Email.Mapi;
using Directory = System.IO.Directory;


namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		public delegate void RefreshNode();
		public delegate void UpdateTab4Status();
		/// <summary>
		/// The Pid parameter is passed by ref, so a handler can change the caller's counter and the
		/// caller sees the new value after the call.
		/// </summary>
		public delegate void getDir(string dir, string root, string superRoot, ref long Pid, Node nn);
		public delegate void getSubDir(string dir, string root, string superRoot, ref long Pid, Node nn, string user);

		public delegate void getSubDirMailBee(string dir, string root, string superRoot, ref long Pid, Node nn, string delimiter);
		
		/// <summary>
		/// Recreates each contact folder in the target under path/dir/name and copies that folder's
		/// contacts into it one by one. The whole loop runs on a thread-pool task, so the UI thread
		/// stays free while the two-second pauses between calls add up.
		/// </summary>
		private async Task movedropMailBee(List<Node> leaf, string path, string dir, string sScanInfoStr)
		{
			await Task.Run(async () =>
			{
				for (int x = 0; x < leaf.Count; x++)
				{
					// A value of 2 stops the run before the next leaf starts, and all remaining
					// leaves are left unprocessed.
					if (ConstantsDll.iCloudWhenMemoryFull == 2)
					{
						break;
					}
					Console.WriteLine("system diag value :" + DiagnosticsObj.GetInstance().PrintTotalMemoryInBytes());

					// Polls every three seconds while a batch is pending. It leaves the wait early
					// once cmbSelectedIndex is no longer 0, even if iToCloud is still 1.
					while (Constants.iToCloud == 1)
					{
						GenericHelpers.LogMessage("TaskDelay 3 sec after iCloud submit batch", "DEBUG");
						await Task.Delay(3000);
						if (Constants.cmbSelectedIndex != 0)
						{
							break;
						}
					}
					parentFol = string.Concat(new string[]
					{
						path.Replace("\\", "/"),
						"/",
						dir,
						"/",
						MigratorObj.ConvertToLegalFileName(leaf[x].Name)
					});


					await Task.Delay(2000);

					// The id returned here is the folder that the copied contacts are created in
					// further down. An empty string is treated as a failed creation.
					var Tiraganino = await Constants.class1Obj.CreateContactFolder(parentFol);


					if (Tiraganino.Equals(""))
					{
						// All items of a skipped folder are added to the countdisplay11 counter.
						// For example, a leaf with countAll 40 raises it by 40 before the loop
						// moves on to the next leaf.
						MigratorStatusProp.countdisplay11 += leaf[x].countAll;
						Tab3AddLog("Failed: contact Folder Creation " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
						continue;
					}

					iForIndex = x;
					CurrentIndex = x;
					// Skip(x).Take(1).Count() is 1 when inputListFinFID has an entry at index x
					// and 0 otherwise, so this body runs at most once per leaf.
					for (int i = 0; i < Constants.inputListFinFID.Skip(x).Take(1).Count(); i++)
					{
						foldernm = MigratorObj.ConvertToLegalFileName(leaf[x].Name);
						await Task.Delay(2000);
						await Constants.class1Obj.CreateContactFolder(parentFol);
						AspNetContactListAllGlobal = new List<Microsoft.Graph.Models.Contact>();
						var result1 = await Constants.class1Obj.GetContactsFromRoot();


						await Task.Delay(3000);

						// The first page of root contacts is appended to the shared list field. It
						// is not cleared here, so the list keeps whatever it already held.
						for (int j = 0; j < result1.Value.Count; j++)
						{
							await Constants.class1Obj.CreateContactFolder(parentFol);
							await Task.Delay(2000);
							list.Add(result1.Value[j]);
						}

						// When a page comes back empty but still has a next link, a second page is
						// fetched in the same pass. The loop condition then tests that later page.
						while (result1.OdataNextLink != null)
						{

							GenericHelpers.LogMessage("Call next page", "DEBUG");
							result1 = await Constants.class1Obj.GetContactsFromRootNextPage(result1);
							if (result1.Value.Count > 0)
							{
								for (int j = 0; j < result1.Value.Count; j++)
								{
									list.Add(result1.Value[j]);
								}
							}
							else if (result1.OdataNextLink is not null)
							{
								result1 = await Constants.class1Obj.GetContactsFromRootNextPage(result1);
							}
						}
						if (list.Count > 0)
						{
							try
							{
								await Constants.class1Obj.CreateContactFolder(parentFol);
							}
							catch (Exception ex)
							{
								GenericHelpers.LogMessage("Exception " + ex.Message, "DEBUG");
							}
							Tab3AddLog("Completed: Extracting root contacts " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
							LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
						}
					}
					// This pass is for the folder id at index x. The list is replaced with a new
					// one, so only contacts from this folder are created in Tiraganino.
					for (int i = 0; i < Constants.inputListFinFID.Skip(x).Take(1).Count(); i++)
					{

						foldernm = MigratorObj.ConvertToLegalFileName(leaf[x].Name);
						await Constants.class1Obj.CreateContactFolder(parentFol);
						await Task.Delay(2000);
						list = new List<Microsoft.Graph.Models.Contact>();

						await Task.Delay(3000);
						var result1 = await Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[x]);

						for (int j = 0; j < result1.Value.Count; j++)
						{
							await Task.Delay(2000);
							await Constants.class1Obj.CreateContactFolder(parentFol);
							list.Add(result1.Value[j]);
						}

						while (result1.OdataNextLink != null)
						{

							GenericHelpers.LogMessage("Call next page", "DEBUG");
							result1 = await Constants.class1Obj.GetContactsFromFoldersNextPage(result1, Constants.inputListFinFID[x]);
							if (result1.Value.Count > 0)
							{
								for (int j = 0; j < result1.Value.Count; j++)
								{
									list.Add(result1.Value[j]);
								}
							}
							else if (result1.OdataNextLink is not null)
							{
								result1 = await Constants.class1Obj.GetContactsFromFoldersNextPage(result1, Constants.inputListFinFID[x]);
							}
						}

						if (list.Count > 0)
						{

							for (int j = 0; j < list.Count; j++)
							{
								// Each contact is created separately with a two-second pause. A
								// folder of 100 contacts therefore takes at least 200 seconds in
								// this loop alone.
								await Constants.class1Obj.CreateContactAsync(Tiraganino, list[j]);
								await Task.Delay(2000);
							}
						}


						Tab3AddLog("Completed: Extracting contact folder- " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
					}
				}



			});

		}
		/// <summary>
		/// Calendar counterpart of movedropMailBee. For each leaf it creates a calendar folder,
		/// then reads the events in the source folder at the same index. It fetches each event in
		/// full and creates it in the target under parentFol.
		/// </summary>
		public async Task movedropCalendarMailBee(List<Node> leaf, string path, string dir, string sScanInfoStr)
		{
			await Task.Run(async () =>
			{
				for (int x = 0; x < leaf.Count; x++)
				{
					if (ConstantsDll.iCloudWhenMemoryFull == 2)
					{
						break;
					}
					Console.WriteLine("system diag value :" + DiagnosticsObj.GetInstance().PrintTotalMemoryInBytes());

					while (Constants.iToCloud == 1)
					{
						GenericHelpers.LogMessage("TaskDelay 3 sec after iCloud submit batch", "DEBUG");
						await Task.Delay(3000);
						if (Constants.cmbSelectedIndex != 0)
						{
							break;
						}
					}
					parentFol = string.Concat(new string[]
					{
						path.Replace("\\", "/"),
						"/",
						dir,
						"/",
						MigratorObj.ConvertToLegalFileName(leaf[x].Name)
					});


					await Task.Delay(2000);
					var   al= await Constants.class1Obj.CreateCandendarFolder(parentFol);

					// An empty folder id counts the leaf's items as done in countdisplay11 and
					// skips the leaf. The log text here says contact folder, although this is the
					// calendar path.
					if(al.Equals(""))
					{
						MigratorStatusProp.countdisplay11 += leaf[x].countAll;
						Tab3AddLog("Failed: contact Folder Creation " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
						continue;
					}

					iForIndex = x;
					CurrentIndex = x;
					try
					{
						// Events are copied only when ToConsider is 1. For any other value the
						// leaf is still counted as started, through iForIndex and CurrentIndex,
						// but nothing is copied.
						if (ToConsider == 1)
						{
							for (int i = 0; i < Constants.inputListFinFID.Skip(x).Take(1).Count(); i++)
							{
								foldernm = MigratorObj.ConvertToLegalFileName(leaf[x].Name);
								await Constants.class1Obj.CreateCandendarFolder(parentFol);
								EventCollectionResponse eventCollectionResponse = await Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[x]);
								await Task.Delay(2000);
								EventsAllGlobal = new List<Microsoft.Graph.Models.Event>();
								for (int ev = 0; ev < eventCollectionResponse.Value.Count; ev++)
								{
									await Task.Delay(2000);
									// Each listed event is fetched again by its id before being
									// created. Every event therefore costs two remote calls and
									// four seconds of delay.
									Microsoft.Graph.Models.Event event1 = await GetCalendarContentTask(eventCollectionResponse.Value[ev].Id);
									await Task.Delay(2000);
									await Constants.class1Obj.CreateEventInTarget(event1, parentFol);
								}
								// Later pages go through CalendarFoldersNextPageAsync with the
								// same folder id. Each page's events are handled exactly like the
								// first page's.
								while (eventCollectionResponse.OdataNextLink != null)
								{
									await Task.Delay(2000);
									eventCollectionResponse = await Constants.class1Obj.CalendarFoldersNextPageAsync(Constants.inputListFinFID[x], eventCollectionResponse);
									foreach (Microsoft.Graph.Models.Event value in eventCollectionResponse.Value)
									{
										await Task.Delay(2000);
										Microsoft.Graph.Models.Event event2 = await GetCalendarContentTask(value.Id);
										await Task.Delay(2000);
										await Constants.class1Obj.CreateEventInTarget(event2, parentFol);
									}
								}
								await Task.Delay(3000);
								LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
							}
						}
					}
					catch (Exception ex2)
					{
						LogDll.WriteErrorLog("Exception Calendar: " + ex2.Message);
						Console.WriteLine(ex2.Message);
					}
				}

			});
		}


		/// <summary>
		/// Exports contacts to local JSON files, one file per contact, under parentFol. This method
		/// has no Task.Run wrapper, so it runs on the caller's context, and each leaf waits 12
		/// seconds before any work starts.
		/// </summary>
		private async Task movedrop(List<Node> leaf, string path, string dir, string sScanInfoStr)
		{
			for (int x = 0; x < leaf.Count; x++)
			{
				await Task.Delay(4000);

				parentFol = string.Concat(new string[]
				{
					path.Replace("\\", "/"),
					"/",
					dir,
					"/",
					MigratorObj.ConvertToLegalFileName(leaf[x].Name)
				});
				// The leaf's path is also published in ConstantsDll.destinationFolder, where other
				// parts of the program read it.
				ConstantsDll.destinationFolder = parentFol;

				await Task.Delay(8000);
				await Constants.class1Obj.GetContactFolderId(parentFol);

				for (int i = 0; i < Constants.inputListFinFID.Skip(x).Take(1).Count(); i++)
				{
					string iDCt;
					// Selector index 0 exports root contacts. Any other index exports the folder
					// at inputListFinFID[x].
					if (Constants.cmbSelectedIndex == 0)
					{
						try
						{
							await Constants.class1Obj.GetContactFolderId(parentFol);
							AspNetContactListAllGlobal = new List<Microsoft.Graph.Models.Contact>();
							var result1 = await Constants.class1Obj.GetContactsFromRoot();
							for (int j = 0; j < result1.Value.Count; j++)
							{
								iDCt = result1.Value[j].Id;
								// Only the part of the id before the first colon is used as the
								// file name. For example, "abc:def" becomes abc.json, while an id
								// that starts with a colon has IndexOf 0 and is kept whole.
								if (iDCt.IndexOf(':') > 0)
								{
									iDCt = result1.Value[j].Id.Substring(0, result1.Value[j].Id.IndexOf(':'));
								}
								// WriteAllText does not create directories. If parentFol does not
								// exist, the write throws, and the catch below logs the error and
								// ends this leaf's export.
								System.IO.File.WriteAllText(parentFol + "/" + iDCt + ".json", JsonSerializer.Serialize(result1.Value[j]));
							}
							// Every later page is written the same way. A contact whose trimmed id
							// matches an earlier one overwrites that earlier file.
							while (result1.OdataNextLink != null)
							{
								GenericHelpers.LogMessage("Call next page", "DEBUG");
								result1 = await Constants.class1Obj.GetContactsFromRootNextPage(result1);
								for (int j = 0; j < result1.Value.Count; j++)
								{
									iDCt = result1.Value[j].Id;
									if (iDCt.IndexOf(':') > 0)
									{
										iDCt = result1.Value[j].Id.Substring(0, result1.Value[j].Id.IndexOf(':'));
									}
									System.IO.File.WriteAllText(parentFol + "/" + iDCt + ".json", JsonSerializer.Serialize(result1.Value[j]));
								}
							}
						}
						catch (Exception e001)
						{
							LogDll.WriteErrorLog("Exception Root: " + e001.Message);
							System.Console.WriteLine(e001.Message);
						}
						// The completion line and the info file entry are written even when the
						// try block failed, because they come after the catch.
						Tab3AddLog("Completed: Extracting root contacts " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
					}
					else
					{
						try
						{
							await Constants.class1Obj.GetContactFolderId(parentFol);
							AspNetContactListAllGlobal = new List<Microsoft.Graph.Models.Contact>();
							var result1 = await Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[x]);
							for (int j = 0; j < result1.Value.Count; j++)
							{
								iDCt = result1.Value[j].Id;
								if (iDCt.IndexOf(':') > 0)
								{
									iDCt = result1.Value[j].Id.Substring(0, result1.Value[j].Id.IndexOf(':'));
								}
								System.IO.File.WriteAllText(parentFol + "/" + iDCt + ".json", JsonSerializer.Serialize(result1.Value[j]));
							}
							while (result1.OdataNextLink != null)
							{
								GenericHelpers.LogMessage("Call next page", "DEBUG");
								result1 = await Constants.class1Obj.GetContactsFromFoldersNextPage(result1, Constants.inputListFinFID[x]);
								for (int j = 0; j < result1.Value.Count; j++)
								{
									iDCt = result1.Value[j].Id;
									if (iDCt.IndexOf(':') > 0)
									{
										iDCt = result1.Value[j].Id.Substring(0, result1.Value[j].Id.IndexOf(':'));
									}
									System.IO.File.WriteAllText(parentFol + "/" + iDCt + ".json", JsonSerializer.Serialize(result1.Value[j]));
								}
							}
						}
						catch (Exception e002)
						{
							LogDll.WriteErrorLog("Exception Folder: " + e002.Message);
							System.Console.WriteLine(e002.Message);
						}
						Tab3AddLog("Completed: Extracting contact folder- " + MigratorObj.ConvertToLegalFileName(leaf[x].Name) + ".", false);
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
					}
				}
			}
		}
		/// <summary>
		/// Exports calendar events to local JSON files under parentFol. It uses the same colon
		/// trimming of ids as movedrop, and writes only when ToConsider is 1.
		/// </summary>
		private async Task movedropCalendar(List<Node> leaf, string path, string dir, string sScanInfoStr)
		{
			for (int x = 0; x < leaf.Count; x++)
			{
				await Task.Delay(4000);

				parentFol = string.Concat(new string[]
				{
					path.Replace("\\", "/"),
					"/",
					dir,
					"/",
					MigratorObj.ConvertToLegalFileName(leaf[x].Name)
				});


				await Task.Delay(2000);
				// FindCalendarFolderAspose is run on a thread-pool task and awaited, so it does
				// not block the caller. Its result is not kept.
				await Task.Run(() => Constants.class1Obj.FindCalendarFolderAspose(parentFol));

				for (int x2 = 0; x2 < Constants.inputListFinFID.Skip(x).Take(1).Count(); x2++)
				{
					try
					{
						if (ToConsider == 1)
						{
							await Task.Run(() => Constants.class1Obj.FindCalendarFolderAspose(parentFol));
							string id = "";
							EventCollectionResponse eventCollectionResponse = await Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[x]);
							foreach (Event @event in eventCollectionResponse.Value)
							{
								id = @event.Id;
								if (id.IndexOf(':') > 0)
								{
									id = id.Substring(0, id.IndexOf(':'));
								}
								System.IO.File.WriteAllText(string.Concat(new string[]
								{
									parentFol,
									"/",
									id,
									".json"
								}), JsonSerializer.Serialize(@event, new JsonSerializerOptions
								{
									ReferenceHandler = ReferenceHandler.IgnoreCycles
								}));
							}
							while (eventCollectionResponse.OdataNextLink != null)
							{
								await Task.Delay(2000);
								eventCollectionResponse = await Constants.class1Obj.CalendarFoldersNextPageAsync(Constants.inputListFinFID[x], eventCollectionResponse);
								foreach (var value in eventCollectionResponse.Value)
								{
									id = value.Id;
									if (id.IndexOf(':') > 0)
									{
										id = id.Substring(0, id.IndexOf(':'));
									}
									System.IO.File.WriteAllText(parentFol + "/" + id + ".json", JsonSerializer.Serialize(value, new JsonSerializerOptions
									{
										ReferenceHandler = ReferenceHandler.IgnoreCycles
									}));
								}
							}
							await Task.Delay(2000);
							LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
						}
					}
					catch (Exception ex2)
					{
						LogDll.WriteErrorLog("Exception Calendar: " + ex2.Message);
						Console.WriteLine(ex2.Message);
					}
				}
			}
		}

		/// <summary>
		/// Copies the messages of each mail folder node, then the subfolders of any node that has
		/// children. The first call asks class1Obj for an item enumerator, and ProcessMailItems
		/// saves each item under parentFol. The second call gathers the child folders and hands the
		/// root folder id to SubFolderRecursion.
		/// </summary>
		private async Task movedropMails(List<Node> leaf, string path, string dir, string user, string sScanInfoStr)
		{
			await Task.Run(async () =>
			{
				try
				{
					ConstantsDll.operation1 = "Migration in Progress, Calendar Migration Done.";
					int i;
					for (i = 0; i < leaf.Count; i++)
					{
						// Each leaf starts with a ten-second pause, so ten leaves spend at least
						// 100 seconds waiting here.
						await Task.Delay(10000);
						try
						{
							foldernm = MigratorObj.ConvertToLegalFileName(leaf[i].Name);
							parentFol = path;
							parentFol += "/";
							parentFol += dir;
							parentFol += "/";
							// Unlike the contact methods, this path keeps backslashes from path
							// unchanged.
							parentFol += MigratorObj.ConvertToLegalFileName(leaf[i].Name);
							
							GenericHelpers.LogMessage("Started At: " + DateTime.UtcNow, "INFO");
							List<Microsoft.Graph.Models.MailFolder> folders = null;
							iForIndex = i;
							CurrentIndex = i;
							int sleepmin = 0;
							int sleepsec = 1;
							while (true)
							{
								try
								{
									Constants.MailEnumerator result;
									// The enumerator comes back through the out parameter.
									// ProcessMailItems consumes it right away, on this same
									// thread.
									Constants.class1Obj.GetItemsRequest(leaf[i].FItemID, source: ConstantsDll.source, target: ConstantsDll.target, user: ConstantsDll.user1, total: leaf[i].countAll, MailEnumerator: out result);
									ProcessMailItems(result, leaf[i].Fid.ToString(), leaf[i].countAll, parentFol);	
									sleepmin = 0;
									sleepsec = 1;
									// This countdown waits about two seconds. With sleepmin 0 and
									// sleepsec 1, the inner loop runs for 1 and then 0; sleepsec
									// is then set to 59 and sleepmin drops to -1, which ends the
									// outer loop.
									while (sleepmin >= 0)
									{
										while (sleepsec >= 0)
										{
											await Task.Delay(1000);
											sleepsec--;
										}
										sleepsec = 59;
										sleepmin--;
									}
									break;
								}
								catch (Exception ex)
								{
									LogDll.WriteErrorLog(" " + ex.Message + " in FUM.onItemPickerButtonPressed4 while(true)");
									if (ConstantsDll.ContinueOnError == 1)
									{
										break;
									}
									ConstantsDll.countdisplay++;
									InvokeOnMainThread(() => textFieldProcessCount.StringValue = ConstantsDll.countdisplay.ToString());
									LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
									InvokeOnMainThread(() => btnImportExportViewController.Title = "Migrate");
									break;
								}
							}
							if (leaf[i].HasChildren)
							{
								while (true)
								{
									try
									{
										// An empty destinationFolder skips directory creation.
										// CreateDirectory does nothing when the folder already
										// exists.
										if (ConstantsDll.destinationFolder != "")
										{
											Directory.CreateDirectory(ConstantsDll.destinationFolder);
										}
											string destinationFolderNew = this.parentFol;
											var mailFolder = await Constants.class1Obj.GetMailFoldersChild(leaf[i].FItemID);
											folders = mailFolder.Value;
											try
											{
												// Paging errors are logged, and the folders gathered
												// so far are kept. SubFolderRecursion still runs
												// after such an error.
												while (mailFolder.OdataNextLink != null)
												{
													mailFolder = await Constants.class1Obj.GetMailFoldersChildNextPage(mailFolder, leaf[i].FItemID);
													foreach (var folder in mailFolder.Value)
													{
														folders.Add(folder);
													}
												}
											}
											catch (Exception ex)
											{
												LogDll.WriteErrorLog(" " + ex.ToString() + " in FUM.onItemPickerButtonPressed GetChidrenMailFolders Next Page");
											}
										if (folders == null)
										{
											folders = new List<Microsoft.Graph.Models.MailFolder>();
										}
										// The path is changed to use backslashes, and the
										// Office356Email_ marker is removed. For example,
										// "out/Office356Email_a/Inbox" becomes "out\a\Inbox".
										destinationFolderNew = destinationFolderNew.Replace("/", "\\");
										destinationFolderNew = destinationFolderNew.Replace("Office356Email_", "");
										MailBee.Global mg = new MailBee.Global();
										SubFolderRecursion(new Microsoft.Graph.Models.MailFolder { Id = leaf[i].FItemID }, destinationFolderNew, destinationFolderNew, mg);
										LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
									}
									catch (Exception ex)
									{
										LogDll.WriteErrorLog(" " + ex.Message + " in FUM.onItemPickerButtonPressed4 - SubDir");
										if (ConstantsDll.ContinueOnError == 1)
										{
											break;
										}
										ConstantsDll.countdisplay++;
										InvokeOnMainThread(() => textFieldProcessCount.StringValue = ConstantsDll.countdisplay.ToString());
										LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
										InvokeOnMainThread(() => btnImportExportViewController.Title = "Migrate");
									}
									// This break runs after both success and failure, so subfolder
									// handling is tried once per leaf.
									break;
								}
							}
						}
						catch (Exception ex2)
						{
							LogDll.WriteErrorLog(" " + ex2.Message + " in FUM.onItemPickerButtonPressed3");
							// A leaf-level failure shows the count plus 10 and then adds 2. For
							// example, countdisplay 5 displays 15 and becomes 7.
							InvokeOnMainThread(() => textFieldProcessCount.StringValue = (10 + ConstantsDll.countdisplay).ToString());
							ConstantsDll.countdisplay += 2;
							LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
						}
					}
					try
					{
                       
						// After every leaf has been handled, the table is reloaded and
						// flag_all_is_done is set. The UI changes are posted to the main thread
						// because this code runs on a pool thread.
						InvokeOnMainThread(() => Tab4Table.ReloadData());
                        ConstantsDll.flag_all_is_done = true;
						InvokeOnMainThread(() =>
						{
							if (radioFolderMigration.State == NSCellStateValue.On)
							{
								OutlineViewTab2.SetNeedsDisplay();
							}
							btnBrowse.Enabled = true;
							btnImportExportViewController.Title = "Migrate";
						});
					}
					catch (Exception ex3)
					{
						LogDll.WriteErrorLog(" " + ex3.Message + " in FUM.onItemPickerButtonPressed5 - Complete");
						InvokeOnMainThread(() => textFieldProcessCount.StringValue = (10 + ConstantsDll.countdisplay).ToString());
						ConstantsDll.countdisplay += 2;
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
					}
				}
				catch (Exception ex4)
				{
					// A failure outside the per-leaf handlers adds an Export Failed entry for the
					// source to info file 2.
					LogDll.WriteErrorLog(" " + ex4.Message + " in FUM.onItemPickerButtonPressed outer");
					ConstantsDll.countdisplay++;
					InvokeOnMainThread(() => textFieldProcessCount.StringValue = ConstantsDll.countdisplay.ToString());
					LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
					LogDll.AddEntryToInfoFile(ConstantsDll.source + "| Export Failed", 2);
				}
			});
		}
		/// <summary>
		/// Downloads one mailbox folder through MailBeeApi into a local tree rooted at
		/// path/dir/&lt;cleaned email and user&gt;/Mailbox. It then moves every downloaded folder's
		/// Mail directory into a lower-case folder under that root and deletes the downloaded copy.
		/// Last, it writes a Settings/Mailbox.txt file built from a template. Only leaf[0] is read,
		/// so any further nodes in the list are ignored.
		/// </summary>
		private async Task movedropMailsMailBee(List<Node> leaf, string path, string dir, string user, string sScanInfoStr, System.Net.NetworkCredential enteredNC, Deployment deployment)
		{
			await Task.Run(async () =>
			{
				ConfigClass ConfigClass1 = new ConfigClass();
				foldernm = deployment.strAzureEmail;
				string HorDbnm = dir;
				parentFol = path.Replace("\\", "/");
				parentFol = parentFol + "/" + dir;
				// Email and user are lower-cased and joined with a slash before cleaning. Any
				// backslash left in that text is turned into a forward slash first.
				parentFol = parentFol + "/" + MigratorObj.ConvertToLegalFileName((deployment.strAzureEmail.ToLower() + "/" + user.ToLower()).Replace(@"\", "/"));
				parentFol = parentFol + "/Mailbox";
				Console.WriteLine(dir);
				Console.WriteLine(user);
				try
				{
					foldernm = deployment.strAzureEmail;
					user = user.Replace("/", "\\");
					// The user name is normalised to lower case with no leading backslashes. For
					// example, "/Bob" becomes "\Bob" and then "bob".
					user = user.ToLower().TrimStart(new char[] { '\\' });
					string sourceFolderName;
					Console.WriteLine(parentFol);
					// Contains is case-sensitive here. Only a node name holding lower-case "inbox"
					// maps to the bare user folder; a name like "Inbox\Work" goes to the branches
					// below.
					if (leaf[0].Name.Contains("inbox"))
					{
						sourceFolderName = user;
					}
					else
					{
						if (deployment.iDestType == 1)
						{
							sourceFolderName = user + @"\" + leaf[0].Name;
						}
						else
						{
							//for cloud to local consider Onepath folder path
							sourceFolderName = user + @"\" + leaf[0].Name.Replace("Inbox\\", "");
						}
					}
					Console.WriteLine("X0");
					await MailBeeApi.DownloadEmailsAsync(enteredNC, parentFol, sourceFolderName, leaf[0].MailFolder.TotalItemCount, leaf[0].MailFolder.UnreadItemCount, true);
					Console.WriteLine("X1");
					List<Node> nodelist2 = MailBeeApi.Getallfoldersofuserpath(enteredNC, parentFol, sourceFolderName);
					int k = 0;
					Match match;
					string lowerInvariant;
					try
					{
						while (k < nodelist2.Count)
						{
							Console.WriteLine(k);
							string DestDirectory = parentFol + "/Mailbox";
							// The regex matches any character outside letters, digits, underscore,
							// tilde and hyphen. A name with such a character, like "Sent Items",
							// keeps DestDirectory at parentFol/Mailbox. A plain name, like
							// "Drafts", gets its own lower-case folder "drafts", and "Inbox"
							// becomes "inbox".
							match = new Regex("[^a-zA-Z0-9_~-]+").Match(nodelist2[k].Name);
							if (!match.Success)
							{
								if (nodelist2[k].Name.Equals("Inbox"))
								{
									lowerInvariant = "inbox";
								}
								else
								{
									lowerInvariant = nodelist2[k].Name.ToLowerInvariant();
								}
								DestDirectory = parentFol + "/Mailbox/" + lowerInvariant;
							}
							try
							{
								Directory.CreateDirectory(DestDirectory + "/Mail");
								Console.WriteLine(Directory.Exists(DestDirectory + "/Mail"));
							}
							catch (Exception ex)
							{
								GenericHelpers.LogMessage("Exception Files" + ex.Message, "DEBUG");
							}
							try
							{
								// The source folder is deleted only when the copy did not throw.
								// If the copy fails, the downloaded folder stays where it was.
								MigratorObj.CopyFilesRecursively(new DirectoryInfo(nodelist2[k].Fullname + "\\Mail"), new DirectoryInfo(DestDirectory + "/Mail"));
								Directory.Delete(nodelist2[k].Fullname, recursive: true);
							}
							catch (Exception ex)
							{
								GenericHelpers.LogMessage("Exception Files" + ex.Message, "DEBUG");
							}
							k++;
						}
						Console.WriteLine("While loop X2");
						Console.WriteLine("Last X2");
						Directory.CreateDirectory(parentFol + "/Settings");
						// The last four characters of the user name decide the delimiter below.
						// For example, "gmail.com" gives ".com". A name shorter than four
						// characters throws, and the outer catch then records the export as
						// failed.
						string Delimiter = enteredNC.UserName.Substring(enteredNC.UserName.Length - 4);
						string sourceFilePath = ConfigClass1.AppPath + "/Mail_Data/fix.txt";
						string destinationFilePath = parentFol + "/Settings/Mailbox.txt";
						try
						{
							System.IO.File.Copy(sourceFilePath, destinationFilePath, overwrite: true);
						}
						catch (Exception e)
						{
							LogDll.WriteErrorLog("COPY ERROR: " + e.Message);
							Console.WriteLine(e.Message);
						}
						// The template is read back from the copied file. If the copy failed, this
						// read can throw, and so can the fixed indexes 7, 15, 23 and 83 when the
						// template has fewer than 84 lines; both cases end in the catch below.
						string[] lines = System.IO.File.ReadAllLines(destinationFilePath);
						lines[7] = "Filename=" + deployment.strAzureEmail + "@" + enteredNC.UserName + "/";
						if (Delimiter == ".com")
						{
							lines[23] = "Delimiter='.'";
						}
						else
						{
							lines[23] = "Delimiter='/'";
						}
						// A line that is exactly nine characters long gets the dir value appended
						// to it. A line of any other length is left as it is.
						if (lines[15].Length == 9)
						{
							lines[15] += HorDbnm;
						}
						// Four listed domains get "imap." plus the domain as host. For any other
						// name, a non-empty Domain is used directly; failing that, "imap." is put
						// in front of the user name.
						switch (enteredNC.UserName)
						{
						case "outlook.com":
						case "gmail.com":
						case "comcast.net":
						case "zoho.com":
							lines[83] = "Host=imap." + enteredNC.UserName;
							break;
						default:
							if (enteredNC.Domain.ToString().Length > 0)
							{
								lines[83] = "Host=" + enteredNC.Domain;
							}
							else if (enteredNC.UserName.ToString().Length > 0)
							{
								lines[83] = "Host=imap." + enteredNC.UserName.ToString();
							}
							break;
						}
						File.WriteAllLines(destinationFilePath, lines);
						ConstantsDll.countdisplay++;
						textFieldProcessCount.StringValue = Convert.ToString(ConstantsDll.countdisplay);
						// The status text removes the Office356Drive_.onedrive_root\ marker from
						// the node name before adding "-- Export Completed".
						ConstantsDll.operation1 = deployment.strAzureEmail + "/" + user + "/" + leaf[0].Name.Replace("Office356Drive_.onedrive_root\\", "") + " -- Export Completed";
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
						btnImportExportViewController.Title = "Migrate";
					}
					catch (Exception ex)
					{
						ConstantsDll.countdisplay++;
						textFieldProcessCount.StringValue = ConstantsDll.countdisplay.ToString();
						LogDll.WriteErrorLog(ex.Message + "----trace----" + ex.StackTrace);
						LogDll.AddEntryToInfoFile(sScanInfoStr, 1);
						LogDll.AddEntryToInfoFile(ConstantsDll.source + "| Export Failed", 2);
						btnImportExportViewController.Title = "Migrate";
					}
				}
				catch (Exception e3)
				{
					LogDll.WriteErrorLog("Exception: " + e3.Message);
					Console.WriteLine(e3.Message);
				}
			});
		}
		/// <summary>
		/// Drains the mail enumerator and saves each item as an EML file under parentFol. For each
		/// item it reads the read flag and rewinds the stream, skips folders excluded by
		/// configuration, and updates the shared counters. It also disposes the item's task. The
		/// foldernm field chosen by the caller decides both the exclusion check and the calendar
		/// renaming.
		/// </summary>
		void ProcessMailItems(Constants.MailEnumerator enumerator, string folderid1, int total, string parentFol)
		{
			while (enumerator.MoveNext() == true)
			{
				runLoop = true;
				GenericHelpers.LogMessage("Starting Iteration For " + enumerator.currentIndex, "DEBUG");
				bool blMailRead = false;
				try
				{
					if (enumerator.Current != null)
					{
						blMailRead = enumerator.Current.isRead;
					}
				}
				catch (Exception e001)
				{
					Console.WriteLine(e001.Message);
				}
				GenericHelpers.LogMessage("File BulkImport Reading Starts", "DEBUG");
				try
				{
					if (enumerator.Current != null)
					{
					// The stream is moved back to the start, so the save below reads the whole
					// message and not whatever remains after an earlier read.
					enumerator.Current.fileEntity.Position = 0;
					}
				}
				catch (Exception e01)
				{
					Console.WriteLine(e01.Message);
				}
				GenericHelpers.LogMessage("Completed File BulkImport Reading", "DEBUG");
				// A folder is skipped when its name appears in the comma list, or when the list
				// contains "*" anywhere. A skipped item still increments countdisplay.
				if (ConstantsDll.imapNoMigrateFolders.Split(',').Contains<string>(foldernm) || ConstantsDll.imapNoMigrateFolders.Contains("*"))
				{
					ConstantsDll.countdisplay += 1L;
				}
				else
				{
					// The name Calendar is changed to _calendar. The changed value stays in the
					// shared foldernm field for the items that follow.
					foldernm = ((!(foldernm == "Calendar")) ? foldernm : "_calendar");
					tosee = false;
					string destinationFolderNew = "";
					// With toMigrateDeletedItems set to 0, the deleteditems folder is given an
					// empty destination path. The check ignores case, so "DeletedItems" matches
					// too.
					if (ConstantsDll.toMigrateDeletedItems == 0 && folderid1.ToLower() == "deleteditems")
					{
						destinationFolderNew = "";
					}
					else
					{
						destinationFolderNew = parentFol;
					}

					try
					{
						GenericHelpers.LogMessage("Before Movedroppy MessageBee.Mime " + destinationFolderNew, "DEBUG");
						Constants.class1Obj.SaveMigratedMessageAsEml(enumerator.Current.fileEntity, blMailRead, destinationFolderNew);
					}
					catch (Exception ex)
					{
						
						LogDll.WriteErrorLog(" " + ex.Message + " in Movedroppy MessageBee.Mime " + destinationFolderNew);
						result = false;
					}
					GenericHelpers.LogMessage("After Movedroppy File Import", "DEBUG");
					// The errorsFound field is set by the save call. Each branch counts the item,
					// and the two error branches clear the field so that the next item starts
					// empty. Only errors other than "calendar write failed" are written to info
					// file 2, next to the source email.
					if (ConstantsDll.errorsFound.ToLower() == "calendar write failed")
					{
						GenericHelpers.LogMessage("Calendar Error", "DEBUG");
						ConstantsDll.countdisplay += 1L;
						ConstantsDll.errorsFound = "";
					}
					else if (ConstantsDll.errorsFound.ToLower() != "" && ConstantsDll.errorsFound.ToLower() != "calendar write failed")
					{
						GenericHelpers.LogMessage("Other Errors", "DEBUG");
						ConstantsDll.countdisplay += 1L;
						LogDll.AddEntryToInfoFile(ConstantsDll.srcEmail + "   " + ConstantsDll.errorsFound, 2);
						ConstantsDll.errorsFound = "";
					}
					else
					{
						ConstantsDll.countdisplay += 1L;
						
					}
					qSign = false;
				}
				try
				{
					// Disposing the item's task is wrapped in a try, so an error here is printed
					// and the loop goes on to the next item.
					if (enumerator.Current.task != null)
					{
						GenericHelpers.LogMessage("Before dispose File BulkMesg", "DEBUG");
						enumerator.Current.task.Dispose();
					}
				}
				catch (Exception e3)
				{
					Console.WriteLine(e3.Message);
				}
				total--;
				// The iRecordsRemaining counter is shared and goes down once per item. While it is
				// above zero, a new argument object is built from the first user's access token
				// and the shared client.
				Constants.iRecordsRemaining--;
				if (runLoop)
				{
					if (Constants.iRecordsRemaining > 0)
					{
					GenericHelpers.DemoArgs demoArgs = new GenericHelpers.DemoArgs
					{
						aAccessToken = Constants.inputListuser[0].AccessToken,
						aClient = Constants.client
					};
						GenericHelpers.LogMessage("BatchRecordsNextPageAccessToken", "DEBUG");
					}
				}
				GenericHelpers.LogMessage("Completed Iteration", "DEBUG");
			}
			GenericHelpers.LogMessage("Exited Main While Loop 2", "DEBUG");
		}
	}
}

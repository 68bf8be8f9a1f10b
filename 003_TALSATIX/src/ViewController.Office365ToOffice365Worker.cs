/*
 * Runs the background copy of mailbox folders from one Microsoft Graph account into another. It
 * goes through the selected source folders in order. Contact folders and calendar folders are
 * copied item by item as Graph objects. Mail is downloaded as raw content, parsed with
 * Aspose.Email, optionally filtered or stripped, and then recreated in the target folder; mail
 * that cannot be created is saved as EML files under the Desktop. Per-folder counters and statuses
 * live in parallel lists on Constants.class1Obj, indexed by iForIndex, which must stay aligned
 * with inputListFin and Constants.inputListFinFID. UI updates are posted to the main thread, and
 * StopFlag or the per-product limits end the loops early.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NReco.Csv;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// DoWork handler of a BackgroundWorker, so it runs off the main thread. Every AppKit call
		/// is therefore wrapped in BeginInvokeOnMainThread. Async Graph helpers are awaited
		/// synchronously with Task.Run(...).GetAwaiter().GetResult(), which blocks this worker
		/// until each call finishes and rethrows the call's own exception rather than an
		/// AggregateException.
		/// </summary>
		private void bkThreadTab4Next_DoWorkSOTO(object sender, DoWorkEventArgs eArgs)
		{
			string strUniqueActID = ConstantsDll.TEN;

			string tempFol = Path.GetTempPath();

			string sProcessorID = string.Empty;
			string sPhysicalMediaSu = string.Empty;
			string sCPUNameS = string.Empty;
			string sDisplayDevS = string.Empty;
			bool flagAMCheck = false;

			// The hardware probe is best effort. On any exception the empty catch leaves
			// sProcessorID and the other strings empty and flagAMCheck false, and those defaults
			// are what BeginSavingLogReport receives.
			try
			{
				flagAMCheck = Constants.class1Obj.IsAppleSiliconHardware();
				Constants.class1Obj.GetMcInfoSw(ref sProcessorID, ref sPhysicalMediaSu, ref sCPUNameS, ref sDisplayDevS);
			}
			catch
			{
			}

			// A failure to start the log report is only written to the error log; the export still
			// goes ahead.
			try {
				this.BeginSavingLogReport (sProcessorID, flagAMCheck);
			} catch (Exception logEx) {
				string strErr = String.Format (ConstantsDll.TWELVE, logEx);
				LogDll.WriteErrorLog (" " + strErr + " in VC.1.001");
			}

			try
			{
				// The export type is written to the log before any state is reset, so the log
				// names the type even if the reset below throws into the outer catch.
				string exportTypeString = Constants.class1Obj.GetExportTypeString (iExportType);
				LogDll.WriteLog (ConstantsDll.THREE + exportTypeString);
				LogDll.WriteLog (ConstantsDll.FOUR);
				// Resets the shared progress and upload state left by an earlier run. The upload
				// counters in ConstantsDll are static, so without this reset they would carry over
				// between runs.
				ThreadInitializaion ();
				ConstantsDll.iFileIndexForProgress = 0;
				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear ();
				iUploadCount = 0;
				bIsThreadRunning = false;

				// The timestamp has no characters that would split a folder name, so it can be
				// used directly as one path segment of DFP. It is taken once, so every folder in
				// this run shares the same root.
				var dtToday = System.DateTime.Now;
				string todaysDate = dtToday.ToString ("dd-MMM-yyyy_HH-mm-ss");
				folderInfo_Write = null;
				FolderInfo folder2=null;

				ConstantsDll.strDestRoot = strDestFilePathTab3;

				string parentFol = string.Empty;

				// When bDF is false, a fresh dated root folder is created for export types 16, 17
				// and 23. Each folder is later created beneath it as DFP + "/" + folder path. When
				// bDF is true, DFP keeps its current value and folders are resolved by their own
				// paths instead.
				if (!bDF) {
					if(iExportType == 17 || iExportType == 23)
					{
					string strTodaysDirPath = todaysDate;
					DFP = ConstantsDll.PRODUCTROOTDIR+ConstantsDll.NINE+strTodaysDirPath;
					parentFol = Constants.class1Obj.CreateFolderOut(DFP);
					}

					if(iExportType == 16)
					{
						string strTodaysDirPathOL = todaysDate;
						DFP = ConstantsDll.PRODUCTROOTDIR+ConstantsDll.NINE+strTodaysDirPathOL;
						parentFol = Constants.class1Obj.CreateFolderOut(DFP);
					}
				}

				iForIndex = 0;

				IntermediateProgress = 0;
				iCurMsgFilesCount = 0;

				iFileCountForDispaly = 0;
				iCurThreadCount = 0;

				// The start button is disabled for the whole run and is re-enabled only at the end
				// or in the outer catch.
				this.BeginInvokeOnMainThread (delegate {
					DisableStartBackupButton();
				});


				string sMsgSrcPath = DFP;
				// PathForDropBox is the directory that the export type 20 and 21 steps later scan
				// and may delete, so it must point at this run's DFP.
				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = todaysDate;

				// The address and body lists are cleared once before the loop. When iSingleCsv is
				// 1 they are not cleared again per folder, so they build up across all folders.
				Constants.class1Obj.FromListF.Clear ();
				Constants.class1Obj.ToListF.Clear ();
				Constants.class1Obj.CcListF.Clear ();
				Constants.class1Obj.BccListF.Clear ();
				Constants.class1Obj.BodyList.Clear ();
				Constants.class1Obj.BodyListF.Clear ();

				// The PDF converter is created once up front, and only for export type 12.
				if (iExportType == 12) {
					Constants.class1Obj.CreatePdfConverter ();
				}

				// Each entry of inputListFin is a source folder path. Constants.inputListFinFID
				// holds the matching folder ID at the same index, which is why iForIndex has to
				// advance on every path out of an iteration, including the skip path.
				foreach (string f2 in Constants.class1Obj.inputListFin)
				{
					Microsoft.Graph.Models.MessageCollectionResponse messages = null;

					// bIsDF is set when the lower-cased last five characters equal
					// ConstantsDll.DF, or the last six equal ConstantsDll.DFS. Paths shorter than
					// five characters never match. When set, mail is created through
					// CreateMessageMSGraphInDraft instead of CreateMessageMSGraph.
					bool bIsDF = false;
					if (f2.Length >= 5) {
						if (f2.Substring (f2.Length - 5).ToLower ().ToString () == ConstantsDll.DF) {
							bIsDF = true;
						}
						else if (f2.Length >= 6 && (f2.Substring (f2.Length - 6).ToLower ().ToString () == ConstantsDll.DFS)) {
							bIsDF = true;
						}
					}

					// Per-folder reset of the address and body lists, skipped when iSingleCsv is 1
					// so that one combined set spans all folders. BodyList and BodyListSource are
					// cleared for every folder regardless.
					if (iSingleCsv != 1) {
						Constants.class1Obj.FromListF.Clear ();
						Constants.class1Obj.ToListF.Clear ();
						Constants.class1Obj.CcListF.Clear ();
						Constants.class1Obj.BccListF.Clear ();
						Constants.class1Obj.BodyListF.Clear ();
					}
					Constants.class1Obj.BodyList.Clear ();
					Constants.class1Obj.BodyListSource.Clear ();

					// Called with the current index before any skip or stop test, so it runs even
					// for a folder that is then skipped as empty.
					AdminSingleCsvBeginFolder (iForIndex);

					string tempPath = f2;

					int iMsgCountInFolder=0;


					string hdrFromSeparated = string.Empty;
					string hdrToSeparated = string.Empty;
					ConstantsDll.iFileIndexForProgress = 0;

					// FailedList holds the page positions of messages that failed in this folder.
					// It is cleared here so that the end-of-folder log covers only this folder.
					FailedList.Clear ();

					string sCheckID=selectedSource + ConstantsDll.TWOFOUR + Tab1SourceEmail + ConstantsDll.TWOFOUR + tempPath;

					int iFFlag = 1;
					// The first three characters of the folder ID pick the branch: "Con" for
					// contacts, "Cal" for calendars, anything else for mail. The prefix is
					// stripped from the stored ID further below, before the ID is sent to Graph.
					string strFldId = Constants.inputListFinFID [iForIndex].Substring (0, 3);
					// A stop request is honoured before this folder gets any per-folder slot, so
					// its counters and status are never created.
					if (StopFlag) {
						break;
					}

					// Limit test used at folder, page and item level. When
					// ConstantsDll.strProdTypeG equals ConstantsDll.TWOFIVE, export types 24 and
					// 25 stop once iTotAttDeletedCount reaches 20, and all other types stop once
					// this folder's converted count reaches 25. The empty catch absorbs a missing
					// index, which can happen here because this folder's count slot is only
					// inserted later.
					if (iExportType == 24 || iExportType == 25) {
						if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
							if (iTotAttDeletedCount >= 20) {
								break;
							}
						}
					} else {
						try {
							if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
								if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
									break;
								}
							}
						} catch {
						}
					}

					curFolder = tempPath;

					// curFolderList is filled by Insert at iForIndex, which keeps it in step with
					// the other per-folder lists.
					curFolderList.Insert (iForIndex, tempPath);

					// An empty source folder is skipped unless EmptyFolderFlag is set. It still
					// gets an export slot through InsertFolderExportSlot, and its skip is logged.
					// The index and display counters are advanced here because continue bypasses
					// the increments at the end of the loop.
					if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList [iForIndex] == 0) {
						Constants.class1Obj.InsertFolderExportSlot (iForIndex, iExportType);
						LogDll.WriteLog (ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin [iForIndex]);
						LogDll.WriteLog (ConstantsDll.FOURNINE);
						LogDll.WriteLog (ConstantsDll.FIFTY);
						LogDll.WriteLog (ConstantsDll.FIVEONE);
						LogDll.WriteLog (ConstantsDll.FOUR);
						iTotFoldersSkippedCount++;

						iFileCountForDispaly++;
						iForIndex++;

						continue;
					}

					// ChangeColumnName is posted to the main thread for each folder that is
					// exported; posting it from here would otherwise touch AppKit off the main
					// thread.
					this.BeginInvokeOnMainThread (delegate {
						ChangeColumnName (ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
					});

					// folder2 is never assigned in this method, so folderInfo_Write is null
					// whenever the export type 0 list insert below reads it.
					folderInfo_Write = folder2;

					// Resolves parentFol, the target folder ID, for export types 17 and 23. With
					// bDF set, the source path itself (optionally translated) names the target.
					// Otherwise the path is placed under this run's dated root DFP.
					if (iExportType == 17 || iExportType == 23) {
						string strTodaysDirPath = tempPath;

						if (bDF == true) {

							strTodaysDirPath = tempPath;
							// Translation runs only when ChangeLangFlag is set and selectedLang
							// differs from ConstantsDll.NINEONE. Otherwise the path is used
							// unchanged.
							if (ChangeLangFlag == true) {
								if (selectedLang != ConstantsDll.NINEONE) {
									string inputText = strTodaysDirPath;
									string outputText = string.Empty;
									int i = 1;
									// Splits the path on ConstantsDll.TEN, translates each
									// segment, and rejoins the segments with the same separator.
									// For input A + sep + B, the first pass finds the separator at
									// index 1, translates "A", and removes "A" together with the
									// one character after it, leaving "B". The next pass finds no
									// separator, so "B" is handled as the last segment and the
									// loop ends. A segment with no translation keeps its original
									// text.
									while (i != -1) {
										i = inputText.IndexOf (ConstantsDll.TEN);
										if (i != -1) {
											String hdrVal = inputText.Substring (0, i);
											String retText = string.Empty;
											retText = Constants.class1Obj.ReturnLanguageText (ref hdrVal, selectedLang);
											if (retText.Length > 0) {
												hdrVal = retText;
											}
											if (outputText.Length == 0) {
												outputText = outputText + hdrVal;
											} else {
												outputText = outputText + ConstantsDll.TEN + hdrVal;
											}

											inputText = inputText.Remove (0, i + 1);
										} else {
											String hdrVal = inputText;
											String retText = string.Empty;
											retText = Constants.class1Obj.ReturnLanguageText (ref hdrVal, selectedLang);
											if (retText.Length > 0) {
												hdrVal = retText;
											}
											if (outputText.Length == 0) {
												outputText = outputText + hdrVal;
											} else {
												outputText = outputText + ConstantsDll.TEN + hdrVal;
											}
										}
									}
									// If every segment came out empty, outputText is empty and the
									// untranslated path is kept.
									if(outputText.Length > 0)
									{
										strTodaysDirPath = outputText;
									}
								}
							}
						} else {
							// Without bDF, the folder path is nested under the dated root created
							// before the loop.
							strTodaysDirPath = DFP + "/" + tempPath;
						}

						// Contact and calendar folders need a Graph folder ID, not a folder
						// created through CreateFolderOut. parentFol is reset first so that a
						// failed lookup leaves it empty rather than holding the previous folder's
						// ID.
						if (strFldId == "Con" || strFldId == "Cal") {
							parentFol = "";

							if (strFldId == "Con") {
								// Look up the target contact folder by path. An empty result while
								// ConstantsDll.NetNotAvl is set waits in
								// RetryUntilNetworkRestoredAsync. If that returns true,
								// NetNotAvlRes 2 sets StopFlag, and any other value retries the
								// call once. The same wait-then-one-retry pattern wraps every
								// Graph call in this method.
								parentFol = Task.Run (() => Constants.class1Obj.GetContactFolderId (strTodaysDirPath)).GetAwaiter ().GetResult ();
								if (parentFol.Length <= 0) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												parentFol = Task.Run (() => Constants.class1Obj.GetContactFolderId (strTodaysDirPath)).GetAwaiter ().GetResult ();
											}
										}
									}
								}
								// If no contact folder was found, even after the retry, one is
								// created, with the same network-retry handling. If creation also
								// fails, parentFol stays empty and contacts are still sent to
								// CreateContactAsync with that empty ID.
								if (parentFol.Length <= 0) {
									parentFol = Task.Run (() => Constants.class1Obj.CreateContactFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
									if (parentFol.Length <= 0) {
										if (ConstantsDll.NetNotAvl) {
											if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												} else {
													parentFol = Task.Run (() => Constants.class1Obj.CreateContactFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
												}
											}
										}
									}
								}
							} else if (strFldId == "Cal") {
								// Calendars follow the same find-then-create sequence as contacts,
								// using FindCalendarFolderAspose and CreateCandendarFolder.
								parentFol = Task.Run (() => Constants.class1Obj.FindCalendarFolderAspose (strTodaysDirPath)).GetAwaiter ().GetResult ();
								if (parentFol.Length <= 0) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												parentFol = Task.Run (() => Constants.class1Obj.FindCalendarFolderAspose (strTodaysDirPath)).GetAwaiter ().GetResult ();
											}
										}
									}
								}
								if (parentFol.Length <= 0) {
									parentFol = Task.Run (() => Constants.class1Obj.CreateCandendarFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
									if (parentFol.Length <= 0) {
										if (ConstantsDll.NetNotAvl) {
											if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												} else {
													parentFol = Task.Run (() => Constants.class1Obj.CreateCandendarFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
												}
											}
										}
									}
								}
							}
						} else {
							// Mail folders are created through CreateDefaultFolderOut when bDF is
							// set and through CreateFolderOut otherwise. A failure is logged and
							// parentFol keeps its earlier value, which may be the dated root or
							// the previous folder's ID.
							try {
								if (bDF == true) {
									parentFol = Constants.class1Obj.CreateDefaultFolderOut (strTodaysDirPath);
								} else {
									parentFol = Constants.class1Obj.CreateFolderOut (strTodaysDirPath);
								}

								// IMAPDestPath is set only after the folder call returns, and only
								// on this mail branch. It names the Desktop subfolder that
								// receives messages which could not be uploaded.
								IMAPDestPath = strTodaysDirPath;
							} catch (Exception EE) {
								string strErr = String.Format (ConstantsDll.TWELVE, EE);
								LogDll.WriteErrorLog (" " + strErr + " in VC.1.026");
							}
						}
					}

					// Export type 16 repeats the folder resolution of types 17 and 23 step for
					// step, so a change to either block has to be made in both.
					if (iExportType == 16) {
						string strTodaysDirPath = tempPath;
						if (bDF == true) {

							strTodaysDirPath = tempPath;

							if (ChangeLangFlag == true) {
								if (selectedLang != ConstantsDll.NINEONE) {
									string inputText = strTodaysDirPath;
									string outputText = string.Empty;
									int i = 1;
									while (i != -1) {
										i = inputText.IndexOf (ConstantsDll.TEN);
										if (i != -1) {
											String hdrVal = inputText.Substring (0, i);
											String retText = string.Empty;
											retText = Constants.class1Obj.ReturnLanguageText (ref hdrVal, selectedLang);
											if (retText.Length > 0) {
												hdrVal = retText;
											}
											if (outputText.Length == 0) {
												outputText = outputText + hdrVal;
											} else {
												outputText = outputText + ConstantsDll.TEN + hdrVal;
											}

											inputText = inputText.Remove (0, i + 1);
										} else {
											String hdrVal = inputText;
											String retText = string.Empty;
											retText = Constants.class1Obj.ReturnLanguageText (ref hdrVal, selectedLang);
											if (retText.Length > 0) {
												hdrVal = retText;
											}
											if (outputText.Length == 0) {
												outputText = outputText + hdrVal;
											} else {
												outputText = outputText + ConstantsDll.TEN + hdrVal;
											}
										}
									}
									if(outputText.Length > 0)
									{
										strTodaysDirPath = outputText;
									}
								}
							}
						} else {
							strTodaysDirPath = DFP + "/" + tempPath;
						}

						if (strFldId == "Con" || strFldId == "Cal") {
							parentFol = "";

							if (strFldId == "Con") {
								parentFol = Task.Run (() => Constants.class1Obj.GetContactFolderId (strTodaysDirPath)).GetAwaiter ().GetResult ();
								if (parentFol.Length <= 0) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												parentFol = Task.Run (() => Constants.class1Obj.GetContactFolderId (strTodaysDirPath)).GetAwaiter ().GetResult ();
											}
										}
									}
								}
								if (parentFol.Length <= 0) {
									parentFol = Task.Run (() => Constants.class1Obj.CreateContactFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
									if (parentFol.Length <= 0) {
										if (ConstantsDll.NetNotAvl) {
											if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												} else {
													parentFol = Task.Run (() => Constants.class1Obj.CreateContactFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
												}
											}
										}
									}
								}
							} else if (strFldId == "Cal") {
								parentFol = Task.Run (() => Constants.class1Obj.FindCalendarFolderAspose (strTodaysDirPath)).GetAwaiter ().GetResult ();
								if (parentFol.Length <= 0) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												parentFol = Task.Run (() => Constants.class1Obj.FindCalendarFolderAspose (strTodaysDirPath)).GetAwaiter ().GetResult ();
											}
										}
									}
								}
								if (parentFol.Length <= 0) {
									parentFol = Task.Run (() => Constants.class1Obj.CreateCandendarFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
									if (parentFol.Length <= 0) {
										if (ConstantsDll.NetNotAvl) {
											if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												} else {
													parentFol = Task.Run (() => Constants.class1Obj.CreateCandendarFolder (strTodaysDirPath)).GetAwaiter ().GetResult ();
												}
											}
										}
									}
								}
							}
						} else {
							try {
								if (bDF == true) {
									parentFol = Constants.class1Obj.CreateDefaultFolderOut (strTodaysDirPath);
								} else {
									parentFol = Constants.class1Obj.CreateFolderOut (strTodaysDirPath);
								}

								IMAPDestPath = strTodaysDirPath;
							} catch (Exception EE) {
								string strErr = String.Format (ConstantsDll.TWELVE, EE);
								LogDll.WriteErrorLog (" " + strErr + " in VC.1.026");
							}
						}
					}

					// iCurConvertedEMailsPerFolder is reset for each folder; iFileCountForDispaly
					// counts folders reached, including skipped ones.
					iFileCountForDispaly++;
					iCurConvertedEMailsPerFolder = 0;

					// Type-specific per-folder lists get the current writer or path at iForIndex,
					// so they stay index-aligned with the count lists.
					if (iExportType == 0) {
						Constants.class1Obj.inputListFinPSTFolderInfo.Insert (iForIndex, folderInfo_Write);
					}
					if (iExportType == 9) {
						Constants.class1Obj.inputListFinOLMFolderInfo.Insert (iForIndex, OLMDestPath);
					}
					if (iExportType == 4) {
						Constants.class1Obj.inputListFinMBOXFileInfo.Insert (iForIndex, mboxrdStorageWriter);
					}
					if (iExportType == 7) {
						Constants.class1Obj.inputListFinCSVFolderInfo.Insert (iForIndex, strCsvFileName);
						Constants.class1Obj.inputListFinCSVAttFolderInfo.Insert (iForIndex, strCsvAttDir);
					}
					if (iExportType == 8) {
						Constants.class1Obj.inputListFinTBFileInfo.Insert (iForIndex, mboxrdStorageWriterTB);
					}

					// Every per-folder slot is created with Insert at iForIndex, never Add. The
					// counters start at zero and the status starts at ConstantsDll.FOURTWO until
					// the folder finishes.
					Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert (iForIndex, 0);
					Constants.class1Obj.DeletedAttPerFolderCountList.Insert (iForIndex, 0);
					Constants.class1Obj.FailedEMailsPerFolderCountList.Insert (iForIndex, 0);
					Constants.class1Obj.ExportedStatusList.Insert (iForIndex, ConstantsDll.FOURTWO);
					Constants.class1Obj.FailedFilesNamesPerFolderList.Insert (iForIndex, "");

					try
					{
						// The status table is refreshed as soon as the new slot exists, so the
						// folder shows up before its first item is copied.
						this.BeginInvokeOnMainThread (delegate {
							UpdateExportStatus();
						});
					}
					catch(Exception Ex)
					{
						string strErr = String.Format (ConstantsDll.TWELVE, Ex);
						LogDll.WriteErrorLog (" " + strErr + " in VC.1.040");
					}

					// Paging state is reset per folder. iTV counts the items saved on the current
					// page, and iFlag1 is read when the folder's final status is chosen.
					messages = null;
					iTotalMessages = 0;
					num = 0;
					int iTV=0;
					iFlag1 = 0;

					if (strFldId == "Con" || strFldId == "Cal") {
						// The stored folder ID loses its three-character prefix here, so every
						// Graph call below uses the bare ID. Because the list entry itself is
						// overwritten, this step must run only once per folder.
						Constants.inputListFinFID [iForIndex] = Constants.inputListFinFID [iForIndex].Remove (0, 3);
						if (strFldId == "Con") {
							Microsoft.Graph.Models.ContactCollectionResponse messages1 = null;

							// A bare ID of "0" means the root contact list, which is read through
							// GetContactsFromRoot instead of by folder.
							if (Constants.inputListFinFID [iForIndex] == "0") {
								try {
									messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromRoot ()).GetAwaiter ().GetResult ();
								} catch (Exception Ex) {
									string strErr = String.Format (ConstantsDll.TWELVE, Ex);
									LogDll.WriteErrorLog (" " + strErr + " in VC.1.040090");
								}

								if (messages1 == null) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromRoot ()).GetAwaiter ().GetResult ();
											}
										}
									}
								}
							} else {
								try {
									messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
								} catch (Exception Ex) {
									string strErr = String.Format (ConstantsDll.TWELVE, Ex);
									LogDll.WriteErrorLog (" " + strErr + " in VC.1.040091");
								}

								if (messages1 == null) {
									if (ConstantsDll.NetNotAvl) {
										if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											} else {
												messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
											}
										}
									}
								}
							}

							// Page loop: each pass copies every contact on the current page, then
							// fetches the next page. It ends on a stop, a limit, a page with a
							// null Value, a missing OdataNextLink, a null next page, or an
							// exception.
							if (messages1 != null) {
								while (messages1.Value != null) {

									iTV = 0;
									if (StopFlag) {
										break;
									}

									if (iExportType == 24 || iExportType == 25) {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (iTotAttDeletedCount >= 20) {
												break;
											}
										}
									} else {
										try {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
													break;
												}
											}
										} catch {
										}
									}

									foreach (var message in messages1.Value) {

										if (StopFlag) {
											break;
										}

										if (iExportType == 24 || iExportType == 25) {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (iTotAttDeletedCount >= 20) {
													break;
												}
											}
										} else {
											try {
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
													if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
														break;
													}
												}
											} catch {
											}
										}

										// Each contact is created in parentFol with one network
										// retry. A contact that is still null afterwards is passed
										// over silently; it is counted as neither converted nor
										// failed.
										Microsoft.Graph.Models.Contact createdContact = Task.Run (() => Constants.class1Obj.CreateContactAsync (parentFol, message)).GetAwaiter ().GetResult ();
										if (createdContact == null) {
											if (ConstantsDll.NetNotAvl) {
												if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													} else {
														createdContact = Task.Run (() => Constants.class1Obj.CreateContactAsync (parentFol, message)).GetAwaiter ().GetResult ();
													}
												}
											}
										}
										// Converted counts go up only after Graph returns the
										// created contact, and the status table is refreshed for
										// each contact.
										if (createdContact != null) {
											try {
												Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex]++;
												iTotConvertedEmailsCount++;
												this.BeginInvokeOnMainThread (delegate {
													UpdateExportStatus ();
												});
											} catch (Exception Ex) {
												string strErr = String.Format (ConstantsDll.TWELVE, Ex);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.117");
											}
										}
									}

									if (StopFlag) {
										break;
									}

									if (iExportType == 24 || iExportType == 25) {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (iTotAttDeletedCount >= 20) {
												break;
											}
										}
									} else {
										try {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
													break;
												}
											}
										} catch {
										}
									}

									// An empty OdataNextLink marks the last page, so the loop
									// stops without another request.
									if (string.IsNullOrEmpty (messages1.OdataNextLink)) {
										break;
									}

									// The current page is kept in a local before it is replaced,
									// so the retry can ask again for the page after it. Without
									// the saved copy, the retry would receive the null result of
									// the failed call.
									try {
										if (Constants.inputListFinFID [iForIndex] == "0") {
											var prevContactsRoot = messages1;
											messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromRootNextPage (messages1)).GetAwaiter ().GetResult ();
											if (messages1 == null) {
												if (ConstantsDll.NetNotAvl) {
													if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
														if (NetNotAvlRes == 2)
														{
															StopFlag = true;
														} else {
															messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromRootNextPage (prevContactsRoot)).GetAwaiter ().GetResult ();
														}
													}
												}
											}
											if (messages1 == null) {
												break;
											}
										} else {
											var prevContactsFolder = messages1;
											messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromFoldersNextPage (messages1, Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
											if (messages1 == null) {
												if (ConstantsDll.NetNotAvl) {
													if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
														if (NetNotAvlRes == 2)
														{
															StopFlag = true;
														} else {
															messages1 = Task.Run (() => Constants.class1Obj.GetContactsFromFoldersNextPage (prevContactsFolder, Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
														}
													}
												}
											}
											if (messages1 == null) {
												break;
											}
										}
									} catch (Exception Ex) {
										string strErr = String.Format (ConstantsDll.TWELVE, Ex);
										LogDll.WriteErrorLog (" " + strErr + " in VC.2.010901");
										break;
									}
								}
							}
						} else if (strFldId == "Cal") {
							// Calendars are always read by folder ID, because there is no root
							// case for events, and are paged exactly like contacts.
							Microsoft.Graph.Models.EventCollectionResponse messages1 = null;

							try {
								messages1 = Task.Run (() => Constants.class1Obj.GetCalendarsFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
							} catch (Exception Ex) {
								string strErr = String.Format (ConstantsDll.TWELVE, Ex);
								LogDll.WriteErrorLog (" " + strErr + " in VC.1.040091098");
							}

							if (messages1 == null) {
								if (ConstantsDll.NetNotAvl) {
									if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
										if (NetNotAvlRes == 2)
										{
											StopFlag = true;
										} else {
											messages1 = Task.Run (() => Constants.class1Obj.GetCalendarsFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
										}
									}
								}
							}

							if (messages1 != null) {
								while (messages1.Value != null) {

									iTV = 0;

									if (StopFlag) {
										break;
									}

									if (iExportType == 24 || iExportType == 25) {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (iTotAttDeletedCount >= 20) {
												break;
											}
										}
									} else {
										try {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
													break;
												}
											}
										} catch {
										}
									}

									foreach (Microsoft.Graph.Models.Event message in messages1.Value) {
										
										if (StopFlag) {
											break;
										}

										if (iExportType == 24 || iExportType == 25) {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (iTotAttDeletedCount >= 20) {
													break;
												}
											}
										} else {
											try {
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
													if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
														break;
													}
												}
											} catch {
											}
										}

										try {
											// The attendee list is replaced with an empty one
											// before the event is created, so the copied event
											// carries no attendees. Failures here are ignored.
											message.Attendees = new List<Microsoft.Graph.Models.Attendee> ();
										} catch {
										}

										// Each event is recreated in the target calendar with one
										// network retry. Events that are still null are not
										// counted.
										Microsoft.Graph.Models.Event createdEvent = Task.Run (() => Constants.class1Obj.CreateEventInTarget (message, parentFol)).GetAwaiter ().GetResult ();
										if (createdEvent == null) {
											if (ConstantsDll.NetNotAvl) {
												if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													} else {
														createdEvent = Task.Run (() => Constants.class1Obj.CreateEventInTarget (message, parentFol)).GetAwaiter ().GetResult ();
													}
												}
											}
										}

										if (createdEvent != null) {
											try {
												Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex]++;
												iTotConvertedEmailsCount++;
												this.BeginInvokeOnMainThread (delegate {
													UpdateExportStatus ();
												});
											} catch (Exception Ex) {
												string strErr = String.Format (ConstantsDll.TWELVE, Ex);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.117");
											}
										}
									}

									if (StopFlag) {
										break;
									}

									if (iExportType == 24 || iExportType == 25) {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (iTotAttDeletedCount >= 20) {
												break;
											}
										}
									} else {
										try {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
													break;
												}
											}
										} catch {
										}
									}

									// Paging ends when Graph returns no OdataNextLink for the
									// event page.
									if (String.IsNullOrEmpty (messages1.OdataNextLink)) {
										break;
									}

									try {
										// prevEvents lets the retry request the same next page
										// that the failed call asked for.
										var prevEvents = messages1;
										messages1 = Task.Run (() => Constants.class1Obj.CalendarFoldersNextPageAsync (Constants.inputListFinFID [iForIndex], messages1)).GetAwaiter ().GetResult ();
										if (messages1 == null) {
											if (ConstantsDll.NetNotAvl) {
												if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													} else {
														messages1 = Task.Run (() => Constants.class1Obj.CalendarFoldersNextPageAsync (Constants.inputListFinFID [iForIndex], prevEvents)).GetAwaiter ().GetResult ();
													}
												}
											}
										}
										if (messages1 == null) {
											break;
										}
									} catch (Exception Ex) {
										string strErr = String.Format (ConstantsDll.TWELVE, Ex);
										LogDll.WriteErrorLog (" " + strErr + " in VC.2.010901");
										break;
									}
								}
							}
						}
					} else {
						// Mail branch. The first page is fetched by folder ID, and an exception is
						// logged and leaves messages null. If the network is down, the
						// wait-and-retry step then gets one more chance to fetch the page.
						try {
							messages = Task.Run (() => Constants.class1Obj.GetMailFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
						} catch (Exception Ex) {
							string strErr = String.Format (ConstantsDll.TWELVE, Ex);
							LogDll.WriteErrorLog (" " + strErr + " in VC.2.01090");
						}

						if (messages == null) {
							if (ConstantsDll.NetNotAvl) {
								if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
									if (NetNotAvlRes == 2)
									{
										StopFlag = true;
									} else {
										messages = Task.Run (() => Constants.class1Obj.GetMailFromFolders (Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
									}
								}
							}
						}

						if (messages != null) {
							// Mail page loop. Each message on the page is downloaded, parsed,
							// filtered and uploaded, and then the next page is requested through
							// OdataNextLink.
							while (messages.Value != null) {

								iTV = 0;

								if (StopFlag) {
									break;
								}

								if (iExportType == 24 || iExportType == 25) {
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
										if (iTotAttDeletedCount >= 20) {
											break;
										}
									}
								} else {
									try {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
												break;
											}
										}
									} catch {
									}
								}

								List<string> listMetadata = new List<string>();
								List<int> listAttStatus = new List<int>();

								// x is the message's position on the current page, not within the
								// folder. That position is what FailedList and the progress
								// calculation receive.
								for (int x=0;x<messages.Value.Count;x++) {

									if (StopFlag) {
										break;
									}

									if (iExportType == 24 || iExportType == 25) {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (iTotAttDeletedCount >= 20) {
												break;
											}
										}
									} else {
										try {
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
												if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
													break;
												}
											}
										} catch {
										}
									}

									var message = messages.Value [x];

									Stream streamContent = null;

									try
									{
										// Downloads the raw content of one message by its Graph
										// ID, with the usual network retry. The retry can leave
										// the stream null, and that case is handled as a failure
										// below.
										streamContent = Task.Run(() => Constants.class1Obj.GetMessageContent((string)message.Id)).GetAwaiter().GetResult();

										if (streamContent == null)
										{
											if (ConstantsDll.NetNotAvl)
											{
												if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
												{
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													}
													else
													{
														streamContent = Task.Run(() => Constants.class1Obj.GetMessageContent((string)message.Id)).GetAwaiter().GetResult();
													}
												}
											}
										}
									}
									catch (Exception Ex2)
									{
										string strErr2 = String.Format (ConstantsDll.TWELVE, Ex2);
										LogDll.WriteErrorLog (" " + strErr2 + " in VC.1.117098");
										// An exception while fetching content skips the message
										// without counting it as failed.
										continue;
									}

									Stream dataStream;
									Aspose.Email.MailMessage mailMessage;					
									Aspose.Email.Mapi.MapiMessage mapiMessage;
									// A null content stream counts as a failure. Subject and sent
									// date go to the error log and to FailedSub and FailedDate,
									// which are printed at the end of the folder; each is guarded,
									// so a missing field only drops that entry.
									if (streamContent == null) {
										try {
											LogDll.WriteErrorLog ("Mess.sub:" + message.Subject);
											FailedSub.Add (message.Subject);
										} catch {

										}
										try {
											LogDll.WriteErrorLog ("Mess.date:" + message.SentDateTime.ToString());
											FailedDate.Add (message.SentDateTime.ToString());
										} catch {

										}
										iTotFailedEmailsCount++;

										try {
											Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex]++;
											FailedList.Add(x);

											this.BeginInvokeOnMainThread (delegate {
												UpdateExportStatus ();
											});

										}
										catch(Exception Ex) {
											string strErr = String.Format (ConstantsDll.TWELVE, Ex);
											LogDll.WriteErrorLog (" " + strErr + " in VC.1.045");
										}
										continue;
									}

									// The network stream is copied into memory, and a fresh
									// MemoryStream over the bytes is used for parsing, which
									// starts reading from position zero.
									MemoryStream rawMsgStream = new MemoryStream();
									streamContent.CopyTo(rawMsgStream);

									if (rawMsgStream != null) {
										dataStream = new MemoryStream(rawMsgStream.ToArray());

										// A message that Aspose cannot parse is counted as failed
										// and skipped before any MAPI conversion is tried.
										mailMessage = new Aspose.Email.MailMessage ();
										try {
											mailMessage = Aspose.Email.MailMessage.Load (dataStream);
										} catch (Exception Ex) {
											string strErr = String.Format (ConstantsDll.TWELVE, Ex);
											LogDll.WriteErrorLog (" " + strErr + " in VC.1.045045098");
											iTotFailedEmailsCount++;

											try {
												Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex]++;
												FailedList.Add(x);

												this.BeginInvokeOnMainThread (delegate {
													UpdateExportStatus ();
												});
											}
											catch(Exception Ex2) {
												strErr = String.Format (ConstantsDll.TWELVE, Ex2);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.045098");
											}
											continue;
										}

										// If loading the same data as a MapiMessage fails, the
										// already parsed MailMessage is converted with default
										// MapiConversionOptions. Only when both fail is the
										// message counted as failed. The MAPI form supplies the
										// delivery and submit times that the filter uses.
										mapiMessage = new Aspose.Email.Mapi.MapiMessage ();
										try {
											mapiMessage = Aspose.Email.Mapi.MapiMessage.Load (dataStream);
										} catch (Exception Ex) {
											string strErr = String.Format (ConstantsDll.TWELVE, Ex);

											LogDll.WriteErrorLog (" " + strErr + " in VC.1.02909802098");

											try {

												Aspose.Email.Mapi.MapiConversionOptions options = new Aspose.Email.Mapi.MapiConversionOptions ();
												mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage (mailMessage, options);

											} catch (Exception Ex2) {
												strErr = String.Format (ConstantsDll.TWELVE, Ex2);

												LogDll.WriteErrorLog (" " + strErr + " in VC.1.02909803098");

												iTotFailedEmailsCount++;
												Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex]++;
												FailedList.Add(x);

												this.BeginInvokeOnMainThread (delegate {
													UpdateExportStatus ();
												});

												continue;
											}
										}

										string strRes = string.Empty;
										string strMetadata=string.Empty;
										try {

											// Stop and limit tests are repeated just before the
											// work for each message. break here leaves the for
											// loop over the page, and the page loop then checks
											// the same conditions.
											if (StopFlag) {
												break;
											}

											if (iExportType == 24 || iExportType == 25) {
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
													if (iTotAttDeletedCount >= 20) {
														break;
													}
												}
											} else {
												try {
													if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
														if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
															break;
														}
													}
												} catch {
												}
											}

											// Local copy of the folder index used for the counter
											// updates below.
											int iForIndex2 = iForIndex;

											bool blMailRead=false;
											// The source read state is passed to the
											// message-create calls, so the copy keeps its read or
											// unread flag.
											blMailRead = (bool)message.IsRead;

											try {
												if (mapiMessage == null) {
													iTotFailedEmailsCount++;

													try {
														Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex2]++;
														FailedList.Add(x);

														this.BeginInvokeOnMainThread (delegate {
															UpdateExportStatus ();
														});
													}
													catch(Exception Ex) {
														string strErr = String.Format (ConstantsDll.TWELVE, Ex);
														LogDll.WriteErrorLog (" " + strErr + " in VC.1.045");
													}
													continue;
												}
											} catch (Exception EE) {
												string strErr = String.Format (ConstantsDll.TWELVE, EE);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.047");
												LogDll.WriteErrorLog(ConstantsDll.FOURFIVE + x.ToString() + ConstantsDll.FOURSIX + f2);
												iTotFailedEmailsCount++;
												continue;
											}

											MemoryStream stream = new MemoryStream ();

											this.BeginInvokeOnMainThread (delegate {
												UpdateExportStatus ();
											});

											bool bSaveRes=false;

											#pragma warning disable
											// strMetadata and strRes are only used in the error
											// path below; a failure while building them is logged
											// and ignored.
											try {
												strMetadata = x.ToString();
												strRes = mailMessage.Subject + ConstantsDll.NINE + mailMessage.From + ConstantsDll.NINE + mailMessage.Date;
											} catch(Exception Exx) {
												string strErr = String.Format (ConstantsDll.TWELVE, Exx);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.051");
											}
											#pragma warning restore

											// Messages are kept by default. Only the T3C1 filter
											// can set bSaveRes to false, and a filtered-out
											// message is counted neither as converted nor as
											// failed.
											bSaveRes = true;

											if (T3C1) {
												try {
													DateTime dtDate = mapiMessage.DeliveryTime;
													// The filter date is DeliveryTime unless
													// ConstantsDll.iDateType is 2, in which case
													// ClientSubmitTime is used. An exception in the
													// filter leaves bSaveRes true, so the message is
													// kept.
													if (ConstantsDll.iDateType == 2) {
														dtDate = mapiMessage.ClientSubmitTime;
													}
													bSaveRes = Constants.class1Obj.CheckMessageSave (dtDate, mailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
												} catch (Exception EE) {
												}
											}

											if (bSaveRes == true) {

												try {
													#pragma warning disable
													try {
														// Sets the body encoding to UTF-8 before upload; a
														// failure is logged and the message continues.
														mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
													}
													catch(Exception e) {
														string strErr = String.Format (ConstantsDll.TWELVE, e);
														LogDll.WriteErrorLog (" " + strErr + " in VC.1.055");
													}
													#pragma warning restore
													// When both T3C2 and T3C22 are set, the body, HTML
													// body, attachments and linked resources are
													// removed, so only the headers of the message are
													// uploaded.
													if (T3C2 == true && T3C22 == true) {
														try {
															mailMessage.Body = "";
															mailMessage.HtmlBody = "";
														} catch (Exception e) {
															string strErr = String.Format (ConstantsDll.TWELVE, e);
															LogDll.WriteErrorLog (" " + strErr + " in VC.1.056");
														}

														try {
															if (mailMessage.Attachments != null) {
																if (mailMessage.Attachments.Count > 0) {
																	mailMessage.Attachments.Clear ();
																}
															}
														} catch (Exception e) {
															string strErr = String.Format (ConstantsDll.TWELVE, e);
															LogDll.WriteErrorLog (" " + strErr + " in VC.1.057");
														}

														try {
															if (mailMessage.LinkedResources != null) {
																if (mailMessage.LinkedResources.Count > 0) {
																	mailMessage.LinkedResources.Clear ();
																}
															}
														} catch (Exception e) {
															string strErr = String.Format (ConstantsDll.TWELVE, e);
															LogDll.WriteErrorLog (" " + strErr + " in VC.1.058");
														}
													}

													// Only these export types upload the message to
													// Graph here. For any other type the message is only
													// reflected in the progress update below.
													if (iExportType == 14 || iExportType == 15 || iExportType == 16 || iExportType == 17 || iExportType == 18 || iExportType == 19 || iExportType == 23) {
														try {
															try {
																bool bRetVal = false;
																try {
																	// Only a true result from IsMessageNearlyEmpty lets
																	// the message be uploaded. A false result counts a
																	// failure and passes the message to SaveMessage. If
																	// the call throws, bRetVal stays false, so the
																	// message is counted as failed and is not uploaded.
																	bRetVal = Constants.class1Obj.IsMessageNearlyEmpty (mailMessage);
																	if (!bRetVal) {
																		Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex2]++;
																		iTotFailedEmailsCount++;

																		this.BeginInvokeOnMainThread (delegate {
																			UpdateExportStatus ();
																		});

																		try {
																			SaveMessage(mailMessage);
																		} catch {
																		}
																	}
																} catch (Exception EE) {
																	string strErr = String.Format (ConstantsDll.TWELVE, EE);
																	LogDll.WriteErrorLog (" " + strErr + " in VC.1.113");
																	try {
																		Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex2]++;
																		iTotFailedEmailsCount++;
																		this.BeginInvokeOnMainThread (delegate {
																			UpdateExportStatus ();
																		});
																	}
																	catch(Exception ERR) {
																		strErr = String.Format (ConstantsDll.TWELVE, ERR);
																		LogDll.WriteErrorLog (" " + strErr + " in VC.1.114");
																	}
																}
																// Upload retry loop. iInnnerCount goes up at the top
																// of each pass, so there are at most three create
																// attempts. The second failure saves an EML copy and
																// drops the attachments before the third attempt. A
																// pass that starts with the count at 3 saves an EML
																// copy, counts a failure and leaves. When bRetVal is
																// false, the first pass breaks without any upload.
																int iSet = 0;
																int iInnnerCount = 0;

																while (true) {
																	try {
																		// Reached on the fourth pass, which only happens
																		// after three failed attempts whose last error
																		// matched the transient list. The message is written
																		// to the Desktop folder under IMAPDestPath and
																		// counted as failed.
																		if (iInnnerCount >= 3) {
																			string sFol = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
																			sFol = sFol + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
																			if (!Directory.Exists (sFol)) {
																				Directory.CreateDirectory (sFol);
																			}
																			// The file name is the cleaned subject plus
																			// ConstantsDll.FIVETHREE. If the name is taken,
																			// ConstantsDll.NINE and a counter are inserted
																			// before the suffix, and the counter goes 1, 2, and
																			// so on until a free name is found.
																			string sSubjectPart = ToFileNamePart (mailMessage.Subject);
																			string sFileName = sFol + ConstantsDll.TEN + sSubjectPart + ConstantsDll.FIVETHREE;
																			int ioo = 1;
																			while (File.Exists (sFileName)) {
																				sFileName = sFol + ConstantsDll.TEN + sSubjectPart + ConstantsDll.NINE + ioo.ToString () + ConstantsDll.FIVETHREE;
																				ioo++;
																			}

																			mailMessage.Save (sFileName, Aspose.Email.SaveOptions.DefaultEml);

																			try {
																				Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex2]++;
																				iTotFailedEmailsCount++;
																				this.BeginInvokeOnMainThread (delegate {
																					UpdateExportStatus ();
																				});
																			}
																			catch(Exception Ex2) {
																				string strErr = String.Format (ConstantsDll.TWELVE, Ex2);
																				LogDll.WriteErrorLog (" " + strErr + " in VC.1.115");
																			}
																			break;
																		}

																		iInnnerCount++;
																	}
																	catch(Exception Ex) {
																		string strErr = String.Format (ConstantsDll.TWELVE, Ex);
																		LogDll.WriteErrorLog (" " + strErr + " in VC.1.116");
																	}

																	try {
																		// SkipFile turns into StopFlag here. The current
																		// upload still runs, and the stop takes effect at
																		// the next StopFlag check.
																		if (SkipFile == true) {
																			StopFlag = true;
																		}

																		if (bRetVal) {
																			Microsoft.Graph.Models.Message createdMessage = null;
																			// Messages from folders whose path ends in DF or DFS
																			// are created through the draft call; all others go
																			// into parentFol as regular messages.
																			if (bIsDF) {
																				createdMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																			} else {
																				createdMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																			}

																			// A null result gets the usual network wait and one
																			// more create, using the same branch choice as the
																			// first call.
																			if (createdMessage == null) {
																				if (ConstantsDll.NetNotAvl) {
																					if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult()) {
																						if (NetNotAvlRes == 2)
																						{
																							StopFlag = true;
																						} else {
																							if (bIsDF) {
																								createdMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																							} else {
																								createdMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																							}
																						}
																					}
																				}
																			}
																			// Success adds one to this folder's converted count
																			// and to the run total. A null result after the
																			// retry counts as a failure. Both paths refresh the
																			// status table.
																			if (createdMessage != null) {
																				try {
																					Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex2]++;
																					iTotConvertedEmailsCount++;

																					this.BeginInvokeOnMainThread (delegate {
																						UpdateExportStatus ();
																					});
																				}
																				catch (Exception Ex) {
																					string strErr = String.Format (ConstantsDll.TWELVE, Ex);
																					LogDll.WriteErrorLog (" " + strErr + " in VC.1.117");
																				}
																			}
																			else{
																				Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex2]++;	
																				iTotFailedEmailsCount++;
																				this.BeginInvokeOnMainThread (delegate {
																					UpdateExportStatus ();
																				});
																			}
																		}

																		// Any pass that does not throw ends the retry loop,
																		// whether the create succeeded, returned null, or
																		// was skipped.
																		break;
																	} catch (Exception EE) {
																		string strErr = String.Format (ConstantsDll.TWELVE, EE);
																		LogDll.WriteErrorLog (" " + strErr + " in VC.1.118");
																		// After the second failed attempt, the message is
																		// saved to the Desktop folder under a name built
																		// from the sender and the subject, with the same
																		// counter suffix for clashes. The attachments are
																		// then removed and the loop continues, so the third
																		// attempt uploads the message without them. This EML
																		// copy does not count as a failure.
																		if (iInnnerCount == 2) {
																			string sFol = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
																			sFol = sFol + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
																			if (!Directory.Exists (sFol)) {
																				Directory.CreateDirectory (sFol);
																			}
																			string mailFrom = ToFileNamePart ("(" + mailMessage.From?.DisplayName + ") " + mailMessage.From?.Address);
																			string sSubject = mailMessage.Subject??string.Empty;
																			sSubject = sSubject.Replace (ConstantsDll.TEN, ConstantsDll.NINE);
																			sSubject = ToFileNamePart (sSubject);
																			string sFileName = sFol + ConstantsDll.TEN + mailFrom + ConstantsDll.NINE + sSubject + ConstantsDll.FIVETHREE;
																			int ioo = 1;
																			while (File.Exists (sFileName)) {
																				sFileName = sFol + ConstantsDll.TEN + mailFrom + ConstantsDll.NINE+ sSubject + ConstantsDll.NINE + ioo.ToString () + ConstantsDll.FIVETHREE;
																				ioo++;
																			}
																			mailMessage.Save (sFileName, Aspose.Email.SaveOptions.DefaultEml);
																			// Attachments are first copied into a separate list,
																			// because removing them while iterating
																			// mailMessage.Attachments would change the
																			// collection being enumerated.
																			List<Aspose.Email.Attachment> listAtt = new List<Aspose.Email.Attachment>();
																			foreach (Aspose.Email.Attachment att in mailMessage.Attachments)
																			{
																				listAtt.Add(att);
																			}
																			foreach (Aspose.Email.Attachment att in listAtt)
																			{
																				mailMessage.Attachments.Remove(att);;
																			}
																			continue;
																		}
																		string sError = EE.ToString();
																		// An error whose text contains any of the listed
																		// markers or ConnectionDroppedText retries right
																		// away. Any other error increments iSet and ends the
																		// loop only once iInnnerCount has passed 2, which
																		// means after the third attempt.
																		if (sError.IndexOf (ConstantsDll.FIVEFOUR) != -1 || sError.IndexOf (ConstantsDll.FIVEFIVE) != -1 || sError.IndexOf (ConstantsDll.FIVESIX) != -1 || sError.IndexOf (ConstantsDll.FIVESEVEN) != -1 || sError.IndexOf (ConnectionDroppedText) != -1 || sError.IndexOf (ConstantsDll.FIVEEIGHT) != -1) {
																			continue;
																		} else {
																			iSet++;
																			if (iInnnerCount > 2) {
																				break;
																			}
																		}
																	}
																}
															} catch (Exception EE) {
																string strErr = String.Format (ConstantsDll.TWELVE, EE);
																LogDll.WriteErrorLog (" " + strErr + " in VC.1.119");
															}
														} catch (Exception e) {
															string strErr = String.Format (ConstantsDll.TWELVE, e);
															LogDll.WriteErrorLog (" " + strErr + " in VC.1.120");
														}
													}

													try {

														if (iExportType != 20 && iExportType != 21) {
															// Progress within the folder is computed from the
															// folder index and the page position x. Export types
															// 20 and 21 skip it.
															IntermediateProgress = ComputeIntermediateProgress (iForIndex2, x);

															this.BeginInvokeOnMainThread (delegate {
																UpdateIntermediateProgressBar ();
															});
														}

													} catch (Exception e) {
														string strErr = String.Format (ConstantsDll.TWELVE, e);
														LogDll.WriteErrorLog (" " + strErr + " in VC.1.169");
													}

													// Leaves the page loop after the current message has
													// been finished and its progress has been posted.
													if(StopFlag)
													{
														break;
													}
												} catch (Exception e) {
													string strErr = String.Format (ConstantsDll.TWELVE, e);
													LogDll.WriteErrorLog (" " + strErr + " in VC.1.170");
												}
												// iTV counts the messages on this page that passed
												// the filter, whether or not their upload succeeded.
												iTV++;
											}
										} catch (Exception e) {
											// Any other exception for this message is only logged.
											// The message is counted as neither converted nor
											// failed.
											string strErr = String.Format (ConstantsDll.TWELVE, e);
											LogDll.WriteErrorLog (" " + strErr + " in VC.1.171");
											try {
												string show1 = ConstantsDll.SEVENTHREE + iTotalMessages.ToString();
												if (strRes.Length > 0) {
													string show2 = ConstantsDll.SEVENFOUR + x.ToString () + "("+ strRes + ConstantsDll.TENTWOEIGHT;
												}
											} catch(Exception Ex) {
												strErr = String.Format (ConstantsDll.TWELVE, Ex);
												LogDll.WriteErrorLog (" " + strErr + " in VC.1.172");
											}
										}

										// Progress is posted once more after each message, so
										// skipped and failed messages also move the bar.
										try {

											if (iExportType != 20 && iExportType != 21) {
												IntermediateProgress = ComputeIntermediateProgress (iForIndex, x);

												this.BeginInvokeOnMainThread (delegate {
													UpdateIntermediateProgressBar ();
												});
											}

										} catch (Exception e) {
											string strErr = String.Format (ConstantsDll.TWELVE, e);
											LogDll.WriteErrorLog (" " + strErr + " in VC.1.173");
										}
									}
								}

								if (StopFlag) {
									break;
								}

								if (iExportType == 24 || iExportType == 25) {
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
										if (iTotAttDeletedCount >= 20) {
											break;
										}
									}
								} else {
									try {
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE) {
											if (Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex] >= 25) {
												break;
											}
										}
									} catch {
									}
								}

								// As with contacts and events, an empty OdataNextLink ends the
								// mail pages for this folder.
								if (string.IsNullOrEmpty (messages.OdataNextLink)) {
									break;
								}

								try {
									// prevMessages keeps the current page so that a retry after a
									// network wait asks for the same next page.
									var prevMessages = messages;
									messages = Task.Run (() => Constants.class1Obj.GetMailFromFoldersNextPage (messages, Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
									if (messages == null) {
										if (ConstantsDll.NetNotAvl) {
											if (RetryUntilNetworkRestoredAsync ().GetAwaiter ().GetResult ()) {
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												} else {
													messages = Task.Run (() => Constants.class1Obj.GetMailFromFoldersNextPage (prevMessages, Constants.inputListFinFID [iForIndex])).GetAwaiter ().GetResult ();
												}
											}
										}
									}
									if (messages == null) {
										break;
									}
								} catch (Exception Ex) {
									string strErr = String.Format (ConstantsDll.TWELVE, Ex);
									LogDll.WriteErrorLog (" " + strErr + " in VC.2.01010981");
									break;
								}

								// iFlag1 is cleared after every page that was fetched, so the
								// status chosen at the end of the folder sees the value set since
								// the last page fetch.
								iFlag1 = 0;
							}
						}
					}

					// Export type 20 waits while bIsThreadRunning is set, sleeping
					// ConstantsDll.FIHUDL between checks. The wait ends after more than
					// ConstantsDll.ONTHDL checks even if the flag is still set.
					if (iExportType == 20)
					{
						int iTempCount = 0;
						while (bIsThreadRunning) {
							if (iTempCount > ConstantsDll.ONTHDL) {
								break;
							}
							Thread.Sleep (ConstantsDll.FIHUDL);
							iTempCount++;
						}

						// iLastUpload is set before the upload starts, and Constants.nSObject is
						// set to this controller right after the upload call returns.
						ConstantsDll.iLastUpload = 1;
						DropBoxImplDll.StartDropBoxSaving();
						Constants.nSObject = this;

						// Every file in PathForDropBox that matches ConstantsDll.SEVENSEVEN is
						// renamed by dropping the last seven characters of its full path. If no
						// file matched, the whole directory is deleted recursively.
						var filesToDelete = Directory.EnumerateFiles (ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int iFlag = 0;
						foreach (string currentFile in filesToDelete) {
							if (System.IO.File.Exists (currentFile)) {
								string sEDF = currentFile;
								sEDF = currentFile.Remove (currentFile.Length - 7);
								System.IO.File.Move (currentFile,sEDF);
								iFlag++;
							}
						}

						if (iFlag == 0) {
							System.IO.Directory.Delete (ConstantsDll.PathForDropBox, true);
						}
					}

					// Export type 21 repeats the type 20 steps but uploads through
					// GoogleDriveAPIV3Dll.upload.
					if (iExportType == 21)
					{
						int iTempCount = 0;
						while (bIsThreadRunning) {
							if (iTempCount > ConstantsDll.ONTHDL) {
								break;
							}
							Thread.Sleep (ConstantsDll.FIHUDL);
							iTempCount++;
						}

						ConstantsDll.iLastUpload = 1;
						GoogleDriveAPIV3Dll.upload();
						Constants.nSObject = this;

						var filesToDelete = Directory.EnumerateFiles (ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int iFlag = 0;
						foreach (string currentFile in filesToDelete) {
							if (System.IO.File.Exists (currentFile)) {
								string sEDF = currentFile;
								sEDF = currentFile.Remove (currentFile.Length - 7);
								System.IO.File.Move (currentFile,sEDF);
								iFlag++;
							}
						}

						if (iFlag == 0) {
							System.IO.Directory.Delete (ConstantsDll.PathForDropBox, true);
						}
					}

					// Final folder status: a stop takes priority, then iFlag1 equal to 2, and
					// anything else gets the ConstantsDll.SEVENFIVE status.
					if (StopFlag) {
						Constants.class1Obj.ExportedStatusList [iForIndex] = ConstantsDll.SEVENEIGHT;
					}
					else if (iFlag1 == 2) {
						Constants.class1Obj.ExportedStatusList [iForIndex] = ConstantsDll.SEVENNINE;
					}
					else {
						Constants.class1Obj.ExportedStatusList [iForIndex] = ConstantsDll.SEVENFIVE;
					}

					// Overall progress is linear in completed folders. With ProgressValue 10,
					// finishing the third folder (iForIndex 2) sets Progress to 30.
					Progress = ProgressValue * (iForIndex + 1);
					
					this.BeginInvokeOnMainThread (delegate {
						UpdateProgressBar ();
					});

					// The per-folder summary log follows. Types 24 and 25 use their own
					// converted-count label and run SettleCheckedMessage first.
					LogDll.WriteLog (ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin [iForIndex]);

					if (iExportType == 24 || iExportType == 25)
					{
						SettleCheckedMessage();

						LogDll.WriteLog (ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex]);
					} else
					{
						LogDll.WriteLog (ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList [iForIndex]);
					}
					LogDll.WriteLog (ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList [iForIndex]);
					// Failed subjects and dates are printed by shared index, but only when more
					// than one subject was recorded. A missing date at that index is skipped by
					// its own catch.
					try {
						if (FailedSub.Count > 1) {
							LogDll.WriteLog ("Messages failed: ");
							int ij = 0;
							foreach (string fsm in FailedSub) {
								try {
									LogDll.WriteLog ("Message Sub: " + FailedSub [ij]);
								} catch {

								}
								try {
									LogDll.WriteLog ("Message Date: " + FailedDate [ij]);
								} catch {

								}
								LogDll.WriteLog ("\n\n");
								ij++;
							}
						}
					} catch {
					}
					// Indexes from NewFailedList are joined with ", ". For example, [3, 7] is
					// logged as "3, 7".
					if (NewFailedList.Count > 0) {
						string s1 = "";
						foreach (int d2 in NewFailedList) {
							if (s1.Length < 1) {
								s1 = d2.ToString();
							}
							else {
								s1 = s1 + ", " + d2.ToString();
							}
						}
						LogDll.WriteLog (ConstantsDll.EIGHTFOUR + s1);
					}

					// When iLibFlag is 2 and this folder had failures, the line is built from
					// NewFailedList, not from FailedList, and logged again.
					if (iLibFlag == 2 && FailedList.Count > 0) {
						string s1 = "";
						foreach (int d2 in NewFailedList) {
							if (s1.Length < 1) {
								s1 = d2.ToString();
							}
							else {
								s1 = s1 + ", " + d2.ToString();
							}
						}
						LogDll.WriteLog (ConstantsDll.EIGHTFOUR + s1);
					}
					LogDll.WriteLog (ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList [iForIndex]);
					// iMsgCountInFolder is never changed in this method, so these type-specific
					// lines always log 0.
					if (iExportType == 24) {
						LogDll.WriteLog (ConstantsDll.EIGHTSIX+iMsgCountInFolder);
					}
					if (iExportType == 25) {
						LogDll.WriteLog (ConstantsDll.EIGHTSEVEN+iMsgCountInFolder);
					}
					if (iExportType == 27) {
						LogDll.WriteLog (ConstantsDll.ONEONETWO+iMsgCountInFolder);
					}
					LogDll.WriteLog (ConstantsDll.SIX);
					LogDll.WriteLog (ConstantsDll.FOUR);

					// The index is advanced last, after every per-folder list has been written at
					// the current iForIndex.
					iCurMsgFilesCount++;
					iForIndex++;
				}

				// bMainThreadComplete is set before the completion handler is posted, so the
				// handler sees the finished state when it runs.
				bMainThreadComplete = true;

				this.BeginInvokeOnMainThread (delegate {
					MainThreadCompleteProc();
				});

				this.BeginInvokeOnMainThread (delegate {
					EnableStartBackupButton();
				});
			}
			catch(Exception EE)
			{
				// A failure that escapes the loop ends the whole run. Only the start button is
				// re-enabled; MainThreadCompleteProc is not posted on this path.
				string strErr = String.Format (ConstantsDll.TWELVE, EE);
				LogDll.WriteErrorLog (" " + strErr + " in VC.1.272");

				this.BeginInvokeOnMainThread (delegate {
					EnableStartBackupButton();
				});
			}
		}
	}
}

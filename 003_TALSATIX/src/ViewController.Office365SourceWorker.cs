/*
 * Runs one whole export job on a background worker. It reads every folder listed in
 * Constants.class1Obj.inputListFin from a Microsoft Graph mailbox, covering mail, contacts and
 * calendar items, and pages through each folder's results by OdataNextLink. Each item is written
 * to the destination chosen by iExportType: a PST, MBOX files, CSV, per-message files (EML, EMLX,
 * MSG, HTML, MHTML, PDF, TXT, DOC or XML), an IMAP server through MailBee, or attachment and
 * address extraction. One-time setup builds the log report and any destination root. Each folder
 * then gets a destination and index-aligned bookkeeping slots in the class1Obj lists before its
 * items are streamed and its status is logged. Counters shared with the UI are changed on this
 * thread and shown through BeginInvokeOnMainThread, and StopFlag, a trial cap and network-retry
 * results can end the loops at every level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using AppKit;
using Foundation;
using MailBee.ImapMail;
using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Body of a BackgroundWorker DoWork handler. sender and eArgs are not read, and nothing is
		/// returned through them. Results are left in fields, the class1Obj lists and the log. The
		/// UI learns of progress only through BeginInvokeOnMainThread, because this code runs on a
		/// worker thread and AppKit views may only be changed on the main thread.
		/// </summary>
		void bkThreadTab4Next_DoWorkSO(object sender, DoWorkEventArgs eArgs)
		{
			// Tens holds ConstantsDll.TEN, the separator placed between path parts throughout this
			// method. The language-splitting loops below search for the same ConstantsDll.TEN
			// value.
			string Tens = ConstantsDll.TEN;
			// tempFlag is set to 1 here and not reassigned anywhere in this method. Every
			// `tempFlag == 1` test below therefore takes the MailBee branch (objMailBeeDest and
			// MailBeeDelimeterDest) rather than the imapClientDest branch.
			int tempFlag = 1;
			string PSTempDir = System.IO.Path.GetTempPath();
			string cNum = string.Empty;
			string timeZone = string.Empty;
			string osVer = string.Empty;
			string modelInfo = string.Empty;
			bool IsMacOsOrArm = false;
			// The hardware and machine details only feed the log report. The empty catch means a
			// failure leaves cNum, timeZone, osVer and modelInfo empty and IsMacOsOrArm false, and
			// the export still runs.
			try
			{
				IsMacOsOrArm = Constants.class1Obj.IsAppleSiliconHardware();
				Constants.class1Obj.GetMcInfoSw(ref cNum, ref timeZone, ref osVer, ref modelInfo);
			}
			catch
			{
			}

			try
			{
				// The log report is started before any export work, so the per-folder
				// LogDll.WriteLog lines below are written into it. A failure here is logged and
				// the job carries on.
				BeginSavingLogReport(cNum, IsMacOsOrArm);
			}
			catch (Exception ex)
			{
				// Every catch in this method formats the exception with the TWELVE format string
				// and appends a distinct "VC.1.xxx" or "VC.3.xxx" tag. The tag is the only thing
				// that tells otherwise identical handlers apart, so a log entry can be traced to
				// the step that failed.
				string tstr001 = string.Format(TWELVE, ex);
				LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.001");
			}

			// Outer guard for the whole job. An exception that escapes the inner handlers lands in
			// the final catch. That catch re-enables the start button but does not call
			// MainThreadCompleteProc and does not set bMainThreadComplete.
			try
			{
				string sExportType = Constants.class1Obj.GetExportTypeString(iExportType);
				LogDll.WriteLog(THREE + sExportType);
				LogDll.WriteLog(FOUR);
				// ThreadInitializaion runs before the progress and upload fields are reset.
				// iLastUpload, lUploadFiles, iUploadCount and bIsThreadRunning form the upload
				// hand-off for export types 20 and 21. The message loop fills lUploadFiles and
				// starts an upload thread, and the end-of-folder step sets iLastUpload to 1 before
				// the final upload call.
				ThreadInitializaion();
				ConstantsDll.iFileIndexForProgress = 0;

				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear();
				iUploadCount = 0;
				bIsThreadRunning = false;

				// Timestamp that names this run's root folder or file for every destination type.
				// The format contains no slash and no colon, so the stamp can sit inside a
				// file-system path or an IMAP folder name without changes.
				string RootPathMessage = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
				// personalStorage_Write receives the PST created for type 0. folderInfo_Write is a
				// field: it is cleared here and reassigned for each folder. folderInfo_root keeps
				// the PST's top folder so that every source folder starts its lookup from the same
				// place.
				PersonalStorage personalStorage_Write = null;
				folderInfo_Write = null;
				FolderInfo folderInfo_root = null;

				// strDestRoot takes the Tab3 destination as chosen, independent of DFP, which the
				// setup steps below may rewrite.
				ConstantsDll.strDestRoot = strDestFilePathTab3;

				// Type 0 writes a single PST for the whole job, created once here. Each source
				// folder later becomes a folder inside this one file.
				if (iExportType == 0)
				{
					string tempRootPathMessage = RootPathMessage;
					// The candidate PST path is DFP + Tens + PRODUCTROOTDIR + ELEVEN. While that
					// file exists, ConstantsDll.NINE and a counter are inserted before ELEVEN. For
					// example, if the plain name and the "1" name both exist, the loop ends
					// holding the "2" name, so an existing PST is not reopened or overwritten.
					string tempstrDestFilePath = DFP + Tens + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.ELEVEN;
					int n = 1;
					while (System.IO.File.Exists(tempstrDestFilePath))
					{
						tempstrDestFilePath = DFP + Tens + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + n.ToString() + ConstantsDll.ELEVEN;
						n++;
					}

					try
					{
						// CreatePstFile fills personalStorage_Write and folderInfo_Write through
						// ref and returns 1 on failure. This early return comes before
						// DisableStartBackupButton is posted, so the start button is left as it
						// was.
						if (Constants.class1Obj.CreatePstFile(ref personalStorage_Write, tempstrDestFilePath, ref folderInfo_Write, tempRootPathMessage) == 1)
						{
							return;
						}
						// The PST root is kept so that the folder loop can reset folderInfo_Write
						// to it before each source folder.
						folderInfo_root = folderInfo_Write;
					}
					catch (Exception ex)
					{
						string tstr001 = string.Format(TWELVE, ex);
						LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.002");

						// If creating the PST throws, the main thread is told through
						// OnExportCompleteInCaseOfError. The job then ends before any folder is
						// read.
						BeginInvokeOnMainThread(() =>
						{
							OnExportCompleteInCaseOfError();
						});

						return;
					}
				}

				// With bDF false, IMAP-style destinations get a new root folder named
				// PRODUCTROOTDIR + NINE + timestamp, and each source folder is created beneath it
				// later. With bDF true no root is made here. Instead, source folder names are
				// mapped onto the destination's own folders in the per-folder step.
				if (bDF == false)
				{
					if ((iExportType == 14) || (iExportType == 15) || (iExportType == 16) || (iExportType == 18) || (iExportType == 19) || (iExportType == 28) || (iExportType == 22) || (iExportType == 26))
					{
						string tempRootPathMessage = RootPathMessage;
						// From here on, DFP holds a server folder name for these types rather than
						// a local directory. The per-folder naming and MainPath both build on this
						// value.
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + tempRootPathMessage;

						try
						{
							// Type 18 takes only the bare timestamp and makes no server call at
							// this point. Its folders are created one per source folder, with a
							// 20-character name limit.
							if (iExportType == 18) {
								DFP = tempRootPathMessage;
							}
							else if (tempFlag == 1)
							{
								// CreateIMAPFolderMailBee returns 1 on failure and can change DFP
								// through ref. The retry puts ConstantsDll.TWO in front of
								// whatever DFP holds after the first attempt. Its own result is
								// not checked, so DFP keeps the prefixed form whether or not the
								// retry worked.
								if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind); // suppressed errors!
								}
							}
							else
							{
								if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest); // suppressed errors!
								}
							}
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.003");
						}
					}

					// Type 13 gets its root folder through the same create-then-retry sequence as
					// the block above. It is handled separately because its per-folder naming and
					// INBOX handling differ.
					if (iExportType == 13)
					{
						string tempRootPathMessage = RootPathMessage;
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + tempRootPathMessage;

						try
						{
							if (tempFlag == 1)
							{
								if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN) DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + RootPathMessage;
								if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind); // suppressed errors!
								}
							}
							else
							{
								if (imapClientDest.Delimiter == ConstantsDll.THIRTEEN) DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + RootPathMessage;
								if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest); // suppressed errors!
								}
							}
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.004");
						}
					}
				}

				// Type 8 prepares its root here. The root is a directory whose name ends in
				// ConstantsDll.FOURTEEN, plus a file of the same name without that suffix placed
				// beside it. Per-folder files are nested under this directory later.
				MboxrdStorageWriter mboxrdStorageWriterRoot = null;
				if (iExportType == 8 ) {

					// FindThunderbirdPath supplies the base directory. When it returns the
					// ConstantsDll.TWOTHREE value, the current DFP is used as the base instead.
					string tempDir = Constants.class1Obj.FindThunderbirdPath();

					if(tempDir == ConstantsDll.TWOTHREE) { tempDir = DFP; }

					try
					{
						// An empty base sets flag12 to 1. The per-folder type 8 step then builds
						// its folders under DFP instead of TBPP.
						if (tempDir.Length > 0)
						{
							TBPP =tempDir;
							if (TBPP.Length <= 0)
							{
								flag12 = 1;
							}
							else
							{
								string tempFolderName = RootPathMessage;
								string tempPath =TBPP;
								// Worked example: with base B, TBPP becomes B + Tens +
								// PRODUCTROOTDIR + NINE + timestamp + FOURTEEN. DFP and
								// strDestFilePathForDisplay are set to the same value, so later
								// per-folder paths and the path shown to the user both sit inside
								// this directory.
								TBPP =TBPP + Tens + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + tempFolderName + ConstantsDll.FOURTEEN;
								strDestFilePathForDisplay = TBPP;
								DFP = TBPP;

								try
								{
									// A failed create is only logged. The Directory.Exists test
									// that follows then skips making the root file.
									Directory.CreateDirectory(TBPP);
								}
								catch (Exception ex)
								{
									string tstr001 = string.Format(TWELVE, ex);
									LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.005");
								}

								if (Directory.Exists(TBPP)) {
									try
									{
										// The root file is named from tempPath, which is the base
										// before TBPP was extended. The file therefore lands next
										// to the new directory, not inside it.
										string targetFileName = tempPath + Tens + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + tempFolderName;

										try
										{
											// FileMode.Create truncates any existing file of that
											// name. The stream is handed to the writer with false
											// as its second argument. If the constructor throws, a
											// writer that was already assigned is disposed.
											mboxrdStorageWriterRoot = new MboxrdStorageWriter(new System.IO.FileStream(targetFileName, FileMode.Create, FileAccess.Write), false);
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.006");

											if (mboxrdStorageWriterRoot != null) mboxrdStorageWriterRoot.Dispose();
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.007");
									}
								}
							}
						}
						else
						{
							flag12 = 1;
						}
					}
					catch (Exception ex)
					{
						string tstr001 = string.Format(TWELVE, ex);
						LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.008");
					}
				}

				// Writer and counter state is cleared only after the destination roots exist. For
				// type 4, mboxrdStorageWriter and writeStream are filled again for each folder.
				mboxrdStorageWriter = null;
				writeStream = null;
				iForIndex = 0;

				IntermediateProgress = 0;
				iCurMsgFilesCount = 0;
				iFileCountForDispaly = 0;
				iCurThreadCount = 0;
				Imap imapSess = null;
				ImapClient imapClientSrc = null;

				// The start button is disabled from this point on. Both the normal end of the
				// method and the outer catch post EnableStartBackupButton, but the early returns
				// in the PST setup happen before this point.
				BeginInvokeOnMainThread(() =>
				{
					DisableStartBackupButton();
				});

				// MainPath freezes DFP as it stands after the root setup. Type 25 writes its
				// per-folder address CSV files under MainPath.
				string MainPath = DFP;

				// The end-of-folder step for upload types 20 and 21 reads these shared values. It
				// scans PathForDropBox and may delete that directory.
				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = RootPathMessage;

				// The From/To/Cc/Bcc/Body "F" lists hold addresses already written by type 25.
				// They are cleared once per job here. Inside the loop they are cleared again for
				// each folder unless iSingleCsv is 1, so in single-CSV mode an address is written
				// only once for the whole export.
				Constants.class1Obj.FromListF.Clear();
				Constants.class1Obj.ToListF.Clear();
				Constants.class1Obj.CcListF.Clear();
				Constants.class1Obj.BccListF.Clear();
				Constants.class1Obj.BodyList.Clear();
				Constants.class1Obj.BodyListF.Clear();

				// The PDF converter is created once per job for type 12. ExportMessage then reuses
				// it for every message.
				if(iExportType == 12)
				{
					Constants.class1Obj.CreatePdfConverter();
				}

				// One pass per selected source folder. iForIndex is the shared position into
				// inputListFin, inputListFinFID, TotEMailsPerFolderCountList and every per-folder
				// list inserted below. Each path that uses continue increments iForIndex exactly
				// once, which keeps those lists aligned with the folder order.
				foreach (string sloop in Constants.class1Obj.inputListFin)
				{
					Microsoft.Graph.Models.MessageCollectionResponse mkresp = null;

					// Failure details are gathered per folder and printed in that folder's
					// summary, so they are cleared before any other work for the folder.
					FailedDate.Clear();
					FailedSub.Clear();

					// The address lists reset per folder only when iSingleCsv is not 1. BodyList
					// and BodyListSource are cleared on every iteration, because they hold only
					// the current folder's body-scan results.
					if (iSingleCsv != 1) {
						Constants.class1Obj.FromListF.Clear();
						Constants.class1Obj.ToListF.Clear();
						Constants.class1Obj.CcListF.Clear();
						Constants.class1Obj.BccListF.Clear();
						Constants.class1Obj.BodyListF.Clear();
					}
					Constants.class1Obj.BodyList.Clear();
					Constants.class1Obj.BodyListSource.Clear();

					// AdminSingleCsvBeginFolder is called with the index before this folder has
					// any slots. It runs even for folders that are skipped or stopped just below.
					AdminSingleCsvBeginFolder(iForIndex);

					string sForDestrootFile = sloop;
					int bok = 0;
					string imFolName = string.Empty;

					string fullfilename = string.Empty;

					ConstantsDll.iFileIndexForProgress = 0;

					FailedList.Clear();
					string spara12 = selectedSource + ConstantsDll.TWOFOUR + Tab1SourceEmail + ConstantsDll.TWOFOUR + sForDestrootFile;
					int i234 = 1;

					// A stop request ends the loop before this folder gets any slots. The
					// remaining folders then have no ExportedStatusList entries from this run.
					if (StopFlag == true)
					{
						break;
					}

					// Trial cap, applied when strProdTypeG equals ConstantsDll.TWOFIVE. The
					// extraction types 24, 25 and 27 stop once iTotAttDeletedCount reaches 20
					// across the job. Every other type stops once the current folder's converted
					// count reaches 25. The same pair of tests is repeated at every loop level
					// below.
					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
						{
							break;
						}
					}
					else
					{
						// This check runs before the folder's slot is inserted, so
						// ConvertedEMailsPerFolderCountList can throw for a new index. The empty
						// catch lets the folder proceed in that case.
						try
						{
							if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
							{
								break;
							}
						}
						catch
						{ }
					}

					// curFolderList[iForIndex] supplies the folder part of every file path built
					// for this folder's items.
					curFolder = sForDestrootFile;
					curFolderList.Insert(iForIndex, sForDestrootFile);

					// Empty folders are skipped unless EmptyFolderFlag is set. A skipped folder
					// still gets its export slot and its log lines, and it counts toward
					// iTotFoldersSkippedCount and the displayed folder number. No destination
					// folder or file is created for it.
					if ((EmptyFolderFlag == false) && (Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0))
					{
						Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);

						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
						// The extraction types 24, 25 and 27 log ONEONETHREE for an empty folder,
						// and every other type logs FOURNINE. The lines that follow close the
						// folder's log block.
						if (iExportType == 24 || iExportType == 27)
						{
							LogDll.WriteLog(ConstantsDll.ONEONETHREE);
						}
						else if (iExportType == 25)
						{
							LogDll.WriteLog(ConstantsDll.ONEONETHREE);
						}
						else
						{
							LogDll.WriteLog(ConstantsDll.FOURNINE);
						}

						LogDll.WriteLog(ConstantsDll.FIFTY);
						LogDll.WriteLog(ConstantsDll.FIVEONE);
						LogDll.WriteLog(FOUR);

						iTotFoldersSkippedCount++;

						iFileCountForDispaly++;
						iForIndex++;
						continue;
					}

					// The column headers switch to the TWOSIX/TWOSEVEN pair for a normal export.
					// Types 24, 25 and 27 change them again further down.
					BeginInvokeOnMainThread(() =>
					{
						ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
					});

					// Each folder starts from the PST root. OpenOrCreatePstFolderPath therefore
					// resolves the full source path instead of nesting under the previous folder.
					folderInfo_Write = folderInfo_root;

					// The first three characters of the folder ID mark its kind: "Con" for
					// contacts, "Cal" for calendars, and anything else is a mail folder. The
					// prefix is stripped before the Graph calls below. An ID shorter than three
					// characters throws here, and the outer catch then ends the whole job.
					string IMAPFolderName = Constants.inputListFinFID[iForIndex].Substring(0,3);

					if (iExportType == 0)
					{
						try
						{
							int iVal = 1;

							// Contact and calendar folders are opened or created with a typed
							// container class (IPF.Contact or IPF.Appointment), matching the
							// MapiContact and MapiCalendar items added to them later. Mail folders
							// go through OpenOrCreatePstFolderPath.
							if (IMAPFolderName == "Con")
								iVal = Constants.class1Obj.OpenOrCreateTypedPstFolder(sForDestrootFile, ref folderInfo_Write, "IPF.Contact");
							else if(IMAPFolderName == "Cal")
								iVal = Constants.class1Obj.OpenOrCreateTypedPstFolder(sForDestrootFile, ref folderInfo_Write, "IPF.Appointment");
							else
								iVal = Constants.class1Obj.OpenOrCreatePstFolderPath(sForDestrootFile, ref folderInfo_Write);

							// A result of 4, or an exception, still inserts the export slot so
							// that the index-based lists stay in step. SkipFolderSetupFailed
							// records the reason, and the loop moves to the next folder.
							if (iVal == 4)
							{
								Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
								SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
								iForIndex++;
								continue;
							}
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.012");
							Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
							SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
							iForIndex++;
							continue;
						}
					}

					// Type 4 writes one MBOX file per source folder. PrepareMboxFilePath builds
					// the path from the folder name and DFP. OpenMboxWriter opens writeStream and
					// mboxrdStorageWriter through ref and returns 1 on failure. The writer is
					// stored at the slot-insert step and found by index when messages are written.
					if (iExportType == 4)
					{
						string DestFilePath = string.Empty;
						Constants.class1Obj.PrepareMboxFilePath(ref DestFilePath, sForDestrootFile, DFP);

						try
						{
							if (Constants.class1Obj.OpenMboxWriter(ref writeStream, DestFilePath, ref mboxrdStorageWriter) == 1)
							{
								Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
								SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
								iForIndex++;
								continue;
							}
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.013");
							Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
							SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
							iForIndex++;
							continue;
						}
					}

					// Type 7 gets a CSV file name and an attachment directory for each folder. A
					// failure here is only logged, and the folder continues.
					if (iExportType == 7)
					{
						try
						{
							Constants.class1Obj.PrepareCsvPaths(ref strCsvFileName, ref strCsvAttDir, sForDestrootFile, DFP);
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.014");
						}
					}

					// Type 8 mirrors the source folder path on disk. Each path part becomes a
					// directory ending in ConstantsDll.FOURTEEN, with a file of the plain name
					// beside it. The message writer is opened on the file for the last part only.
					if (iExportType == 8)
					{
						string TempDir = "";
						bool bSkipTBFolder = false;

						try
						{
							// flag12 equal to 1 means no base directory was found during setup, so
							// the folders are built under DFP.
							if (flag12 == 1)
							{
								TempDir =DFP;
							}
							else
							{
								TempDir = TBPP;
							}

							string MailSlotFolderPath = TempDir;
							string TempCurFold = "";
							// getSubDirInfo splits the source folder path into its parts. A null
							// result creates nothing, and mboxrdStorageWriterTB keeps whatever it
							// held.
							string[] tempFolderPath = Constants.class1Obj.getSubDirInfo(sForDestrootFile);
							if (tempFolderPath != null)
							{
								// Worked example: parts ["A","B"] under base T. The first pass
								// creates directory T + Tens + "A" + FOURTEEN and an empty file T
								// + Tens + "A". The second pass creates directory .../A + FOURTEEN
								// + Tens + "B" + FOURTEEN and opens the writer on .../A + FOURTEEN
								// + Tens + "B".
								for (int i = 0; i < tempFolderPath.Length; i++)
								{
									string tempFold = tempFolderPath[i];
									TempCurFold = MailSlotFolderPath;
									MailSlotFolderPath = MailSlotFolderPath + Tens + tempFold + ConstantsDll.FOURTEEN;
									if (!Directory.Exists(MailSlotFolderPath))
									{
										System.IO.Directory.CreateDirectory(MailSlotFolderPath);
									}

									if (Directory.Exists(MailSlotFolderPath)) {

										try
										{
											string targetFileName = TempCurFold + Tens + tempFold;
											// An existing file at a given level is left untouched,
											// and only missing files are created.
											if (!System.IO.File.Exists(targetFileName))
											{
												// Only the last part receives messages. The parent
												// parts get an empty file so that every level exists
												// on disk as a file and directory pair.
												if (i == tempFolderPath.Length - 1)
												{
													try
													{
														// OpenThunderbirdMboxWriter opens writeStreamTB and
														// mboxrdStorageWriterTB through ref and returns 1 on
														// failure.
														if (Constants.class1Obj.OpenThunderbirdMboxWriter(ref writeStreamTB, targetFileName, ref mboxrdStorageWriterTB) == 1)
														{
															if (mboxrdStorageWriterTB != null) mboxrdStorageWriterTB.Dispose();
															// iForIndex is advanced here, inside the part loop,
															// before the break. That is why the skip block after
															// the try inserts the export slot at iForIndex - 1.
															iForIndex++;
															iFileCountForDispaly++;

															bSkipTBFolder = true;
															break;
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.017");
														if (mboxrdStorageWriterTB != null) mboxrdStorageWriterTB.Dispose();
														iForIndex++;
														iFileCountForDispaly++;
														bSkipTBFolder = true;
														break;
													}
												}
												else
												{
													System.IO.FileStream tempFS = System.IO.File.Create(targetFileName);
													tempFS.Close();
												}
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.018");
											iForIndex++;
											iFileCountForDispaly++;
											bSkipTBFolder = true;
											break;
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// An exception outside the inner handlers inserts the slot at the
							// current index first, then advances the index and the display
							// counter.
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.019");
							Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
							iForIndex++;
							iFileCountForDispaly++;
							continue;
						}
						// This block is reached after any failure inside the part loop. The index
						// was already advanced there, so the slot goes at iForIndex - 1, the
						// position of the folder that failed.
						if (bSkipTBFolder)
						{
							Constants.class1Obj.InsertFolderExportSlot(iForIndex - 1, iExportType);
							continue;
						}
					}

					// IMAP-style destinations (types 14, 15, 18, 19, 22, 26 and 28) work out
					// newDC, the server folder for this source folder. The result is stored in
					// IMAPDestPath, which every message upload for the folder targets.
					if ((iExportType == 14) || (iExportType == 15) || (iExportType == 18) || (iExportType == 19) || (iExportType == 28) || (iExportType == 22)|| (iExportType ==26))
					{
						string newDC = sForDestrootFile;

						if (bDF == true)
						{
							newDC = sForDestrootFile;

							// When a language change is selected and selectedLang differs from
							// NINEONE, each path segment between ConstantsDll.TEN separators is
							// passed through ReturnLanguageText. The translated segments are then
							// joined again with Tens.
							if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
							{
								string tempfnl22 = newDC;
								string tempfnl23 = string.Empty;
								int locTen = 1;
								// locTen starts at 1 only so that the loop is entered. The last
								// segment, found when IndexOf returns -1, is handled by the else
								// branch, and locTen stays -1 so the loop ends.
								while (locTen != -1)
								{
									locTen = tempfnl22.IndexOf(ConstantsDll.TEN);
									if (locTen != -1)
									{
										string tempfnl24 = tempfnl22.Substring(0, locTen);
										string tempfnl25 = string.Empty;
										// An empty translation keeps the original segment, so
										// untranslated names pass through unchanged.
										tempfnl25 = Constants.class1Obj.ReturnLanguageText(ref tempfnl24, selectedLang);
										if(tempfnl25.Length > 0) { tempfnl24 = tempfnl25; }

										// Worked example: "A" + TEN + "B" gives tempfnl23 = T(A)
										// after the first pass and T(A) + Tens + T(B) after the
										// second. T stands for the translation, or for the segment
										// itself when no translation is returned.
										if (tempfnl23.Length == 0)
										{
											tempfnl23 = tempfnl23 + tempfnl24;
										}
										else
										{
											tempfnl23 = tempfnl23 + Tens + tempfnl24;
										}
										tempfnl22 = tempfnl22.Remove(0, locTen + 1);
									}
									else
									{
										string tempfnl26 = tempfnl22;
										string tempfnl27 = string.Empty;
										tempfnl27 = Constants.class1Obj.ReturnLanguageText(ref tempfnl26, selectedLang);
										if (tempfnl27.Length > 0) { tempfnl26 = tempfnl27; }

										if (tempfnl23.Length == 0)
										{
											tempfnl23 = tempfnl23 + tempfnl26;
										}
										else
										{
											tempfnl23 = tempfnl23 + Tens + tempfnl26;
										}
									}
								}
								// The rebuilt name replaces newDC only when at least one segment
								// was produced.
								if (tempfnl23.Length > 0) { newDC = tempfnl23; }
							}
						}
						else
						{
							// With bDF false, the folder goes under the root created at setup,
							// joined with the destination delimiter. A source name that begins
							// with ConstantsDll.TWO first has its first six characters removed.
							newDC = DFP;
							string tempR2 = sForDestrootFile;
							int tempvalue = -1;
							tempvalue = sForDestrootFile.IndexOf(ConstantsDll.TWO);

							if (tempvalue != -1 && tempvalue == 0)
							{
								tempR2 = sForDestrootFile.Remove(0, 6);
							}

							if (tempFlag == 1)
							{
								newDC = newDC + Constants.class1Obj.MailBeeDelimeterDest + tempR2;
							}
							else
							{
								newDC = newDC + imapClientDest.Delimiter + tempR2;
							}
						}

						try
						{
							// For type 18, ConstantsDll.TEN separators become ConstantsDll.NINE,
							// which gives a flat name. Names longer than 20 characters are cut to
							// 20 and made unique. Names of 20 characters or fewer skip this block,
							// and no create call is made for them here.
							if (iExportType == 18) {
								newDC = newDC.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
								if (newDC.Length > 20)
								{
									newDC = newDC.Substring(0, 20);
									bool tempbVal =false;
									try
									{
										if (tempFlag == 1)
										{
											tempbVal=ExamineDestFolderMailBee(newDC);
										}
										else
										{
											tempbVal=ExamineDestFolderImap(newDC);
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.020");
									}

									// If the truncated name already exists, numbered variants are
									// tried. Worked example: a 26-character name is cut to 20
									// characters. If that folder exists, the first 17 characters +
									// NINE + j are tried for j = 1, 2 and up to ONHUDL - 1, and
									// the first one not found is created and used. If none is
									// free, newDC stays the 20-character name.
									if (tempbVal == true)
									{
										for (int j = 1; j < ConstantsDll.ONHUDL; j++)
										{
											string tmpNewDC = newDC.Substring(0, 17);
											tmpNewDC = tmpNewDC + ConstantsDll.NINE+j.ToString() ;

											if (tempFlag == 1)
											{
												tempbVal = ExamineDestFolderMailBee(tmpNewDC);
											}
											else
											{
												tempbVal = ExamineDestFolderImap(tmpNewDC);
											}

											if (tempbVal == false)
											{
												if (tempFlag == 1)
												{
													Constants.class1Obj.CreateIMAPFolderMailBee(ref tmpNewDC, objMailBeeDest, ind);
												}
												else
												{
													Constants.class1Obj.CreateIMAPFolder(ref tmpNewDC, imapClientDest);
												}

												newDC = tmpNewDC;
												break;
											}
										}
									}
									else
									{
										// The truncated name is free, so it is created directly
										// under that name.
										if (tempFlag == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
										}
									}
								}
							}
							else if (iExportType == 14)
							{
								// Type 14 with bDF true maps common top-level folder names onto
								// Gmail system folders. Those mapped folders are not created,
								// because contFlag is set to 1.
								if (bDF == true)
								{
									int contFlag = 0;

									// Only names without "/" are mapped. The checks run in order
									// and the first match wins, so a name containing both "sent"
									// and "trash" maps to [Gmail]/Sent. Each test is a
									// case-insensitive substring match, except "Inbox" and
									// "Important", which must match exactly.
									if (newDC.IndexOf("/") == -1)
									{
										if (newDC == "Inbox")
										{
											newDC = "[Gmail]/Inbox";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("sent") != -1)
										{
											newDC = "[Gmail]/Sent";
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											newDC = "[Gmail]/Drafts";
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf("trash") != -1)
										{
											newDC = "[Gmail]/Trash";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("spam") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("deleted") != -1)
										{
											newDC = "[Gmail]/Trash";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("junk") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("bulk") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										if (newDC == "Important")
										{
											newDC = "[Gmail]/Important";
											contFlag=1;
										}
									}

									// Any name that was not mapped is created and then examined.
									// If the examine does not find it, PrefixGmailNamespace
									// rewrites the name and it is created again under that form.
									if (contFlag == 0)
									{
										if (tempFlag == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
										}

										// tempbval defaults to false, so an exception from the
										// examine is treated as "not found" and leads to the
										// prefixed create.
										bool tempbval = false;

										try
										{
											if (tempFlag == 1)
											{
												tempbval = ExamineDestFolderMailBee(newDC);
											}
											else
											{
												tempbval = ExamineDestFolderImap(newDC);
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.022");
										}

										if (tempbval == false)
										{
											newDC = PrefixGmailNamespace(newDC);

											if (tempFlag == 1)
											{
												Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
											}
											else
											{
												Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
											}
										}
									}
								}
								else
								{
									if (tempFlag == 1)
									{
										Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
									}
									else
									{
										Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
									}
								}
							}
							else if (iExportType == 15)
							{
								// Type 15 uses exactly the same Gmail name mapping and
								// create-examine-prefix sequence as type 14.
								if (bDF == true)
								{
									int contFlag = 0;

									if (newDC.IndexOf("/") == -1)
									{
										if (newDC == "Inbox")
										{
											newDC = "[Gmail]/Inbox";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("sent") != -1)
										{
											newDC = "[Gmail]/Sent";
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											newDC = "[Gmail]/Drafts";
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf("trash") != -1)
										{
											newDC = "[Gmail]/Trash";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("spam") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("deleted") != -1)
										{
											newDC = "[Gmail]/Trash";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("junk") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("bulk") != -1)
										{
											newDC = "[Gmail]/Spam";
											contFlag = 1;
										}
										if (newDC == "Important")
										{
											newDC = "[Gmail]/Important";
											contFlag = 1;
										}
									}

									if (contFlag == 0)
									{
										if (tempFlag == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
										}

										bool tempbval = false;

										try
										{
											if (tempFlag == 1)
											{
												tempbval = ExamineDestFolderMailBee(newDC);
											}
											else
											{
												tempbval = ExamineDestFolderImap(newDC);
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.023");
										}

										if (tempbval == false)
										{
											newDC = PrefixGmailNamespace(newDC);

											if (tempFlag == 1)
											{
												Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
											}
											else
											{
												Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
											}
										}
									}
								}
								else
								{
									if (tempFlag == 1)
									{
										Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
									}
									else
									{
										Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
									}
								}
							}
							else
							{
								// The remaining IMAP types ask GetDestSpecialFolder for the
								// destination's own special folder. The kind codes follow the
								// checks: 1 for "Inbox", 3 for "sent", 2 for names containing
								// ConstantsDll.DF, 6 for "archive", 5 for "spam", "junk" or
								// "bulk", and 4 for "deleted" or "trash".
								if (bDF == true)
								{
									int contFlag = 0;

									if (newDC.IndexOf("/") == -1)
									{
										if (newDC == "Inbox")
										{
											// Only the Inbox case falls back, turning "NotFound"
											// into "Inbox". For the other kinds the returned name
											// is used as given.
											newDC = GetDestSpecialFolder(1, newDC);
											if (newDC == "NotFound") newDC = "Inbox";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("sent") != -1)
										{
											newDC = GetDestSpecialFolder(3, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											newDC = GetDestSpecialFolder(2, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("archive") != -1)
										{
											newDC = GetDestSpecialFolder(6, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("spam") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("deleted") != -1)
										{
											newDC = GetDestSpecialFolder(4, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf("trash") != -1)
										{
											newDC = GetDestSpecialFolder(4, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("junk") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("bulk") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
									}

									if (contFlag == 0)
									{
										if (tempFlag == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
										}

										bool tempbval = false;

										try
										{
											if (tempFlag == 1)
											{
												tempbval = ExamineDestFolderMailBee(newDC);
											}
											else
											{
												tempbval = ExamineDestFolderImap(newDC);
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.025");
										}

										// The non-Gmail fallback uses PrefixImapNamespace instead
										// of the Gmail prefix when the examined folder is not
										// found.
										if (tempbval == false)
										{
											newDC = PrefixImapNamespace(newDC);

											if (tempFlag == 1)
											{
												Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
											}
											else
											{
												Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
											}
										}
									}
								}
								else
								{
									if (tempFlag == 1)
									{
										Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
									}
									else
									{
										Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
									}
								}
							}

							// IMAPDestPath is set only when the naming above completes without an
							// exception.
							IMAPDestPath = newDC;
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.026");
						}
					}

					// Type 13 builds its server folder in two steps. A first path is made from the
					// source name, and for bDF true the try block rebuilds newDC from the source
					// name before the special-folder mapping.
					if (iExportType == 13)
					{
						string newDC = sForDestrootFile;
						// newDC22 receives the destination delimiter only when bDF is true. It is
						// what the mapping test later uses to detect a nested name.
						string newDC22 = string.Empty;

						if (bDF == true)
						{
							newDC = sForDestrootFile;

							if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
							{
								string tempfnl22 = newDC;
								string tempfnl23 = string.Empty;
								int locTen = 1;
								while (locTen != -1)
								{
									locTen = tempfnl22.IndexOf(ConstantsDll.TEN);
									if (locTen != -1)
									{
										string tempfnl24 = tempfnl22.Substring(0, locTen);
										string tempfnl25 = string.Empty;
										tempfnl25 = Constants.class1Obj.ReturnLanguageText(ref tempfnl24, selectedLang);
										if (tempfnl25.Length > 0) { tempfnl24 = tempfnl25; }

										if (tempfnl23.Length == 0)
										{
											tempfnl23 = tempfnl23 + tempfnl24;
										}
										else
										{
											tempfnl23 = tempfnl23 + Tens + tempfnl24;
										}
										tempfnl22 = tempfnl22.Remove(0, locTen + 1);
									}
									else
									{
										string tempfnl26 = tempfnl22;
										string tempfnl27 = string.Empty;
										tempfnl27 = Constants.class1Obj.ReturnLanguageText(ref tempfnl26, selectedLang);
										if (tempfnl27.Length > 0) { tempfnl26 = tempfnl27; }

										if (tempfnl23.Length == 0)
										{
											tempfnl23 = tempfnl23 + tempfnl26;
										}
										else
										{
											tempfnl23 = tempfnl23 + Tens + tempfnl26;
										}
									}
								}
								if (tempfnl23.Length > 0) {
									newDC = tempfnl23;
								}
							}

							// ConstantsDll.TEN separators are replaced by the destination
							// delimiter, which turns the source path into a server path.
							if (tempFlag == 1)
							{
								newDC = newDC.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
								newDC22 = Constants.class1Obj.MailBeeDelimeterDest;
							}
							else
							{
								newDC = newDC.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
								newDC22 = imapClientDest.Delimiter;
							}
						}
						else
						{
							// With bDF false the folder sits under the root, as in the other IMAP
							// types. On the MailBee path, any ConstantsDll.TEN left in the joined
							// name is also replaced with the delimiter.
							newDC = DFP;
							string tempR2 = sForDestrootFile;

							int tempvalue = -1;
							tempvalue = sForDestrootFile.IndexOf(ConstantsDll.TWO);

							if (tempvalue != -1 && tempvalue == 0)
							{
								tempR2 = sForDestrootFile.Remove(0, 6);
							}

							if (tempFlag == 1)
							{
								newDC = newDC + Constants.class1Obj.MailBeeDelimeterDest + tempR2;
								newDC = newDC.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
							}
							else
							{
								newDC = newDC + imapClientDest.Delimiter + tempR2;
							}
						}

						try
						{
							if (iExportType == 13)
							{
								if (bDF == true)
								{
									int contFlag = 0;
									string tval1 = string.Empty;

									// newDC is reset to the source folder name, so the mapping
									// below starts from the untranslated, separator-joined form.
									// The translation is applied again just after.
									newDC = sForDestrootFile;

									if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
									{
										string tempfnl22 = newDC;
										string tempfnl23 = string.Empty;
										int locTen = 1;
										while (locTen != -1)
										{
											locTen = tempfnl22.IndexOf(ConstantsDll.TEN);
											if (locTen != -1)
											{
												string tempfnl24 = tempfnl22.Substring(0, locTen);
												string tempfnl25 = string.Empty;
												tempfnl25 = Constants.class1Obj.ReturnLanguageText(ref tempfnl24, selectedLang);
												if (tempfnl25.Length > 0) { tempfnl24 = tempfnl25; }

												if (tempfnl23.Length == 0)
												{
													tempfnl23 = tempfnl23 + tempfnl24;
												}
												else
												{
													tempfnl23 = tempfnl23 + Tens + tempfnl24;
												}
												tempfnl22 = tempfnl22.Remove(0, locTen + 1);
											}
											else
											{
												string tempfnl26 = tempfnl22;
												string tempfnl27 = string.Empty;
												tempfnl27 = Constants.class1Obj.ReturnLanguageText(ref tempfnl26, selectedLang);
												if (tempfnl27.Length > 0) { tempfnl26 = tempfnl27; }

												if (tempfnl23.Length == 0)
												{
													tempfnl23 = tempfnl23 + tempfnl26;
												}
												else
												{
													tempfnl23 = tempfnl23 + Tens + tempfnl26;
												}
											}
										}
										if (tempfnl23.Length > 0) { newDC = tempfnl23; }
									}

									// Special-folder mapping applies only when the name holds no
									// destination delimiter, which means a single-level folder.
									// The kind codes are the same as for the other IMAP types.
									if (newDC.IndexOf(newDC22) == -1)
									{
										if (newDC == "Inbox")
										{
											newDC = GetDestSpecialFolder(1, newDC);
											if (newDC == "NotFound") newDC = "Inbox";
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("sent") != -1)
										{
											newDC = GetDestSpecialFolder(3, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											newDC = GetDestSpecialFolder(2, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("archive") != -1)
										{
											newDC = GetDestSpecialFolder(6, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("spam") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("junk") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 7 && newDC.ToLower().IndexOf("deleted") != -1)
										{
											newDC = GetDestSpecialFolder(4, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 5 && newDC.ToLower().IndexOf("trash") != -1)
										{
											newDC = GetDestSpecialFolder(4, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("junk") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
										else if (newDC.Length >= 4 && newDC.ToLower().IndexOf("bulk") != -1)
										{
											newDC = GetDestSpecialFolder(5, newDC);
											contFlag = 1;
										}
									}

									// A name that was not mapped is converted to the delimiter
									// form. It is kept in tval1 before any create call can change
									// newDC through ref.
									if (contFlag == 0)
									{
										if (tempFlag == 1)
										{
											newDC = newDC.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
										}
										else
										{
											newDC = newDC.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
										}

										tval1 = newDC;
										if (tempFlag == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind); // uses IMAP
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest); // uses IMAP
										}

										bool tempbval = false;

										try
										{
											if (tempFlag == 1)
											{
												// When ind is 1, names not starting with "inbox"
												// (checked case-insensitively on the first five
												// characters) are examined as "INBOX." + name. For
												// example, "Work" is examined as "INBOX.Work", while
												// "INBOX.Work" and "Inbox" are examined unchanged.
												if (ind == 1)
												{
													string tempStrStart = newDC;
													if (tempStrStart.Length >= 5)
													{
														tempStrStart = newDC.Substring(0, 5);
													}

													if (tempStrStart.ToLower() == "inbox")
													{
														tempbval = ExamineDestFolderMailBee(newDC);
													}
													else
													{
														tempbval = ExamineDestFolderMailBee("INBOX." + newDC);
													}
												}
												else
												{
													tempbval = ExamineDestFolderMailBee(newDC);
												}
											}
											else
											{
												tempbval = ExamineDestFolderImap(newDC);
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.027");
										}

										if (tempbval == false)
										{
											newDC = PrefixImapNamespace(newDC);

											if (tempFlag == 1)
											{
												if (Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind) == 1) // uses IMAP
												{
													// If the namespace-prefixed create fails, the retry
													// uses ConstantsDll.TWO + tval1, which is the name
													// before prefixing, not the prefixed one.
													newDC = ConstantsDll.TWO + tval1;
													Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind);
												}
											}
											else
											{
												if (Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest) == 1) // uses IMAP
												{
													newDC = ConstantsDll.TWO + tval1;
													Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest);
												}
											}
										}
									}
								}
								else
								{
									// With bDF false, the root-based name is created directly,
									// retrying once with ConstantsDll.TWO in front if the first
									// create returns 1.
									if (tempFlag == 1)
									{
										newDC = newDC.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
										if (Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind) == 1) // uses IMAP
										{
											newDC = ConstantsDll.TWO + newDC;
											Constants.class1Obj.CreateIMAPFolderMailBee(ref newDC, objMailBeeDest, ind);
										}
									}
									else
									{
										if (Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest) == 1) // uses IMAP
										{
											newDC = ConstantsDll.TWO + newDC;
											Constants.class1Obj.CreateIMAPFolder(ref newDC, imapClientDest);
										}
									}
								}
							}

							IMAPDestPath = newDC;
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.028");
						}
					}

					// Type 9 gets a new local directory per folder at DFP + THREEONE + folder
					// name. Its path is stored so that the XML files for the folder's messages are
					// written into it.
					if (iExportType == 9)
					{
						try
						{
							string tempFolder = "";

							tempFolder = DFP + ConstantsDll.THREEONE + sForDestrootFile;
							int ij = 1;
							string tmpT = tempFolder;
							// If the directory exists, NINE and a counter are appended to the
							// original name, not to the previous attempt. For example, with X and
							// X + NINE + "1" both taken, X + NINE + "2" is created.
							while (System.IO.Directory.Exists(tempFolder))
							{
								tempFolder = tmpT + ConstantsDll.NINE + ij;
								ij++;
							}
							Directory.CreateDirectory(tempFolder);

							OLMDestPath = tempFolder;
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.029");
						}
					}

					// Type 24 only renames the column headers. Types 25 and 27 rename them and
					// create DFP + Tens + folder name, where their extracted files and CSVs go.
					if (iExportType == 24)
					{
						BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
						});
					}
					else if (iExportType == 25)
					{
						BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
						});

						string tempFolder = DFP;

						tempFolder = tempFolder + Tens + sForDestrootFile;

						try
						{
							Directory.CreateDirectory(tempFolder);
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.037");
						}
					}
					else if (iExportType == 27)
					{
						BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
						});

						string tempFolder = DFP;

						tempFolder = tempFolder + Tens + sForDestrootFile;

						try
						{
							Directory.CreateDirectory(tempFolder);
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.037001");
						}
					}
					else
					{
						// Every other type also gets a local directory at DFP + Tens + folder
						// name, the IMAP types included. The per-message file writers put their
						// files inside it.
						string tempFolder = DFP;

						tempFolder = tempFolder + Tens + sForDestrootFile;

						try
						{
							Directory.CreateDirectory(tempFolder);
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.038");
						}
					}

					// The folder now counts as started for the displayed folder number.
					iFileCountForDispaly++;

					iCurConvertedEMailsPerFolder = 0;

					// Each output kind stores its per-folder handle at iForIndex: the PST folder,
					// the XML directory, the MBOX writer, the CSV paths or the type 8 writer.
					// Every message write finds its target through these lists using locForIndex.
					if (iExportType == 0)
					{
						Constants.class1Obj.inputListFinPSTFolderInfo.Insert(iForIndex, folderInfo_Write);
					}
					if (iExportType == 9)
					{
						Constants.class1Obj.inputListFinOLMFolderInfo.Insert(iForIndex, OLMDestPath);
					}
					if (iExportType == 4)
					{
						Constants.class1Obj.inputListFinMBOXFileInfo.Insert(iForIndex, mboxrdStorageWriter);
					}
					if (iExportType == 7)
					{
						Constants.class1Obj.inputListFinCSVFolderInfo.Insert(iForIndex, strCsvFileName);
						Constants.class1Obj.inputListFinCSVAttFolderInfo.Insert(iForIndex, strCsvAttDir);
					}
					if (iExportType == 8)
					{
						Constants.class1Obj.inputListFinTBFileInfo.Insert(iForIndex, mboxrdStorageWriterTB);
					}

					// The per-folder counters start at zero and the status starts as FOURTWO. The
					// final status is written after the folder's items are done.
					Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");
					Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);

					try
					{
						// The UI is refreshed so the new folder row appears before any item is
						// read.
						BeginInvokeOnMainThread(() =>
						{
							UpdateExportStatus();
						});
					}
					catch (Exception ex)
					{
						string tstr001 = string.Format(TWELVE, ex);
						LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040");
					}

					// Per-folder read state is reset here. bon counts the messages handled in this
					// folder and supplies the type 9 file number.
					mkresp = null;
					iTotalMessages = 0;
					num = 0;
					int bon = 0;
					iFlag1 = 0;

					// Contacts and calendars take their own Graph path and are converted to MAPI
					// items. Mail folders use the raw-message path in the else branch.
					if (IMAPFolderName == "Con" || IMAPFolderName == "Cal")
					{
						// The "Con" or "Cal" prefix is removed from the shared inputListFinFID
						// entry itself. Every later Graph call in this iteration therefore passes
						// the bare folder ID.
						Constants.inputListFinFID[iForIndex]=Constants.inputListFinFID[iForIndex].Remove(0,3);

						if (IMAPFolderName == "Con")
						{
							Microsoft.Graph.Models.ContactCollectionResponse contResp = null;

							// An ID of "0" selects the root contacts collection instead of a named
							// contact folder.
							if(Constants.inputListFinFID[iForIndex]=="0")
							{
								try
								{
									// Task.Run(...).GetAwaiter().GetResult() blocks this worker
									// thread until the Graph call finishes and rethrows the
									// original exception. The catch logs it, and contResp stays
									// null.
									contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRoot()).GetAwaiter().GetResult();
								}
								catch (Exception ex)
								{
									string tstr001 = string.Format(TWELVE, ex);
									LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040090");
								}
								// Network-retry pattern used for every Graph call in this method.
								// When the result is null and ConstantsDll.NetNotAvl is set,
								// RetryUntilNetworkRestoredAsync blocks. If it returns true,
								// NetNotAvlRes equal to 2 sets StopFlag, and any other value makes
								// one more call.
								if (contResp == null && ConstantsDll.NetNotAvl)
								{
									bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
									if (bTobreak == true)
									{
										if (NetNotAvlRes == 2)
										{
											StopFlag = true;
										}
										else
										{
											contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRoot()).GetAwaiter().GetResult();
										}
									}
								}
							}
							else
							{
								try
								{
									contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
								}
								catch (Exception ex)
								{
									string tstr001 = string.Format(TWELVE, ex);
									LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040091");
								}
								if (contResp == null && ConstantsDll.NetNotAvl)
								{
									bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
									if (bTobreak == true)
									{
										if (NetNotAvlRes == 2)
										{
											StopFlag = true;
										}
										else
										{
											contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
										}
									}
								}
							}

							// A second round of the same retry runs if the result is still null.
							// One folder can therefore make up to four contact fetches before
							// giving up.
							if (contResp == null && ConstantsDll.NetNotAvl)
							{
								bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
								if (bTobreak == true)
								{
									if (NetNotAvlRes == 2)
									{
										StopFlag = true;
									}
									else
									{
										if (Constants.inputListFinFID[iForIndex] == "0")
										{
											try
											{
												contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRoot()).GetAwaiter().GetResult();
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040090");
											}
											if (contResp == null && ConstantsDll.NetNotAvl)
											{
												bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
												if (bTobreak == true)
												{
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													}
													else
													{
														contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRoot()).GetAwaiter().GetResult();
													}
												}
											}
										}
										else
										{
											try
											{
												contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040091");
											}
											if (contResp == null && ConstantsDll.NetNotAvl)
											{
												bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
												if (bTobreak == true)
												{
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													}
													else
													{
														contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
													}
												}
											}
										}
									}
								}
							}

							// The contact paging loop handles one page per pass. It ends on a stop
							// request, on the trial cap, when OdataNextLink is empty, or when the
							// next page comes back null.
							if (contResp != null)
							{
								while (contResp.Value != null)
								{
									if (StopFlag == true)
									{
										break;
									}

									// The trial cap is tested before each page, before each item
									// and after each page. Processing therefore stops as soon as
									// the cap is reached, not at the next page boundary.
									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
										{
											break;
										}
									}
									else
									{
										try
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
											{
												break;
											}
										}
										catch
										{ }
									}

									foreach (var mess in contResp.Value)
									{
										if (StopFlag == true)
										{
											break;
										}

										if (iExportType == 24 || iExportType == 25 || iExportType == 27)
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
											{
												break;
											}
										}
										else
										{
											try
											{
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
												{
													break;
												}
											}
											catch
											{ }
										}

										// CreateMapiContactFromGraph fills cItem from the Graph
										// contact through ref. The same MapiContact is then added
										// to the PST, turned into a CSV row, or saved as a .vcf
										// file.
										MapiContact cItem = new MapiContact();

										Constants.class1Obj.CreateMapiContactFromGraph(ref cItem, mess);

										// Type 0 adds the contact to this folder's PST folder,
										// found by index in inputListFinPSTFolderInfo. A failure
										// counts as a failed item both for the folder and for the
										// job.
										if (iExportType == 0)
										{
											try
											{
												Constants.class1Obj.inputListFinPSTFolderInfo[iForIndex].AddMapiMessageItem(cItem);

												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
													iTotConvertedEmailsCount++;

													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040001");
												}
											}
											catch (Exception ex) {
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040002");
												Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
												iTotFailedEmailsCount++;
											}
										}
										else if (iExportType == 7)
										{
											// The initial file contents, strContentsConDll, are
											// written only while strCsvFileName does not exist.
											// Each contact then appends the FOUR separator
											// followed by its own CSV row.
											try
											{
												if (!System.IO.File.Exists(strCsvFileName))
												{
													string fileContents = Constants.class1Obj.strContentsConDll;

													System.IO.File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], fileContents, System.Text.Encoding.UTF8);
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.103");
											}

											string csvStr = string.Empty;
											try
											{
												if (cItem != null)
												{
													csvStr = Constants.class1Obj.GetCSVString(cItem);
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.104");
											}

											try
											{
												System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], FOUR);
												System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], csvStr);
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.105");
												try
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex1)
												{
													string tstr001L = string.Format(TWELVE, ex1);
													LogDll.WriteErrorLog(" " + tstr001L + " in VC.3.106");
												}
											}

											try
											{
												Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
												iTotConvertedEmailsCount++;

												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.107");
											}
										}
										else
										{
											// The remaining types save each contact as a .vcf file
											// named after its trimmed display name, with "/"
											// replaced by "_". If the display name is missing or
											// reading it throws, the current
											// iTotConvertedEmailsCount is used as the name.
											try {
												string tempFileName = iTotConvertedEmailsCount.ToString();

												try
												{
													if (cItem.NameInfo.DisplayName != null && cItem.NameInfo.DisplayName.Length > 0)
													{
														tempFileName = cItem.NameInfo.DisplayName.Trim();
													}

													tempFileName = tempFileName.Replace("/", "_");
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.1070901");

													tempFileName = iTotConvertedEmailsCount.ToString();
												}

												// The path is DFP/folder/name.vcf. On a clash "_1",
												// "_2" and so on are added before the extension, so
												// if "Ann.vcf" is taken the contact is saved as
												// "Ann_1.vcf".
												string strTempPath = DFP + "/" + curFolderList[iForIndex] + "/" + tempFileName + ".vcf";
												int i45 = 1;
												while (System.IO.File.Exists(strTempPath))
												{
													strTempPath = DFP + "/" + curFolderList[iForIndex] + "/" + tempFileName + "_" + i45.ToString() + ".vcf";
													i45++;
												}
												try
												{
													cItem.Save(strTempPath);
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
														iTotConvertedEmailsCount++;

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.10709");
													}
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.107091");
													iTotFailedEmailsCount++;
													Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;

													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});

													// A failed save is counted and the loop moves on to
													// the next contact in the page.
													continue;
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.10709102");
											}
										}
									}

									if (StopFlag == true)
									{
										break;
									}

									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
										{
											break;
										}
									}
									else
									{
										try
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
											{
												break;
											}
										}
										catch
										{ }
									}

									// An empty OdataNextLink means the current page was the last
									// one.
									if (string.IsNullOrEmpty(contResp.OdataNextLink))
									{
										break;
									}

									try
									{
										if (Constants.inputListFinFID[iForIndex] == "0")
										{
											// The current page is kept in prevContResp because a
											// failed fetch overwrites contResp with null. The
											// retry then asks again from the saved page.
											var prevContResp = contResp;
											contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRootNextPage(contResp)).GetAwaiter().GetResult();
											if (contResp == null && ConstantsDll.NetNotAvl)
											{
												bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
												if (bTobreak == true)
												{
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													}
													else
													{
														contResp = Task.Run(() => Constants.class1Obj.GetContactsFromRootNextPage(prevContResp)).GetAwaiter().GetResult();
													}
												}
											}
											if (contResp == null)
											{
												break;
											}
										}
										else
										{
											var prevContResp = contResp;
											contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFoldersNextPage(contResp, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
											if (contResp == null && ConstantsDll.NetNotAvl)
											{
												bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
												if (bTobreak == true)
												{
													if (NetNotAvlRes == 2)
													{
														StopFlag = true;
													}
													else
													{
														contResp = Task.Run(() => Constants.class1Obj.GetContactsFromFoldersNextPage(prevContResp, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
													}
												}
											}
											if (contResp == null)
											{
												break;
											}
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.0400911");
										// Any exception while fetching the next page ends this
										// folder's contact loop.
										break;
									}
								}
							}
						}
						else if (IMAPFolderName == "Cal")
						{
							// Calendar folders have no root case. The stripped ID goes to
							// GetCalendarsFromFolders, with only one network-retry round before
							// paging starts.
							Microsoft.Graph.Models.EventCollectionResponse calResp = null;

							try
							{
								calResp = Task.Run(() => Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
							}
							catch (Exception ex)
							{
								string tstr001 = string.Format(TWELVE, ex);
								LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040091098");
							}
							if (calResp == null && ConstantsDll.NetNotAvl)
							{
								bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
								if (bTobreak == true)
								{
									if (NetNotAvlRes == 2)
									{
										StopFlag = true;
									}
									else
									{
										calResp = Task.Run(() => Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
									}
								}
							}

							if (calResp != null)
							{
								while (calResp.Value != null)
								{
									if (StopFlag == true)
									{
										break;
									}

									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
										{
											break;
										}
									}
									else
									{
										try
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
											{
												break;
											}
										}
										catch
										{ }
									}

									foreach (var mess in calResp.Value)
									{
										if (StopFlag == true)
										{
											break;
										}

										if (iExportType == 24 || iExportType == 25 || iExportType == 27)
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
											{
												break;
											}
										}
										else
										{
											try
											{
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
												{
													break;
												}
											}
											catch
											{ }
										}

										MapiCalendar cItem = new MapiCalendar();

										// CreateMapiCalendarFromGraph fills cItem from the Graph
										// event through ref. The MapiCalendar then follows the
										// same three outputs as contacts: PST, CSV row or single
										// file.
										Constants.class1Obj.CreateMapiCalendarFromGraph(ref cItem, mess);

										if (iExportType == 0)
										{
											try
											{
												Constants.class1Obj.inputListFinPSTFolderInfo[iForIndex].AddMapiMessageItem(cItem);
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
													iTotConvertedEmailsCount++;

													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040001");
												}
											}
											catch (Exception ex) {
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040002");
												Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
												iTotFailedEmailsCount++;
											}
										}
										else if (iExportType == 7)
										{
											try
											{
												if (!System.IO.File.Exists(strCsvFileName))
												{
													// Calendars use strContentsCalDll as the initial
													// contents of the folder's CSV file and
													// GetCalendarCSVString for each row.
													string fileContents = Constants.class1Obj.strContentsCalDll;

													System.IO.File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], fileContents, System.Text.Encoding.UTF8);
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.103");
											}

											string csvStr = string.Empty;
											try
											{
												if (cItem != null)
												{
													csvStr = Constants.class1Obj.GetCalendarCSVString(cItem);
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.104");
											}

											try
											{
												System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], FOUR);
												System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iForIndex], csvStr);
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.105");
												try
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() => {
														UpdateExportStatus();
													});
												}
												catch (Exception ex1)
												{
													string tstr001L = string.Format(TWELVE, ex1);
													LogDll.WriteErrorLog(" " + tstr001L + " in VC.3.106");
												}
											}

											try
											{
												Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
												iTotConvertedEmailsCount++;
												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.107");
											}
										}
										else
										{
											try
											{
												// Calendar files are named after the trimmed
												// subject, with "/" replaced by "_", and fall back
												// to the converted count. They get the .ics
												// extension with the same "_n" clash suffix as
												// contacts.
												string tempFileName = iTotConvertedEmailsCount.ToString();

												try
												{
													if (cItem.Subject != null && cItem.Subject.Length > 0)
													{
														tempFileName = cItem.Subject.Trim();
													}

													tempFileName = tempFileName.Replace("/", "_");
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.10708101");

													tempFileName = iTotConvertedEmailsCount.ToString();
												}

												string strTempPath = DFP + "/" + curFolderList[iForIndex] + "/" + tempFileName + ".ics";
												int i45 = 1;
												while (System.IO.File.Exists(strTempPath))
												{
													strTempPath = DFP + "/" + curFolderList[iForIndex] + "/" + tempFileName + "_" + i45.ToString() + ".ics";
													i45++;
												}
												try
												{
													cItem.Save(strTempPath);
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]++;
													iTotConvertedEmailsCount++;

													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.107081");
													iTotFailedEmailsCount++;
													Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
													continue;
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.3.10708102");
											}
										}
									}

									if (StopFlag == true)
									{
										break;
									}

									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
										{
											break;
										}
									}
									else
									{
										try
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
											{
												break;
											}
										}
										catch
										{ }
									}

									if (string.IsNullOrEmpty(calResp.OdataNextLink))
									{
										break;
									}

									try
									{
										var prevCalResp = calResp;
										// The next calendar page is fetched from the current one.
										// prevCalResp keeps the page for the retry in case the
										// fetch returns null.
										calResp = Task.Run(() => Constants.class1Obj.CalendarFoldersNextPageAsync(Constants.inputListFinFID[iForIndex], calResp)).GetAwaiter().GetResult();
										if (calResp == null && ConstantsDll.NetNotAvl)
										{
											bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
											if (bTobreak == true)
											{
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												}
												else
												{
													calResp = Task.Run(() => Constants.class1Obj.CalendarFoldersNextPageAsync(Constants.inputListFinFID[iForIndex], prevCalResp)).GetAwaiter().GetResult();
												}
											}
										}
										if (calResp == null)
										{
											break;
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.0400911");
										break;
									}
								}
							}
						}
					}
					else
					{
						try
						{
							// A mail folder is read a page of Graph messages at a time. Each
							// message's raw content is then downloaded separately inside the page
							// loop.
							mkresp =Task.Run(() => Constants.class1Obj.GetMailFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
						}
						catch (Exception ex)
						{
							string tstr001 = string.Format(TWELVE, ex);
							LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040100");
						}
						if (mkresp == null && ConstantsDll.NetNotAvl)
						{
							bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
							if (bTobreak == true)
							{
								if (NetNotAvlRes == 2)
								{
									StopFlag = true;
								}
								else
								{
									mkresp = Task.Run(() => Constants.class1Obj.GetMailFromFolders(Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
								}
							}
						}

						// iUidToUse keeps the value of i234 for the whole folder. It is the number
						// recorded in FailedList and passed to ComputeIntermediateProgress for
						// each message.
						int iUidToUse = i234;

						if (mkresp != null)
						{
							// Mail paging loop. Each pass handles one page of messages and fetches
							// the next page at the end of the pass.
							while (mkresp.Value != null)
							{
								if (StopFlag == true)
								{
									break;
								}

								if (iExportType == 24 || iExportType == 25 || iExportType == 27)
								{
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
									{
										break;
									}
								}
								else
								{
									try
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
										{
											break;
										}
									}
									catch
									{ }
								}

								List<string> lAttID = new List<string>();
								List<int> lIndex = new List<int>();

								// An index loop over the page. A break inside it, including one
								// from the try further down, leaves the page; continue skips only
								// the current message.
								for (int i5 = 0; i5 < mkresp.Value.Count; i5++)
								{
									if (StopFlag == true)
									{
										break;
									}

									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
										{
											break;
										}
									}
									else
									{
										try
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
											{
												break;
											}
										}
										catch
										{ }
									}

									var mess = mkresp.Value[i5];

									System.IO.Stream cStream = null;

									try {

										// GetMessageContent returns the raw content stream for one
										// Graph message ID. A null result left after the network
										// retry is counted as a failure just below.
										cStream = Task.Run(() => Constants.class1Obj.GetMessageContent(mess.Id)).GetAwaiter().GetResult();
										if (cStream == null && ConstantsDll.NetNotAvl)
										{
											bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
											if (bTobreak == true)
											{
												if (NetNotAvlRes == 2)
												{
													StopFlag = true;
												}
												else
												{
													cStream = Task.Run(() => Constants.class1Obj.GetMessageContent(mess.Id)).GetAwaiter().GetResult();
												}
											}
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.040101");
										continue;
									}

									// The subject and sent date of a message that could not be
									// downloaded are logged and kept in FailedSub and FailedDate
									// for the folder summary. Either may be missing without
									// stopping the count.
									if (cStream == null)
									{
										try {
											LogDll.WriteErrorLog("Mess.sub:" + mess.Subject);
											FailedSub.Add(mess.Subject);
										}
										catch
										{
										}
										try
										{
											LogDll.WriteErrorLog("Mess.date:" + mess.SentDateTime.ToString());
											FailedDate.Add(mess.SentDateTime.ToString());
										}
										catch
										{
										}

										iTotFailedEmailsCount++;

										try
										{
											Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
											FailedList.Add(iUidToUse);

											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.045");
										}

										continue;
									}

									// The content is copied into a byte array once. bData backs
									// msgStream for the two Aspose loads and is also handed
									// straight to MailBee.
									System.IO.MemoryStream rawMsgStream = new System.IO.MemoryStream();
									cStream.CopyTo(rawMsgStream);
									byte[] bData = rawMsgStream.ToArray();

									if (bData == null)
										continue;

									System.IO.Stream msgStream = new System.IO.MemoryStream(bData);

									MailMessage objMM = new MailMessage();

									try
									{
										// objMM is the Aspose MailMessage that most file exports
										// and the filters use. If it cannot be parsed, the message
										// is counted as failed and skipped.
										objMM = MailMessage.Load(msgStream);
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.045045087");
										iTotFailedEmailsCount++;

										try
										{
											Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
											FailedList.Add(iUidToUse);

											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex1)
										{
											string tstr001L = string.Format(TWELVE, ex1);
											LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.045087");
										}

										continue;
									}

									MapiMessage cMessageMapi = new MapiMessage();

									try
									{
										// MapiMessage.Load reads the same msgStream. If it throws,
										// the MAPI form is built from objMM with default
										// conversion options. Only when both attempts fail is the
										// message counted as failed.
										cMessageMapi = MapiMessage.Load(msgStream);
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.0450087");

										try
										{
											MapiConversionOptions locmc = new MapiConversionOptions();
											cMessageMapi = MapiMessage.FromMailMessage(objMM, locmc);
										}
										catch (Exception ex1)
										{
											string tstr001L = string.Format(TWELVE, ex1);
											LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.0290087");
											iTotFailedEmailsCount++;

											Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
											FailedList.Add(iUidToUse);

											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});

											continue;
										}
									}

									// mimemess is the MailBee copy that the IMAP uploads use. A
									// parse failure is only logged, and the message still goes to
									// the other outputs.
									MailBee.Mime.MailMessage mimemess = new MailBee.Mime.MailMessage();

									try
									{
										mimemess.LoadMessage(bData);
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.042009");
									}

									// IsRead is a nullable bool from Graph, and only true marks
									// the message as read. The upload step turns that into the
									// Seen flag.
									bool isReadFlg = false;

									if (mess.IsRead == true)
									{
										isReadFlg = true;
									}

									string partsS = string.Empty;
									string tstr2200 = string.Empty;

									// This try wraps the rest of the message's handling. A break
									// inside it leaves the page's message loop, not just this
									// message.
									try
									{
										if (StopFlag == true)
										{
											break;
										}

										if (iExportType == 24 || iExportType == 25 || iExportType == 27)
										{
											if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
											{
												break;
											}
										}
										else
										{
											try
											{
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
												{
													break;
												}
											}
											catch
											{ }
										}

										// These snapshots of the folder index and message counter
										// are used by every write for this message.
										int locForIndex = iForIndex;
										int locBon = bon ;

										try
										{
											// A null MAPI message counts as failed and is skipped
											// before any output is attempted.
											if (cMessageMapi == null)
											{
												iTotFailedEmailsCount++;

												try
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
													FailedList.Add(iUidToUse);

													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex1)
												{
													string tstr001L = string.Format(TWELVE, ex1);
													LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.045");
												}

												continue;
											}
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.047");
											LogDll.WriteErrorLog(ConstantsDll.FOURFIVE + iUidToUse.ToString() + ConstantsDll.FOURSIX + sloop);
											iTotFailedEmailsCount++;
											continue;
										}

										MemoryStream memStream = new MemoryStream();

										BeginInvokeOnMainThread(() =>
										{
											UpdateExportStatus();
										});

										try
										{
											// tstr2200 and partsS are assembled only for the
											// error-log context in the catch at the end of the
											// message handling.
											tstr2200 = iUidToUse.ToString();
											partsS = objMM.Subject + Tens + objMM.From + Tens + objMM.Date.ToString();
										}
										catch (Exception ex)
										{
											string tstr001 = string.Format(TWELVE, ex);
											LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.051");
										}

										bool lFlagLoc = true;

										// With T3C1 set, the message must pass the filter before
										// it is written. When iDateType is 2 the filter uses
										// ClientSubmitTime instead of DeliveryTime.
										if(T3C1 == true)
										{
											try
											{
												DateTime tempDT = cMessageMapi.DeliveryTime;

												if(ConstantsDll.iDateType == 2)
												{
													tempDT = cMessageMapi.ClientSubmitTime;
												}
												// CheckMessageSave receives the chosen date, objMM
												// and the filter settings (nsDate1, nsDate2,
												// strFromCtrl, strSubCtrl, the size limit and the
												// other T3C flags). It returns false to skip the
												// message, which then counts neither as converted
												// nor as failed. An exception leaves lFlagLoc true,
												// so the message is still exported.
												lFlagLoc = Constants.class1Obj.CheckMessageSave(tempDT, objMM, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
											}
											catch
											{
											}
										}

										if (lFlagLoc == true)
										{
											try
											{
												try
												{
													// The body encoding is set to UTF-8 before any save
													// from objMM.
													objMM.BodyEncoding = Encoding.UTF8;
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.055");
												}

												// With both T3C2 and T3C22 set, the bodies,
												// attachments and linked resources are cleared from
												// objMM. Only objMM changes here: cMessageMapi and
												// mimemess keep their content.
												if (T3C2 == true && T3C22 == true)
												{
													try
													{
														objMM.Body = "";
														objMM.HtmlBody = "";
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.056");
													}
													try
													{
														if (objMM.Attachments != null && objMM.Attachments.Count > 0) { objMM.Attachments.Clear(); }
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.057");
													}

													try
													{
														if (objMM.LinkedResources != null && objMM.LinkedResources.Count > 0) { objMM.LinkedResources.Clear(); }
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.058");
													}
												}

												// Type 0 adds the MAPI message to this folder's PST
												// folder.
												if (iExportType == 0)
												{
													try
													{
														Constants.class1Obj.inputListFinPSTFolderInfo[locForIndex].AddMessage(cMessageMapi);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.065");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string tstr001L = string.Format(TWELVE, ex1);
															LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.066");
														}

														// On a failed add, the folder is closed out if
														// converted + failed has reached the folder total.
														// For example, with a total of 10, 9 converted and 1
														// failed gives 10 ≥ 10. The status becomes
														// SEVENFIVE, the folder's log is written and the
														// progress bar moves on.
														if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex] >= Constants.class1Obj.TotEMailsPerFolderCountList[locForIndex])
														{
															LogDll.WriteErrorLog("1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :"+ Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex] + "Constants.class1Obj.FailedEMailsPerFolderCountList[index]"+ Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]+ "TotEMailsPerFolderCountList[index]" + Constants.class1Obj.TotEMailsPerFolderCountList[locForIndex]);

															Constants.class1Obj.ExportedStatusList[locForIndex] = ConstantsDll.SEVENFIVE;
															// UpdateLog runs on its own BackgroundWorker with a
															// ThreadParam carrying the folder index, so writing
															// the folder's log entry does not hold up this loop.
															ThreadParam pSend12 = new ThreadParam("", locForIndex, 0);
															BackgroundWorker bk112 = new BackgroundWorker();
															bk112.DoWork += new DoWorkEventHandler(UpdateLog);
															bk112.RunWorkerAsync(pSend12);

															// Progress moves to the end of this folder's share:
															// ProgressValue times (index + 1).
															Progress = ProgressValue * (locForIndex+1);
															BeginInvokeOnMainThread(() =>
															{
																UpdateProgressBar();
															});
														}
														else
														{
															try {
																// Otherwise only the within-folder progress is
																// updated. Under the trial product, reaching 25
																// handled items closes out the folder the same way.
																IntermediateProgress = ComputeIntermediateProgress(locForIndex, iUidToUse);
																BeginInvokeOnMainThread(() =>
																{
																	UpdateIntermediateProgressBar();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.068");
															}

															if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex] >= 25)
															{
																Constants.class1Obj.ExportedStatusList[locForIndex] = ConstantsDll.SEVENFIVE;
																ThreadParam pSend12 = new ThreadParam("", locForIndex, 0);
																BackgroundWorker bk112 = new BackgroundWorker();
																bk112.DoWork += new DoWorkEventHandler(UpdateLog);
																bk112.RunWorkerAsync(pSend12);

																Progress = ProgressValue * (locForIndex + 1);
																BeginInvokeOnMainThread(() =>
																{
																	UpdateProgressBar();
																});
															}
														}
														continue;
													}

													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
														iTotConvertedEmailsCount++;

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.070");
													}
												}
												else if ((iExportType == 1) || (iExportType == 2) || (iExportType == 20) || (iExportType == 21))
												{
													string strTempPath = string.Empty;
													string strDestTemp = string.Empty;
													try
													{
														strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.071");
														strTempPath = iCurConvertedEMailsPerFolder.ToString();
													}
													string tempOutfilepath = "";
													// MakeUniqueEmlOrEmlxPath fills strDestTemp and
													// tempOutfilepath through ref. The save then writes
													// to those paths, with the format chosen by
													// iExportType.
													Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref strDestTemp, DFP, curFolderList[locForIndex], strTempPath, locForIndex, ref tempOutfilepath, iExportType);

													try
													{
														Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref objMM, strDestTemp, tempOutfilepath);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.072");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string tstr001L = string.Format(TWELVE, ex1);
															LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.073");
														}
														continue;
													}
													try
													{
														// Types 1 and 2 count the message as converted right
														// away. Types 20 and 21 only count toward the next
														// upload batch in iUploadCount.
														if (iExportType == 1 || iExportType == 2)
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
															iTotConvertedEmailsCount++;
														}
														else
														{
															iUploadCount++;
														}

														// After every 10 saved messages, and only when no
														// upload thread is running, the batch is handed to
														// the upload thread for type 20 (ThreadDPUpload) or
														// type 21 (ThreadGDUpload). The counter then
														// restarts from 0.
														if (iUploadCount >= 10 && bIsThreadRunning == false)
														{
															if (iExportType == 20)
															{
																ConstantsDll.lUploadFiles.Clear();
																ConstantsDll.iLastUpload = 0;

																// Every file under DFP, in all subdirectories, that
																// matches ConstantsDll.FOURSEVEN is queued in
																// lUploadFiles. iLastUpload is set to 0 so that this
																// batch is not treated as the last.
																var files = Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories);

																foreach (string file in files)
																{
																	ConstantsDll.lUploadFiles.Add(file);
																}

																// bIsThreadRunning is set before the thread starts,
																// so the next 10 messages do not start a second
																// thread. The end-of-folder step polls the same
																// flag.
																bIsThreadRunning = true;
																(new Thread(new ThreadStart(this.ThreadDPUpload))).Start();
																iUploadCount = 0;
															}
															if (iExportType == 21)
															{
																ConstantsDll.lUploadFiles.Clear();
																ConstantsDll.iLastUpload = 0;

																var files = Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories);

																foreach (string file in files)
																{
																	ConstantsDll.lUploadFiles.Add(file);
																}

																bIsThreadRunning = true;
																(new Thread(new ThreadStart(this.ThreadGDUpload))).Start();
																iUploadCount = 0;
															}
														}

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.074");
													}
												}
												else if (iExportType == 3)
												{
													string strTempPath = string.Empty;
													string strDestTemp = string.Empty;
													try
													{
														strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.075");
														strTempPath = iCurConvertedEMailsPerFolder.ToString();
													}

													// Type 3 saves each message as an MSG file at the
													// unique path that MakeUniqueMsgPath fills.
													Constants.class1Obj.MakeUniqueMsgPath(ref strDestTemp, DFP, curFolderList[locForIndex], strTempPath, iCurConvertedEMailsPerFolder);

													try
													{
														Constants.class1Obj.SaveMessageAsMsg(ref objMM, strDestTemp);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.076");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string tstr001L = string.Format(TWELVE, ex1);
															LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.077");
														}
														continue;
													}

													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
														iTotConvertedEmailsCount++;

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.078");
													}
												}
												else if (iExportType == 4)
												{
													// Type 4 appends the message to the MBOX writer
													// stored for this folder at the slot-insert step.
													try
													{
														((MboxStorageWriter)Constants.class1Obj.
														inputListFinMBOXFileInfo[locForIndex]).WriteMessage(objMM);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.080");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string tstr001L = string.Format(TWELVE, ex1);
															LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.081");
														}
														continue;
													}

													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
														iTotConvertedEmailsCount++;

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.082");
													}
												}
												else if ((iExportType == 5) || (iExportType == 6))
												{
													// Type 6 saves each message as MHTML. Type 5 saves
													// HTML and then adds the message headers and
													// attachments to it.
													if (iExportType == 6)
													{
														string strTempPath = string.Empty;
														string strDestTemp2 = string.Empty;
														try
														{
															strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.083");
															strTempPath = iCurConvertedEMailsPerFolder.ToString();
														}
														Constants.class1Obj.MakeUniqueEmlPath(ref strDestTemp2, DFP, strTempPath, curFolderList[locForIndex], iCurConvertedEMailsPerFolder);

														try
														{
															Constants.class1Obj.SaveMessageAsMhtml(objMM, strDestTemp2);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.084");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.085");
															}
															continue;
														}

														try
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
															iTotConvertedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.086");
														}
													}
													else
													{
														try
														{
															string strTempPath = string.Empty;
															string strDestTemp2 = string.Empty;
															try
															{
																strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.087");
																strTempPath = iCurConvertedEMailsPerFolder.ToString();
															}
															string tempStrDestTemp = DFP;

															// GenerateUniqueAttachmentPath fills tempStrDestTemp
															// with the directory for attachments and
															// strDestTemp2 with a free HTML file path.
															Constants.class1Obj.GenerateUniqueAttachmentPath(ref tempStrDestTemp, ref strDestTemp2, DFP, strTempPath, curFolderList[locForIndex], iCurConvertedEMailsPerFolder);

															string strDestTemp = strDestTemp2;

															try
															{
																Constants.class1Obj.SaveMessageAsHtml(objMM, strDestTemp2);
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.088");
																try
																{
																	Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																	iTotFailedEmailsCount++;
																	BeginInvokeOnMainThread(() =>
																	{
																		UpdateExportStatus();
																	});
																}
																catch (Exception ex1)
																{
																	string tstr001L = string.Format(TWELVE, ex1);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.089");
																}
																continue;
															}

															try
															{
																Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
																iTotConvertedEmailsCount++;

																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.090");
															}

															System.IO.File.ReadAllBytes(strDestTemp);
															// AddHeaderAndAttachmentsToHtml rewrites the saved
															// HTML using the MAPI and Aspose forms of the
															// message, placing attachments in tempStrDestTemp.
															Constants.class1Obj.AddHeaderAndAttachmentsToHtml(strDestTemp, cMessageMapi, objMM, tempStrDestTemp);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.091");
														}
													}
												}
												else if (iExportType == 7)
												{
													try
													{
														// The email CSV header, strContentsDll, is written
														// only once per file. Each message then appends FOUR
														// and one row.
														if (!System.IO.File.Exists(strCsvFileName))
														{
															string fileContents = Constants.class1Obj.strContentsDll;

															System.IO.File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[locForIndex], fileContents, System.Text.Encoding.UTF8);
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.092");
													}

													string csvStr = string.Empty;
													try
													{
														// GetCSVStringFromEmail receives the folder's
														// attachment directory, so each row can refer to
														// attachments saved there.
														csvStr = Constants.class1Obj.GetCSVStringFromEmail(cMessageMapi, objMM, Constants.class1Obj.inputListFinCSVAttFolderInfo[locForIndex]);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.093");
													}

													try
													{
														System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[locForIndex], FOUR);
														System.IO.File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[locForIndex], csvStr);
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.094");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string tstr001L = string.Format(TWELVE, ex1);
															LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.095");
														}
														continue;
													}

													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
														iTotConvertedEmailsCount++;

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.097");
													}
												}
												else if (iExportType == 12)
												{
													// Type 12 saves the message as HTML and then lets
													// ExportMessage produce the output at strDestOut
													// from that HTML. strDestAtt is used for the
													// attachments.
													string strDestOut = string.Empty;
													string strTempPath = string.Empty;
													string strDestTemp = string.Empty;
													string strDestAtt = "";
													try
													{
														try
														{
															strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.098");
															strTempPath = iCurConvertedEMailsPerFolder.ToString();
														}

														// PreparePdfExportPaths fills the output path, the
														// intermediate HTML path and the attachment path
														// through ref.
														Constants.class1Obj.PreparePdfExportPaths(ref strDestOut, ref strDestTemp, strTempPath, DFP, curFolderList[locForIndex], ref strDestAtt, locForIndex);

														string strHtmlPath = strDestTemp;

														try
														{
															objMM.BodyEncoding = Encoding.UTF8;
															objMM.Save(strHtmlPath, SaveOptions.DefaultHtml);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.099");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.100");
															}
															continue;
														}

														string strMsgDate = string.Empty;
														try
														{
															strMsgDate = cMessageMapi.DeliveryTime.ToString();
														}
														catch (Exception ex)
														{
															strMsgDate = objMM.Date.ToString();
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.101");
														}

														// ExportMessage returns 0 on success, and only then
														// is the message counted as converted. A non-zero
														// result is not counted as converted or as failed.
														int ret12 = Constants.class1Obj.ExportMessage(strDestOut, cMessageMapi, objMM, strHtmlPath, strDestAtt, bPDFFlag);
														try
														{
															if (ret12 == 0)
															{
																Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
																iTotConvertedEmailsCount++;
															}

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.107");
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.108");
													}
												}
												else if (iExportType == 8)
												{
													try
													{
														// Type 8 appends the message to the folder's writer
														// from inputListFinTBFileInfo. A failure counts as
														// failed for the folder and the job.
														try
														{
															((MboxStorageWriter)Constants.class1Obj.inputListFinTBFileInfo[locForIndex]).WriteMessage(objMM);

															try
															{
																Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
																iTotConvertedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.109");
															}
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.110");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.111");
															}
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.112");
													}
												}
												else if ((iExportType == 14) || (iExportType == 15) || (iExportType == 28) || (iExportType == 18) || (iExportType == 19) || (iExportType == 22)|| (iExportType == 26))
												{
													// The IMAP-style types upload the MailBee copy into
													// IMAPDestPath. boolToDelAfterSent ends true only if
													// one of the upload attempts below succeeds.
													bool boolToDelAfterSent = true;

													try
													{
														// MFlagS carries the \Seen flag text for messages
														// that were read in the source, and is empty
														// otherwise, so unread messages arrive unread.
														string MFlagS = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);

														if (isReadFlg == false) { MFlagS = ""; }

														try
														{
															// UploadDestMessage passes mimemess.Date so the
															// uploaded copy keeps its original date.
															UploadDestMessage(mimemess, IMAPDestPath, MFlagS, mimemess.Date);
															boolToDelAfterSent = true;
														}
														catch (Exception ex)
														{
															boolToDelAfterSent = false;

															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.113");

															// Errors whose text contains a login or connection
															// marker drop the MailBee session and log in again
															// through Tab2MailBeeLoginRe. If the login works,
															// the upload is tried once more.
															if (tstr001.IndexOf("Not yet logged in") != -1 || tstr001.IndexOf(ConstantsDll.FIVEFOUR) != -1 || tstr001.IndexOf(ConstantsDll.FIVEFIVE) != -1 || tstr001.IndexOf(ConstantsDll.FIVESIX) != -1 || tstr001.IndexOf(ConstantsDll.FIVESEVEN) != -1 || tstr001.IndexOf(ConnectionDroppedText) != -1)
															{
																try
																{
																	objMailBeeDest.Disconnect();
																	objMailBeeDest = null;
																}
																catch
																{
																}

																// Tab2MailBeeLoginRe returns 1 when the new login
																// fails. In that case the message is marked as
																// failed without another upload attempt.
																if (Tab2MailBeeLoginRe() == 1)
																{
																	boolToDelAfterSent = false;
																}
																else
																{
																	try
																	{
																		UploadDestMessage(mimemess, IMAPDestPath, MFlagS, mimemess.Date);
																		boolToDelAfterSent = true;
																	}
																	catch (Exception ex2)
																	{
																		string tstr001L = string.Format(TWELVE, ex2);
																		LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.114");
																	}
																}
															}
															else if (tstr001.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || tstr001.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
															{
																Constants.class1Obj.CreateIMAPFolderMailBee(ref IMAPDestPath, objMailBeeDest, ind);

																try
																{
																	UploadDestMessage(mimemess, IMAPDestPath, MFlagS, mimemess.Date);
																	boolToDelAfterSent = true;
																}
																catch (Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.115");
																}
															}
															else
															{
																// For any other error, every attachment is removed
																// by file name and the upload is tried once more
																// with only the message body.
																try
																{
																	List<string> attFileName = new List<string>();
																	foreach (MailBee.Mime.Attachment att in mimemess.Attachments)
																	{
																		attFileName.Add(att.Filename);
																	}

																	foreach (string fileName in attFileName)
																	{
																		mimemess.Attachments.Remove(fileName);
																	}
																}
																catch(Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.116");
																}

																try
																{
																	UploadDestMessage(mimemess, IMAPDestPath, MFlagS, mimemess.Date);
																	boolToDelAfterSent = true;
																}
																catch (Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.117");
																}
															}
														}

														// A message still not uploaded counts as failed and
														// is kept on disk as an EML file instead. The file
														// goes in Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR,
														// under a subfolder named after the target IMAP
														// folder.
														if (boolToDelAfterSent == false)
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});

															try
															{
																string strFilePath2 = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
																strFilePath2 = strFilePath2 + Tens + ConstantsDll.PRODUCTROOTDIR + Tens + ConstantsDll.PRODUCTNAMEDIR + Tens + IMAPDestPath;

																if (!System.IO.Directory.Exists(strFilePath2))
																{
																	System.IO.Directory.CreateDirectory(strFilePath2);
																}

																// The file name is "(display name) address" + NINE +
																// subject + FIVETHREE, with ConstantsDll.TEN
																// replaced by NINE. A clash adds NINE and 1, 2 and
																// so on before FIVETHREE.
																string strNamee = "(" + mimemess.From.DisplayName + ") " + mimemess.From.Email;
																strNamee = strNamee.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
																string strSubb = mimemess.Subject;
																strSubb = strSubb.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
																string strTempPath2 = strFilePath2 + Tens + strNamee + ConstantsDll.NINE + strSubb + ConstantsDll.FIVETHREE;
																int i45 = 1;
																while (System.IO.File.Exists(strTempPath2))
																{
																	strTempPath2 = strFilePath2 + Tens + strNamee + ConstantsDll.NINE + strSubb + ConstantsDll.NINE+i45.ToString()+ ConstantsDll.FIVETHREE;
																	i45++;
																}

																objMM.Save(strTempPath2, SaveOptions.DefaultEml);
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.118");
															}
														}
														else
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
															iTotConvertedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.119");
													}
												}
												else if (iExportType == 13)
												{
													bool boolToDelAfterSent = true;

													String tempFlrpath = IMAPDestPath;

													// Type 13 uploads to "INBOX." + IMAPDestPath when
													// ind is 1, unless the path already starts with
													// "inbox" (any case). This is the same rule used
													// when the folder was examined.
													if (ind == 1)
													{
														string tempStrStart = IMAPDestPath;
														if (tempStrStart.Length >= 5)
														{
															tempStrStart = IMAPDestPath.Substring(0, 5);
														}

														if (tempStrStart.ToLower() == "inbox")
														{
														}
														else
														{
															tempFlrpath = "INBOX." + IMAPDestPath;
														}
													}

													try
													{
														string MFlagS = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);

														if (isReadFlg == false) { MFlagS = ""; }

														try
														{
															UploadDestMessage(mimemess, tempFlrpath, MFlagS, mimemess.Date);
															boolToDelAfterSent = true;
														}
														catch (Exception ex)
														{
															boolToDelAfterSent = false;

															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.121");

															if (tstr001.IndexOf("Not yet logged in") != -1 || tstr001.IndexOf(ConstantsDll.FIVEFOUR) != -1 || tstr001.IndexOf(ConstantsDll.FIVEFIVE) != -1 || tstr001.IndexOf(ConstantsDll.FIVESIX) != -1 || tstr001.IndexOf(ConstantsDll.FIVESEVEN) != -1 || tstr001.IndexOf(ConnectionDroppedText) != -1)
															{
																try
																{
																	objMailBeeDest.Disconnect();
																	objMailBeeDest = null;
																}
																catch
																{
																}

																if (Tab2MailBeeLoginRe() == 1)
																{
																	boolToDelAfterSent = false;
																}
																else
																{
																	try
																	{
																		UploadDestMessage(mimemess, tempFlrpath, MFlagS, mimemess.Date);
																		boolToDelAfterSent = true;
																	}
																	catch (Exception ex2)
																	{
																		string tstr001L = string.Format(TWELVE, ex2);
																		LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.122");
																	}
																}
															}
															else if (tstr001.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || tstr001.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
															{
																// The folder-missing case creates IMAPDestPath
																// itself and then retries the upload with
																// tempFlrpath.
																Constants.class1Obj.CreateIMAPFolderMailBee(ref IMAPDestPath, objMailBeeDest, ind);

																try
																{
																	UploadDestMessage(mimemess, tempFlrpath, MFlagS, mimemess.Date);
																	boolToDelAfterSent = true;
																}
																catch (Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.123");
																}
															}
															else
															{
																try
																{
																	List<string> attFileName = new List<string>();
																	foreach (MailBee.Mime.Attachment att in mimemess.Attachments)
																	{
																		attFileName.Add(att.Filename);
																	}

																	foreach (string fileName in attFileName)
																	{
																		mimemess.Attachments.Remove(fileName);
																	}
																}
																catch (Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.124");
																}

																try
																{
																	UploadDestMessage(mimemess, tempFlrpath, MFlagS, mimemess.Date);
																	boolToDelAfterSent = true;
																}
																catch (Exception ex2)
																{
																	string tstr001L = string.Format(TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.125");
																}
															}
														}

														if (boolToDelAfterSent == false)
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
															iTotFailedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});

															try
															{
																string strFilePath2 = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
																strFilePath2 = strFilePath2 + Tens + ConstantsDll.PRODUCTROOTDIR + Tens + ConstantsDll.PRODUCTNAMEDIR + Tens + IMAPDestPath;

																if (!System.IO.Directory.Exists(strFilePath2))
																{
																	System.IO.Directory.CreateDirectory(strFilePath2);
																}

																string strNamee = "(" + mimemess.From.DisplayName + ") " + mimemess.From.Email;
																strNamee = strNamee.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
																string strSubb = mimemess.Subject;
																strSubb = strSubb.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
																string strTempPath2 = strFilePath2 + Tens + strNamee + ConstantsDll.NINE + strSubb + ConstantsDll.FIVETHREE;
																int i45 = 1;
																while (System.IO.File.Exists(strTempPath2))
																{
																	strTempPath2 = strFilePath2 + Tens + strNamee + ConstantsDll.NINE + strSubb + ConstantsDll.NINE + i45.ToString() + ConstantsDll.FIVETHREE;
																	i45++;
																}

																objMM.Save(strTempPath2, SaveOptions.DefaultEml);
															}
															catch (Exception ex)
															{
																string tstr001 = string.Format(TWELVE, ex);
																LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.126");
															}
														}
														else
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
															iTotConvertedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.127");
													}
												}
												else if (iExportType == 10)
												{
													// Type 10 first saves an intermediate HTML file.
													// ConvertMessageToTxt then produces the text file at
													// the path that MakeTxtPath derives from it.
													try
													{
														string strTempPath = string.Empty;
														string strDestTempTemp = string.Empty;
														try
														{
															strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.130");
															strTempPath = iCurConvertedEMailsPerFolder.ToString();
														}

														string tempStrDestTemp = DFP;

														Constants.class1Obj.GenerateUniqueAttachmentPath(ref tempStrDestTemp, ref strDestTempTemp, DFP, strTempPath, curFolderList[locForIndex], iCurConvertedEMailsPerFolder);

														string strDestTemp2 = strDestTempTemp;

														try
														{
															Constants.class1Obj.SaveMessageAsHtml(objMM, strDestTempTemp);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.131");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.132");
															}
														}
														string temppqw = "";

														Constants.class1Obj.MakeTxtPath(ref temppqw, strDestTempTemp);

														// ConvertMessageToTxt returns 0 on success. Any
														// other value, or an exception while counting, adds
														// to the failed counts.
														int ret22 = Constants.class1Obj.ConvertMessageToTxt(cMessageMapi, tempStrDestTemp, objMM, strDestTemp2, temppqw);
														try
														{
															if (ret22 == 0)
															{
																try
																{
																	Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
																	iTotConvertedEmailsCount++;

																	BeginInvokeOnMainThread(() =>
																	{
																		UpdateExportStatus();
																	});
																}
																catch (Exception ex)
																{
																	string tstr001 = string.Format(TWELVE, ex);
																	LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.133");
																}
															}
															else
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;

																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.134");

															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;

																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.135");
															}
														}

														// The intermediate HTML file is deleted once the
														// text conversion has been attempted.
														if (System.IO.File.Exists(strDestTemp2))
														{
															System.IO.File.Delete(strDestTemp2);
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.137");
													}
												}
												else if (iExportType == 11)
												{
													// Type 11 follows the same HTML-then-convert
													// sequence, with MakeDocPath and
													// ConvertMessageToDoc. The intermediate HTML is
													// deleted at the end.
													try
													{
														string strTempPath = string.Empty;

														string strDestTemp2 = string.Empty;
														try
														{
															strTempPath = Constants.class1Obj.GetSavingName(cMessageMapi, objMM, Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex], SelectedNamingCon);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.140");
															strTempPath = iCurConvertedEMailsPerFolder.ToString();
														}

														string tempStrDestTemp = DFP;

														Constants.class1Obj.GenerateUniqueAttachmentPath(ref tempStrDestTemp, ref strDestTemp2, DFP, strTempPath, curFolderList[locForIndex], iCurConvertedEMailsPerFolder);

														try
														{
															Constants.class1Obj.SaveMessageAsHtml(objMM, strDestTemp2);
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.141");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.142");
															}
														}

														string temppqw = string.Empty;
														if (strDestTemp2.Length > 0)
														{
															temppqw = "";
														}

														Constants.class1Obj.MakeDocPath(ref temppqw, strDestTemp2);

														int ret222 = Constants.class1Obj.ConvertMessageToDoc(cMessageMapi, tempStrDestTemp, objMM, strDestTemp2, temppqw);
														try
														{
															if (ret222 == 0)
															{
																try
																{
																	Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
																	iTotConvertedEmailsCount++;

																	BeginInvokeOnMainThread(() =>
																	{
																		UpdateExportStatus();
																	});
																}
																catch (Exception ex)
																{
																	string tstr001 = string.Format(TWELVE, ex);
																	LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.143");
																}
															}
															else
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;

																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.144");

															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[locForIndex]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(() =>
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex1)
															{
																string tstr001L = string.Format(TWELVE, ex1);
																LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.145");
															}
														}

														if (System.IO.File.Exists(strDestTemp2))
														{
															System.IO.File.Delete(strDestTemp2);
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.146");
													}
												}
												else if (iExportType == 9)
												{
													try
													{
														// Type 9 writes one XML file per message into the
														// folder's directory, numbered by the message
														// counter. For example, the fourth message handled
														// (locBon = 3) is written as FIVENINE + "3" + SIXTY.
														string strDestTemp2 = Constants.class1Obj.inputListFinOLMFolderInfo[locForIndex] + Tens + ConstantsDll.FIVENINE + locBon.ToString() + ConstantsDll.SIXTY;

														Constants.class1Obj.CreateXMLFile(objMM, cMessageMapi, strDestTemp2, Constants.class1Obj.inputListFinOLMFolderInfo[locForIndex], DFP);
														try
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[locForIndex]++;
															iTotConvertedEmailsCount++;

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.150");
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.151");
													}
												}
												else if (iExportType == 24)
												{
													// Type 24 removes attachments from the source
													// messages through Graph. It first collects the IDs
													// of qualifying attachments and then deletes them
													// one by one.
													MapiMessage oMapiMsg=null;

													bool bAttFresh = true;
													bool bAttFilterSize = true;

													// Under the trial product, reaching 20 handled items
													// leaves the message loop for this page.
													if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20) { break; }

													try {
														// CountCheckedMessage records the message as checked
														// for the folder. SettleCheckedMessage reads the
														// checked counts back at the end of the folder.
														CountCheckedMessage(locForIndex);

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch
													{ }

													Microsoft.Graph.Models.AttachmentCollectionResponse attResp= null;

													List<string> lAttList = new List<string>();

													// Attachment metadata is listed through Graph and
													// paged like the folders. Only non-inline
													// attachments are considered.
													attResp =Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mess.Id)).GetAwaiter().GetResult();
													if (attResp == null && ConstantsDll.NetNotAvl)
													{
														bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
														if (bTobreak == true)
														{
															if (NetNotAvlRes == 2)
															{
																StopFlag = true;
															}
															else
															{
																attResp = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mess.Id)).GetAwaiter().GetResult();
															}
														}
													}

													if (attResp != null)
													{
														while (attResp.Value != null)
														{
															for (int i23 = 0; i23 < attResp.Value.Count; i23++)
															{
																var att = attResp.Value[i23];

																if (att.IsInline.Value == false)
																{
																	bool bIseml = false;
																	int index = -1;
																	// The extension is the text after the last dot,
																	// without the dot. An attachment whose content type
																	// equals SIXONE is given the SIXTWO extension no
																	// matter what its name says.
																	index = att.Name.LastIndexOf(".");
																	string tst11 = string.Empty;
																	if (index != -1) { tst11 = att.Name.Substring(index + 1); }

																	if (att.ContentType == ConstantsDll.SIXONE) { bIseml = true; }
																	if (bIseml == true) { tst11 = ConstantsDll.SIXTWO; }

																	// With bFilter5 set, bFilter6 limits removal to
																	// extensions in FilterExt, and bFilter7 applies
																	// IsSizeOverAttachmentLimit against
																	// dTab3AttSizeCheckDouble1.
																	if (bFilter5 == true)
																	{
																		if (bFilter6 == true)
																		{
																			bAttFresh = false;
																			foreach (string tst12 in FilterExt)
																			{
																				if (tst11 == tst12) { bAttFresh = true; break; }
																			}
																		}

																		if (bFilter7 == true)
																		{
																			try
																			{
																				bAttFilterSize = false;
																				bAttFilterSize = Constants.class1Obj.IsSizeOverAttachmentLimit(att.Size.Value, dTab3AttSizeCheckDouble1);
																			}
																			catch (Exception ex)
																			{
																				string tstr001 = string.Format(TWELVE, ex);
																				LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.153");
																			}
																		}

																		// With bFilter8 set, a qualifying attachment is
																		// downloaded and saved under DFP first. The save
																		// result replaces bAttFilterSize, so an attachment
																		// that could not be saved is not queued for removal.
																		if (bFilter8 == true && bAttFresh == true && bAttFilterSize == true)
																		{
																			Microsoft.Graph.Models.Attachment att2 = null;
																			att2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(mess.Id, att.Id)).GetAwaiter().GetResult();
																			if (att2 == null && ConstantsDll.NetNotAvl)
																			{
																				bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
																				if (bTobreak == true)
																				{
																					if (NetNotAvlRes == 2)
																					{
																						StopFlag = true;
																					}
																					else
																					{
																						att2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(mess.Id, att.Id)).GetAwaiter().GetResult();
																					}
																				}
																			}

																			Microsoft.Graph.Models.FileAttachment att3 = att2 as Microsoft.Graph.Models.FileAttachment;
																			string attname = Constants.class1Obj.GetAttName(oMapiMsg, objMM, att.Name, 0, iattNameIndex);
																			bAttFilterSize = Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, sForDestrootFile, attname, att3);
																		}
																	}

																	// Only attachments that passed every active filter
																	// are queued for removal.
																	if (bAttFilterSize == true && bAttFresh == true)
																	{
																		lAttList.Add(att.Id);
																	}
																}
															}

															if (string.IsNullOrEmpty(attResp.OdataNextLink))
															{
																break;
															}

															// The next attachment page is fetched from the
															// current one. prevAttResp keeps the page for the
															// retry in case the fetch returns null.
															var prevAttResp = attResp;
															attResp = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mess.Id, attResp)).GetAwaiter().GetResult();
															if (attResp == null && ConstantsDll.NetNotAvl)
															{
																bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
																if (bTobreak == true)
																{
																	if (NetNotAvlRes == 2)
																	{
																		StopFlag = true;
																	}
																	else
																	{
																		attResp = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mess.Id, prevAttResp)).GetAwaiter().GetResult();
																	}
																}
															}
															if (attResp == null)
															{
																break;
															}
														}
													}

													int iTotAtt = 0;

													// Each queued attachment is removed with
													// markGraphMessageDel, with one network retry. Each
													// success raises bok, the folder's removed count,
													// and the job-wide iTotAttDeletedCount.
													while (iTotAtt < lAttList.Count)
													{
														try
														{
															bool delVal = false;

															delVal = Task.Run(() => Constants.class1Obj.markGraphMessageDel(mess.Id, lAttList[iTotAtt])).GetAwaiter().GetResult();
															if (delVal == false && ConstantsDll.NetNotAvl)
															{
																bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
																if (bTobreak == true)
																{
																	if (NetNotAvlRes == 2)
																	{
																		StopFlag = true;
																	}
																	else
																	{
																		delVal = Task.Run(() => Constants.class1Obj.markGraphMessageDel(mess.Id, lAttList[iTotAtt])).GetAwaiter().GetResult();
																	}
																}
															}

															if (delVal == true)
															{
																bok++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
															}

															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});

															// The trial cap of 20 is also checked after each
															// removal, so at most 20 attachments are removed
															// under the trial product.
															if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20) { break; }
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.156");
														}

														iTotAtt = iTotAtt + 1;
													}
												}
												else if (iExportType == 25)
												{
													// Type 25 collects addresses rather than writing
													// messages. Each new address is written to a CSV and
													// counted in bok and iTotAttDeletedCount, which the
													// trial cap of 20 also reads.
													if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20) { break; }

													// With iExtractAttFlag equal to 1, only messages
													// that have attachments are scanned for addresses.
													if (iExtractAttFlag == 1)
													{
														if (objMM.Attachments == null || objMM.Attachments.Count <= 0)
														{
															continue;
														}
													}

													CountCheckedMessage(locForIndex);

													if (objMM.From != null && !string.IsNullOrEmpty(objMM.From.Address))
													{
														try
														{
															if (iSingleCsv == 1)
															{
																// In single-CSV mode, an address is written to the
																// one file at
																// filePathExportEmail/fileNameExportEmail only if
																// none of the five "F" lists holds it. This keeps an
																// address found in From, To, Cc, Bcc or the body
																// from being written twice.
																if (Constants.class1Obj.FindFileInFromFList(objMM.From.Address) == false && Constants.class1Obj.FindFileInToFList(objMM.From.Address) == false && Constants.class1Obj.FindFileInCcFList(objMM.From.Address) == false && Constants.class1Obj.FindFileInBccFList(objMM.From.Address) == false && Constants.class1Obj.FindFileInBodyFList(objMM.From.Address) == false)
																{
																	Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, objMM.From);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.FromListF.Add(objMM.From.Address);
																}
															}
															else
															{
																if (Constants.class1Obj.FindFileInFromFList(objMM.From.Address) == false)
																{
																	// Otherwise each folder gets From.csv, To.csv,
																	// Cc.csv, Bcc.csv and Body.csv under MainPath + Tens
																	// + folder name. Duplicates are checked only within
																	// the matching list.
																	Constants.class1Obj.writeEmailAddr(MainPath + Tens + curFolderList[locForIndex], "From.csv", objMM.From);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.FromListF.Add(objMM.From.Address);
																}
															}
														}
														catch (Exception ex)
														{
															string tstr001 = string.Format(TWELVE, ex);
															LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.161");
														}
													}
													try
													{
														MailAddressCollection coll = new MailAddressCollection();
														// To, CC and Bcc recipients are compared and stored
														// by their MailAddress.ToString() text, whereas the
														// sender is compared by its Address.
														foreach (MailAddress tstrF1 in objMM.To)
														{
															if (iSingleCsv == 1)
															{
																if (Constants.class1Obj.FindFileInFromFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInToFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInCcFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBccFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBodyFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.ToListF.Add(tstrF1.ToString());
																}
															}
															else
															{
																if (Constants.class1Obj.FindFileInToFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(MainPath + Tens + curFolderList[locForIndex], "To.csv", tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.ToListF.Add(tstrF1.ToString());
																}
															}
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.162");
													}
													try
													{
														MailAddressCollection coll = new MailAddressCollection();
														foreach (MailAddress tstrF1 in objMM.CC)
														{
															if (iSingleCsv == 1)
															{
																if (Constants.class1Obj.FindFileInFromFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInToFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInCcFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBccFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBodyFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.CcListF.Add(tstrF1.ToString());
																}
															}
															else
															{
																if (Constants.class1Obj.FindFileInCcFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(MainPath + Tens + curFolderList[locForIndex], "Cc.csv", tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.CcListF.Add(tstrF1.ToString());
																}
															}
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.164");
													}
													try
													{
														MailAddressCollection coll = new MailAddressCollection();
														foreach (MailAddress tstrF1 in objMM.Bcc)
														{
															if (iSingleCsv == 1)
															{
																if (Constants.class1Obj.FindFileInFromFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInToFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInCcFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBccFList(tstrF1.ToString()) == false && Constants.class1Obj.FindFileInBodyFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.BccListF.Add(tstrF1.ToString());
																}
															}
															else
															{
																if (Constants.class1Obj.FindFileInBccFList(tstrF1.ToString()) == false)
																{
																	Constants.class1Obj.writeEmailAddr(MainPath + Tens + curFolderList[locForIndex], "Bcc.csv", tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.BccListF.Add(tstrF1.ToString());
																}
															}
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.165");
													}
													try
													{
														// GetEmailFromMessageBody adds the addresses found
														// in the body to BodyList. BodyList is cleared only
														// at the start of each folder, so it grows across
														// messages, and the BodyListF check keeps repeats
														// out of the CSV.
														Constants.class1Obj.GetEmailFromMessageBody(objMM.Body);
														foreach (string tstrF1 in Constants.class1Obj.BodyList)
														{
															if (iSingleCsv == 1)
															{
																if (Constants.class1Obj.FindFileInFromFList(tstrF1) == false && Constants.class1Obj.FindFileInToFList(tstrF1) == false && Constants.class1Obj.FindFileInCcFList(tstrF1) == false && Constants.class1Obj.FindFileInBccFList(tstrF1) == false && Constants.class1Obj.FindFileInBodyFList(tstrF1) == false)
																{
																	Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, (MailAddress)tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.BodyListF.Add(tstrF1);
																}
															}
															else
															{
																if (Constants.class1Obj.FindFileInBodyFList(tstrF1) == false)
																{
																	Constants.class1Obj.writeEmailAddrFromBody(MainPath + Tens + curFolderList[locForIndex], "Body.csv", tstrF1);
																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	Constants.class1Obj.BodyListF.Add(tstrF1);
																}
															}
														}
													}
													catch (Exception ex)
													{
														string tstr001 = string.Format(TWELVE, ex);
														LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.166");
													}
												}
												else if (iExportType == 27)
												{
													// Type 27 saves non-inline attachments under DFP and
													// leaves the messages unchanged. Each saved
													// attachment counts toward bok, iTotAttDeletedCount
													// and iTotAttDeletedEmailsCount.
													MapiMessage oMapiMsg = null;
													bool bIseml=true;
													bool bAttFilterSize = true;

													if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20) { break; }

													try
													{
														CountCheckedMessage(locForIndex);

														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch
													{ }

													Microsoft.Graph.Models.AttachmentCollectionResponse attResp = null;

													attResp = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mess.Id)).GetAwaiter().GetResult();
													if (attResp == null && ConstantsDll.NetNotAvl)
													{
														bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
														if (bTobreak == true)
														{
															if (NetNotAvlRes == 2)
															{
																StopFlag = true;
															}
															else
															{
																attResp = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(mess.Id)).GetAwaiter().GetResult();
															}
														}
													}

													if (attResp != null)
													{
														while (attResp.Value != null)
														{
															for (int i23 = 0; i23 < attResp.Value.Count; i23++)
															{
																var att = attResp.Value[i23];

																if (att.IsInline.Value == false)
																{
																	bool bIseml2 = false;
																	int index = -1;
																	index = att.Name.LastIndexOf(".");
																	string tst11 = string.Empty;
																	// Here the extension keeps its leading dot, so the
																	// FilterExt entries are compared against text such
																	// as ".pdf" for this type.
																	if (index != -1) { tst11 = att.Name.Substring(index); }

																	if (att.ContentType == ConstantsDll.SIXONE) { bIseml2 = true; }
																	if (bIseml2 == true) { tst11 = ConstantsDll.SIXTWO; }

																	if (bFilter5 == true)
																	{
																		if (bFilter6 == true)
																		{
																			bIseml = false;
																			foreach (string tst12 in FilterExt)
																			{
																				if (tst11 == tst12) { bIseml = true; break; }
																			}
																		}

																		if (bFilter7 == true)
																		{
																			try
																			{
																				bAttFilterSize = false;
																				bAttFilterSize = Constants.class1Obj.IsSizeOverAttachmentLimit(att.Size.Value, dTab3AttSizeCheckDouble1);
																			}
																			catch (Exception ex)
																			{
																				string tstr001 = string.Format(TWELVE, ex);
																				LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.153");
																			}
																		}

																		// With bFilter5 set, an attachment that fails the
																		// extension or size filter is skipped. Without
																		// bFilter5, every non-inline attachment is saved.
																		if (bIseml != true || bAttFilterSize != true)
																		{
																			continue;
																		}
																	}

																	Microsoft.Graph.Models.Attachment att2 = null;
																	att2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(mess.Id, att.Id)).GetAwaiter().GetResult();
																	if (att2 == null && ConstantsDll.NetNotAvl)
																	{
																		bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
																		if (bTobreak == true)
																		{
																			if (NetNotAvlRes == 2)
																			{
																				StopFlag = true;
																			}
																			else
																			{
																				att2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(mess.Id, att.Id)).GetAwaiter().GetResult();
																			}
																		}
																	}

																	Microsoft.Graph.Models.FileAttachment att3 = att2 as Microsoft.Graph.Models.FileAttachment;
																	string attname = Constants.class1Obj.GetAttName(oMapiMsg, objMM, att.Name, 0, iattNameIndex);
																	// An attachment that SaveGraphAttachmentToFolder
																	// reports as not saved is skipped and not counted.
																	if (Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, sForDestrootFile, attname, att3) == false)
																	{
																		continue;
																	}

																	bok++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[locForIndex] = bok;
																	iTotAttDeletedEmailsCount++;

																	if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20) { break; }
																}
															}

															if (string.IsNullOrEmpty(attResp.OdataNextLink))
															{
																break;
															}

															var prevAttResp = attResp;
															attResp = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mess.Id, attResp)).GetAwaiter().GetResult();
															if (attResp == null && ConstantsDll.NetNotAvl)
															{
																bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
																if (bTobreak == true)
																{
																	if (NetNotAvlRes == 2)
																	{
																		StopFlag = true;
																	}
																	else
																	{
																		attResp = Task.Run(() => Constants.class1Obj.GetAttachmentRef(mess.Id, prevAttResp)).GetAwaiter().GetResult();
																	}
																}
															}
															if (attResp == null)
															{
																break;
															}
														}
													}
												}

												// Within-folder progress is refreshed after each
												// message, except for the upload types 20 and 21.
												try
												{
													if (iExportType != 20 && iExportType != 21)
													{
														IntermediateProgress = ComputeIntermediateProgress(locForIndex, iUidToUse);
														BeginInvokeOnMainThread(() =>
														{
															UpdateIntermediateProgressBar();
														});
													}
												}
												catch (Exception ex)
												{
													string tstr001 = string.Format(TWELVE, ex);
													LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.169");
												}

												if (StopFlag == true)
												{
													break;
												}
											}
											catch (Exception ex)
											{
												string tstr001 = string.Format(TWELVE, ex);
												LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.170");
											}

											// bon advances for each message that reaches the end
											// of the output step, including skipped and failed
											// ones. This keeps the type 9 file numbers distinct.
											bon++;
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.171");
										try
										{
											string tstr001L1 = ConstantsDll.SEVENTHREE + iTotalMessages.ToString();
											if (partsS.Length > 0)
											{
												string tstr001L = ConstantsDll.SEVENFOUR + tstr2200.ToString() + "(" + partsS + ConstantsDll.TENTWOEIGHT;
											}
										}
										catch (Exception ex1)
										{
											string tstr001L = string.Format(TWELVE, ex1);
											LogDll.WriteErrorLog(" " + tstr001L + " in VC.1.172");
										}
									}

									try
									{
										if (iExportType != 20 && iExportType != 21)
										{
											IntermediateProgress = ComputeIntermediateProgress(iForIndex, iUidToUse);
											BeginInvokeOnMainThread(() =>
											{
												UpdateIntermediateProgressBar();
											});
										}
									}
									catch (Exception ex)
									{
										string tstr001 = string.Format(TWELVE, ex);
										LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.173");
									}
								}

								// After each page the loop checks for a stop request, the trial
								// cap and the end of the pages before fetching the next page.
								if (StopFlag == true)
								{
									break;
								}

								if(iExportType == 24 || iExportType == 25 || iExportType == 27)
								{
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
									{
										break;
									}
								}
								else
								{
									try
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
										{
											break;
										}
									}
									catch
									{ }
								}

								if (string.IsNullOrEmpty(mkresp.OdataNextLink))
								{
									break;
								}

								try
								{
									var prevMkresp = mkresp;
									// The next mail page is fetched from the current one.
									// prevMkresp keeps the page for the network retry.
									mkresp = Task.Run(() => Constants.class1Obj.GetMailFromFoldersNextPage(mkresp, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
									if (mkresp == null && ConstantsDll.NetNotAvl)
									{
										bool bTobreak = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();
										if (bTobreak == true)
										{
											if (NetNotAvlRes == 2)
											{
												StopFlag = true;
											}
											else
											{
												mkresp = Task.Run(() => Constants.class1Obj.GetMailFromFoldersNextPage(prevMkresp, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
											}
										}
									}
									if (mkresp == null)
									{
										break;
									}
								}
								catch(Exception ex)
								{
									string tstr001 = string.Format(TWELVE, ex);
									LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.04010231");
									break;
								}

								iFlag1 = 0;
							}
						}
					}

					// End-of-folder step for type 20, run once per folder. It waits for a running
					// batch upload, then calls the final DropBoxImplDll save with iLastUpload set
					// to 1.
					if (iExportType == 20)
					{
						int timw = 0;
						while (bIsThreadRunning == true)
						{
							// The wait polls bIsThreadRunning every FIHUDL milliseconds and gives
							// up after ONTHDL + 1 polls, so a stuck upload cannot block the job
							// for ever.
							if (timw > ConstantsDll.ONTHDL) { break; }
							Thread.Sleep(ConstantsDll.FIHUDL);
							timw++;
						}

						ConstantsDll.iLastUpload = 1;

						DropBoxImplDll.StartDropBoxSaving();

						// Constants.nSObject is set to this controller after the final save call,
						// so that other code referring to it reaches this controller.
						Constants.nSObject = this;

						// Files in PathForDropBox (top level only) that match
						// ConstantsDll.SEVENSEVEN lose their last seven characters. For example, a
						// name ending in a seven-character tag becomes the same name without that
						// tag.
						var files = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);

						int q = 0;

						foreach (string file in files)
						{
							if (System.IO.File.Exists(file))
							{
								string temp = file;
								temp = file.Remove(file.Length - 7);

								System.IO.File.Move(file, temp);
								q++;
							}
						}
						// If no file matched, PathForDropBox is deleted together with everything
						// in it.
						if (q == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// Type 21 repeats the type 20 end-of-folder step, calling
					// GoogleDriveAPIV3Dll.upload for the final upload.
					if (iExportType == 21)
					{
						int timw = 0;
						while (bIsThreadRunning == true)
						{
							if (timw > ConstantsDll.ONTHDL) { break; }
							Thread.Sleep(ConstantsDll.FIHUDL);
							timw++;
						}

						ConstantsDll.iLastUpload = 1;

						GoogleDriveAPIV3Dll.upload();

						Constants.nSObject = this;
						var files = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);

						int q = 0;
						foreach (string file in files)
						{
							if (System.IO.File.Exists(file))
							{
								string temp = file;
								temp = file.Remove(file.Length - 7);

								System.IO.File.Move(file, temp);
								q++;
							}
						}

						if (q == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// The folder's final status is SEVENEIGHT when the user stopped, SEVENNINE
					// when iFlag1 is 2, and SEVENFIVE otherwise.
					if(StopFlag==true)
					{ Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT; }
					else if (iFlag1 == 2)
					{
						Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
					}
					else
					{ Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE; }

					// Progress moves to the end of this folder's share. For example, with
					// ProgressValue 25, finishing index 1 sets Progress to 50.
					Progress = ProgressValue * (iForIndex + 1);
					BeginInvokeOnMainThread(() =>
					{
						UpdateProgressBar();
					});

					// Folder summary in the log: the folder name, then the converted or checked
					// count, the failed count, any failure details, the total and the per-type
					// count held in bok.
					LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);

					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						// SettleCheckedMessage finishes the checked-message bookkeeping for the
						// extraction types before their count is logged.
						SettleCheckedMessage();

						LogDll.WriteLog(ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
					}
					else
					{
						LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
					}

					LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]);

					try
					{
						// The failed subjects and dates are listed only when more than one message
						// failed. FailedSub and FailedDate are read by the same index, and a
						// missing date entry is skipped.
						if (FailedSub.Count > 1)
						{
							LogDll.WriteLog("Messages failed: ");
							int ij = 0;
							foreach (string iG in FailedSub)
							{
								try
								{
									LogDll.WriteLog("Message Sub: " + FailedSub[ij]);
								}
								catch
								{
								}
								try
								{
									LogDll.WriteLog("Message Date: " + FailedDate[ij]);
								}
								catch
								{
								}
								LogDll.WriteLog("\n\n");
								ij++;
							}
						}
					}
					catch
					{
					}

					// The NewFailedList entries are joined as "a, b, c" after the EIGHTFOUR text.
					if (NewFailedList.Count > 0)
					{
						string temp6E = "";
						foreach(int i1234 in NewFailedList)
						{
							if (temp6E.Length < 1)
							{
								temp6E = i1234.ToString();
							}
							else
							{
								temp6E = temp6E + ", " + i1234.ToString();
							}
						}

						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + temp6E);
					}

					if (iLibFlag == 2 && FailedList.Count > 0)
					{
						string temp6E = "";
						foreach (int i1234 in NewFailedList)
						{
							if (temp6E.Length < 1)
							{
								temp6E = i1234.ToString();
							}
							else
							{
								temp6E = temp6E + ", " + i1234.ToString();
							}
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + temp6E);
					}

					// The folder total comes from TotEMailsPerFolderCountList, which was filled
					// before the job started.
					LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex]);

					// bok is logged under a different label for each extraction type: removed
					// attachments for 24, addresses for 25 and saved attachments for 27.
					if(iExportType == 24)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSIX + bok.ToString());
					}
					if (iExportType == 25)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + bok.ToString());
					}
					if (iExportType == 27)
					{
						LogDll.WriteLog(ConstantsDll.TENNINTEEN + bok.ToString());
					}
					LogDll.WriteLog(ConstantsDll.SIX);
					LogDll.WriteLog(FOUR);

					// Both counters advance once for every folder that reaches the end of the loop
					// body.
					iCurMsgFilesCount++;
					iForIndex++;
				}

				// Sessions are closed once after all folders. The destination MailBee connection
				// is disposed when it exists, and a failure here is only logged.
				try
				{
					if (iLibFlag == 1 && imapSess != null)
					{
						imapSess.Disconnect();
					}
					if (iLibFlag == 2 && imapClientSrc != null)
					{
						imapClientSrc.Dispose();
					}

					if (objMailBeeDest != null)
					{
						objMailBeeDest.Dispose();
					}
				}
				catch (Exception ex)
				{
					string tstr001 = string.Format(TWELVE, ex);
					LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.271");
				}

				// bMainThreadComplete is set before MainThreadCompleteProc is posted, so the main
				// thread sees it already true when that procedure runs.
				bMainThreadComplete = true;
				BeginInvokeOnMainThread(() =>
				{
					MainThreadCompleteProc();
				});

				BeginInvokeOnMainThread(() =>
				{
					EnableStartBackupButton();
				});
			}
			catch (Exception ex)
			{
				// Failures that reach this catch end the job without MainThreadCompleteProc. Only
				// the start button is re-enabled.
				string tstr001 = string.Format(TWELVE, ex);
				LogDll.WriteErrorLog(" " + tstr001 + " in VC.1.272");

				BeginInvokeOnMainThread(() =>
				{
					EnableStartBackupButton();
				});
			}
		}
	}
}

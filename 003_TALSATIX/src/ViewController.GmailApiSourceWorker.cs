/*
 * Exports mail from a Gmail source to the format chosen by iExportType, running as a
 * BackgroundWorker DoWork handler. It connects through GmailApiSource, either to the signed-in
 * account or, for an admin run, impersonating each listed Workspace user. It prepares a
 * destination such as a PST, MBOX, Thunderbird tree, IMAP, Graph or local folder, then walks
 * Constants.class1Obj.inputListFin one folder at a time. Each message is downloaded, filtered and
 * written, and shared per-folder lists indexed by iForIndex are updated. UI work is posted with
 * BeginInvokeOnMainThread, and the method ends by disconnecting and signalling completion.
 */
using System;
using AppKit;
using Foundation;
using Aspose.Email;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Mapi;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using MailBee.ImapMail;
using MailBee.Mime;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
		/// <summary>
		/// Runs on a worker thread, so every UI change below goes through BeginInvokeOnMainThread.
		/// Control leaves early in three cases: PST creation fails, the Gmail connection fails, or
		/// iExportType is 24. Otherwise the folder loop runs to its end or to a break, and the
		/// closing block disconnects and calls MainThreadCompleteProc. An exception that escapes
		/// the large try block skips those closing calls. In that case the outer catch only logs
		/// the error and re-enables the start button.
		/// </summary>
		void bkThreadTab4Next_DoWorkSourceGmail(object sender, DoWorkEventArgs eArgs)
		{
			// Gmail as source: the signed-in account or Google Workspace mailboxes (admin).
			string strDelim = ConstantsDll.TEN;
			// Fixed at 1 in this method, so each later iDestDelimIfApi == 1 test takes the MailBee
			// branch (objMailBeeDest, MailBeeDelimeterDest) and not the imapClientDest branch.
			int iDestDelimIfApi = 1;
			// The temporary directory is where the IMAP upload path writes and rereads an EML copy
			// of each message (strTP + ConstantsDll.SEVENSIX).
			string strTP = System.IO.Path.GetTempPath();
			string strMacModel = string.Empty;
			string sw1 = string.Empty;
			string sw2 = string.Empty;
			string sw3 = string.Empty;
			// libOk and the machine strings keep their defaults of false and empty if the hardware
			// probe throws, because the catch below is empty. The log report still starts with
			// those defaults.
			bool libOk = false;
			try
			{
				libOk = Constants.class1Obj.IsAppleSiliconHardware();
				Constants.class1Obj.GetMcInfoSw(ref strMacModel, ref sw1, ref sw2, ref sw3);
			}
			catch
			{
			}
			try
			{
				// A failure to start the log report is only written to the error log. The export
				// goes on without it.
				BeginSavingLogReport(strMacModel, libOk);
			}
			catch (Exception ex)
			{
				string strErr = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" "+strErr+" in VC.1.001");
			}
			// Everything from here to the end of the export sits in one try block. An exception
			// that is not caught inside lands in the final catch, which logs it and re-enables the
			// start button.
			try
			{
				var strExportTypeTemp = Constants.class1Obj.GetExportTypeString(iExportType);
				LogDll.WriteLog(ConstantsDll.THREE + strExportTypeTemp);
				LogDll.WriteLog(ConstantsDll.FOUR);
				// Resets run-wide counters and upload bookkeeping that the progress and upload
				// code read, so that values from an earlier run do not carry over.
				ThreadInitializaion();
				ConstantsDll.iFileIndexForProgress = 0;
				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear();
				iUploadCount = 0;
				bIsThreadRunning = false;
				// One timestamp, for example "05-Mar-2024_14-30-00", names this run. It is used
				// for the run folder under PRODUCTROOTDIR, the PST root folder, the Thunderbird
				// tree and ConstantsDll.RootPathForDropBox.
				string RTFN = System.DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
				PersonalStorage destPST = null;
				folderInfo_Write = null;
				Aspose.Email.Storage.Pst.FolderInfo fo = null;
				ConstantsDll.strDestRoot = strDestFilePathTab3;
				string parentFol = string.Empty;
				// For a PST export, the code first looks for an unused file name. It tries DFP +
				// TEN + PRODUCTROOTDIR + ELEVEN. If that file exists, it appends NINE and a
				// counter starting at 1. If the base name and the "…NINE1" name both exist, the
				// loop stops at "…NINE2".
				if (iExportType == 0)
				{
					string RTFN1 = RTFN;
					string PSTPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.ELEVEN;
					int iPstNum = 1;
					while (File.Exists(PSTPath))
					{
						PSTPath = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + iPstNum + ConstantsDll.ELEVEN;
						iPstNum++;
					}
					try
					{
						// A result of 1 from CreatePstFile ends the method at once. The exception
						// path below instead tells the UI through OnExportCompleteInCaseOfError.
						if (Constants.class1Obj.CreatePstFile(ref destPST, PSTPath, ref folderInfo_Write, RTFN1) == 1)
						{
							return;
						}
						// fo keeps the PST root folder. Each folder iteration resets
						// folderInfo_Write to it, so OpenOrCreatePstFolderPath always resolves the
						// folder path from the root and not from the previous folder.
						fo = folderInfo_Write;
					}
					catch (Exception ex)
					{
						string strErr = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" "+strErr+" in VC.1.002");
						BeginInvokeOnMainThread(() =>
						{
							OnExportCompleteInCaseOfError();
						});
						return;
					}
				}
				// When bDF is false, destination folders are nested under a single run folder,
				// PRODUCTROOTDIR + NINE + RTFN, which is created here. When bDF is true, the
				// source names are reused directly on the destination.
				if (!bDF)
				{
					// For the Graph-style types 16, 17 and 23, CreateFolderOut returns the
					// identifier kept in parentFol. Later folders use it as the parent for created
					// messages. If it stays empty, each message in those types counts as failed.
					if (iExportType == 16 || iExportType == 17 || iExportType == 23)
					{
						string dir = RTFN;
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE +  dir;
						try
						{
							parentFol = Constants.class1Obj.CreateFolderOut(DFP);
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.SE050");
						}
					}
					if (iExportType == 14 || iExportType == 15 || iExportType == 18 || iExportType == 19 || iExportType == 28 || iExportType == 22 || iExportType == 26)
					{
						string dir = RTFN;
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + dir;
						try
						{
							// Type 18 uses the bare timestamp as DFP, and no folder is created at
							// this point. For type 18 the folder is made per source folder further
							// down, after truncation.
							if (iExportType == 18)
							{
								DFP = dir;
							}
							else
							{
								if (iDestDelimIfApi == 1)
								{
									// The folder is created once. If CreateIMAPFolderMailBee
									// returns 1, DFP is prefixed with ConstantsDll.TWO and
									// creation is tried again. The ref parameter lets the helper
									// rewrite DFP, so the final DFP is the name that was actually
									// used.
									if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
									{
										DFP = ConstantsDll.TWO + DFP;
										Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
									}
								}
								else
								{
									if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
									{
										DFP = ConstantsDll.TWO + DFP;
										Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
									}
								}
							}
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.003");
						}
					}
					if (iExportType == 13)
					{
						string dir = RTFN;
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + dir;
						try
						{
							if (iDestDelimIfApi == 1)
							{
								// When the destination delimiter reported by MailBee equals
								// ConstantsDll.THIRTEEN, DFP is rebuilt from PRODUCTROOTDIR, NINE
								// and RTFN before the create-and-retry sequence.
								if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
								{
									DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + RTFN;
								}
								if (Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolderMailBee(ref DFP, objMailBeeDest, ind);
								}
							}
							else
							{
								if (imapClientDest.Delimiter == ConstantsDll.THIRTEEN)
								{
									DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + RTFN;
								}
								if (Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest) == 1)
								{
									DFP = ConstantsDll.TWO + DFP;
									Constants.class1Obj.CreateIMAPFolder(ref DFP, imapClientDest);
								}
							}
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.004");
						}
					}
				}
				MboxrdStorageWriter mboxrdStorageWriterRoot = null;
				// For a Thunderbird export, the profile path comes from FindThunderbirdPath. The
				// value ConstantsDll.TWOTHREE makes it fall back to DFP. An empty path sets
				// flag12, and per-folder setup then builds under DFP instead of TBPP.
				if (iExportType == 8)
				{
					string path = Constants.class1Obj.FindThunderbirdPath();
					if (path == ConstantsDll.TWOTHREE)
					{
						path = DFP;
					}
					try
					{
						if (path.Length > 0)
						{
							TBPP = path;
							if (TBPP.Length > 0)
							{
								String dir = RTFN;
								String tempPath = TBPP;
								// TBPP becomes the run directory (path + TEN + PRODUCTROOTDIR +
								// NINE + RTFN + FOURTEEN), and DFP is pointed at it as well. A
								// root mbox file with the same name minus the FOURTEEN suffix is
								// created beside it.
								TBPP = TBPP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + dir + ConstantsDll.FOURTEEN;
								strDestFilePathForDisplay = TBPP;
								DFP = TBPP;
								try
								{
									Directory.CreateDirectory(TBPP);
								}
								catch (Exception ex)
								{
									string str = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" "+str+" in VC.1.005");
								}
								if (Directory.Exists(TBPP))
								{
									try
									{
										string fileName = tempPath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + dir;
										try
										{
											// The root writer is opened on a new FileStream in
											// Create mode, so an existing file with that name is
											// truncated. Failures are logged and the export
											// continues without a root writer.
											mboxrdStorageWriterRoot = new MboxrdStorageWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write), false);
										}
										catch (Exception ex)
										{
											string str = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+str+" in VC.1.006");
											if (mboxrdStorageWriterRoot != null)
											{
												mboxrdStorageWriterRoot.Dispose();
											}
										}
									}
									catch (Exception ex)
									{
										string str = string.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" "+str+" in VC.1.007");
									}
								}
							}
							else
							{
								flag12 = 1;
							}
						}
						else
						{
							flag12 = 1;
						}
					}
					catch (Exception ex)
					{
						string str = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" "+str+" in VC.1.008");
					}
				}
				// Clears the writer, stream and counters used by the folder loop. Each of these
				// belongs to the object and would otherwise hold values from a previous run.
				mboxrdStorageWriter = null;
				writeStream = null;
				iForIndex = 0;
				IntermediateProgress = 0;
				iCurMsgFilesCount = 0;
				iFileCountForDispaly = 0;
				iCurThreadCount = 0;
				string strUser = string.Empty;
				bool bConnected = false;
				// An admin run connects as the first mailbox in inputListAEmail, or as an empty
				// user if the list is empty. That user is remembered in strUser, so the per-folder
				// switch below reconnects only when the mailbox changes.
				if (IsGmailAdminSource())
				{
					strUser = (Constants.class1Obj.inputListAEmail.Count > 0) ? (Constants.class1Obj.inputListAEmail[0] ?? string.Empty) : string.Empty;
					bConnected = GmailApiSource.ConnectAsUser(strUser);
				}
				else
				{
					// Use the app's signed-in Gmail account.
					GmailApiSource.UseSignedInAccount();
					bConnected = GmailApiSource.Connect();
				}
				// When the connection fails, the reason from GmailOAuthSource.LastSignInError is
				// logged, Connection1AlertResponse is reset to 0, and the connection alert is
				// shown. No folder is processed in that case.
				if (!bConnected)
				{
					LogDll.WriteErrorLog(" Gmail source: could not connect to the Gmail API: " + GmailOAuthSource.LastSignInError + " in VC.1.SG001");
					Connection1AlertResponse = 0;
					BeginInvokeOnMainThread(() =>
					{
						Connection1Alert1();
					});
					return;
				}
				// Type 24 is refused before any folder work. The alert is shown on the main thread
				// and the Gmail connection is closed here, because the normal disconnect at the
				// end is never reached.
				if (iExportType == 24)
				{
					LogDll.WriteErrorLog(" Gmail source: Delete Email Attachments needs write access, not available through the read-only Gmail API source in VC.1.SG002");
					BeginInvokeOnMainThread(() =>
					{
						var alert = new NSAlert { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Delete Email Attachments is not available for a Gmail account signed in with Google" };
						alert.RunModal();
					});
					GmailApiSource.Disconnect();
					return;
				}
				strDelim = ConstantsDll.TEN;
				BeginInvokeOnMainThread(() =>
				{
					DisableStartBackupButton();
				});
				// strTempDFP is a copy of DFP taken now. Type 25 writes its per-folder address CSV
				// files under it, even though DFP may be reassigned during the loop.
				string strTempDFP = DFP;
				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = RTFN;
				String stExportType = Constants.class1Obj.GetExportTypeString(iExportType);
				String hostName = String.Empty;
				try
				{
					hostName = GetIP();
				}
				catch
				{
				}
				// A null, empty or "NONE" destination address is stored as "NONE", so that
				// RootTableRecord always receives a value.
				if (IMAPEmailDest == null || IMAPEmailDest.Length < 1 || IMAPEmailDest == "NONE")
				{
					IMAPEmailDest = "NONE";
				}
				RootTableRecord rootTableRecord = new RootTableRecord(ConstantsDll.strEmailG, selectedSource, Tab1SourceEmail, stExportType, IMAPEmailDest, hostName);
				int tempFlagDelete1 = 0;
				// For incremental backup (when the product type is not ConstantsDll.TWOFIVE), a
				// result of 1 from FindOrAddIncrementalRun sets tempFlagDelete1. Later, folder
				// records for this run are read back, so the count of messages already saved can
				// be taken into account.
				if (ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE && bIncBackup)
				{
					if (Constants.class1Obj.FindOrAddIncrementalRun(rootTableRecord) == 1)
					{
						tempFlagDelete1 = 1;
					}
				}
				// The address lists are emptied once per run. Inside the loop, the F lists are
				// emptied per folder only when iSingleCsv is not 1. With a single CSV, duplicate
				// checks therefore span every folder in the run.
				Constants.class1Obj.FromListF.Clear();
				Constants.class1Obj.ToListF.Clear();
				Constants.class1Obj.CcListF.Clear();
				Constants.class1Obj.BccListF.Clear();
				Constants.class1Obj.BodyList.Clear();
				Constants.class1Obj.BodyListF.Clear();
				// The PDF converter is created once before the loop and is shared by every type 12
				// message.
				if (iExportType == 12)
				{
					Constants.class1Obj.CreatePdfConverter();
				}
				// Every path that leaves an iteration early advances iForIndex exactly once before
				// it continues. This keeps iForIndex equal to the position of input in
				// inputListFin, and so aligned with the parallel per-folder lists that are read
				// and inserted at that index.
				foreach (var input in Constants.class1Obj.inputListFin)
				{
					bool bDraftFolderInIMAP = false;
					// The draft test compares the last 5 characters with ConstantsDll.DF, then the
					// last 6 with ConstantsDll.DFS, ignoring case. Names shorter than 5 characters
					// are never treated as drafts. The flag later routes Graph uploads to
					// CreateMessageMSGraphInDraft.
					if (input.Length >= 5)
					{
						if (input.Substring(input.Length - 5).ToLower() == ConstantsDll.DF)
						{
							bDraftFolderInIMAP = true;
						}
						else
						{
							if (input.Length >= 6)
							{
								if (input.Substring(input.Length - 6).ToLower() == ConstantsDll.DFS)
								{
									bDraftFolderInIMAP = true;
								}
							}
						}
					}
					int tempFlagDelete = 0;
					if (iSingleCsv != 1)
					{
						Constants.class1Obj.FromListF.Clear();
						Constants.class1Obj.ToListF.Clear();
						Constants.class1Obj.CcListF.Clear();
						Constants.class1Obj.BccListF.Clear();
						Constants.class1Obj.BodyListF.Clear();
					}
					Constants.class1Obj.BodyList.Clear();
					Constants.class1Obj.BodyListSource.Clear();
					AdminSingleCsvBeginFolder(iForIndex);
					var input1 = input;
					if(strDelim == ConstantsDll.THIRTEEN)
					{
						input1 = input1.Replace(ConstantsDll.TWO, "");
						input1 = input1.Replace(ConstantsDll.THIRTEEN, ConstantsDll.TEN);
					}
					// input1Orig keeps the name before any admin user prefix is added. It is the
					// second name tried when the folder is selected in the Gmail API source.
					string input1Orig = input1;
					string AdminUserName = string.Empty;
					// In an admin run, input1 is prefixed with the per-user folder name from
					// ExchangeAdminUserFolderName for the mailbox at the same index. This keeps
					// folders of different users apart at the destination, and the Graph branch
					// strips the prefix off again before normalising names.
					if (IsGmailAdminSource())
					{
						try
						{
							string prefix = ExchangeAdminUserFolderName(Constants.class1Obj.inputListAEmail[iForIndex]);
							if (prefix.Length > 0)
							{
								AdminUserName = prefix + ConstantsDll.TEN;
								input1 = AdminUserName + input1;
							}
						}
						catch (Exception ex)
						{
							string strErr = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+strErr+" in VC.1.SG071");
						}
					}
					long lTBoxCount1 = 0;
					ConstantsDll.iFileIndexForProgress = 0;
					FailedList.Clear();
					// The stop check sits before any setup, so a stopped run adds no new slots for
					// the remaining folders.
					if (StopFlag)
					{
						break;
					}
					// Under product type ConstantsDll.TWOFIVE the folder loop ends, rather than
					// skipping ahead. For the attachment and address types it ends once 20 items
					// are counted in total. For other types it ends once the saved count plus this
					// folder's converted count reaches 25. An exception while reading the count is
					// swallowed, and the folder then proceeds.
					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
						{
							if (iTotAttDeletedCount >= 20)
							{
                                break;
							}
						}
					}
					else
					{
						try
						{
							if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE
								&& (int)(tempFlagDelete + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]) >= 25)
							{
								break;
							}
						}
						catch
						{
						}
					}
					string folderClassIMAP = input;
					curFolder = input1;
					// curFolderList gets the (possibly prefixed) folder name at this index.
					// File-based writers later build per-message paths from
					// curFolderList[iExpIndex].
					curFolderList.Insert(iForIndex, input1);
					// Unless EmptyFolderFlag is set, a folder whose counted total is 0 gets its
					// slots from InsertFolderExportSlot and a short log block. It is then counted
					// as skipped without contacting the destination.
					if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
					{
						Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
						AdminUserLogFolderStart(iForIndex);
						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
						LogDll.WriteLog(ConstantsDll.FOURNINE);
						LogDll.WriteLog(ConstantsDll.FIFTY);
						LogDll.WriteLog(ConstantsDll.FIVEONE);
						LogDll.WriteLog(ConstantsDll.FOUR);
						AdminUserLogFolderEnd(iForIndex, true);
						iTotFoldersSkippedCount++;
						iFileCountForDispaly++;
						iForIndex++;
						continue;
					}
					// With incremental backup and a run already on record, the folder record is
					// read, or inserted if it is missing. Its messSaved value becomes
					// tempFlagDelete, the starting count for the limit checks. For a new run the
					// record is only inserted, and tempFlagDelete stays 0.
					var tableFIndexRecord = new FolderTableRecord(input1, ConstantsDll.RootTableIndex, 0, 0, 0, 0, 0, 0);
					if (ConstantsDll.strProdTypeG != ConstantsDll.TWOFIVE && bIncBackup)
					{
						if (tempFlagDelete1 == 1)
						{
							if (!Constants.class1Obj.ReadFolderRecord(ref tableFIndexRecord))
							{
								Constants.class1Obj.InsertFolderRecord(tableFIndexRecord);
							}
							tempFlagDelete = tableFIndexRecord.messSaved;
						}
						else
						{
							Constants.class1Obj.InsertFolderRecord(tableFIndexRecord);
						}
					}

					BeginInvokeOnMainThread(() =>
					{
						ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
					});
					folderInfo_Write = fo;
					if (iExportType == 0)
					{
						try
						{
							// A non-zero result means the PST folder path could not be made.
							// SkipFolderSetupFailed records this, and the folder is skipped
							// without touching the message loop.
							if (Constants.class1Obj.OpenOrCreatePstFolderPath(input1, ref folderInfo_Write) != 0)
							{
								SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
								iForIndex++;
								continue;
							}
						}
						catch (Exception ex)
						{
							string strError1 = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+strError1+" in VC.1.012");
							SkipFolderSetupFailed(iForIndex, "could not create this folder in the PST file");
							iForIndex++;
							continue;
						}
					}
					else if (iExportType == 4)
					{
						string fileName = string.Empty;
						// The MBOX file path is derived from the folder name and DFP.
						// OpenMboxWriter returns the writer by ref, and the slot insert below
						// stores it for this folder.
						Constants.class1Obj.PrepareMboxFilePath(ref fileName, input1, DFP);
						try
						{
							if (Constants.class1Obj.OpenMboxWriter(ref writeStream, fileName, ref mboxrdStorageWriter) == 1)
							{
								SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
								iForIndex++;
								continue;
							}
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.013");
							SkipFolderSetupFailed(iForIndex, "could not create the MBOX file for this folder");
							iForIndex++;
							continue;
						}
					}
					else if (iExportType == 7)
					{
						try
						{
							// PrepareCsvPaths fills the fields strCsvFileName and strCsvAttDir.
							// They are copied into the per-folder CSV slots after setup, and a
							// failure here only logs.
							Constants.class1Obj.PrepareCsvPaths(ref strCsvFileName, ref strCsvAttDir, input1, DFP);
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.014");
						}
					}
					else if (iExportType == 8)
					{
						string fileLoc = "";
						bool bSkipTBFolder = false;
						try
						{
							// The code walks the folder's parts from getSubDirInfo. Each level
							// gets a directory named part + FOURTEEN and, beside it, a file named
							// after the part. For the parts A and B, it creates base/A+FOURTEEN
							// and an empty base/A, then base/A+FOURTEEN/B+FOURTEEN, and opens the
							// mbox writer on base/A+FOURTEEN/B. A file that already exists is left
							// alone.
							if (flag12 == 1)
							{
								fileLoc = DFP;
							}
							else
							{
								fileLoc = TBPP;
							}
							string path = fileLoc;
							String tempPath = "";
							String[] subDir = Constants.class1Obj.getSubDirInfo(input1);
							if (subDir != null)
							{
								for (int k = 0; k < subDir.Length; k++)
								{
									String fName = subDir[k];
									tempPath = path;
									path = path + ConstantsDll.TEN + fName + ConstantsDll.FOURTEEN;

									if (!Directory.Exists(path))
									{
										Directory.CreateDirectory(path);
									}
									if (Directory.Exists(path))
									{
										try
										{
											string fileName = tempPath + ConstantsDll.TEN + fName;
											if (!File.Exists(fileName))
											{
												if (k == subDir.Length - 1)
												{
													try
													{
														// Only the last level opens a writer. A result of 1
														// or an exception disposes it, advances the counters
														// and sets bSkipTBFolder, so the continue after the
														// loop skips this folder.
														if (Constants.class1Obj.OpenThunderbirdMboxWriter(ref writeStreamTB, fileName, ref mboxrdStorageWriterTB) == 1)
														{
															if (mboxrdStorageWriterTB != null)
															{
																mboxrdStorageWriterTB.Dispose();
															}
															iForIndex++;
															iFileCountForDispaly++;
															bSkipTBFolder = true;
															break;
														}
													}
													catch (Exception ex)
													{
														string str = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" "+str+" in VC.1.017");
														if (mboxrdStorageWriterTB != null)
														{
															mboxrdStorageWriterTB.Dispose();
														}
														iForIndex++;
														iFileCountForDispaly++;
														bSkipTBFolder = true;
														break;
													}
												}
												else
												{
													File.Create(fileName).Close();
												}
											}
										}
										catch (Exception ex)
										{
											string str = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+str+" in VC.1.018");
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
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.019");
							iForIndex++;
							iFileCountForDispaly++;
							continue;
						}
						if (bSkipTBFolder)
						{
							continue;
						}
					}
					else if (iExportType == 14 || iExportType == 15 || iExportType == 18 || iExportType == 19 || iExportType == 28 || iExportType == 22 || iExportType == 26)
					{
						string fileLoc = input1;
						// With bDF set, the destination path is the source folder name itself,
						// optionally translated. Otherwise it is nested under DFP with the
						// destination delimiter. A leading ConstantsDll.TWO in the name drops the
						// first six characters in that case.
						if (bDF)
						{
							fileLoc = input1;
							if (ChangeLangFlag)
							{
								if (selectedLang != ConstantsDll.NINEONE)
								{
									string folTemp = fileLoc;
									string folderNameModified = string.Empty;
									int numIndex = 1;
									// Splits the name on ConstantsDll.TEN, passes each part
									// through ReturnLanguageText, and rejoins the parts with TEN.
									// A part with no translation, which comes back empty, is kept
									// as it was. For "Inbox" TEN "Work", each level is looked up
									// on its own, and untranslated levels keep their original
									// text.
									while (numIndex != -1)
									{
										numIndex = folTemp.IndexOf(ConstantsDll.TEN);
										if (numIndex != -1)
										{
											string folName = folTemp.Substring(0, numIndex);
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
											folTemp = folTemp.Remove(0, numIndex + 1);
										}
										else
										{
											string folName = folTemp;
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
										}
									}
									if (folderNameModified.Length > 0)
									{
										fileLoc = folderNameModified;
									}
								}
							}
						}
						else
						{
							fileLoc = DFP;
							string tempLoc = input1;
							int stIndex = -1;
							stIndex = input1.IndexOf(ConstantsDll.TWO);
							if (stIndex != -1)
							{
								if (stIndex == 0)
								{
									tempLoc = input1.Remove(0, 6);
								}
							}
							if (iDestDelimIfApi == 1)
							{
								fileLoc = fileLoc + Constants.class1Obj.MailBeeDelimeterDest + tempLoc;
							}
							else
							{
								fileLoc = fileLoc + imapClientDest.Delimiter + tempLoc;
							}
						}
						try
						{
							// For type 18, level separators become ConstantsDll.NINE and names
							// longer than 20 characters are cut to 20. If that name already
							// exists, the first 17 characters plus NINE plus k are tried for k
							// from 1 up. For a 25-character name whose 20-character cut exists,
							// the first candidate is its first 17 characters + NINE + "1", and the
							// first free one is created.
							if (iExportType == 18)
							{
								fileLoc = fileLoc.Replace(ConstantsDll.TEN, ConstantsDll.NINE);

								if (fileLoc.Length > 20)
								{
									fileLoc = fileLoc.Substring(0, 20);
									bool exist = false;
									try
									{
										if (iDestDelimIfApi == 1)
										{
											exist = ExamineDestFolderMailBee(fileLoc);
										}
										else
										{
											exist = ExamineDestFolderImap(fileLoc);
										}
									}
									catch (Exception ex)
									{
										string str = string.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" "+str+" in VC.1.020");
									}
									if (exist)
									{
										for (int k = 1; k < ConstantsDll.ONHUDL; k++)
										{
											string s1 = fileLoc.Substring(0, 17);
											s1 = s1 + ConstantsDll.NINE + k;
											if (iDestDelimIfApi == 1)
											{
												exist = ExamineDestFolderMailBee(s1);
											}
											else
											{
												exist = ExamineDestFolderImap(s1);
											}
											if (!exist)
											{
												if (iDestDelimIfApi == 1)
												{
													Constants.class1Obj.CreateIMAPFolderMailBee(ref s1, objMailBeeDest, ind);
												}
												else
												{
													Constants.class1Obj.CreateIMAPFolder(ref s1, imapClientDest);
												}
												fileLoc = s1;
												break;
											}
										}
									}
									else
									{
										if (iDestDelimIfApi == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
										}
									}
								}
							}
							else if (iExportType == 14 || iExportType == 15)
							{
								// For types 14 and 15 with bDF, a single-level name is mapped to a
								// Gmail system label by the first substring that matches. "sent"
								// maps to Sent; DF maps to Drafts; "trash" and "deleted" map to
								// Trash; "spam", "junk" and "bulk" map to Spam. "Inbox" maps to
								// [Gmail]/Inbox only on an exact match. These targets are not
								// created. Any other name is created, examined, and created again
								// with the Gmail namespace prefix if it is still missing.
								if (bDF)
								{
									int tempLocFlag = 0;
									if (fileLoc.IndexOf("/") == -1)
									{
										if (fileLoc == "Inbox")
										{
											fileLoc = "[Gmail]/Inbox";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("sent") != -1)
										{
											fileLoc = "[Gmail]/Sent";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											fileLoc = "[Gmail]/Drafts";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf("trash") != -1)
										{
											fileLoc = "[Gmail]/Trash";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("spam") != -1)
										{
											fileLoc = "[Gmail]/Spam";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 7 && fileLoc.ToLower().IndexOf("deleted") != -1)
										{
											fileLoc = "[Gmail]/Trash";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("junk") != -1)
										{
											fileLoc = "[Gmail]/Spam";
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("bulk") != -1)
										{
											fileLoc = "[Gmail]/Spam";
											tempLocFlag = 1;
										}

										// The "Important" test is separate from the chain above
										// and needs an exact match, so it applies only when no
										// earlier rule changed fileLoc.
										if (fileLoc == "Important")
										{
											fileLoc = "[Gmail]/Important";
											tempLocFlag = 1;
										}
									}
									if (tempLocFlag == 0)
									{
										if (iDestDelimIfApi == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
										}
										bool exist = false;
										try
										{
											if (iDestDelimIfApi == 1)
											{
												exist = ExamineDestFolderMailBee(fileLoc);
											}
											else
											{
												exist = ExamineDestFolderImap(fileLoc);
											}
										}
										catch (Exception ex)
										{
											string str = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+str+(iExportType == 14 ? " in VC.1.022" : " in VC.1.023"));
										}
										if (!exist)
										{
											fileLoc = PrefixGmailNamespace(fileLoc);
											if (iDestDelimIfApi == 1)
											{
												Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
											}
											else
											{
												Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
											}
										}
									}
								}
								else
								{
									if (iDestDelimIfApi == 1)
									{
										Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
									}
									else
									{
										Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
									}
								}
							}
							else
							{
								// For the other IMAP-style types, single-level names are resolved
								// on the destination with GetDestSpecialFolder. The codes are 1
								// for "Inbox", 3 for "sent", 2 for DF, 6 for "archive", 5 for
								// spam, junk and bulk, and 4 for deleted and trash. For "Inbox"
								// only, a "NotFound" result falls back to the literal "Inbox".
								if (bDF)
								{
									int tempLocFlag = 0;
									if (fileLoc.IndexOf("/") == -1)
									{
										if (fileLoc == "Inbox")
										{
											fileLoc = GetDestSpecialFolder(1, fileLoc);
											if (fileLoc == "NotFound")
											{
												fileLoc = "Inbox";
											}
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("sent") != -1)
										{
											fileLoc = GetDestSpecialFolder(3, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											fileLoc = GetDestSpecialFolder(2, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 7 && fileLoc.ToLower().IndexOf("archive") != -1)
										{
											fileLoc = GetDestSpecialFolder(6, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("spam") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 7 && fileLoc.ToLower().IndexOf("deleted") != -1)
										{
											fileLoc = GetDestSpecialFolder(4, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf("trash") != -1)
										{
											fileLoc = GetDestSpecialFolder(4, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("junk") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("bulk") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
									}
									if (tempLocFlag == 0)
									{
										if (iDestDelimIfApi == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
										}
										bool exist = false;
										try
										{
											if (iDestDelimIfApi == 1)
											{
												exist = ExamineDestFolderMailBee(fileLoc);
											}
											else
											{
												exist = ExamineDestFolderImap(fileLoc);
											}
										}
										catch (Exception ex)
										{
											string str = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+str+" in VC.1.025");
										}
										// If the folder still cannot be examined after creation,
										// the name is passed through PrefixImapNamespace and
										// created once more under the server's namespace.
										if (!exist)
										{
											fileLoc = PrefixImapNamespace(fileLoc);
											if (iDestDelimIfApi == 1)
											{
												Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
											}
											else
											{
												Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
											}
										}
									}
								}
								else
								{
									if (iDestDelimIfApi == 1)
									{
										Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
									}
									else
									{
										Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
									}
								}
							}
							// IMAPDestPath is the folder that every upload of this folder's
							// messages goes to. It is assigned only if no exception reached the
							// catch below.
							IMAPDestPath = fileLoc;
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.026");
						}
					}
					else if (iExportType == 13)
					{
						// For type 13, when the destination delimiter equals
						// ConstantsDll.THIRTEEN, the separators in the source name are switched to
						// THIRTEEN before any further naming.
						if (Constants.class1Obj.MailBeeDelimeterDest == ConstantsDll.THIRTEEN)
						{
							input1 = input1.Replace(ConstantsDll.TEN, ConstantsDll.THIRTEEN);
						}
						string fileLoc = input1;

						if (bDF)
						{
							fileLoc = input1;
							if (ChangeLangFlag)
							{
								if (selectedLang != ConstantsDll.NINEONE)
								{
									string folTemp = fileLoc;
									string folderNameModified = string.Empty;
									int numIndex = 1;
									while (numIndex != -1)
									{
										numIndex = folTemp.IndexOf(ConstantsDll.TEN);
										if (numIndex != -1)
										{
											string folName = folTemp.Substring(0, numIndex);
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
											folTemp = folTemp.Remove(0, numIndex + 1);
										}
										else
										{
											string folName = folTemp;
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
										}
									}
									if (folderNameModified.Length > 0)
									{
										fileLoc = folderNameModified;
									}
								}
							}
							if (iDestDelimIfApi == 1)
							{
								fileLoc = fileLoc.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
							}
							else
							{
								fileLoc = fileLoc.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
							}
						}
						else
						{
							fileLoc = DFP;
							string tempLoc = input1;
							int stIndex = -1;
							stIndex = input1.IndexOf(ConstantsDll.TWO);
							if (stIndex != -1)
							{
								if (stIndex == 0)
								{
									tempLoc = input1.Remove(0, 6);
								}
							}
							if (iDestDelimIfApi == 1)
							{
								fileLoc = fileLoc + Constants.class1Obj.MailBeeDelimeterDest + tempLoc;
							}
							else
							{
								fileLoc = fileLoc + imapClientDest.Delimiter + tempLoc;
							}
						}
						try
						{
							if (iExportType == 13)
							{
								// For bDF, fileLoc is rebuilt from input1, so the name computed
								// just above is replaced. That covers translation, the
								// special-folder mapping, and delimiter conversion for names that
								// are not special.
								if(bDF)
								{
									fileLoc = input1;
									if (ChangeLangFlag)
									{
										if (selectedLang != ConstantsDll.NINEONE)
										{
											string folTemp = fileLoc;
											string folderNameModified = string.Empty;
											int numIndex = 1;
											while (numIndex != -1)
											{
												numIndex = folTemp.IndexOf(ConstantsDll.TEN);
												if (numIndex != -1)
												{
													string folName = folTemp.Substring(0, numIndex);
													string folNewName = string.Empty;
													folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
													if (folNewName.Length > 0)
													{
														folName = folNewName;
													}
													if (folderNameModified.Length == 0)
													{
														folderNameModified = folderNameModified + folName;
													}
													else
													{
														folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
													}
													folTemp = folTemp.Remove(0, numIndex + 1);
												}
												else
												{
													string folName = folTemp;
													string folNewName = string.Empty;
													folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
													if (folNewName.Length > 0)
													{
														folName = folNewName;
													}
													if (folderNameModified.Length == 0)
													{
														folderNameModified = folderNameModified + folName;
													}
													else
													{
														folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
													}
												}
											}
											if (folderNameModified.Length > 0)
											{
												fileLoc = folderNameModified;
											}
										}
									}
									int tempLocFlag = 0;
									if (fileLoc.IndexOf("/") == -1)
									{
										if (fileLoc == "Inbox")
										{
											fileLoc = GetDestSpecialFolder(1, fileLoc);
											if (fileLoc == "NotFound")
											{
												fileLoc = "Inbox";
											}
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("sent") != -1)
										{
											fileLoc = GetDestSpecialFolder(3, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf(ConstantsDll.DF) != -1)
										{
											fileLoc = GetDestSpecialFolder(2, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 7 && fileLoc.ToLower().IndexOf("archive") != -1)
										{
											fileLoc = GetDestSpecialFolder(6, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("spam") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 7 && fileLoc.ToLower().IndexOf("deleted") != -1)
										{
											fileLoc = GetDestSpecialFolder(4, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 5 && fileLoc.ToLower().IndexOf("trash") != -1)
										{
											fileLoc = GetDestSpecialFolder(4, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("junk") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
										else if (fileLoc.Length >= 4 && fileLoc.ToLower().IndexOf("bulk") != -1)
										{
											fileLoc = GetDestSpecialFolder(5, fileLoc);
											tempLocFlag = 1;
										}
									}
									if (tempLocFlag == 0)
									{
										if (iDestDelimIfApi == 1)
										{
											fileLoc = fileLoc.Replace(ConstantsDll.TEN, Constants.class1Obj.MailBeeDelimeterDest);
										}
										else
										{
											fileLoc = fileLoc.Replace(ConstantsDll.TEN, imapClientDest.Delimiter);
										}
										// fileLoc2 keeps the delimiter-converted name from before
										// the namespace prefix is added. If creating the prefixed
										// name returns 1, the retry uses ConstantsDll.TWO +
										// fileLoc2 and not the prefixed form.
										string fileLoc2 = fileLoc;
										if (iDestDelimIfApi == 1)
										{
											Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
										}
										else
										{
											Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
										}
										bool exist = false;
										try
										{
											if (iDestDelimIfApi == 1)
											{
												exist = ExamineDestFolderMailBee(fileLoc);
											}
											else
											{
												exist = ExamineDestFolderImap(fileLoc);
											}
										}
										catch (Exception ex)
										{
											string str = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+str+" in VC.1.027");
										}
										if (!exist)
										{
											fileLoc = PrefixImapNamespace(fileLoc);
											if (iDestDelimIfApi == 1)
											{
												if (Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind) == 1)
												{
													fileLoc = ConstantsDll.TWO + fileLoc2;
													Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
												}
											}
											else
											{
												if (Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest) == 1)
												{
													fileLoc = ConstantsDll.TWO + fileLoc2;
													Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
												}
											}
										}
									}
								}
								else
								{
									if (iDestDelimIfApi == 1)
									{
										if (Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind) == 1)
										{
											fileLoc = ConstantsDll.TWO + fileLoc;
											Constants.class1Obj.CreateIMAPFolderMailBee(ref fileLoc, objMailBeeDest, ind);
										}
									}
									else
									{
										if (Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest) == 1)
										{
											fileLoc = ConstantsDll.TWO + fileLoc;
											Constants.class1Obj.CreateIMAPFolder(ref fileLoc, imapClientDest);
										}
									}
								}
							}
							IMAPDestPath = fileLoc;
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.028");
						}
					}
					else if (iExportType == 9)
					{
						try
						{
							string strLoc = "";
							// For OLM, each folder gets its own directory under DFP + THREEONE. An
							// existing name gets NINE and a counter appended. With "Inbox" and
							// "Inbox" + NINE + "1" both present, "Inbox" + NINE + "2" is created.
							// The chosen path goes into OLMDestPath for the slot insert.
							strLoc = DFP + ConstantsDll.THREEONE + input1;
							int z1 = 1;
							string temploc = strLoc;
							while (Directory.Exists(strLoc))
							{
								strLoc = temploc + ConstantsDll.NINE + z1;
								z1++;
							}
							Directory.CreateDirectory(strLoc);
							OLMDestPath = strLoc;
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.029");
						}
					}
					else if (iExportType == 24)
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
						// Types 25 and 27 create a local directory per folder under DFP. The
						// address CSV files and the saved attachments for that folder are written
						// into it.
						string strLoc = DFP;
						strLoc = strLoc + ConstantsDll.TEN + input1;
						try
						{
							Directory.CreateDirectory(strLoc);
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.037");
						}
					}
					else if (iExportType == 27)
					{
						BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
						});
						string strLoc = DFP;
						strLoc = strLoc + ConstantsDll.TEN + input1;
						try
						{
							Directory.CreateDirectory(strLoc);
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.037001");
						}
					}
					else if (iExportType == 16 || iExportType == 17 || iExportType == 23)
					{
						var inputTemp = input1;
						if (bDF)
						{
							// For Graph-style destinations with bDF, the admin prefix is removed
							// and well-known names are normalised by their ending. Names ending in
							// "trash" become "Deleted Items", drafts become "Drafts", sent names
							// become "Sent Items" and "spam" becomes "Junk Email". The prefix is
							// then put back. A folder "X" TEN "Trash" therefore becomes "Deleted
							// Items" at top level.
							string folName1 = input1;
							if (AdminUserName.Length > 0 && folName1.StartsWith(AdminUserName))
							{
								folName1 = folName1.Substring(AdminUserName.Length);
							}
							if (folName1.ToLower().EndsWith("deleted items")
								|| folName1.ToLower().EndsWith("trash"))
							{
								folName1 = "Deleted Items";
							}
							if (folName1.ToLower().EndsWith("drafts")
								|| folName1.ToLower().EndsWith("draft"))
							{
								folName1 = "Drafts";
							}
							if (folName1.ToLower().EndsWith("sent items")
								|| folName1.ToLower().EndsWith("sent")
								|| folName1.ToLower().EndsWith("sent mail"))
							{
								folName1 = "Sent Items";
							}
							if (folName1.ToLower().EndsWith("spam"))
							{
								folName1 = "Junk Email";
							}
							input1 = AdminUserName + folName1;
							inputTemp = input1;
							if (ChangeLangFlag)
							{
								if (selectedLang != ConstantsDll.NINEONE)
								{
									string folTemp = inputTemp;
									string folderNameModified = string.Empty;
									int numIndex = 1;
									while (numIndex != -1)
									{
										numIndex = folTemp.IndexOf(ConstantsDll.TEN);
										if (numIndex != -1)
										{
											string folName = folTemp.Substring(0, numIndex);
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
											folTemp = folTemp.Remove(0, numIndex + 1);
										}
										else
										{
											string folName = folTemp;
											string folNewName = string.Empty;
											folNewName = Constants.class1Obj.ReturnLanguageText(ref folName, selectedLang);
											if (folNewName.Length > 0)
											{
												folName = folNewName;
											}
											if (folderNameModified.Length == 0)
											{
												folderNameModified = folderNameModified + folName;
											}
											else
											{
												folderNameModified = folderNameModified + ConstantsDll.TEN + folName;
											}
										}
									}
									if (folderNameModified.Length > 0)
									{
										inputTemp = folderNameModified;
									}
								}
							}
						}
						else
						{
							inputTemp = DFP + "/" + input1;
						}
						try
						{
							// With bDF, CreateDefaultFolderOut is used so that normalised names
							// can land on the destination's existing well-known folders. The
							// returned identifier replaces parentFol for this folder's messages.
							parentFol = bDF ? Constants.class1Obj.CreateDefaultFolderOut(inputTemp) : Constants.class1Obj.CreateFolderOut(inputTemp);
							IMAPDestPath = inputTemp;
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.026");
						}
					}
					else
					{
						// Every type not handled above gets a plain directory DFP + TEN + folder
						// name. The file-based writers place their output there.
						string strLoc = DFP;
						strLoc = strLoc + ConstantsDll.TEN + input1;
						try
						{
							Directory.CreateDirectory(strLoc);
						}
						catch (Exception ex)
						{
							string str = string.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" "+str+" in VC.1.038");
						}
					}
					iFileCountForDispaly++;
					iCurConvertedEMailsPerFolder = 0;

					// The slot inserts happen at iForIndex before any message is read. Every
					// writer and counter in the message loop looks its target up through
					// iExpIndex, so these lists must hold an entry for this folder first.
					if (iExportType == 0)
					{
						Constants.class1Obj.inputListFinPSTFolderInfo.Insert(iForIndex, folderInfo_Write);
					}
					else if (iExportType == 9)
					{
						Constants.class1Obj.inputListFinOLMFolderInfo.Insert(iForIndex, OLMDestPath);
					}
					else if (iExportType == 4)
					{
						Constants.class1Obj.inputListFinMBOXFileInfo.Insert(iForIndex, mboxrdStorageWriter);
					}
					else if (iExportType == 7)
					{
						Constants.class1Obj.inputListFinCSVFolderInfo.Insert(iForIndex, strCsvFileName);
						Constants.class1Obj.inputListFinCSVAttFolderInfo.Insert(iForIndex, strCsvAttDir);
					}
					else if (iExportType == 8)
					{
						Constants.class1Obj.inputListFinTBFileInfo.Insert(iForIndex, mboxrdStorageWriterTB);
					}

					// The per-folder counters start at 0, and the status starts at
					// ConstantsDll.FOURTWO until the folder finishes or is stopped.
					Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);

					Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
					Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");
					try { BeginInvokeOnMainThread(() =>
				{
					UpdateExportStatus();
				}); } catch (Exception ex) { string str = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+str+" in VC.1.040"); }

					// Admin run: switch the Gmail API connection to the mailbox of this folder.
					if (IsGmailAdminSource())
					{
						// In an admin run, the Gmail connection moves to this folder's mailbox
						// only when it differs from strUser, ignoring case. If the move fails,
						// strUser is cleared so the next folder reconnects. The mailbox is logged
						// as failed, and the folder is skipped after its slots were already
						// inserted.
						string folMail = string.Empty;
						try { folMail = Constants.class1Obj.inputListAEmail[iForIndex] ?? string.Empty; } catch { }
						if (folMail.Length > 0 && !string.Equals(folMail, strUser, StringComparison.OrdinalIgnoreCase))
						{
							if (GmailApiSource.ConnectAsUser(folMail))
							{
								strUser = folMail;
							}
							else
							{
								// Could not open this mailbox: record it as failed and move on.
								strUser = string.Empty;
								AdminUserLogMailboxFailed(iForIndex, GmailWorkspaceAdmin.LastError);
								iTotFoldersSkippedCount++;
								iFileCountForDispaly++;
								iForIndex++;
								continue;
							}
						}
					}

					// Open the folder by its listed name, then by its converted name.
					String folNameIMAP = input;
					List<long> matchedUids = null;
					try
					{
						// The folder is selected by its listed name first, then by input1Orig if
						// that differs, and every message id is then fetched with Search("ALL").
						// If an exception occurs, the code reconnects once and retries with the
						// last name tried. Any failure leaves matchedUids null.
						bool folOpened = GmailApiSource.SelectFolder(folNameIMAP);
						if (!folOpened && input1Orig != folNameIMAP)
						{
							folNameIMAP = input1Orig;
							folOpened = GmailApiSource.SelectFolder(folNameIMAP);
						}
						if (folOpened)
						{
							matchedUids = GmailApiSource.Search("ALL");
						}
					}
					catch (Exception ex) { string str = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+str+" in VC.1.SG014"); try { if (GmailApiSource.Connect() && GmailApiSource.SelectFolder(folNameIMAP)) { matchedUids = GmailApiSource.Search("ALL"); } } catch (Exception ex2) { string str2 = string.Format(ConstantsDll.TWELVE, ex2); LogDll.WriteErrorLog(" "+str2+" in VC.1.SG015"); matchedUids = null; } }

					// A folder that could not be opened is counted as skipped. Its
					// ExportedStatusList entry keeps its initial value, and the progress bar is
					// not advanced for it.
					if (matchedUids == null)
					{
						LogDll.WriteErrorLog(" Gmail source: could not open folder \"" + folNameIMAP + "\" in VC.1.SG016");
						iTotFoldersSkippedCount++;
						iFileCountForDispaly++;
						iForIndex++;
						continue;
					}

					// These per-folder counters are reset before the message loop. iFlag1 decides
					// the final folder status further down.
					iTotalMessages = 0;
					num = 0;
					int tempFlag = 0;
					iFlag1 = 0;
					FailedList.Clear();
					if (StopFlag == false)
					{
						// The product limit is checked once before the loop and again before each
						// message. If it is already reached, the folder is left without reading
						// any message, but its status and log are still written.
						bool bLimitReached = false;
						if (iExportType == 24 || iExportType == 25 || iExportType == 27)
						{
							if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
							{
								if (iTotAttDeletedCount >= 20)
								{
									bLimitReached = true;
								}
							}
						}
						else
						{
							bLimitReached = DemoFolderLimitReached(tempFlagDelete, iForIndex);
						}

						if (!bLimitReached)
						{
						foreach (var imap_unique_Id in matchedUids)
						{
							string displayName1 = String.Empty;
							try
							{
								// For the attachment and address types, CountCheckedMessage runs
								// for every message before download, and the UI status is
								// refreshed.
								if (iExportType == 24 || iExportType == 25 || iExportType == 27)
								{
									CountCheckedMessage(iForIndex);
									BeginInvokeOnMainThread(() =>
									{
										UpdateExportStatus();
									});
								}
							}
							catch
							{
							}
							try
							{
								if (StopFlag)
								{
									break;
								}
								else
								{
									if (iExportType == 24 || iExportType == 25 || iExportType == 27)
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
										{
											if (iTotAttDeletedCount >= 20)
											{
												break;
											}
										}
									}
									else
									{
										if (DemoFolderLimitReached(tempFlagDelete, iForIndex))
										{
											break;
										}
									}
								}
								// The row label for MailboxCsvMessage is iTotalMessages as text.
								// The row is written first with empty fields and written again
								// with subject, sender and date once the download succeeds.
								displayName1 = iTotalMessages.ToString();

								MailboxCsvMessage(displayName1, "", "", "");

								// Download this one message from Gmail.
								Aspose.Email.MailMessage mailMessage = null;
								int iExpIndex = iForIndex;
								bool blMailRead = true;
								try
								{
									// DownloadMessageAspose also reports, through blMailRead,
									// whether the message was read. If an exception occurs, the
									// code reconnects once, reselects the folder and tries again.
									// A null result counts the message as failed, and the loop
									// moves to the next id.
									mailMessage = GmailApiSource.DownloadMessageAspose(imap_unique_Id, ref blMailRead);
								}
								catch (Exception ex) { string str = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+str+" in VC.1.SG021"); try { if (GmailApiSource.Connect() && GmailApiSource.SelectFolder(folNameIMAP)) { mailMessage = GmailApiSource.DownloadMessageAspose(imap_unique_Id, ref blMailRead); } } catch (Exception ex2) { string str2 = string.Format(ConstantsDll.TWELVE, ex2); LogDll.WriteErrorLog(" "+str2+" in VC.1.SG022"); mailMessage = null; } }
								try
								{
									if (mailMessage != null)
									{
										MailboxCsvMessage(displayName1, mailMessage.Subject, Convert.ToString(mailMessage.From), mailMessage.Date.ToString("yyyy-MM-dd HH:mm"));
									}
								}
								catch
								{
								}
								if (mailMessage == null)
								{
									iTotFailedEmailsCount++;
									try
									{
										Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
										MailboxCsvMessageFailed(iExpIndex);
										BeginInvokeOnMainThread(() =>
										{
											UpdateExportStatus();
										});
									}
									catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE023"); }
									continue;
								}
								 
								// A MapiMessage copy is needed by the date filter and by several
								// writers. A null result or an exception counts the message as
								// failed and skips it.
								MapiMessage mapiMessage = null;
								try
								{
									mapiMessage = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);
									if (mapiMessage == null)
									{
										LogDll.WriteErrorLog(" mapiMessage is null in VC.1.185");
										iTotFailedEmailsCount++;
										try
										{
											Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
											MailboxCsvMessageFailed(iExpIndex);
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.186"); }
										continue;
									}
								}
								catch (Exception ex)
								{
									string S = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" "+S+" in VC.1.187");
									iTotFailedEmailsCount++;
									try
									{
										Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
										MailboxCsvMessageFailed(iExpIndex);
										BeginInvokeOnMainThread(() =>
										{
											UpdateExportStatus();
										});
									}
									catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.188"); }
									continue;
								}
								bool bIsMatch = true;
								// With T3C1 set, CheckMessageSave decides whether the message is
								// kept. It uses DeliveryTime, or ClientSubmitTime when
								// ConstantsDll.iDateType is 2, together with the sender, subject
								// and size filters. An exception inside the filter leaves bIsMatch
								// true, so the message is exported.
								if (T3C1)
								{
									try
									{
										DateTime dt1 = mapiMessage.DeliveryTime;
										if (ConstantsDll.iDateType == 2)
										{
											dt1 = mapiMessage.ClientSubmitTime;
										}
										bIsMatch = Constants.class1Obj.CheckMessageSave(dt1, mailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
									}
									catch (Exception) { }
								}
								if (bIsMatch)
								{
									try
									{
									// savingCount is the number of matched messages in this folder
									// before this one, because tempFlag grows only for matched
									// messages. For the third matched message it is 2, and the OLM
									// branch uses it in the XML file name.
									int savingCount = tempFlag;
									// With both T3C2 and T3C22 set, the body, HTML body,
									// attachments and linked resources are cleared from
									// mailMessage before writing. Each removal is logged
									// separately on failure.
									if (T3C2 && T3C22)
									{
										//BodyRemove
										try
										{
											mailMessage.Body = "";
											mailMessage.HtmlBody = "";
										}
										catch (Exception ex) { string S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.181"); }

										try
										{
											if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
											{
												mailMessage.Attachments.Clear();
											}
										}
										catch (Exception ex) { string S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.182"); }

										try
										{
											if (mailMessage.LinkedResources != null && mailMessage.LinkedResources.Count > 0)
											{
												mailMessage.LinkedResources.Clear();
											}
										}
										catch (Exception ex) { string S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.183"); }
									}

									if (iExportType == 0)
									{
										try
										{
											// The message goes into the PST folder stored in this
											// folder's slot. After a failure, the folder is marked
											// finished once converted plus failed reaches the
											// counted total. For example, a total of 10 with 7
											// converted and 3 failed gives 10 ≥ 10, so the status
											// becomes SEVENFIVE, UpdateLog starts on its own
											// BackgroundWorker and progress moves to ProgressValue
											// × (index + 1).
											Constants.class1Obj.inputListFinPSTFolderInfo[iExpIndex].AddMessage(mapiMessage);
										}
										catch (Exception ex)
										{
											String S = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+S+" in VC.1.189");
											try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.190"); }

											if ((Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]) >= Constants.class1Obj.TotEMailsPerFolderCountList[iExpIndex])
											{
												string st = "1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :" + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]
													+ "Constants.class1Obj.FailedEMailsPerFolderCountList[index]" + Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]
													+ "TotEMailsPerFolderCountList[index]" + Constants.class1Obj.TotEMailsPerFolderCountList[iExpIndex];
												LogDll.WriteErrorLog(st);

												Constants.class1Obj.ExportedStatusList[iExpIndex] = ConstantsDll.SEVENFIVE;
												ThreadParam t1 = new ThreadParam("", iExpIndex, 0);
												System.ComponentModel.BackgroundWorker worker1 = new System.ComponentModel.BackgroundWorker();
												worker1.DoWork += new System.ComponentModel.DoWorkEventHandler(UpdateLog);
												worker1.RunWorkerAsync(t1);
												Progress = ProgressValue * (iExpIndex + 1);
												BeginInvokeOnMainThread(() =>
												{
													UpdateProgressBar();
												});
											}
											else
											{
												try
												{
													IntermediateProgress = ComputeIntermediateProgress(iExpIndex, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]);
													BeginInvokeOnMainThread(() =>
													{
														UpdateIntermediateProgressBar();
													});
												}
												catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.191"); }

												// Under product type ConstantsDll.TWOFIVE, a folder
												// is also closed out this way once converted plus
												// failed messages reach 25, even if messages remain.
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
												{
													if ((Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex] + Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]) >= 25)
													{
														Constants.class1Obj.ExportedStatusList[iExpIndex] = ConstantsDll.SEVENFIVE;
														ThreadParam t1 = new ThreadParam("", iExpIndex, 0);
														System.ComponentModel.BackgroundWorker worker1 = new System.ComponentModel.BackgroundWorker();
														worker1.DoWork += new System.ComponentModel.DoWorkEventHandler(UpdateLog);
														worker1.RunWorkerAsync(t1);
														Progress = ProgressValue * (iExpIndex + 1);
														BeginInvokeOnMainThread(() =>
														{
															UpdateProgressBar();
														});
													}
												}
											}
											continue;
										}
										try
										{
											Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
											iTotConvertedEmailsCount++;
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.192"); }
									}
									else if (iExportType == 1 || iExportType == 2)
									{
										string str = string.Empty;
										string tempLoc = string.Empty;
										string dirPath;
										try
										{
											// The file name comes from GetSavingName under the
											// chosen naming convention. If it throws, the name
											// falls back to iCurConvertedEMailsPerFolder as text,
											// and the unique-path helper then avoids collisions.
											str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.193"); str = iCurConvertedEMailsPerFolder.ToString(); }
										dirPath = string.Empty;
										Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref tempLoc, DFP, curFolderList[iExpIndex], str, iExpIndex, ref dirPath, iExportType);
										try { Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref mailMessage, tempLoc, dirPath); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.194"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.195"); } continue; }
										try
										{
											Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
											iTotConvertedEmailsCount++;
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.196"); }
									}
									else if (iExportType == 3)
									{
										string str = string.Empty;
										string tempLoc = string.Empty;
										try
										{
											str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.197"); str = iCurConvertedEMailsPerFolder.ToString(); }
										Constants.class1Obj.MakeUniqueMsgPath(ref tempLoc, DFP, curFolderList[iExpIndex], str, iCurConvertedEMailsPerFolder);
										try { Constants.class1Obj.SaveMessageAsMsg(ref mailMessage, tempLoc); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.198"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.199"); } continue; }
										try
										{
											Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
											iTotConvertedEmailsCount++;
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.200"); }
									}
									else if (iExportType == 4)
									{
										try
										{
											// The MBOX writer comes from this folder's slot, not
											// from the mboxrdStorageWriter field. If setup failed,
											// the folder was skipped earlier, so no lookup reaches
											// a missing slot.
											Constants.class1Obj.inputListFinMBOXFileInfo[iExpIndex].WriteMessage(mailMessage);
										}
										catch (Exception ex)
										{
											String S = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" "+S+" in VC.1.201");
											try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.202"); }
											continue;
										}
										try { Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++; iTotConvertedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.203"); }
									}
									else if (iExportType == 5 || iExportType == 6)
									{
										// Type 6 saves MHTML. Type 5 saves HTML, counts it as
										// converted, and only then adds headers and attachments
										// through AddHeaderAndAttachmentsToHtml. A failure in that
										// last step is logged and not reversed.
										if (iExportType == 6)
										{
											string str = string.Empty;
											string tempLoc = string.Empty;
											try
											{
												str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.204"); str = iCurConvertedEMailsPerFolder.ToString(); }
											Constants.class1Obj.MakeUniqueEmlPath(ref tempLoc, DFP, str, curFolderList[iExpIndex], iCurConvertedEMailsPerFolder);
											try { Constants.class1Obj.SaveMessageAsMhtml(mailMessage, tempLoc); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.205"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.206"); } continue; }
											try
											{
												Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
												iTotConvertedEmailsCount++;
												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.208"); }
										}
										else
										{
											try
											{
												string str = string.Empty;
												string tempLoc1 = string.Empty;
												try
												{
													str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
												}
												catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.209"); str = iCurConvertedEMailsPerFolder.ToString(); }
												string dirPath = DFP;
												Constants.class1Obj.GenerateUniqueAttachmentPath(ref dirPath, ref tempLoc1, DFP, str, curFolderList[iExpIndex], iCurConvertedEMailsPerFolder);
												string tempLoc = tempLoc1;
												try { Constants.class1Obj.SaveMessageAsHtml(mailMessage, tempLoc1); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.210"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.211"); } continue; }
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
													iTotConvertedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.212"); }
												File.ReadAllBytes(tempLoc);
												Constants.class1Obj.AddHeaderAndAttachmentsToHtml(tempLoc, mapiMessage, mailMessage, dirPath);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.213"); }
										}
									}
									else if (iExportType == 7)
									{
										try
										{
											// The CSV header from strContentsDll is written when
											// the folder's file does not exist yet. strCsvFileName
											// holds the same path as the slot for the current
											// folder. Each message then appends ConstantsDll.FOUR
											// followed by its row, and only a failed append counts
											// as a failure.
											if (!File.Exists(strCsvFileName))
											{
												String strHeadersCsv1 = Constants.class1Obj.strContentsDll;
												File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iExpIndex], strHeadersCsv1, System.Text.Encoding.UTF8);
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.214"); }
										string strSaveData = string.Empty;
										try
										{
											strSaveData = Constants.class1Obj.GetCSVStringFromEmail(mapiMessage, mailMessage, Constants.class1Obj.inputListFinCSVAttFolderInfo[iExpIndex]);
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.215"); }
										try
										{
											File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iExpIndex], ConstantsDll.FOUR);
											File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[iExpIndex], strSaveData);
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.216"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.217"); } continue; }

										try
										{
											Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
											iTotConvertedEmailsCount++;
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.218"); }
									}
									else if (iExportType == 12)
									{
										string strLocn = string.Empty;
										string strTemp = string.Empty;
										string strLocnHtml = string.Empty;
										string strPDFPath = "";
										try
										{
											try
											{
												strTemp = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.219"); strTemp = iCurConvertedEMailsPerFolder.ToString(); }
											Constants.class1Obj.PreparePdfExportPaths(ref strLocn, ref strLocnHtml, strTemp, DFP, curFolderList[iExpIndex], ref strPDFPath, iExpIndex);
											String temp_path1 = strLocnHtml;
											try
											{
												mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
												mailMessage.Save(temp_path1, Aspose.Email.SaveOptions.DefaultHtml);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.220"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.221"); } continue; }
											try
											{
												mapiMessage.DeliveryTime.ToString();
											}
											catch (Exception ex) { mailMessage.Date.ToString(); String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.222"); }
											// The message is saved as UTF-8 HTML, and
											// ExportMessage builds the PDF from it. Only a result
											// of 0 counts as converted, and any other result adds
											// to neither counter.
											int tempConvertFlag = Constants.class1Obj.ExportMessage(strLocn, mapiMessage, mailMessage, temp_path1, strPDFPath, bPDFFlag);
											try
											{
												if (tempConvertFlag == 0)
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
													iTotConvertedEmailsCount++;
												}
												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.228"); }
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.229"); }
									}
									else if (iExportType == 8)
									{
										try
										{
											try
											{
												// The Thunderbird writer is taken from this folder's
												// slot. Success and failure are counted in the same
												// way as for MBOX.
												Constants.class1Obj.inputListFinTBFileInfo[iExpIndex].WriteMessage(mailMessage);
												try { Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++; iTotConvertedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.230"); }
											}
											catch (Exception ex)
											{
												String S = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" "+S+" in VC.1.231");
												try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.232"); }
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.233"); }
									}
									else if (iExportType == 13 ||
										iExportType == 14 ||
										iExportType == 15 ||
										iExportType == 18 ||
										iExportType == 19 ||
										iExportType == 22 ||
										iExportType == 26 ||
										iExportType == 28)
									{
										try
										{
											bool bHas = false;
											try
											{
												// A false result from IsMessageNearlyEmpty counts
												// the message as failed, and SaveMessage is called
												// with it. No upload is attempted for it.
												bHas = Constants.class1Obj.IsMessageNearlyEmpty(mailMessage);
												if (bHas == false)
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
													MailboxCsvMessageFailed(iExpIndex);
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
													try { SaveMessage(mailMessage); } catch { }
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE040"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.SE041"); } }
											if (bHas)
											{
												// Before uploading, the destination must be ready.
												// For type 14 with the Gmail OAuth destination that
												// means being signed in; otherwise, for Exchange,
												// being signed in; otherwise a MailBee connection. A
												// missing destination counts the message as failed.
												bool bHasDest = true;
												if (iExportType == 14 && ConstantsDll.bGmailOAuthDest)
												{
													if (!GmailOAuthHelper.IsLoggedIn)
													{
														bHasDest = false;
														LogDll.WriteErrorLog(" Gmail OAuth destination is not signed in in VC.1.SE045");
													}
												}
												else if (ConstantsDll.bExchangeDest)
												{
													if (!ExchangeSrv.IsSignedIn)
													{
														bHasDest = false;
														LogDll.WriteErrorLog(" Exchange destination is not signed in in VC.1.SE058");
													}
												}
												else if (objMailBeeDest == null)
												{
													bHasDest = false;
													LogDll.WriteErrorLog(" IMAP destination is not connected in VC.1.SE046");
												}
												if (!bHasDest)
												{
													bHas = false;
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
														MailboxCsvMessageFailed(iExpIndex);
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE047"); }
												}
											}
											// The loop repeats the upload until it succeeds or the
											// reconnect prompt gives up. The Seen flag is passed
											// only when the source message was read, so the read
											// state carries over. The message is saved to the temp
											// EML path, first deleting any earlier copy, and
											// reloaded as a MailBee message so UploadDestMessage
											// receives it with its original date.
											while (true)
											{
												try
												{
													if (SkipFile)
													{
														StopFlag = true;
													}
													if (bHas == false)
													{
														break;
													}
													// mark as Read if it was already Read and UnRead if it was already UnRead.
													string setFlag = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
													if (!blMailRead)
													{
														setFlag = "";
													}
													if (File.Exists(strTP + ConstantsDll.SEVENSIX))
													{
														File.Delete(strTP + ConstantsDll.SEVENSIX);
													}
													MailBee.Mime.MailMessage eMsg = new MailBee.Mime.MailMessage();
													mailMessage.Save(strTP + ConstantsDll.SEVENSIX, Aspose.Email.SaveOptions.DefaultEml);
													eMsg.LoadMessage(strTP + ConstantsDll.SEVENSIX);
													UploadDestMessage(eMsg, ImapUploadPath(IMAPDestPath), setFlag, eMsg.Date);
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE042"); }
													break;
												}
												catch (Exception ex)
												{
													string S = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" "+S+" in VC.1.SE043");
													// The flag is set to 2 as a waiting value and then
													// replaced by the result of AppendFailedReconnect,
													// and the loop holds while it is 2. A result of 1
													// counts the message as failed and leaves the loop.
													// Any other value repeats the upload attempt.
													IMAPAppendAlertReturnFlag = 2;
													IMAPAppendAlertReturnFlag = AppendFailedReconnect();
													do
													{
													} while (IMAPAppendAlertReturnFlag == 2);
													if (IMAPAppendAlertReturnFlag == 1)
													{
														iTotFailedEmailsCount++;
														Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
														MailboxCsvMessageFailed(iExpIndex);
														break;
													}
												}
											}
										}
										catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.SE044"); }
									}
									else if (
										iExportType == 16 ||
										iExportType == 17 ||
										iExportType == 23)
									{
										try
										{
											bool bHas = false;
											try
											{
												bHas = Constants.class1Obj.IsMessageNearlyEmpty(mailMessage);
												if (bHas == false)
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
													MailboxCsvMessageFailed(iExpIndex);
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
													try { SaveMessage(mailMessage); } catch { }
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE051"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.SE052"); } }
											// For Graph types, an empty parentFol means there is
											// no destination folder identifier. Each message then
											// counts as failed without calling Graph.
											if (bHas == true && string.IsNullOrEmpty(parentFol))
											{
												bHas = false;
												LogDll.WriteErrorLog(" Graph destination folder id is empty in VC.1.SE053");
												try
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
													MailboxCsvMessageFailed(iExpIndex);
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE054"); }
											}
											try
											{
												Microsoft.Graph.Models.Message graphMessage = null;
												if (SkipFile)
												{
													StopFlag = true;
												}
												if (bHas == true)
												{
													// The Graph calls run through Task.Run and block on
													// GetResult, so the worker thread waits for each
													// message before it moves on. Folders detected as
													// drafts go through CreateMessageMSGraphInDraft.
													if (bDraftFolderInIMAP)
													{
														graphMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
													}
													else
													{
														graphMessage = Task.Run(() =>
														{
														return Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol); }).GetAwaiter().GetResult();
													}
													// A null result while ConstantsDll.NetNotAvl is set
													// waits in RetryUntilNetworkRestoredAsync. If
													// NetNotAvlRes is 2 the run stops; otherwise the
													// create is tried once more. A null result after
													// that counts as failed, and the message goes to
													// SaveMessage.
													if (graphMessage == null && ConstantsDll.NetNotAvl)
													{
														if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
														{
															if (NetNotAvlRes == 2)
															{
																StopFlag = true;
															}
															else
															{
																if (bDraftFolderInIMAP)
																{
																	graphMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraphInDraft(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																}
																else
																{
																	graphMessage = Task.Run(() => Constants.class1Obj.CreateMessageMSGraph(mailMessage, blMailRead, parentFol)).GetAwaiter().GetResult();
																}
															}
														}
													}
													if (graphMessage != null)
													{
														try
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
															iTotConvertedEmailsCount++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE055"); }
													}
													else
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
														MailboxCsvMessageFailed(iExpIndex);
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
														try { SaveMessage(mailMessage); } catch { }
													}
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.SE056"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch { } }
										}
										catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.SE057"); }
									}
									else if (iExportType == 25)
									{
										// Type 25 stops the message loop once 20 addresses are
										// counted under product type ConstantsDll.TWOFIVE. With
										// iExtractAttFlag set to 1, messages without attachments
										// are skipped.
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
										{
											if (iTotAttDeletedCount >= 20)
											{
                                                break;
											}
										}
										if (iExtractAttFlag == 1)
										{
											if (mailMessage.Attachments == null || mailMessage.Attachments.Count <= 0)
											{
												continue;
											}
										}
										//From
										if (mailMessage.From != null && !string.IsNullOrEmpty(mailMessage.From.Address))
										{
											try
											{
												// With a single CSV, an address is written to
												// filePathExportEmail only if none of the five F
												// lists contain it. Otherwise it goes to this
												// folder's From.csv, checked against FromListF
												// alone. Each new address raises the folder count
												// lTBoxCount1 and the run total, and the
												// DeletedAttPerFolderCountList slot is set from it.
												if (iSingleCsv == 1)
												{
													if ((!Constants.class1Obj.FindFileInFromFList(mailMessage.From.Address))
														&& (!Constants.class1Obj.FindFileInToFList(mailMessage.From.Address))
														&& (!Constants.class1Obj.FindFileInCcFList(mailMessage.From.Address))
														&& (!Constants.class1Obj.FindFileInBccFList(mailMessage.From.Address))
														&& (!Constants.class1Obj.FindFileInBodyFList(mailMessage.From.Address)))
													{
														Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, mailMessage.From);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.FromListF.Add(mailMessage.From.Address);
													}
												}
												else
												{
													if (!Constants.class1Obj.FindFileInFromFList(mailMessage.From.Address))
													{
														Constants.class1Obj.writeEmailAddr(strTempDFP + (ConstantsDll.TEN) + curFolderList[iExpIndex], "From.csv", mailMessage.From);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.FromListF.Add(mailMessage.From.Address);
													}
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.161"); }
										}
										//To
										try
										{
											// To, CC and Bcc follow the same rule as From, each
											// with its own per-folder file and its own F list. An
											// exception while reading one list stops only that
											// list for this message.
											foreach (MailAddress ma in mailMessage.To)
											{
												if (iSingleCsv == 1)
												{
													if ((!Constants.class1Obj.FindFileInFromFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInToFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInCcFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBccFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBodyFList(ma.ToString())))
													{
														Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.ToListF.Add(ma.ToString());
													}
												}
												else
												{
													if (!Constants.class1Obj.FindFileInToFList(ma.ToString()))
													{
														Constants.class1Obj.writeEmailAddr(strTempDFP + (ConstantsDll.TEN) + curFolderList[iExpIndex], "To.csv", ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.ToListF.Add(ma.ToString());
													}
												}
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.162"); }
										//CC
										try
										{
											foreach (MailAddress ma in mailMessage.CC)
											{
												if (iSingleCsv == 1)
												{
													if ((!Constants.class1Obj.FindFileInFromFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInToFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInCcFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBccFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBodyFList(ma.ToString())))
													{
														Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.CcListF.Add(ma.ToString());
													}
												}
												else
												{
													if (!Constants.class1Obj.FindFileInCcFList(ma.ToString()))
													{
														Constants.class1Obj.writeEmailAddr(strTempDFP + (ConstantsDll.TEN) + curFolderList[iExpIndex], "Cc.csv", ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.CcListF.Add(ma.ToString());
													}
												}
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.164"); }
										//BCC
										try
										{
											foreach (MailAddress ma in mailMessage.Bcc)
											{
												if (iSingleCsv == 1)
												{
													if ((!Constants.class1Obj.FindFileInFromFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInToFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInCcFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBccFList(ma.ToString()))
														&& (!Constants.class1Obj.FindFileInBodyFList(ma.ToString())))
													{
														Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.BccListF.Add(ma.ToString());
													}
												}
												else
												{
													if (!Constants.class1Obj.FindFileInBccFList(ma.ToString()))
													{
														Constants.class1Obj.writeEmailAddr(strTempDFP + (ConstantsDll.TEN) + curFolderList[iExpIndex], "Bcc.csv", ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.BccListF.Add(ma.ToString());
													}
												}
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.165"); }

										try
										{
											// GetEmailFromMessageBody fills BodyList with
											// addresses found in the body text. For a single CSV
											// each one is cast to MailAddress. Otherwise it is
											// written to Body.csv through writeEmailAddrFromBody.
											Constants.class1Obj.GetEmailFromMessageBody(mailMessage.Body);
											foreach (string ma in Constants.class1Obj.BodyList)
											{
												if (iSingleCsv == 1)
												{
													if ((!Constants.class1Obj.FindFileInFromFList(ma))
														&& (!Constants.class1Obj.FindFileInToFList(ma))
														&& (!Constants.class1Obj.FindFileInCcFList(ma))
														&& (!Constants.class1Obj.FindFileInBccFList(ma))
														&& (!Constants.class1Obj.FindFileInBodyFList(ma)))
													{
														Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, (MailAddress)ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.BodyListF.Add(ma);
													}
												}
												else
												{
													if (!Constants.class1Obj.FindFileInBodyFList(ma))
													{
														Constants.class1Obj.writeEmailAddrFromBody(strTempDFP + (ConstantsDll.TEN) + curFolderList[iExpIndex], "Body.csv", ma);
														lTBoxCount1++;
														iTotAttDeletedCount++;
														Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
														Constants.class1Obj.BodyListF.Add(ma);
													}
												}
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.166"); }
									}
									else if (iExportType == 27)
									{
										// Type 27 saves attachments that are not inline and not
										// empty. A fresh MapiMessage is built from mailMessage, so
										// it reflects any body and attachment stripping done
										// above.
										Aspose.Email.Mapi.MapiMessage mapiMessage1 = null;
										bool bAtt = true;
										bool bSize = true;
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
										{
											if (iTotAttDeletedCount >= 20)
											{
                                                break;
											}
										}
										if (iExtractAttFlag == 1)
										{
											if (mailMessage.Attachments == null || mailMessage.Attachments.Count <= 0)
											{
												continue;
											}
										}

										try
										{
											mapiMessage1 = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.152"); }

										try
										{
											foreach (Aspose.Email.Mapi.MapiAttachment data in mapiMessage1.Attachments)
											{
												try
												{
													if (Constants.class1Obj.IsInlineAttachment(data, mapiMessage1) == true)
													{
														continue;
													}
													if(data.BinaryData.Count() == 0)
													{
														continue;
													}
													bAtt = true;
													bSize = true;
													bool bIsS = false;
													// An attachment whose MimeTag equals
													// ConstantsDll.SIXONE gets the extension
													// ConstantsDll.SIXTWO, whatever extension its name
													// has.
													if (data.MimeTag == ConstantsDll.SIXONE)
													{
														bIsS = true;
													}
													string sFileName = string.Empty;
													// The name comes from LongFileName, then
													// DisplayName, then FileName, whichever is not null
													// first.
													if (data.LongFileName != null)
													{
														sFileName = data.LongFileName;
													}
													else if (data.DisplayName != null)
													{
														sFileName = data.DisplayName;
													}
													else if (data.FileName != null)
													{
														sFileName = data.FileName;
													}
													String Fext = data.Extension;
													try
													{
														Fext = Fext.ToLower();
													}
													catch
													{
														Fext = string.Empty;
														// If Extension is null, the extension is taken from
														// the last dot in the file name, dot included. For
														// "report.v2.pdf" that gives ".pdf", and a name
														// without a dot gives an empty extension.
														int idx = ((string)sFileName).ToString().LastIndexOf('.');
														if (idx != -1)
														{
															Fext = ((string)sFileName).ToString().Substring(idx);
														}
													}
													if (bIsS == true)
													{
														Fext = ConstantsDll.SIXTWO;
													}
													// With bFilter5 set, bFilter6 keeps only extensions
													// found in FilterExt. bFilter7 keeps only
													// attachments for which IsAttachmentTooLarge returns
													// true against dTab3AttSizeCheckDouble1, and that
													// test runs only when the extension passed. An
													// attachment is saved only when both flags stay
													// true.
													if (bFilter5)
													{
														if (bFilter6)
														{
															bAtt = false;
															foreach (String passFileExt in FilterExt)
															{
																if (Fext == passFileExt)
																{
																	bAtt = true;
																	break;
																}
															}
														}
														if (bFilter7)
														{
															if ((bAtt == true))
															{
																try
																{
																	bSize = false;
																	bSize = Constants.class1Obj.IsAttachmentTooLarge(data, dTab3AttSizeCheckDouble1);
																}
																catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.153"); }
															}
														}
														if (!((bAtt == true) && (bSize == true)))
														{
															continue;
														}
														String fileName1 = Constants.class1Obj.GetAttName(mapiMessage1, mailMessage, sFileName, 0, iattNameIndex);
														// A save counts only if SaveMapiAttachmentToFolder
														// returns true. Reaching 20 under product type
														// ConstantsDll.TWOFIVE ends the attachment loop of
														// this message, and the outer checks then stop the
														// message loop.
														if (Constants.class1Obj.SaveMapiAttachmentToFolder(DFP, input1, fileName1, data))
														{
															lTBoxCount1++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
															iTotAttDeletedEmailsCount++;
															if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
															{
																if (iTotAttDeletedCount >= 20)
																{
                                                                    break;
																}
															}
														}
													}
													else
													{
													String fileName = Constants.class1Obj.GetAttName(mapiMessage1, mailMessage, sFileName, 0, iattNameIndex);
														if (Constants.class1Obj.SaveMapiAttachmentToFolder(DFP, input1, fileName, data))
														{
															lTBoxCount1++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[iExpIndex] = (int)lTBoxCount1;
															iTotAttDeletedEmailsCount++;
															if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE)
															{
																if (iTotAttDeletedCount >= 20)
																{
                                                                    break;
																}
															}
														}
													}
												}
												catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.154"); }
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.155"); }
									}
									else if (iExportType == 10)
									{
										// The message is first saved as HTML, then
										// ConvertMessageToTxt writes the text file at the path
										// from MakeTxtPath. A result of 0 counts as converted and
										// anything else as failed. The temporary HTML file is
										// deleted afterwards.
										try
										{
											string str = string.Empty;
											string tempLoc1 = string.Empty;
											try
											{
												str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.241"); str = iCurConvertedEMailsPerFolder.ToString(); }
											string dirPath = DFP;
											Constants.class1Obj.GenerateUniqueAttachmentPath(ref dirPath, ref tempLoc1, DFP, str, curFolderList[iExpIndex], iCurConvertedEMailsPerFolder);
											string tempLoc = tempLoc1;
											try { Constants.class1Obj.SaveMessageAsHtml(mailMessage, tempLoc1); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.242"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.243"); } }
											string strLen = "";
											Constants.class1Obj.MakeTxtPath(ref strLen, tempLoc1);
											int lLen = Constants.class1Obj.ConvertMessageToTxt(mapiMessage, dirPath, mailMessage, tempLoc, strLen);
											try
											{
												if (lLen == 0)
												{
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.244"); }
												}
												else
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
													MailboxCsvMessageFailed(iExpIndex);
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.245"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.246"); } }
											if (File.Exists(tempLoc))
											{
												File.Delete(tempLoc);
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.247"); }
									}
									else if (iExportType == 11)
									{
										// The DOC export follows the same pattern as TXT: HTML
										// first, then ConvertMessageToDoc at the MakeDocPath path.
										// A result of 0 counts as converted, and the intermediate
										// HTML file is deleted.
										try
										{
											string str = string.Empty;
											string tempLoc1 = string.Empty;
											try
											{
												str = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex], SelectedNamingCon);
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.248"); str = iCurConvertedEMailsPerFolder.ToString(); }
											string dirPath = DFP;
											Constants.class1Obj.GenerateUniqueAttachmentPath(ref dirPath, ref tempLoc1, DFP, str, curFolderList[iExpIndex], iCurConvertedEMailsPerFolder);
											string tempLoc = tempLoc1;
											try { Constants.class1Obj.SaveMessageAsHtml(mailMessage, tempLoc1); } catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.294"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.250"); } }
											string strLen = "";
											Constants.class1Obj.MakeDocPath(ref strLen, tempLoc1);
											int lLen = Constants.class1Obj.ConvertMessageToDoc(mapiMessage, dirPath, mailMessage, tempLoc, strLen);
											try
											{
												if (lLen == 0)
												{
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.251"); }
												}
												else
												{
													Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++;
													MailboxCsvMessageFailed(iExpIndex);
													iTotFailedEmailsCount++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
												}
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.252"); try { Constants.class1Obj.FailedEMailsPerFolderCountList[iExpIndex]++; MailboxCsvMessageFailed(iExpIndex); iTotFailedEmailsCount++; BeginInvokeOnMainThread(() => { UpdateExportStatus(); }); } catch (Exception ex1) { String S1 = string.Format(ConstantsDll.TWELVE, ex1); LogDll.WriteErrorLog(" "+S1+" in VC.1.253"); } }
											if (File.Exists(tempLoc1))
											{
												File.Delete(tempLoc1);
											}
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.254"); }
									}
									else if (iExportType == 9)
									{
										try
										{
											// The OLM XML file name is the folder directory + TEN
											// + FIVENINE + savingCount + SIXTY, so each matched
											// message in the folder gets its own file number.
											string xmlName = Constants.class1Obj.inputListFinOLMFolderInfo[iExpIndex] + ConstantsDll.TEN + ConstantsDll.FIVENINE + savingCount + ConstantsDll.SIXTY;
											Constants.class1Obj.CreateXMLFile(mailMessage, mapiMessage, xmlName, Constants.class1Obj.inputListFinOLMFolderInfo[iExpIndex], DFP);
											try
											{
												Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]++;
												iTotConvertedEmailsCount++;
												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.255"); }
										}
										catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.256"); }
									}
									try
									{
										// After each matched message, the intermediate progress
										// bar is recomputed from this folder's converted count.
										IntermediateProgress = ComputeIntermediateProgress(iExpIndex, Constants.class1Obj.ConvertedEMailsPerFolderCountList[iExpIndex]);
										BeginInvokeOnMainThread(() =>
										{
											UpdateIntermediateProgressBar();
										});
									}
									catch (Exception ex) { String S = string.Format(ConstantsDll.TWELVE, ex); LogDll.WriteErrorLog(" "+S+" in VC.1.257"); }
									if (StopFlag)
									{
                                        break;
									}
									}
									catch (Exception ex)
									{
										String S = string.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" "+S+" in VC.1.258");
									}
									// tempFlag counts matched messages only. Messages excluded by
									// the filter do not advance it.
									tempFlag++;
								}
							}
							catch
							{
							}
						}
						if (StopFlag == false)
						{
							DemoFolderLimitReached(tempFlagDelete, iForIndex);
						}
						}
					}
					// For type 20, the code waits while bIsThreadRunning is set, sleeping
					// ConstantsDll.FIHUDL between checks and giving up after ONTHDL + 1 checks. It
					// then marks the last upload and starts DropBox saving. Files matching
					// ConstantsDll.SEVENSEVEN lose their last 7 characters, and if none match, the
					// whole PathForDropBox directory is deleted.
					if (iExportType == 20)
					{
						int iTempCheck = 0;
						while (bIsThreadRunning)
						{
							if (iTempCheck > ConstantsDll.ONTHDL)
							{
                                break;
							}
							System.Threading.Thread.Sleep(ConstantsDll.FIHUDL);
							iTempCheck++;
						}
						ConstantsDll.iLastUpload = 1;
						DropBoxImplDll.StartDropBoxSaving();
						Constants.nSObject = this;
						IEnumerable<string> fl = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int fInd = 0;
						foreach (String str in fl)
						{
							if (File.Exists(str))
							{
								String mv = str;
								mv = str.Remove(str.Length - 7);
								File.Move(str, mv);
								fInd++;
							}
						}
						if (fInd == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// Type 21 does the same wait, rename and cleanup as type 20, but the upload
					// goes through GoogleDriveAPIV3Dll.upload(). Both blocks run once per folder
					// inside the loop.
					if (iExportType == 21)
					{
						int iTempCheck = 0;
						while (bIsThreadRunning)
						{
							if (iTempCheck > ConstantsDll.ONTHDL)
							{
                                break;
							}
							System.Threading.Thread.Sleep(ConstantsDll.FIHUDL);
							iTempCheck++;
						}
						ConstantsDll.iLastUpload = 1;
						GoogleDriveAPIV3Dll.upload();
						Constants.nSObject = this;
						IEnumerable<string> fl = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int fInd = 0;
						foreach (String str in fl)
						{
							if (File.Exists(str))
							{
								String mv = str;
								mv = str.Remove(str.Length - 7);
								File.Move(str, mv);
								fInd++;
							}
						}
						if (fInd == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// The final folder status is SEVENEIGHT if the run was stopped, SEVENNINE if
					// iFlag1 became 2, and SEVENFIVE otherwise.
					if (StopFlag)
					{
						Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT;
					}
					else if (iFlag1 == 2)
					{
						Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
					}
					else
					{
						Constants.class1Obj.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE;
					}
					// The progress bar advances by whole folders. After the folder at index 2 it
					// shows 3 × ProgressValue.
					Progress = ProgressValue * (iForIndex + 1);
					BeginInvokeOnMainThread(() =>
					{
						UpdateProgressBar();
					});

					// The per-folder log block records the folder name, its converted or extracted
					// count, its failed count and its total. For types 24, 25 and 27 the
					// checked-message count is settled first.
					AdminUserLogFolderStart(iForIndex);
					LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						SettleCheckedMessage();
						LogDll.WriteLog(ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
					}
					else
					{
						LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
					}
					LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]);
					// The failed ids are appended after the "Message ids: " prefix, which is 13
					// characters long. The length test therefore logs the list only when at least
					// one id was added.
					if (FailedListR.Count > 0)
					{
						String strTempFail = "Message ids: ";
						foreach (int failInd in FailedListR)
						{
							strTempFail = strTempFail + ", " + failInd;
						}
						if (strTempFail.Length > 13)
						{
							LogDll.WriteLog(ConstantsDll.TENFOURSEVEN);
							LogDll.WriteLog("Folder : "+folderClassIMAP);
							LogDll.WriteLog(strTempFail);
						}
					}
					// The ids are joined with ", " and no leading separator, so the ids 3 and 7
					// become "3, 7".
					if (NewFailedList.Count > 0)
					{
						String strTempFail = "";
						foreach (int failInd in NewFailedList)
						{
							if (strTempFail.Length < 1)
							{
								strTempFail = failInd + "";
							}
							else
							{
								strTempFail = strTempFail + ", " + failInd;
							}
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strTempFail);
					}
					if (FailedList.Count > 0)
					{
						String strTempFail = "";
						foreach (int failInd in NewFailedList)
						{
							if (strTempFail.Length < 1)
							{
								strTempFail = failInd + "";
							}
							else
							{
								strTempFail = strTempFail + ", " + failInd;
							}
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strTempFail);
					}
					LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex]);
					// The count for this folder is logged under a label specific to type 24, 25 or
					// 27.
					if (iExportType == 24)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSIX+lTBoxCount1);
					}
					if (iExportType == 25)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSEVEN+lTBoxCount1);
					}
					if (iExportType == 27)
					{
						LogDll.WriteLog(ConstantsDll.ONEONETWO+lTBoxCount1);
					}
					LogDll.WriteLog(ConstantsDll.SIX);
					LogDll.WriteLog(ConstantsDll.FOUR);
					AdminUserLogFolderEnd(iForIndex, false);
					iCurMsgFilesCount++;
					iForIndex++;
				}
				// After the loop, the Gmail source is disconnected and switched back to the
				// signed-in account, so a later run does not start on an impersonated admin
				// mailbox. The MailBee destination is disposed.
				try
				{
					GmailApiSource.Disconnect();
					GmailApiSource.UseSignedInAccount();
					if (objMailBeeDest != null)
					{
						objMailBeeDest.Dispose();
					}
				}
				catch (Exception ex)
				{
					String S = string.Format(ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog(" "+S+" in VC.1.271");
				}
				// bMainThreadComplete is set before the completion and button calls are posted.
				// MainThreadCompleteProc and EnableStartBackupButton both run later on the main
				// thread.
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
						// Reached only by an exception that escaped the inner handlers. The error
						// is logged and the start button re-enabled, but MainThreadCompleteProc is
						// not called on this path.
						String S = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" "+S+" in VC.1.272");
						BeginInvokeOnMainThread(() => {
							EnableStartBackupButton();
						});
					}
				}
    }
}

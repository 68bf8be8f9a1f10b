/*
 * Copies mail from a source IMAP account into folders on an Exchange Web Services client, running
 * as a background worker's DoWork handler. It logs machine details and prepares a destination root
 * folder named after the run's timestamp. It logs in to IMAP with MailBee (iLibFlag 1) or Aspose
 * (iLibFlag 2); when the MailBee login produces no connection, it falls back to Aspose. It then
 * walks Constants.class1Obj.inputListFin folder by folder, creating each destination folder and
 * downloading, filtering and appending each message. Per-folder converted, failed and status
 * entries are kept in parallel lists indexed by iForIndex. UI work is posted with
 * BeginInvokeOnMainThread, while fields such as StopFlag, Connection1AlertResponse and the
 * counters are shared between this thread and the main thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

using AppKit;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Builds the file-name part used when an unappendable message is written to disk. Every
		/// character found in Path.GetInvalidFileNameChars, and also '/' and '\\', becomes '_'; all
		/// other characters are kept, so the result has the same length as the subject. For
		/// example, "a/b\\c" becomes "a_b_c".
		/// </summary>
		private static string GetSubjectFileName(string subject)
		{
			// A null or empty subject yields an empty string, so the caller's fallback name is
			// only the extension constant, with its numbered loop keeping names unique.
			if (string.IsNullOrEmpty(subject)) return string.Empty;
			char[] invalidChars = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder(subject.Length);
			foreach (char c in subject)
			{
				// Both slash characters are tested explicitly in addition to the platform list, so
				// the result never contains either separator, whatever that list holds.
				sb.Append((Array.IndexOf(invalidChars, c) >= 0 || c == '/' || c == '\\') ? '_' : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Background work entry point, which uses neither sender nor eArgs. Every outcome is
		/// reported through shared fields and main-thread calls rather than a result value.
		/// </summary>
		private void bkThreadTab4Next_DoWorkOffice365(object sender, DoWorkEventArgs eArgs)
		{
			// Only one of these two clients is used per run: imap when iLibFlag is 1 and
			// imapClient when it is 2. The cleanup code at the end checks the same flag to choose
			// which one to close.
			Aspose.Email.Clients.Imap.ImapClient imapClient = null;
			MailBee.ImapMail.Imap imap = null;
			string strModel = string.Empty;
			string strProdVer = string.Empty;
			string strOSVer = string.Empty;
			string strOSRelease = string.Empty;
			bool bAppleSilicon = false;
			// Any failure while reading hardware or OS details is swallowed. The strings then stay
			// empty and bAppleSilicon stays false, but they are still passed to the log report
			// below.
			try
			{
				bAppleSilicon = Constants.class1Obj.IsAppleSiliconHardware();
				Constants.class1Obj.GetMcInfoSw(ref strModel, ref strProdVer, ref strOSVer, ref strOSRelease);
			}
			catch { }
			try
			{
				// Starts the log report before any export work, so later WriteLog and
				// WriteErrorLog calls have somewhere to go.
				BeginSavingLogReport(strModel, bAppleSilicon);
			}
			catch (Exception ex)
			{
				string strency = String.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" " + strency + " in VC.2.001");
			}

			try
			{
				string strExportType = Constants.class1Obj.GetExportTypeString(iExportType);
				LogDll.WriteLog(ConstantsDll.THREE + strExportType);
				LogDll.WriteLog(ConstantsDll.FOUR);

				// Runs before the shared counters below are reset, so whatever it sets up is in
				// place before any progress value is computed.
				ThreadInitializaion();

				// Clears the shared upload and progress state left by an earlier run, so indexes
				// and counts start at zero for this export.
				ConstantsDll.iFileIndexForProgress = 0;
				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear();
				iUploadCount = 0;
				bIsThreadRunning = false;

				// The timestamp has a resolution of one second, so two runs started in different
				// seconds get different destination root folders.
				string tab2NextDateString = System.DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");

				ConstantsDll.strDestRoot = strDestFilePathTab3;		// this is the folder provided from File Dialog Box
				string tab2NextSubDirPart = tab2NextDateString;
				// DFP names the root destination folder: PRODUCTROOTDIR, the NINE separator, then
				// the timestamp. It is reused for every folder path built later and published to
				// ConstantsDll below.
				DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + tab2NextSubDirPart;

				// A local reference to Client is taken. After each RefreshOfficeToken call it is
				// reassigned from Client, so later calls use whatever client the refresh leaves
				// there.
				Aspose.Email.Clients.Exchange.WebService.IEWSClient client = Client;

				string id = string.Empty;

				// Chooses the parent folder id. Export types 22 and 26 use the mailbox root URI
				// when bPMailBox is set and the EIGHT constant otherwise. Type 16 keeps an empty
				// id, and every other type uses the root URI.
				if ((iExportType == 16) || (iExportType == 22) || (iExportType == 26))
				{
					if (iExportType != 16)
					{
						if (bPMailBox)
						{
							id = mailboxInfo.RootUri;
						}
						else
						{
							id = ConstantsDll.EIGHT;	//ID.INBOX
						}
					}
				}
				else
				{
					id = mailboxInfo.RootUri;
				}


				try
				{
					// The timestamped root folder is made, or looked up when it already exists,
					// only when bDF is false. With bDF set, no root folder is created here.
					if (!bDF)
					{
						if (!client.FolderExists(id, DFP))
						{
							RootFolder = client.CreateFolder(id, DFP);
						}
						else
						{
							RootFolder = client.GetFolderInfo(DFP);
						}
					}
				}
				catch (Exception ex)
				{
					// On a folder failure the worker shows the folder alert only when the error
					// text contains EIGHTEIGHT. It then marks the thread complete, restores the UI
					// buttons and returns before any IMAP login is attempted.
					string strency = String.Format(ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog(" " + strency + " in VC.2.002");
					if(strency.IndexOf(ConstantsDll.EIGHTEIGHT) != -1)
					{
						BeginInvokeOnMainThread(delegate
						{
							CreatFolderFailedAlert();
						});
					}
					bMainThreadComplete = true;
					BeginInvokeOnMainThread(delegate
					{
						ShowXButton();
					});
					BeginInvokeOnMainThread(delegate
					{
						EnableStartBackupButton();
					});
					return;
				}	

				// Resets the per-run folder index and the display counters that the progress and
				// status views read from the main thread.
				iForIndex = 0;
				IntermediateProgress = (double)0.0;
				iCurMsgFilesCount = 0;
				iFileCountForDispaly = 0;
				iCurThreadCount = 0;

				// With MailBee, a login result of 1 shows the connection alert and ends the
				// worker. If the login throws or leaves imap null, the worker falls back to an
				// Aspose login and switches iLibFlag to 2 for the rest of the run.
				if (iLibFlag == 1)
				{
					try
					{
						if (Constants.class1Obj.Tab1NextThread_LoginForLib2(ref imap, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource) == 1)
						{
							Connection1AlertResponse = 0;
							BeginInvokeOnMainThread(delegate
							{
								Connection1Alert1();
							});
							return;
						}
					}
					catch (Exception ex)
					{
						string strency = String.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strency + " in VC.2.003");
						imap = null;
					}
					if (imap == null)
					{
						try
						{
							Tab1NextThread_Login(ref imapClient);
						}
						catch (Exception ex)
						{
							string strency = String.Format(ConstantsDll.TWELVE, ex);
							LogDll.WriteErrorLog(" " + strency + " in VC.2.004");
							imapClient = null;
						}				
						// A failed Aspose fallback login ends the worker without exporting
						// anything.
						if (imapClient == null) return;
						iLibFlag = 2;
					}
				}
				else if (iLibFlag == 2)
				{
					try
					{
						Tab1NextThread_Login(ref imapClient);
					}
					catch (Exception ex)
					{
						string strency = String.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strency + " in VC.2.004");
						imapClient = null;
					}						
					if (imapClient == null) return;
				}

				// The start button is disabled only after a login has succeeded, since every
				// failure path above returns first.
				BeginInvokeOnMainThread(delegate
				{
					DisableStartBackupButton();
				});

				// Publishes the destination root path and timestamp in shared ConstantsDll fields
				// for other code to read.
				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = tab2NextDateString;

				// Export type 12 needs a PDF converter, which is created once here before the
				// folder loop.
				if (iExportType == 12)
				{
					Constants.class1Obj.CreatePdfConverter();
				}


				////Start Copying All Files & Create Directory

				foreach (string strFolder1 in Constants.class1Obj.inputListFin)
				{
					// Works on a copy of the source folder name, so the name in inputListFin stays
					// unchanged for the log lines written later.
					string selectedSourceFolder1 = strFolder1;

					// When the MailBee delimiter equals THIRTEEN, every occurrence of TWO is
					// removed from the folder name before it is used for the resume key, selection
					// and destination path.
					if (MailBeeDelimeter == ConstantsDll.THIRTEEN)
					{
						selectedSourceFolder1 = selectedSourceFolder1.Replace(ConstantsDll.TWO, "");
					}

					// The per-folder progress index and the failed sequence-number list are reset,
					// so each folder's counts start fresh.
					ConstantsDll.iFileIndexForProgress = 0;

					FailedList.Clear();

					/// Check for Resume and move index ///////////////////

					string sScanInfoStr = selectedSource + ConstantsDll.TWOFOUR + Tab1SourceEmail + ConstantsDll.TWOFOUR + selectedSourceFolder1;

					// getScanNumFrEntry is the first message sequence number to process. It
					// defaults to 1, the first IMAP message, and it only changes when resuming
					// finds a stored entry for this source, account and folder key.
					bool bIsThisPageIndexingNeeded = false;
					int getScanNumFrEntry = 1;

					try
					{
						if (bResume)
						{
							LogDll.FindEntryInInfoFile(sScanInfoStr, ref getScanNumFrEntry, ref bIsThisPageIndexingNeeded);
						}
					}
					catch (Exception ex)
					{
						string strency = String.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strency + " in VC.2.005");
						// If reading the resume entry throws, the folder is processed from its
						// first message.
						getScanNumFrEntry = 1;
					}

					// This check ends the whole folder loop. It fires on a user stop, or when the
					// product type equals TWOFIVE and 25 messages have already been converted in
					// this run.
					if (StopFlag || (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25)) break;

					curFolder = selectedSourceFolder1;
					// Each processed folder inserts at iForIndex. The list therefore stays aligned
					// with inputListFin as long as iForIndex rises by one per folder.
					curFolderList.Insert(iForIndex, selectedSourceFolder1);

					// An empty source folder is skipped when EmptyFolderFlag is off. It still gets
					// zero counts and the FIFTEEN status at iForIndex, so the three per-folder
					// lists stay aligned with inputListFin.
					if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
					{
						Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
						Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
						Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FIFTEEN);

						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
						LogDll.WriteLog(ConstantsDll.FOURNINE);
						LogDll.WriteLog(ConstantsDll.FIFTY);
						LogDll.WriteLog(ConstantsDll.FIVEONE);
						LogDll.WriteLog(ConstantsDll.FOUR);

						iTotFoldersSkippedCount++;
						iFileCountForDispaly++;
						iForIndex++;
						continue;
					}

					// With bDF false, the destination path is DFP, the TEN separator, then the
					// source folder name. With bDF set, the bare source name is kept and may be
					// translated below.
					string tab2NextDestFolderString = selectedSourceFolder1;
					if (!bDF)
					{
						tab2NextDestFolderString = DFP;
						tab2NextDestFolderString = tab2NextDestFolderString + ConstantsDll.TEN + selectedSourceFolder1;
					}
										
					// A fresh folder info object is filled by CreateEWSFolder. Its Uri is the
					// target of every AppendMessage call for this folder.
					Aspose.Email.Clients.Exchange.ExchangeFolderInfo folderInfo = new Aspose.Email.Clients.Exchange.ExchangeFolderInfo();

					if (!bDF)
					{
						// Folder creation is tried at most twice, and a result of 0 ends the loop
						// at once. For type 16, a result of 2 refreshes the token before the
						// second attempt. For example: the first call returns 2, the token is
						// refreshed and attFlag becomes 1; the second call returns 2, attFlag
						// becomes 2 and the loop ends.
						int attFlag1 = 0;
						int bExtra = 0;
						do
						{
							int iFolCrOutput = Constants.class1Obj.CreateEWSFolder(ref client, tab2NextDestFolderString, id, ref folderInfo);
							if (iFolCrOutput == 2 && iExportType == 16)
							{
								try
								{
									RefreshOfficeToken(16, strOffice365URINameTarget, ref folderInfo, tab2NextDestFolderString, "", "", false, false);
								}
								catch (Exception ex)
								{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.008");
									// A failed token refresh marks the folder so it is recorded
									// with the SEVENNINE status and skipped below.
									bExtra = 1;
									break;
								}
								client = Client;
							}
							attFlag1++;
							if (iFolCrOutput == 0 || attFlag1 >= 2) break;
						} while (true);

						// The skipped folder still gets its three list entries and log lines, and
						// iForIndex advances, so the next folder's indexes stay aligned.
						if(bExtra == 1)
						{
							Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
							Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
							Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.SEVENNINE);

							LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
							LogDll.WriteLog(ConstantsDll.FOURNINE);
							LogDll.WriteLog(ConstantsDll.EIGHTNINE);
							LogDll.WriteLog(ConstantsDll.NINETY);
							LogDll.WriteLog(ConstantsDll.FOUR);

							iFileCountForDispaly++;
							iForIndex++;
							continue;
						}

						// IMAPDestPath is the relative path under which messages whose append
						// fails three times are saved on the desktop.
						IMAPDestPath = tab2NextDestFolderString;
					}

					else
					{
						// Translates each TEN-separated segment of the folder path into
						// selectedLang. A segment whose translation comes back empty keeps its
						// original text. For example, with segments A and B where only A has a
						// translation T, the result is T, the TEN separator, then B.
						if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
						{
							string inputLanguage = tab2NextDestFolderString;
							string outputLanguage = string.Empty;
							int index = 1;
							// index starts at 1 only to enter the loop. Each pass consumes one
							// segment, and the pass that finds no separator appends the remainder
							// and ends the loop with index at -1.
							while (index != -1)
							{
								index = inputLanguage.IndexOf(ConstantsDll.TEN);
								if (index != -1)
								{
									string str = inputLanguage.Substring(0, index);
									string outputLanguage0 = string.Empty;
									outputLanguage0 = Constants.class1Obj.ReturnLanguageText(ref str, selectedLang);
									if (outputLanguage0.Length > 0)
									{
										str = outputLanguage0;
									}

									if (outputLanguage.Length == 0) { outputLanguage = outputLanguage + str; }
									else { outputLanguage = outputLanguage + ConstantsDll.TEN + str; }

									// The segment is removed together with the one character that
									// follows it, so the next pass starts at the following
									// segment.
									inputLanguage = inputLanguage.Remove(0, index + 1);
								}
								else
								{
									string str1 = inputLanguage;
									string outputLanguage0 = string.Empty;
									outputLanguage0 = Constants.class1Obj.ReturnLanguageText(ref str1, selectedLang);
									if (outputLanguage0.Length > 0)
									{
										str1 = outputLanguage0;
									}
									if (outputLanguage.Length == 0) { outputLanguage = outputLanguage + str1; }
									else { outputLanguage = outputLanguage + ConstantsDll.TEN + str1; }
								}
							}

							if (outputLanguage.Length > 0)
							{
								tab2NextDestFolderString = outputLanguage;
							}
						}

						// In this branch the creation result is not checked. The destination is
						// always recorded under DFP, even though no root folder was made when bDF
						// is set.
						Constants.class1Obj.CreateEWSFolder(ref client, tab2NextDestFolderString, id, ref folderInfo);
						IMAPDestPath = DFP + ConstantsDll.TEN + tab2NextDestFolderString;
					}

					// The folder gets zero counts and the FOURTWO status while it is being
					// processed. The status is overwritten by index once the folder finishes.
					iFileCountForDispaly++;
					iCurConvertedEMailsPerFolder = 0;
					Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);

					try
					{
						BeginInvokeOnMainThread(delegate
						{
							UpdateExportStatus();
						});
					}
					catch (Exception ex)
					{
						string strency = String.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strency + " in VC.2.009");
					}

					// Page size for Aspose message listing: each page holds up to 30 message
					// infos.
					int iFinalICount1 = 30;
					int iMCount1 = 0;

					Aspose.Email.Clients.Imap.PageSettings settings = null;
					Aspose.Email.Clients.Imap.ImapPageInfo imapPageInfo = null;
					Aspose.Email.Clients.Imap.ImapMessageInfoCollection imapMessageInfoCollection = null;

					try
					{
						// MailBee only needs the message count, because messages are fetched by
						// sequence number. Aspose lists the first page in ascending order and
						// fetches messages by unique id later.
						if (iLibFlag == 1)
						{
							imap.SelectFolder(selectedSourceFolder1);
							iMCount1 = imap.MessageCount;
						}
						else if (iLibFlag == 2)
						{
							imapClient.SelectFolder(selectedSourceFolder1);
							settings = new Aspose.Email.Clients.Imap.PageSettings();
							settings.AscendingSorting = true;
							imapPageInfo = imapClient.ListMessagesByPage(iFinalICount1, settings);
							imapPageInfo = imapClient.ListMessagesByPage(iFinalICount1, settings);
							imapMessageInfoCollection = imapPageInfo.Items;
						}
					}
					catch (Exception ex)
					{
						// A selection failure shows the connection alert but does not stop the
						// folder. MailBee then has a count of 0, so its loop runs nothing from the
						// default start of 1. Aspose has no page, so its loop marks the folder
						// with flag 2.
						string strency = String.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strency + " in VC.2.010");

						Connection1AlertResponse = 0;
						BeginInvokeOnMainThread(delegate
						{
							Connection1Alert1();
						});
					}

					iTotalMessages = 0;
					num = 0;
					iFlag1 = 0;

					if (iLibFlag == 1)
					{
						// ii is declared outside the for loop because its value after the loop
						// decides below whether a resume point is saved or cleared.
						int ii = getScanNumFrEntry;

						// Holds sequence numbers whose append to a type 16 destination failed with
						// an error other than 401. Each of them gets one more pass after the main
						// loop.
						List<int> smFailedOverall = new List<int>();
						smFailedOverall.Clear();

						for (ii = getScanNumFrEntry; ii <= iMCount1; ii++)
						{
							// Every tenth message, ii - 1 is stored as the resume point. For ii =
							// 20 that is 19, the last message already handled.
							if (ii % 10 == 0)
							{
								BeginInvokeOnMainThread(delegate
							   	{
							       	LogDll.AddEntryToInfoFile(sScanInfoStr, (int)(ii - 1));
							   	});
							}

							try
							{
								if (StopFlag)
								{
									break;
								}
								if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25)
								{
									break;
								}

								// A snapshot of the folder index used for all per-folder counter
								// updates of this message.
								int threadIndex = iForIndex;

								Aspose.Email.MailMessage msg = null;
								MailBee.Mime.MailMessage msg2 = null;

								try
								{
									// A false result abandons the rest of this folder's messages.
									// No reconnect is tried here.
									if (!EnsureImapConnected(ref imap, selectedSourceFolder1))
									{ break; }
									try
									{
										// Passing false makes ii a sequence number rather than a
										// UID, which matches the 1..MessageCount range of the
										// loop.
										msg2 = imap.DownloadEntireMessage(ii, false);
										// A null download counts as a failure for this folder and
										// records the sequence number, then moves on to the next
										// message.
										if (msg2 == null)
										{
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												FailedList.Add(ii);
												BeginInvokeOnMainThread(delegate
																   {
																	   UpdateExportStatus();
																   });
											}
											catch (Exception ex)
											{
												string strency1 = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.011");
											}
											continue;
										}

									}
									catch (Exception ex)
					   				{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.012");

										try
										{
											// While the internet check fails, an alert is posted
											// and this thread polls every ONHUDL milliseconds
											// until the main thread sets Connection1AlertResponse
											// to 1. If the user declines to continue, StopFlag is
											// set and the wait ends.
											while (CheckForInternetConnection1() == false)
											{
												Connection1AlertResponse = 0;
												BeginInvokeOnMainThread(delegate
												{
													Connection1Alert();
												});
												while (Connection1AlertResponse != 1)
												{
													Thread.Sleep(ConstantsDll.ONHUDL);
												}
												if (!Connection1AlertFlag)
												{
													StopFlag = true;
													break;
												}
											}
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.013");
										}

										// A declined alert leaves the message loop. StopFlag, set
										// above, then also ends the folder loop.
										if (!Connection1AlertFlag) break;

										strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.014");
										LogDll.WriteErrorLog(ConstantsDll.FOURFIVE + ii.ToString() + ConstantsDll.FOURSIX + selectedSourceFolder1);

										// The message that failed to download is counted as failed
										// and is not retried. The connection is rebuilt, and the
										// loop continues with the next sequence number.
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											FailedList.Add(ii);
											BeginInvokeOnMainThread(delegate
															   {
																   UpdateExportStatus();
															   });
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.015");
										}

										try
										{
											imap.Disconnect();
										}
										catch { }
										imap = null;
										try
										{
											Constants.class1Obj.Tab1NextThread_LoginForLib2(ref imap, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource);
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.016");
											imap = null;
										}
										// After reconnecting, the folder is selected again and the
										// message count is refreshed, so the loop bound follows
										// the current server state.
										if (imap != null)
										{
											LogDll.WriteErrorLog("Server Connected again");
											imap.SelectFolder(selectedSourceFolder1);
											iMCount1 = imap.MessageCount;
										}

										continue;
									}

									// The MailBee message is serialized into memory and reloaded
									// as an Aspose message. The rewind is needed so Load reads the
									// stream from its start.
									MemoryStream ms1 = new MemoryStream();
									msg2.SaveMessage(ms1);
									ms1.Position = 0;
									msg = Aspose.Email.MailMessage.Load(ms1);

									if (msg == null)
					   				{
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											FailedList.Add(ii);
											BeginInvokeOnMainThread(delegate
															   {
																   UpdateExportStatus();
															   });
										}
										catch (Exception ex)
										{
											string strency = String.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + strency + " in VC.2.017");
										}
										continue;
									}

									// The MAPI form is used only to confirm that the message
									// converts and to read its dates for the filter. The message
									// that is appended is still msg.
									Aspose.Email.Mapi.MapiMessage mapiMessage = null;

									try
									{
										mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
										if (mapiMessage == null)
										{
											LogDll.WriteErrorLog(" mapiMessage is null in VC.2.023");
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												BeginInvokeOnMainThread(delegate
															   {
																   UpdateExportStatus();
															   });
											}
											catch (Exception ex)
											{
												string strency1 = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.024");
											}
											continue;
										}

									}
									catch (Exception ex)
									{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.025");
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											BeginInvokeOnMainThread(delegate
															   {
																   UpdateExportStatus();
															   });
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.026");
										}
										continue;
									}

									BeginInvokeOnMainThread(delegate
							   		{
										UpdateExportStatus();
									});

									// Messages pass by default. The filter runs only when T3C1 is
									// set, and if CheckMessageSave throws, success stays true and
									// the message is exported.
									bool success = true;
									if (T3C1)
									{
										try
										{
											DateTime tempMsgDT = mapiMessage.DeliveryTime;

											// Date type 2 filters on the client submit time
											// instead of the delivery time.
											if (ConstantsDll.iDateType == 2)
											{
												tempMsgDT = mapiMessage.ClientSubmitTime;
											}

											success = Constants.class1Obj.CheckMessageSave(tempMsgDT, msg, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14,
											T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
										}
										catch (Exception)
										{
										}
									}

									if (success)
									{
										try
										{
											try
											{
												if (msg != null)
												{
													try
													{
														// Forces UTF-8 body encoding before the message is
														// appended or saved.
														msg.BodyEncoding = Encoding.UTF8;
													}
													catch (Exception ex)
													{
														string strency = String.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + strency + " in VC.2.019");
													}

													// With both T3C2 and T3C22 set, the bodies,
													// attachments and linked resources are removed, so
													// only the header part of the message is exported.
													if (T3C2 && T3C22)
													{
														try
														{
															msg.Body = "";
															msg.HtmlBody = "";
														}
														catch (Exception ex)
														{
															string strency = String.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + strency + " in VC.2.020");
														}

														try
														{
															if (msg.Attachments != null && msg.Attachments.Count > 0)
															{
																msg.Attachments.Clear();
															}
														}
														catch (Exception ex)
														{
															string strency = String.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + strency + " in VC.2.021");
														}

														try
														{
															if (msg.LinkedResources != null && msg.LinkedResources.Count > 0)
															{
																msg.LinkedResources.Clear();
															}
														}
														catch (Exception ex)
														{
															string strency = String.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + strency + " in VC.2.022");
														}
													}
												}

												try
												{
													try
													{
														bool bTmpFlag = false;
														try
														{
															// A false result from IsMessageNearlyEmpty counts
															// the message as failed and hands it to SaveMessage.
															// Only a true result leads to AppendMessage below,
															// and if the call throws, bTmpFlag stays false and
															// nothing is appended.
															bTmpFlag = Constants.class1Obj.IsMessageNearlyEmpty(msg);
															if (!bTmpFlag)
															{
																int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(delegate
																   {
																	   UpdateExportStatus();
																   });
																try
																{
																	SaveMessage(msg);
																}
																catch { }
															}
														}
														catch (Exception ex)
														{
															string strency = String.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + strency + " in VC.2.027");

															try
															{
																int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(delegate
																   {
																	   UpdateExportStatus();
																   });
															}
															catch (Exception ex1)
															{
																string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
																LogDll.WriteErrorLog(" " + strency1 + " in VC.2.028");
															}
														}

														// attFlag counts failed appends of this one message.
														// A third failure saves the message to the desktop
														// instead. For type 16, a 401 error refreshes the
														// token and retries, while any other error waits
														// five seconds and queues the message for the second
														// pass. Other export types retry at once until the
														// third failure.
														int attFlag = 0;
														while (true)
														{
															try
															{
																// SkipFile only raises StopFlag. The current message
																// still finishes, and the stop takes effect at the
																// next StopFlag check.
																if (SkipFile)
																{
																	StopFlag = true;
																}

																if (bTmpFlag)
																{
																	client.AppendMessage(folderInfo.Uri, msg);
																	try
																	{
																		int iFirst = ++Constants.class1Obj.ConvertedEMailsPerFolderCountList[threadIndex];
																		iTotConvertedEmailsCount++;
																		BeginInvokeOnMainThread(delegate
																		{
																			UpdateExportStatus();
																		});
																	}
																	catch (Exception ex)
																	{
																		string strency1 = String.Format(ConstantsDll.TWELVE, ex);
																		LogDll.WriteErrorLog(" " + strency1 + " in VC.2.029");
																	}
																}
																// Reached after a successful append, and also when
																// bTmpFlag is false, since then there is nothing to
																// append.
																break;
															}
															catch (Exception ex1)
															{
																string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
																LogDll.WriteErrorLog(" " + strency1 + " in VC.2.030");
																if (attFlag >= 2)
																{
																	// The fallback folder is Desktop, then
																	// PRODUCTROOTDIR, PRODUCTNAMEDIR and IMAPDestPath,
																	// joined with TEN, and it is created when missing.
																	string smTempPFolderName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
																	smTempPFolderName = smTempPFolderName + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR
																	+ ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
																	if (!Directory.Exists(smTempPFolderName)) { Directory.CreateDirectory(smTempPFolderName); }

																	string smSubjectFileName = GetSubjectFileName(msg.Subject);
																	string smTempFileName = smTempPFolderName + ConstantsDll.TEN + smSubjectFileName + ConstantsDll.FIVETHREE;
																	// Avoids overwriting earlier files. If the subject
																	// name plus FIVETHREE exists, the name gets NINE and
																	// 1 inserted before FIVETHREE, then 2, and so on
																	// until a free name is found.
																	int bTempIIIndex = 1;
																	while (File.Exists(smTempFileName))
																	{
																		smTempFileName = smTempPFolderName + ConstantsDll.TEN + smSubjectFileName + ConstantsDll.NINE + bTempIIIndex + ConstantsDll.FIVETHREE;
																		bTempIIIndex = bTempIIIndex + 1;
																	}

																	msg.Save(smTempFileName, Aspose.Email.SaveOptions.DefaultEml);
																	try
																	{
																		int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																		iTotFailedEmailsCount++;
																		BeginInvokeOnMainThread(delegate
																				   {
																					   UpdateExportStatus();
																				   });
																	}
																	catch (Exception ex)
																	{
																		string strency = String.Format(ConstantsDll.TWELVE, ex);
																		LogDll.WriteErrorLog(" " + strency + " in VC.2.031");
																	}

																	break;
																}

																attFlag++;
																if (iExportType == 16)
																{
																	// 401 is the HTTP unauthorized status. Finding it in
																	// the error text is taken as an expired token, so
																	// the token is refreshed and the append is retried
																	// with the new client.
																	if (strency1.IndexOf("401") != -1)
																	{
																		RefreshOfficeToken(16, strOffice365URINameTarget, ref folderInfo, tab2NextDestFolderString, "", "", false, false);
																		client = Client;
																	}																	
																	else
																	{
																		Thread.Sleep(5000);
																		smFailedOverall.Add(ii);
																		break;
																	}
																}
															}
														}
													}
													catch (Exception ex)
													{
														string strency = String.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + strency + " in VC.2.032");
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.033");
												}
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.034");
											}

											try
											{
												// Progress is not computed for export types 20 and
												// 21. Otherwise it is derived from the folder index
												// and the current sequence number.
												if (iExportType != 20 && iExportType != 21)
												{
													IntermediateProgress = ComputeIntermediateProgress(threadIndex, ii);

													BeginInvokeOnMainThread(delegate
													{
														UpdateIntermediateProgressBar();
													});
												}
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.035");
											}

											// Ends the message loop right after the message during
											// which StopFlag was raised.
											if (StopFlag) break;
										}
										catch (Exception ex)
										{
											string strency = String.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + strency + " in VC.2.036");
										}
									}
								}
								catch (Exception ex)
								{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.037");
								}
								try
								{
									if (iExportType != 20 && iExportType != 21)
									{
										// Progress is also updated here, so a message whose inner
										// block ended with a caught exception still moves the bar.
										// Paths that continue skip this step.
										IntermediateProgress = ComputeIntermediateProgress(iForIndex, ii);

										BeginInvokeOnMainThread(delegate
										{
											UpdateIntermediateProgressBar();
										});
									}
								}
								catch (Exception ex)
								{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.038");
								}
							}
							catch (Exception ex)
							{
								string strency = String.Format(ConstantsDll.TWELVE, ex);
								LogDll.WriteErrorLog(" " + strency + " in VC.2.039");
							}
						}

						// Second pass over the queued sequence numbers, with the same download,
						// conversion and filter steps. On append failure it refreshes the token
						// for a 401 error and otherwise retries, and after the third failure it
						// saves the message to the desktop; nothing is queued again.
						if (smFailedOverall.Count > 0)
						{
							for (int iii1 = 0; iii1 < smFailedOverall.Count; iii1++)
							{
								// ii is reused, so after this pass it holds the last retried
								// sequence number, which is the value the resume check below
								// compares.
								ii = smFailedOverall[iii1];

								try
				   				{
									if (StopFlag)
					   				{
										break;
									}
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25)
						   			{
										break;
									}

									int threadIndex = iForIndex;

									Aspose.Email.MailMessage msg = null;
									MailBee.Mime.MailMessage msg2 = null;

									// As in the first pass, a false result ends the retries for
									// this folder.
									if (!EnsureImapConnected(ref imap, selectedSourceFolder1))
									{ break; }

									try
									{
										msg2 = imap.DownloadEntireMessage(ii, false);
										if (msg2 == null)
										{
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												FailedList.Add(ii);
												BeginInvokeOnMainThread(delegate
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex)
											{
												string strency1 = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.063");
											}
											continue;
										}
									}
									catch (Exception ex)
									{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.064");

										try
										{
											while (CheckForInternetConnection1() == false)
											{
												Connection1AlertResponse = 0;
												BeginInvokeOnMainThread(delegate
												{
													Connection1Alert();
												});
												while (Connection1AlertResponse != 1)
												{
													Thread.Sleep(ConstantsDll.ONHUDL);
												}
												if (!Connection1AlertFlag)
												{
													StopFlag = true;
													break;
												}
											}
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.065");
										}

										if (!Connection1AlertFlag) break;

										LogDll.WriteErrorLog(ConstantsDll.FOURFIVE + ii.ToString() + ConstantsDll.FOURSIX + selectedSourceFolder1);

										iTotFailedEmailsCount++;

										// Unlike the first pass, this counter update is not
										// wrapped in its own try block, so an exception here
										// reaches the enclosing catch.
										int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
										FailedList.Add(ii);
										BeginInvokeOnMainThread(delegate
										{
											UpdateExportStatus();
										});

										try
										{
											imap.Disconnect();
										}
										catch { }
										imap = null;
										try
										{
											Constants.class1Obj.Tab1NextThread_LoginForLib2(ref imap, Tab1SourceEmail, Tab1SourcePass, Tab1SourceHost, Tab1SourcePort, selectedSource);
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.066");
											imap = null;
										}
										if (imap != null)
										{
											LogDll.WriteErrorLog("Server Connected again");
											imap.SelectFolder(selectedSourceFolder1);
											iMCount1 = imap.MessageCount;
										}

										continue;
									}

									MemoryStream ms1 = new MemoryStream();
									msg2.SaveMessage(ms1);
									ms1.Position = 0;
									msg = Aspose.Email.MailMessage.Load(ms1);

									if (msg == null)
									{
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											FailedList.Add(ii);
											BeginInvokeOnMainThread(delegate
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex)
										{
											string strency = String.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + strency + " in VC.2.068");
										}
										continue;
									}

									BeginInvokeOnMainThread(delegate
									{
										UpdateExportStatus();
									});

									// In this pass the body encoding and stripping happen before
									// the MAPI conversion, so the filter dates come from the
									// stripped message.
									try
									{
										if (msg != null)
										{
											try
											{
												msg.BodyEncoding = Encoding.UTF8;
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.070");
											}

											if (T3C2 && T3C22)
											{
												try
												{
													msg.Body = "";
													msg.HtmlBody = "";
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.071");
												}

												try
												{
													if (msg.Attachments != null && msg.Attachments.Count > 0)
													{
														msg.Attachments.Clear();
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.072");
												}

												try
												{
													if (msg.LinkedResources != null && msg.LinkedResources.Count > 0)
													{
														msg.LinkedResources.Clear();
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.073");
												}
											}
										}

										Aspose.Email.Mapi.MapiMessage mapiMessage = null;
										try
										{
											mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
											if (mapiMessage == null)
											{
												LogDll.WriteErrorLog(" mapiMessage is null in VC.2.074");
												iTotFailedEmailsCount++;
												try
												{
													int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string strency1 = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency1 + " in VC.2.077");
												}
												continue;
											}
										}
										catch (Exception ex)
										{
											string strency = String.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + strency + " in VC.2.075");
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												BeginInvokeOnMainThread(delegate
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex1)
											{
												string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.076");
											}
											continue;
										}

										bool success = true;
										// Same filter rule as the first pass: messages pass unless
										// T3C1 is set and CheckMessageSave returns false.
										if (T3C1)
										{
											try
											{
												DateTime tempMsgDT = mapiMessage.DeliveryTime;

												if (ConstantsDll.iDateType == 2)
												{
													tempMsgDT = mapiMessage.ClientSubmitTime;
												}

												success = Constants.class1Obj.CheckMessageSave(tempMsgDT, msg, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14,
												T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
											}
											catch (Exception)
											{
											}
										}

										if (success)
										{
											try
											{
												try
												{
													bool bTmpFlag = false;
													try
													{
														// Same rule as in the first pass: only a true result
														// appends, while false counts the message as failed
														// and saves it through SaveMessage.
														bTmpFlag = Constants.class1Obj.IsMessageNearlyEmpty(msg);
														if (!bTmpFlag)
														{
															int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
															try
															{
																SaveMessage(msg);
															}
															catch { }
														}
													}
													catch (Exception ex)
													{
														string strency = String.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + strency + " in VC.2.078");

														try
														{
															int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex1)
														{
															string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
															LogDll.WriteErrorLog(" " + strency1 + " in VC.2.079");
														}
													}

													// Here non-401 errors are retried directly, with no
													// delay and no queueing, until the third failure
													// writes the desktop file.
													int attFlag = 0;
													while (true)
													{
														try
														{
															if (SkipFile)
															{
																StopFlag = true;
															}
															if (bTmpFlag)
															{
																client.AppendMessage(folderInfo.Uri, msg);
																try
																{
																	int iFirst = ++Constants.class1Obj.ConvertedEMailsPerFolderCountList[threadIndex];
																	iTotConvertedEmailsCount++;
																	BeginInvokeOnMainThread(delegate
																	{
																		UpdateExportStatus();
																	});
																}
																catch (Exception ex)
																{
																	string strency1 = String.Format(ConstantsDll.TWELVE, ex);
																	LogDll.WriteErrorLog(" " + strency1 + " in VC.2.080");
																}
															}
															break;
														}
														catch (Exception ex1)
														{
															string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
															LogDll.WriteErrorLog(" " + strency1 + " in VC.2.081");
															if (attFlag >= 2)
															{
																string smTempPFolderName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
																smTempPFolderName = smTempPFolderName + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR
																+ ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
																if (!Directory.Exists(smTempPFolderName)) { Directory.CreateDirectory(smTempPFolderName); }

																string smSubjectFileName = GetSubjectFileName(msg.Subject);
																string smTempFileName = smTempPFolderName + ConstantsDll.TEN + smSubjectFileName + ConstantsDll.FIVETHREE;
																int bTempIIIndex = 1;
																while (File.Exists(smTempFileName))
																{
																	smTempFileName = smTempPFolderName + ConstantsDll.TEN + smSubjectFileName + ConstantsDll.NINE + bTempIIIndex + ConstantsDll.FIVETHREE;
																	bTempIIIndex = bTempIIIndex + 1;
																}

																msg.Save(smTempFileName, Aspose.Email.SaveOptions.DefaultEml);
																try
																{
																	int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																	iTotFailedEmailsCount++;
																	BeginInvokeOnMainThread(delegate
																	{
																		UpdateExportStatus();
																	});
																}
																catch (Exception ex)
																{
																	string strency = String.Format(ConstantsDll.TWELVE, ex);
																	LogDll.WriteErrorLog(" " + strency + " in VC.2.082");
																}

																break;
															}

															attFlag++;

															if (iExportType == 16 && strency1.IndexOf("401") != -1)
															{
																RefreshOfficeToken(16, strOffice365URINameTarget, ref folderInfo, tab2NextDestFolderString, "", "", false, false);
																client = Client;
															}
														}
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.083");
												}
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.084");
											}

											try
											{
												if (iExportType != 20 && iExportType != 21)
												{
													IntermediateProgress = ComputeIntermediateProgress(threadIndex, ii);

													BeginInvokeOnMainThread(delegate
													{
														UpdateIntermediateProgressBar();
													});
												}
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.086");
											}

											if (StopFlag) break;
										}
									}
									catch (Exception ex)
									{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.087");
									}
								}
								catch(Exception ex)
				   				{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.088");
								}

								try
								{
									if (iExportType != 20 && iExportType != 21)
									{
										IntermediateProgress = ComputeIntermediateProgress(iForIndex, ii);

										BeginInvokeOnMainThread(delegate
										{
											UpdateIntermediateProgressBar();
										});
									}
								}
								catch (Exception ex)
								{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.090");
								}

							}
						}

						// iFlag1 is reset so a finished MailBee folder is marked SEVENFIVE unless
						// StopFlag was raised.
						NewFailedList.Clear();
						iFlag1 = 0;

						// Stopping early leaves ii at or below the count, and ii is stored as the
						// resume point: with 100 messages and a stop at 42, 42 is stored. A full
						// run ends with ii at 101, and the entry is removed so the next resume
						// starts from 1.
						if (ii < iMCount1)
						{
							BeginInvokeOnMainThread(delegate
						   	{
								LogDll.AddEntryToInfoFile(sScanInfoStr, (int)(ii));
						   });
						}
						else
						{
							BeginInvokeOnMainThread(delegate
						   {
						       LogDll.RemoveEntryFromInfoFile(sScanInfoStr);
						   });
						}
					}

					else if (iLibFlag == 2)
					{
						// Works through pages one at a time. When the current page is done, up to
						// five attempts are made to load the next page. The loop ends on the last
						// page, after five failed attempts, on a stop, or when there was no first
						// page.
						while (true)
						{
							if (StopFlag || (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25))
							{
								break;
							}

							if (imapMessageInfoCollection == null)
							{
								// A missing first page marks the folder with the SEVENNINE status
								// below.
								iFlag1 = 2;
								break;
							}

							foreach (Aspose.Email.Clients.Imap.ImapMessageInfo imapInfo in imapMessageInfoCollection)
							{
								try
								{
									if (StopFlag)
									{
										break;
									}
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25)
									{
										break;
									}

									Aspose.Email.MailMessage msg = null;

									int threadIndex = iForIndex;
									try
									{
										// Messages are fetched by unique id taken from the listed
										// page, not by sequence number.
										msg = imapClient.FetchMessage(imapInfo.UniqueId);
										if (msg == null)
										{
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												BeginInvokeOnMainThread(delegate
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex)
											{
												string strency1 = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.092");
											}
											continue;
										}
									}
									catch (Exception ex)
									{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.093");
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											BeginInvokeOnMainThread(delegate
											{
												UpdateExportStatus();
											});
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.095");
										}
										continue;
									}

									Aspose.Email.Mapi.MapiMessage mapiMessage = null;
									try
									{
										mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
										if (mapiMessage == null)
										{
											LogDll.WriteErrorLog(" mapiMessage is null in VC.2.096");
											iTotFailedEmailsCount++;
											try
											{
												int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
												BeginInvokeOnMainThread(delegate
											   {
												   UpdateExportStatus();
											   });
											}
											catch (Exception ex)
							   				{
						   						string strency1 = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency1 + " in VC.2.097");
											}
											continue;
										}
									}
									catch (Exception ex)
							   		{
						   				string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.098");
										iTotFailedEmailsCount++;
										try
										{
											int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
											BeginInvokeOnMainThread(delegate
										   {
											   UpdateExportStatus();
										   });
										}
										catch (Exception ex1)
										{
											string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
											LogDll.WriteErrorLog(" " + strency1 + " in VC.2.099");
										}
										continue;
									}

									// The body encoding is set even when the filter later rejects
									// the message.
									try
						   			{
										msg.BodyEncoding = Encoding.UTF8;
									}
									catch (Exception ex)
						   			{
										string strency = String.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + strency + " in VC.2.100");
									}

									bool success = true;
									if (T3C1)
									{
										try
										{
											DateTime tempMsgDT = mapiMessage.DeliveryTime;

											if (ConstantsDll.iDateType == 2)
											{
												tempMsgDT = mapiMessage.ClientSubmitTime;
											}

											success = Constants.class1Obj.CheckMessageSave(tempMsgDT, msg, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14,
											T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
										}
										catch (Exception)
										{
										}
									}

									if (success)
									{
										try
										{
											if (T3C2 && T3C22)
											{
												try
												{
													msg.Body = "";
													msg.HtmlBody = "";
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.101");
												}

												try
												{
													if (msg.Attachments != null && msg.Attachments.Count > 0)
													{
														msg.Attachments.Clear();
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.102");
												}

												try
												{
													if (msg.LinkedResources != null && msg.LinkedResources.Count > 0)
													{
														msg.LinkedResources.Clear();
													}
												}
												catch (Exception ex)
												{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.103");
												}
											}

											// Appending happens only for the export types listed
											// here. Other types still pass through the filter and
											// the progress update, but nothing is appended.
											if (iExportType == 13 || iExportType == 14 || iExportType == 15 || iExportType == 16 || iExportType == 17 || iExportType == 18
								|| iExportType == 19 || iExportType == 23 || iExportType == 22 || iExportType == 26)
											{
												try
												{
													try
													{
														bool bTmpFlag = false;
														try
														{
															bTmpFlag = Constants.class1Obj.IsMessageNearlyEmpty(msg);
															if (!bTmpFlag)
															{
																int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(delegate
													   			{
																	UpdateExportStatus();
																});
																try
																{
																	SaveMessage(msg);
																}
																catch { }
															}
														}
														catch (Exception ex)
														{
															string strency = String.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + strency + " in VC.2.104");
															try
															{
																int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(delegate
													   		{
																   UpdateExportStatus();
															   });
															}
															catch (Exception ex1)
															{
																string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
																LogDll.WriteErrorLog(" " + strency1 + " in VC.2.105");
															}
														}

														// On an append failure the user is asked through
														// AppendFailedReconnect. A result of 1 counts the
														// message as failed and moves on, while other
														// results lead back to another append attempt.
														while (true)
														{
															try
															{
																if (SkipFile)
																{
																	StopFlag = true;
																}
																if (bTmpFlag)
																{
																	client.AppendMessage(folderInfo.Uri, msg);
																	try
																	{
																		int iFirst = ++Constants.class1Obj.ConvertedEMailsPerFolderCountList[threadIndex];
																		iTotConvertedEmailsCount++;
																		BeginInvokeOnMainThread(delegate
															   		{
																			UpdateExportStatus();
																		});
																	}
																	catch (Exception ex)
													   				{
														   				string strency1 = String.Format(ConstantsDll.TWELVE, ex);
																		LogDll.WriteErrorLog(" " + strency1 + " in VC.2.106");
																	}
																}
																break;
															}
															catch (Exception ex1)
															{
																string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
																LogDll.WriteErrorLog(" " + strency1 + " in VC.2.107");
																IMAPAppendAlertReturnFlag = 2;
																IMAPAppendAlertErrorMessageString = strency1;
																IMAPAppendAlertReturnFlag = AppendFailedReconnect();
																while (IMAPAppendAlertReturnFlag == 2) ;
																if (IMAPAppendAlertReturnFlag == 1)
																{
																	iTotFailedEmailsCount++;
																	int iFirst = ++Constants.class1Obj.FailedEMailsPerFolderCountList[threadIndex];
																	break;      // user decided to skip this mail and move on
																}
															}
														}
													}
													catch (Exception ex)
										   			{
														string strency = String.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + strency + " in VC.2.108");
													}
												}
												catch (Exception ex)
								   				{
													string strency = String.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + strency + " in VC.2.109");
												}
											}

											try
											{
												// Progress for Aspose uses the converted count of
												// the folder rather than a sequence number, since
												// messages here are addressed by unique id.
												IntermediateProgress = ComputeIntermediateProgress(threadIndex, Constants.class1Obj.ConvertedEMailsPerFolderCountList[threadIndex]);
												BeginInvokeOnMainThread(delegate
					   							{
													UpdateIntermediateProgressBar();
												});
											}
											catch (Exception ex)
											{
												string strency = String.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + strency + " in VC.2.110");
											}

											if (StopFlag) break;
										}
										catch (Exception ex)
										{
											string strency = String.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + strency + " in VC.2.111");
										}
									}
								}
								catch
								{
								}
							}

							// A stop or the product limit seen inside the page loop also ends
							// paging for this folder.
							if (StopFlag || (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotConvertedEmailsCount >= 25))
							{
								break;
							}

							int iGo1 = 0;
							iFlag1 = 0;
							// Up to five attempts to load the next page. Success sets iFlag1 to 1,
							// the last page sets iGo1, and each failure leaves iFlag1 at 2 for the
							// next attempt.
							for (int iKOut = 0; iKOut < 5; iKOut++)
							{
								try
								{
									if (!imapPageInfo.LastPage)
									{
										imapPageInfo = imapClient.ListMessagesByPage(imapPageInfo.NextPage, settings);
										imapMessageInfoCollection = imapPageInfo.Items;
										iFlag1 = 1;
										break;
									}
									else
									{
										iGo1 = 1;
										break;
									}
								}
								catch (Exception ex)
								{
									string strency = String.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + strency + " in VC.2.112");
									iFlag1 = 2;
								}
							}

							// Paging ends on the last page or after every attempt failed. In the
							// failed case iFlag1 stays 2 and gives the SEVENNINE status below.
							if (iGo1 == 1 || iFlag1 == 2)
							{
								break;
							}
						}
					}

					// Replaces the FOURTWO in-progress status. A stop gives SEVENEIGHT, a listing
					// failure gives SEVENNINE, and anything else gives SEVENFIVE.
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

					// Overall progress is a fixed step per folder times the folders done. For
					// example, a step of 10 after the third folder (index 2) gives 30. Skipped
					// folders do not update it.
					Progress = ProgressValue * (iForIndex + 1);

					BeginInvokeOnMainThread(delegate
					{
						UpdateProgressBar();
					});

					// Writes the folder summary: the folder name, converted and failed counts, any
					// failed list, and the folder total from the pre-computed count list.
					LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
					LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex]);
					LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]);
					// Joins the numbers with ", ", so the list 3 and 7 is written as "3, 7".
					if (NewFailedList.Count > 0) 
					{
						string smLogText12 = "";
						foreach (int iTemp3 in NewFailedList) {
							if (smLogText12.Length < 1) 
							{
							    smLogText12 = iTemp3.ToString();
							}
							else 
							{
							    smLogText12 = smLogText12 + ", " + iTemp3.ToString();
							}
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + smLogText12);
					}
					// For Aspose, when FailedList has entries, a line of the same form built from
					// NewFailedList is written.
					if((iLibFlag == 2) && FailedList.Count > 0)
					{
						string smLogText12 = "";
						foreach (int iTemp3 in NewFailedList) {
							if (smLogText12.Length < 1) 
							{
							    smLogText12 = iTemp3.ToString();
							}
							else 
							{
							    smLogText12 = smLogText12 + ", " + iTemp3.ToString();
							}
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + smLogText12);
					}
					LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex]);
					LogDll.WriteLog(ConstantsDll.SIX);
					LogDll.WriteLog(ConstantsDll.FOUR);

					// iForIndex advances only here and in the two skip paths, keeping every
					// per-folder list entry aligned with inputListFin.
					iCurMsgFilesCount++;
					iForIndex++;
				}

				try
				{
					// The connection is closed according to the library in use: MailBee
					// disconnects, and the Aspose client is disposed.
					if ((iLibFlag == 1) && (imap != null))
					{
						imap.Disconnect();
					}
					if ((iLibFlag == 2) && (imapClient != null))
					{
						imapClient.Dispose();
					}
				}
				catch (Exception ex)
				{
					string strency = String.Format(ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog(" " + strency + " in VC.2.113");
				}

				// The completion flag is set before the completion procedure and the button update
				// are posted to the main thread.
				bMainThreadComplete = true;
				BeginInvokeOnMainThread(delegate
				{
					MainThreadCompleteProc();
				});
				BeginInvokeOnMainThread(delegate
				{
					EnableStartBackupButton();
				});
			}

			catch (Exception ex)
			{
				// Any uncaught failure in the run ends here. The folder alert is shown only when
				// the error text contains EIGHTEIGHT, and then the same close and completion steps
				// as a normal finish follow.
				string strency = String.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" " + strency + " in VC.2.114");
				if (strency.IndexOf(ConstantsDll.EIGHTEIGHT) != -1)
				{
					BeginInvokeOnMainThread(delegate
					{
						CreatFolderFailedAlert();
					});
				}
				
				try
				{
					if ((iLibFlag == 1) && (imap != null))
					{
						imap.Disconnect();
					}
					if ((iLibFlag == 2) && (imapClient != null))
					{
						imapClient.Dispose();
					}
				}
				catch (Exception ex1)
				{
					string strency1 = String.Format(ConstantsDll.TWELVE, ex1);
					LogDll.WriteErrorLog(" " + strency1 + " in VC.2.115");
				}

				bMainThreadComplete = true;
				BeginInvokeOnMainThread(delegate
				{
					MainThreadCompleteProc();
				});
				BeginInvokeOnMainThread(delegate
				{
					EnableStartBackupButton();
				});
				return;
			}
		} 
	}
}

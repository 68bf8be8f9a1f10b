/*
 * Exports each entry of inputListFin on a background thread. Each folder is paged through with
 * ListMessagesDAsync, and each message's original text is downloaded and parsed three ways: as an
 * Aspose MailMessage, an Aspose MapiMessage and a MailBee message. The branch chosen by
 * iExportType then writes, uploads, converts or extracts from it. Per-folder counts and statuses
 * live in lists on Constants.class1Obj indexed by iForIndex, and UI updates are queued to the main
 * thread with BeginInvokeOnMainThread. StopFlag and the product-type caps are checked at every
 * loop level. Failures are logged with a location tag and counted; only setup, folder creation and
 * unhandled errors end the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using MailBee.ImapMail;

namespace MacMBoxExport
{

	[Register("ViewController")]
	public partial class ViewController : NSViewController
    {
		/// <summary>
		/// DoWork handler for a BackgroundWorker, so everything here runs off the main thread and
		/// every AppKit call is queued back with BeginInvokeOnMainThread. eArgs is not read and no
		/// Result is set; completion is signalled through bMainThreadComplete and a queued
		/// MainThreadCompleteProc call.
		/// </summary>
		private void bkThreadTab4Next_DoWorkSZTZ(object sender, DoWorkEventArgs eArgs)
		{
			// GetMcInfoSw fills these through ref. They start empty, so a failed lookup still
			// leaves valid strings, and only the first one is passed on to BeginSavingLogReport.
			string strMcInfo1 = string.Empty;
			string strMcInfo2 = string.Empty;
			string strMcInfo3 = string.Empty;
			string strMcInfo4 = string.Empty;
			bool bIsAppleSiliconHardware = false;
			// The hardware and machine-info lookups are best effort. Any exception is swallowed
			// and the defaults (false and empty strings) are used.
			try
			{
				bIsAppleSiliconHardware = Constants.class1Obj.IsAppleSiliconHardware();
				Constants.class1Obj.GetMcInfoSw(ref strMcInfo1, ref strMcInfo2, ref strMcInfo3, ref strMcInfo4);
			}
			catch
			{
			}
			// Log-report setup has its own try, so a failure there is logged under VC.SZTZ.001 and
			// the export still goes ahead.
			try
			{
				BeginSavingLogReport(strMcInfo1, bIsAppleSiliconHardware);
			}
			catch (Exception ex)
			{
				string message = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" " + message + " in VC.SZTZ.001");
			}
			// Everything from here to the end sits in one try. An exception not caught inside the
			// folder loop lands in the final catch, which logs VC.1.272 and re-enables the start
			// button without setting bMainThreadComplete.
			try
			{
				string exportTypeString = Constants.class1Obj.GetExportTypeString(iExportType);
				LogDll.WriteLog(ConstantsDll.THREE + exportTypeString);
				LogDll.WriteLog(ConstantsDll.FOUR);
				string strZFolderResult = string.Empty;
				ThreadInitializaion();
				// InitializeZD returning 1 counts as failure. The start button is re-enabled on
				// the main thread and the worker returns before any counter is reset.
				if (Constants.class1Obj.InitializeZD() == 1)
				{
					LogDll.WriteErrorLog(" Z Init failed VC.SZTZ.002");
					BeginInvokeOnMainThread(delegate
					{
						EnableStartBackupButton();
					});
					return;
				}
				// These counters and the upload state are fields that outlive a run, so they are
				// zeroed here. lUploadFiles, iLastUpload and bIsThreadRunning are also read by the
				// upload threads started further down.
				ConstantsDll.iFileIndexForProgress = 0;
				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear();
				iUploadCount = 0;
				bIsThreadRunning = false;
				// The timestamp names the run. It becomes the last part of DFP when a new root is
				// created below, and it is stored as ConstantsDll.RootPathForDropBox. It uses only
				// hyphens and an underscore as separators, so it can serve directly as a folder
				// name.
				string strTimeStamp = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
				folderInfo_Write = null;
				Aspose.Email.Storage.Pst.FolderInfo folderInfo = null;
				ConstantsDll.strDestRoot = strDestFilePathTab3;
				// For type 28 without bDF, a fresh output root is built from
				// ConstantsDll.PRODUCTROOTDIR, ConstantsDll.NINE and the timestamp. createZFolder
				// returning 1 aborts the run the same way a failed init does.
				if (!bDF && iExportType == 28)
				{
					DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + strTimeStamp;
					if (Constants.class1Obj.createZFolder(DFP, ref strZFolderResult) == 1)
					{
						LogDll.WriteErrorLog(" Z folder creation failed VC.SZTZ.003");
						BeginInvokeOnMainThread(delegate
						{
							EnableStartBackupButton();
						});
						return;
					}
				}
				// iForIndex is the shared index into every per-folder list on Constants.class1Obj
				// and into curFolderList. It must advance exactly once per folder handled, skipped
				// folders included, or later folders would read another folder's counts.
				iForIndex = 0;
				IntermediateProgress = 0.0;
				iCurMsgFilesCount = 0;
				iFileCountForDispaly = 0;
				iCurThreadCount = 0;
				Aspose.Email.Clients.Imap.ImapClient clientI = null;
				MailBee.ImapMail.Imap imap = null;
				// The start button is disabled only after init and root creation succeed. Every
				// exit path below queues EnableStartBackupButton to undo this.
				BeginInvokeOnMainThread(delegate
				{
					DisableStartBackupButton();
				});
				// pathForDropBox is a local copy of DFP taken at this point. Type 25 builds its
				// per-folder CSV paths from this copy, while the end-of-folder upload code reads
				// ConstantsDll.PathForDropBox.
				string pathForDropBox = DFP;
				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = strTimeStamp;
				// The address lists that type 25 uses to skip duplicates are emptied once per run
				// here. Inside the folder loop they are emptied again for each folder unless
				// iSingleCsv is 1.
				Constants.class1Obj.FromListF.Clear();
				Constants.class1Obj.ToListF.Clear();
				Constants.class1Obj.CcListF.Clear();
				Constants.class1Obj.BccListF.Clear();
				Constants.class1Obj.BodyList.Clear();
				Constants.class1Obj.BodyListF.Clear();
				// The PDF converter is created once per run, before any folder is processed, and
				// only for type 12.
				if (iExportType == 12)
				{
					Constants.class1Obj.CreatePdfConverter();
				}
				// One pass per folder entry. The counters for the entry are reached through
				// iForIndex, which tracks the entry's position because every path that moves on to
				// the next item advances it once.
				foreach (string item in Constants.class1Obj.inputListFin)
				{
					FailedDate.Clear();
					FailedSub.Clear();
					// With iSingleCsv equal to 1, all folders feed one address file, so these
					// lists keep their contents across folders and an address is written at most
					// once per run. Otherwise each folder starts its own duplicate check.
					if (iSingleCsv != 1)
					{
						Constants.class1Obj.FromListF.Clear();
						Constants.class1Obj.ToListF.Clear();
						Constants.class1Obj.CcListF.Clear();
						Constants.class1Obj.BccListF.Clear();
						Constants.class1Obj.BodyListF.Clear();
					}
					// BodyList and BodyListSource are per-folder scratch lists and are cleared for
					// every folder, whatever the CSV mode.
					Constants.class1Obj.BodyList.Clear();
					Constants.class1Obj.BodyListSource.Clear();
					AdminSingleCsvBeginFolder(iForIndex);
					// Remove(0, 1) strips exactly one leading character to get the folder path. An
					// empty entry would throw here and end the whole run through the outer catch.
					string fStr = item.Remove(0, 1);
					int iAttDeleted = 0;
					ConstantsDll.iFileIndexForProgress = 0;
					FailedList.Clear();
					int iFirstMsgNo = 1;
					// StopFlag is polled before every folder, every page and every message, and
					// again inside the save block. A stop request therefore takes effect at the
					// next of these checks, not in the middle of writing a message.
					if (StopFlag)
					{
						break;
					}
					// Two caps apply when ConstantsDll.strProdTypeG equals ConstantsDll.TWOFIVE.
					// Modes 24, 25 and 27 stop once iTotAttDeletedCount reaches 20 for the whole
					// run; every other mode stops once the current folder's converted count
					// reaches 25. The same pair of checks is repeated at each loop level.
					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
						{
							break;
						}
					}
					else
					{
						// Before this folder's slots are inserted further down,
						// ConvertedEMailsPerFolderCountList may have no entry at iForIndex. The
						// empty catch swallows that indexing error, and the folder starts.
						try
						{
							if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
							{
								break;
							}
						}
						catch
						{
						}
					}
					curFolder = fStr;
					curFolderList.Insert(iForIndex, fStr);
					// A folder whose TotEMailsPerFolderCountList entry is 0 is skipped unless
					// EmptyFolderFlag is set. The skip is logged with the folder name and counted
					// in iTotFoldersSkippedCount and iFileCountForDispaly, and iForIndex still
					// advances so the next folder lines up with its position in inputListFin.
					if (!EmptyFolderFlag && Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex] == 0)
					{
						Constants.class1Obj.InsertFolderExportSlot(iForIndex, iExportType);
						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
						if (iExportType == 24 || iExportType == 25 || iExportType == 27)
						{
							LogDll.WriteLog(ConstantsDll.ONEONETHREE);
						}
						else
						{
							LogDll.WriteLog(ConstantsDll.FOURNINE);
						}
						LogDll.WriteLog(ConstantsDll.FIFTY);
						LogDll.WriteLog(ConstantsDll.FIVEONE);
						LogDll.WriteLog(ConstantsDll.FOUR);
						iTotFoldersSkippedCount++;
						iFileCountForDispaly++;
						iForIndex++;
						continue;
					}
					// The grid's column headings are changed for each folder that is processed.
					// The call is queued and not waited for.
					BeginInvokeOnMainThread(delegate
					{
						ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
					});
					folderInfo_Write = folderInfo;
					// Type 28 computes its destination from the folder name. With bDF, the path is
					// rebuilt through the language table; without it, the path is the folder path
					// under the run root DFP. For other types, IMAPDestPath keeps whatever value
					// it already holds.
					if (iExportType == 28)
					{
						string iMailFolderNamewPath = fStr;
						if (bDF)
						{
							// Translation runs only when ChangeLangFlag is on and selectedLang
							// differs from ConstantsDll.NINEONE. Otherwise the folder path is used
							// as it stands.
							if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
							{
								string strRemaining = iMailFolderNamewPath;
								string strPath = string.Empty;
								int x = 1;
								// Splits the path at each ConstantsDll.TEN, translates each
								// segment with ReturnLanguageText and rejoins the segments with
								// the same separator. Example: for segments P, Q and R where only
								// Q's lookup returns text, the result is P, the Q translation and
								// R joined by ConstantsDll.TEN. The loop ends after the last
								// segment, once IndexOf returns -1.
								while (x != -1)
								{
									x = strRemaining.IndexOf(ConstantsDll.TEN);
									if (x != -1)
									{
										string iMailFolderNamewInst = strRemaining.Substring(0, x);
										string iFolder = Constants.class1Obj.ReturnLanguageText(ref iMailFolderNamewInst, selectedLang);
										if (iFolder.Length > 0)
										{
											iMailFolderNamewInst = iFolder;
										}
										if (strPath.Length == 0)
										{
											strPath += iMailFolderNamewInst;
										}
										else
										{
											strPath = strPath + ConstantsDll.TEN + iMailFolderNamewInst;
										}
										// Removes the handled segment plus exactly one more
										// character, which is the whole separator when
										// ConstantsDll.TEN has length 1.
										strRemaining = strRemaining.Remove(0, x + 1);
									}
									else
									{
										string folderName = strRemaining;
										string iFolder = Constants.class1Obj.ReturnLanguageText(ref folderName, selectedLang);
										if (iFolder.Length > 0)
										{
											folderName = iFolder;
										}
										if (strPath.Length == 0)
										{
											strPath += folderName;
										}
										else
										{
											strPath = strPath + ConstantsDll.TEN + folderName;
										}
									}
								}
								// An empty rebuilt path leaves the untranslated folder path in
								// place.
								if (strPath.Length > 0)
								{
									iMailFolderNamewPath = strPath;
								}
							}
						}
						else
						{
							// Without bDF, the destination mirrors the source folder under the run
							// root, joined with a literal slash.
							iMailFolderNamewPath = DFP + "/" + fStr;
						}
						IMAPDestPath = iMailFolderNamewPath;
					}
					// The destination folder is created for every processed folder and every
					// export type, from IMAPDestPath. A result of 1 stops the whole run, not just
					// this folder, after re-enabling the start button.
					if (Constants.class1Obj.createZFolder(IMAPDestPath, ref strZFolderResult) == 1)
					{
						LogDll.WriteErrorLog(" Z folder creation failed VC.SZTZ.004");
						BeginInvokeOnMainThread(delegate
						{
							EnableStartBackupButton();
						});
						return;
					}
					iFileCountForDispaly++;
					iCurConvertedEMailsPerFolder = 0;
					// Each processed folder inserts one entry at iForIndex into each per-folder
					// list (converted, deleted-attachment and failed counts, status and failed
					// names), so all of them share the folder's index. Status starts as
					// ConstantsDll.FOURTWO and is overwritten when the folder ends.
					Constants.class1Obj.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
					Constants.class1Obj.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
					Constants.class1Obj.FailedFilesNamesPerFolderList.Insert(iForIndex, "");
					try
					{
						BeginInvokeOnMainThread(delegate
						{
							UpdateExportStatus();
						});
					}
					catch (Exception ex)
					{
						string message = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + message + " in VC.1.040");
					}
					// Per-folder paging state. iMsgNo is the folder-relative message number: it
					// starts at iFirstMsgNo - 1, which is 0, and is incremented before use, so the
					// first message is 1. iMsgCounter counts only messages that finish the save
					// block, and ConstantsDll.start is reset to 1 for the first page.
					iTotalMessages = 0;
					num = 0;
					int iMsgCounter = 0;
					iFlag1 = 0;
					int iMsgNo = iFirstMsgNo - 1;
					ConstantsDll.start = 1;
					// Pages through the folder until a response is empty, a page is shorter than
					// ConstantsDll.pagesize, StopFlag is set or a cap is reached.
					while (true)
					{
						if (StopFlag)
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
							{
							}
						}
						// Fetches one page of message entries for account ConstantsDll.acId and
						// this folder's id from Constants.inputListFinFID. Task.Run with
						// GetAwaiter().GetResult() blocks the worker until the async call finishes
						// and rethrows its original exception rather than an AggregateException.
						// Such an exception is not caught here and ends the run through the outer
						// catch.
						string responseString = Task.Run(() => Constants.class1Obj.ListMessagesDAsync(ConstantsDll.acId, Constants.inputListFinFID[iForIndex])).GetAwaiter().GetResult();
						if (string.IsNullOrEmpty(responseString))
						{
							break;
						}
						// The response must be a JSON object with a "data" array; a missing
						// property makes GetProperty throw, which also ends the run. The
						// JsonDocument is disposed after the page, so no JsonElement from it may
						// be kept beyond this block.
						using (JsonDocument jsonDocument = JsonDocument.Parse(responseString))
						{
							JsonElement jsonElement = jsonDocument.RootElement;
							jsonElement = jsonElement.GetProperty("data");
							// iPageCount counts every entry taken from the page, including entries
							// that later fail to download or parse, so paging advances by what the
							// server returned, not by what was exported.
							int iPageCount = 0;
							foreach (JsonElement messageElement in jsonElement.EnumerateArray())
							{
								if (StopFlag)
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
									{
									}
								}
								iPageCount++;
								iMsgNo++;
								// messageId keys every later call for this message: the original
								// download and, for types 24 and 27, the attachment listing,
								// fetching and deletion.
								string messageId = messageElement.GetProperty("messageId").GetString();
								string strOriginal = string.Empty;
								Aspose.Email.MailMessage mailMessage = new Aspose.Email.MailMessage();
								try
								{
									// The whole original message text is downloaded. On failure
									// the message is logged, counted as failed in both the run
									// total and the folder slot, added to FailedList by its
									// number, and skipped.
									strOriginal = Task.Run(() => Constants.class1Obj.DownloadOriginalMessageAsync(ConstantsDll.acId, messageId)).GetAwaiter().GetResult();
								}
								catch (Exception ex)
								{
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.045045087");
									iTotFailedEmailsCount++;
									try
									{
										Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
										FailedList.Add(iMsgNo);
										BeginInvokeOnMainThread(delegate
										{
											UpdateExportStatus();
										});
									}
									catch (Exception ex2)
									{
										string message2 = string.Format(ConstantsDll.TWELVE, ex2);
										LogDll.WriteErrorLog(" " + message2 + " in VC.1.045087");
									}
									continue;
								}
								// The text is re-encoded as UTF-8 bytes. One byte array feeds the
								// MemoryStream used by both Aspose loaders and, later, MailBee's
								// LoadMessage.
								byte[] bytes = Encoding.UTF8.GetBytes(strOriginal);
								Stream stream = new MemoryStream(bytes);
								try
								{
									// A parse failure is handled like a download failure: logged,
									// counted, recorded in FailedList, and the message is skipped.
									mailMessage = Aspose.Email.MailMessage.Load(stream);
								}
								catch (Exception ex)
								{
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.045045087");
									iTotFailedEmailsCount++;
									try
									{
										Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
										FailedList.Add(iMsgNo);
										BeginInvokeOnMainThread(delegate
										{
											UpdateExportStatus();
										});
									}
									catch (Exception ex2)
									{
										string message2 = string.Format(ConstantsDll.TWELVE, ex2);
										LogDll.WriteErrorLog(" " + message2 + " in VC.1.045087");
									}
									continue;
								}
								Aspose.Email.Mapi.MapiMessage mapiMessage = new Aspose.Email.Mapi.MapiMessage();
								try
								{
									// The MapiMessage is read from the same stream the MailMessage
									// load used. If that throws, it is built from the parsed
									// MailMessage with default MapiConversionOptions; only when
									// both attempts fail is the message counted as failed and
									// skipped.
									mapiMessage = Aspose.Email.Mapi.MapiMessage.Load(stream);
								}
								catch (Exception ex)
								{
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.0450087");
									try
									{
										Aspose.Email.Mapi.MapiConversionOptions conversionOptions = new Aspose.Email.Mapi.MapiConversionOptions();
										mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage, conversionOptions);
									}
									catch (Exception ex2)
									{
										string message2 = string.Format(ConstantsDll.TWELVE, ex2);
										LogDll.WriteErrorLog(" " + message2 + " in VC.1.0290087");
										iTotFailedEmailsCount++;
										Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
										FailedList.Add(iMsgNo);
										BeginInvokeOnMainThread(delegate
										{
											UpdateExportStatus();
										});
										continue;
									}
								}
								// The MailBee copy is used by the IMAP upload types (13, 14, 15,
								// 16, 18 and 19). A load failure is only logged and does not skip
								// the message.
								MailBee.Mime.MailMessage mailMessage2 = new MailBee.Mime.MailMessage();
								try
								{
									mailMessage2.LoadMessage(bytes);
								}
								catch (Exception ex)
								{
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.042009");
								}
								bool save = false;
								string strMsgInfo = string.Empty;
								string iMyMsgIndex = string.Empty;
								try
								{
									if (StopFlag)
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
										{
										}
									}
									// index and iMsgIndexInFolder capture iForIndex and
									// iMsgCounter for this message. The branches below address
									// every per-folder list through index.
									int index = iForIndex;
									int iMsgIndexInFolder = iMsgCounter;
									try
									{
										// A null MapiMessage is counted as failed, recorded in
										// FailedList and skipped. If an exception escapes this
										// check instead, the error log also gets the message
										// number and the source entry, and only the run total is
										// raised.
										if (mapiMessage == null)
										{
											iTotFailedEmailsCount++;
											try
											{
												Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex]++;
												FailedList.Add(iMsgNo);
												BeginInvokeOnMainThread(delegate
												{
													UpdateExportStatus();
												});
											}
											catch (Exception ex)
											{
												string message = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + message + " in VC.1.045");
											}
											continue;
										}
									}
									catch (Exception ex)
									{
										string message = string.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + message + " in VC.1.047");
										LogDll.WriteErrorLog(ConstantsDll.FOURFIVE + iMsgNo.ToString() + ConstantsDll.FOURSIX + item);
										iTotFailedEmailsCount++;
										continue;
									}
									BeginInvokeOnMainThread(delegate
									{
										UpdateExportStatus();
									});
									try
									{
										// strMsgInfo joins subject, sender and date with
										// ConstantsDll.NINE. It is filled before exporting so the
										// catch for this message block can describe the failing
										// message.
										iMyMsgIndex = iMsgNo.ToString();
										strMsgInfo = mailMessage.Subject + ConstantsDll.NINE + mailMessage.From + ConstantsDll.NINE + mailMessage.Date.ToString();
									}
									catch (Exception ex)
									{
										string message = string.Format(ConstantsDll.TWELVE, ex);
										LogDll.WriteErrorLog(" " + message + " in VC.1.051");
									}
									// Messages are kept by default. Only when T3C1 is on does
									// CheckMessageSave decide, using the delivery time, or the
									// client submit time when ConstantsDll.iDateType is 2. If the
									// check throws, the empty catch leaves bSaveMessage true and
									// the message is exported.
									bool bSaveMessage = true;
									if (T3C1)
									{
										try
										{
											DateTime dateTime = mapiMessage.DeliveryTime;
											if (ConstantsDll.iDateType == 2)
											{
												dateTime = mapiMessage.ClientSubmitTime;
											}
											bSaveMessage = Constants.class1Obj.CheckMessageSave(dateTime, mailMessage, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
										}
										catch
										{
										}
									}
									// Filtered-out messages skip every export branch and do not
									// advance iMsgCounter, but intermediate progress is still
									// updated after this block.
									if (bSaveMessage)
									{
										try
										{
											try
											{
												// The body encoding is forced to UTF-8 only on the
												// Aspose MailMessage, before any branch writes it.
												mailMessage.BodyEncoding = Encoding.UTF8;
											}
											catch (Exception ex)
											{
												string message = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + message + " in VC.1.055");
											}
											// With T3C2 and T3C22 both on, the Aspose MailMessage
											// loses its plain and HTML bodies, its attachments and
											// its linked resources before it is written. Each
											// removal has its own try, so one failure does not
											// stop the others.
											if (T3C2 && T3C22)
											{
												try
												{
													mailMessage.Body = "";
													mailMessage.HtmlBody = "";
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.056");
												}
												try
												{
													if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
													{
														mailMessage.Attachments.Clear();
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.057");
												}
												try
												{
													if (mailMessage.LinkedResources != null && mailMessage.LinkedResources.Count > 0)
													{
														mailMessage.LinkedResources.Clear();
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.058");
												}
											}
											// Type 0 appends the MapiMessage to the folder object
											// stored at index in inputListFinPSTFolderInfo.
											if (iExportType == 0)
											{
												try
												{
													Constants.class1Obj.inputListFinPSTFolderInfo[index].AddMessage(mapiMessage);
												}
												catch (Exception ex)
												{
													// A failed append is counted as failed, and the code
													// then checks whether this failure completes the
													// folder.
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.065");
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex2)
													{
														string message2 = string.Format(ConstantsDll.TWELVE, ex2);
														LogDll.WriteErrorLog(" " + message2 + " in VC.1.066");
													}
													// When converted plus failed reaches the folder
													// total, the folder is marked
													// ConstantsDll.SEVENFIVE, UpdateLog runs on a new
													// BackgroundWorker for this index, and overall
													// progress is set to ProgressValue * (index + 1).
													// Example: with a total of 10 and 9 converted, this
													// failure makes 9 + 1 = 10, so the folder is closed
													// here.
													if (Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] + Constants.class1Obj.FailedEMailsPerFolderCountList[index] >= Constants.class1Obj.TotEMailsPerFolderCountList[index])
													{
														LogDll.WriteErrorLog("1=Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] :" + Constants.class1Obj.ConvertedEMailsPerFolderCountList[index].ToString() + "Constants.class1Obj.FailedEMailsPerFolderCountList[index]" + Constants.class1Obj.FailedEMailsPerFolderCountList[index].ToString() + "TotEMailsPerFolderCountList[index]" + Constants.class1Obj.TotEMailsPerFolderCountList[index].ToString());
														Constants.class1Obj.ExportedStatusList[index] = ConstantsDll.SEVENFIVE;
														ThreadParam backgroundWorkerParam = new ThreadParam("", index, 0);
														BackgroundWorker worker = new BackgroundWorker();
														worker.DoWork += UpdateLog;
														worker.RunWorkerAsync(backgroundWorkerParam);
														Progress = ProgressValue * (index + 1);
														BeginInvokeOnMainThread(delegate
														{
															UpdateProgressBar();
														});
													}
													else
													{
														// Otherwise only the intermediate bar moves, using
														// ComputeIntermediateProgress for this folder and
														// message number.
														try
														{
															IntermediateProgress = ComputeIntermediateProgress(index, iMsgNo);
															BeginInvokeOnMainThread(delegate
															{
																UpdateIntermediateProgressBar();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.068");
														}
														// Under the ConstantsDll.TWOFIVE product type, the
														// folder is also closed once converted plus failed
														// reaches 25.
														if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.class1Obj.ConvertedEMailsPerFolderCountList[index] + Constants.class1Obj.FailedEMailsPerFolderCountList[index] >= 25)
														{
															Constants.class1Obj.ExportedStatusList[index] = ConstantsDll.SEVENFIVE;
															ThreadParam backgroundWorkerParam2 = new ThreadParam("", index, 0);
															BackgroundWorker worker2 = new BackgroundWorker();
															worker2.DoWork += UpdateLog;
															worker2.RunWorkerAsync(backgroundWorkerParam2);
															Progress = ProgressValue * (index + 1);
															BeginInvokeOnMainThread(delegate
															{
																UpdateProgressBar();
															});
														}
													}
													continue;
												}
												// A successful append raises both the folder's
												// converted count and the run total. The per-folder
												// cap of 25 reads this folder count.
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
													iTotConvertedEmailsCount++;
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.070");
												}
											}
											else if (iExportType == 1 || iExportType == 2 || iExportType == 20 || iExportType == 21)
											{
												// Types 1, 2, 20 and 21 write one file per message.
												// GetSavingName builds the base name from the
												// messages, the folder's converted count and
												// SelectedNamingCon. If it throws, the name falls
												// back to iCurConvertedEMailsPerFolder as text,
												// which this method sets to 0 for each folder, and
												// MakeUniqueEmlOrEmlxPath then derives the final
												// path in strSaveFile and iMyPath.
												string iMyCnt = string.Empty;
												string strSaveFile = string.Empty;
												try
												{
													iMyCnt = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.071");
													iMyCnt = iCurConvertedEMailsPerFolder.ToString();
												}
												string iMyPath = "";
												Constants.class1Obj.MakeUniqueEmlOrEmlxPath(ref strSaveFile, DFP, curFolderList[index], iMyCnt, index, ref iMyPath, iExportType);
												try
												{
													// SaveMessageAsEmlOrEmlx takes the message by ref
													// along with the export type. A failure counts the
													// message as failed and skips to the next one.
													Constants.class1Obj.SaveMessageAsEmlOrEmlx(iExportType, ref mailMessage, strSaveFile, iMyPath);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.072");
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex2)
													{
														string message2 = string.Format(ConstantsDll.TWELVE, ex2);
														LogDll.WriteErrorLog(" " + message2 + " in VC.1.073");
													}
													continue;
												}
												try
												{
													// Types 1 and 2 count a conversion at once. Types 20
													// and 21 only raise iUploadCount, so their folder
													// converted count is not raised here.
													if (iExportType == 1 || iExportType == 2)
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
														iTotConvertedEmailsCount++;
													}
													else
													{
														iUploadCount++;
													}
													// After every ten saved files, if no upload thread
													// is active, the file list under DFP matching
													// ConstantsDll.FOURSEVEN is rebuilt and a new upload
													// thread is started. The count keeps rising while a
													// thread is busy: if one is still running at the
													// 10th file, the first file saved after
													// bIsThreadRunning is false again starts the upload
													// and resets the count to 0.
													if (iUploadCount >= 10 && !bIsThreadRunning)
													{
														if (iExportType == 20)
														{
															ConstantsDll.lUploadFiles.Clear();
															ConstantsDll.iLastUpload = 0;
															// All matching files under DFP, subfolders included,
															// are listed, so each thread gets the whole set
															// found so far. iLastUpload stays 0 here and is set
															// to 1 only before the final upload at the end of
															// the folder.
															string[] files = Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories).ToArray();
															foreach (string item2 in files)
															{
																ConstantsDll.lUploadFiles.Add(item2);
															}
															bIsThreadRunning = true;
															new Thread(ThreadDPUpload).Start();
															iUploadCount = 0;
														}
														if (iExportType == 21)
														{
															ConstantsDll.lUploadFiles.Clear();
															ConstantsDll.iLastUpload = 0;
															string[] files2 = Directory.EnumerateFiles(DFP, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories).ToArray();
															foreach (string uploadFile in files2)
															{
																ConstantsDll.lUploadFiles.Add(uploadFile);
															}
															bIsThreadRunning = true;
															new Thread(ThreadGDUpload).Start();
															iUploadCount = 0;
														}
													}
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.074");
												}
											}
											else if (iExportType == 3)
											{
												// Type 3 follows the same naming and failure rules
												// as the file types above, using MakeUniqueMsgPath
												// and SaveMessageAsMsg.
												string iMyCnt2 = string.Empty;
												string strSaveFile2 = string.Empty;
												try
												{
													iMyCnt2 = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.075");
													iMyCnt2 = iCurConvertedEMailsPerFolder.ToString();
												}
												Constants.class1Obj.MakeUniqueMsgPath(ref strSaveFile2, DFP, curFolderList[index], iMyCnt2, iCurConvertedEMailsPerFolder);
												try
												{
													Constants.class1Obj.SaveMessageAsMsg(ref mailMessage, strSaveFile2);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.076");
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex2)
													{
														string message2 = string.Format(ConstantsDll.TWELVE, ex2);
														LogDll.WriteErrorLog(" " + message2 + " in VC.1.077");
													}
													continue;
												}
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
													iTotConvertedEmailsCount++;
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.078");
												}
											}
											else if (iExportType == 4)
											{
												// Type 4 appends the Aspose MailMessage to the
												// MboxStorageWriter stored at index in
												// inputListFinMBOXFileInfo. If the object stored
												// there is of another type, the cast throws, and the
												// message is handled as failed.
												try
												{
													((Aspose.Email.Storage.Mbox.MboxStorageWriter)Constants.class1Obj.inputListFinMBOXFileInfo[index]).WriteMessage(mailMessage);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.080");
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex2)
													{
														string message2 = string.Format(ConstantsDll.TWELVE, ex2);
														LogDll.WriteErrorLog(" " + message2 + " in VC.1.081");
													}
													continue;
												}
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
													iTotConvertedEmailsCount++;
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.082");
												}
											}
											else if (iExportType == 5 || iExportType == 6)
											{
												// Type 6 saves one MHTML file per message. Type 5
												// saves HTML and then passes the file to
												// AddHeaderAndAttachmentsToHtml.
												if (iExportType == 6)
												{
													string iMyCnt3 = string.Empty;
													string strSaveFile3 = string.Empty;
													try
													{
														iMyCnt3 = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.083");
														iMyCnt3 = iCurConvertedEMailsPerFolder.ToString();
													}
													Constants.class1Obj.MakeUniqueEmlPath(ref strSaveFile3, DFP, iMyCnt3, curFolderList[index], iCurConvertedEMailsPerFolder);
													try
													{
														Constants.class1Obj.SaveMessageAsMhtml(mailMessage, strSaveFile3);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.084");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.085");
														}
														continue;
													}
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.086");
													}
												}
												else
												{
													try
													{
														string iMyCnt4 = string.Empty;
														string strSaveFile4 = string.Empty;
														try
														{
															iMyCnt4 = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.087");
															iMyCnt4 = iCurConvertedEMailsPerFolder.ToString();
														}
														// strPath2 starts as DFP and may be replaced by
														// GenerateUniqueAttachmentPath through ref. The same
														// value is later given to
														// AddHeaderAndAttachmentsToHtml, so both calls use
														// one location.
														string strPath2 = DFP;
														Constants.class1Obj.GenerateUniqueAttachmentPath(ref strPath2, ref strSaveFile4, DFP, iMyCnt4, curFolderList[index], iCurConvertedEMailsPerFolder);
														string strEmlFile = strSaveFile4;
														try
														{
															Constants.class1Obj.SaveMessageAsHtml(mailMessage, strSaveFile4);
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.088");
															try
															{
																Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
																iTotFailedEmailsCount++;
																BeginInvokeOnMainThread(delegate
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.089");
															}
															continue;
														}
														// The conversion is counted as soon as the HTML file
														// is saved, before AddHeaderAndAttachmentsToHtml
														// runs. An error in that later step is only logged,
														// under VC.1.091.
														try
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
															iTotConvertedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.090");
														}
														File.ReadAllBytes(strEmlFile);
														Constants.class1Obj.AddHeaderAndAttachmentsToHtml(strEmlFile, mapiMessage, mailMessage, strPath2);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.091");
													}
												}
											}
											else if (iExportType == 7)
											{
												// Type 7 appends one CSV row per message to the file
												// stored at index in inputListFinCSVFolderInfo. The
												// header text strContentsDll is written first when
												// strCsvFileName does not exist.
												try
												{
													if (!File.Exists(strCsvFileName))
													{
														string strContents = Constants.class1Obj.strContentsDll;
														File.WriteAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index], strContents, Encoding.UTF8);
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.092");
												}
												string strCsvLine = string.Empty;
												try
												{
													// If building the row throws, strCsvLine stays empty
													// and the append below still runs. The message then
													// counts as converted with an empty row.
													strCsvLine = Constants.class1Obj.GetCSVStringFromEmail(mapiMessage, mailMessage, Constants.class1Obj.inputListFinCSVAttFolderInfo[index]);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.093");
												}
												try
												{
													// ConstantsDll.FOUR goes in front of each row rather
													// than after it.
													File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index], ConstantsDll.FOUR);
													File.AppendAllText(Constants.class1Obj.inputListFinCSVFolderInfo[index], strCsvLine);
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.094");
													try
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex2)
													{
														string message2 = string.Format(ConstantsDll.TWELVE, ex2);
														LogDll.WriteErrorLog(" " + message2 + " in VC.1.095");
													}
													continue;
												}
												try
												{
													Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
													iTotConvertedEmailsCount++;
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.097");
												}
											}
											else if (iExportType == 12)
											{
												// Type 12 saves the Aspose message as HTML at the
												// path PreparePdfExportPaths puts in eFolderPath.
												// That file, the command text strCmd and savingName
												// then go to ExportMessage along with bPDFFlag.
												string strCmd = string.Empty;
												string fName = string.Empty;
												string eFolderPath = string.Empty;
												string savingName = "";
												try
												{
													try
													{
														fName = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.098");
														fName = iCurConvertedEMailsPerFolder.ToString();
													}
													Constants.class1Obj.PreparePdfExportPaths(ref strCmd, ref eFolderPath, fName, DFP, curFolderList[index], ref savingName, index);
													string toFilePath = eFolderPath;
													try
													{
														mailMessage.BodyEncoding = Encoding.UTF8;
														mailMessage.Save(toFilePath, Aspose.Email.SaveOptions.DefaultHtml);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.099");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.100");
														}
														continue;
													}
													try
													{
														mapiMessage.DeliveryTime.ToString();
													}
													catch (Exception ex)
													{
														mailMessage.Date.ToString();
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.101");
													}
													// ExportMessage returning 0 counts a conversion. Any
													// other value raises neither the converted count nor
													// the failed count, so the folder's totals can add
													// up to less than its message count.
													int iPdfResult = Constants.class1Obj.ExportMessage(strCmd, mapiMessage, mailMessage, toFilePath, savingName, bPDFFlag);
													try
													{
														if (iPdfResult == 0)
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
															iTotConvertedEmailsCount++;
														}
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.107");
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.108");
												}
											}
											else if (iExportType == 8)
											{
												// Type 8 writes to the MboxStorageWriter stored at
												// index in inputListFinTBFileInfo. The rule is the
												// same as for type 4: success raises the converted
												// counts and failure the failed counts.
												try
												{
													try
													{
														((Aspose.Email.Storage.Mbox.MboxStorageWriter)Constants.class1Obj.inputListFinTBFileInfo[index]).WriteMessage(mailMessage);
														try
														{
															Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
															iTotConvertedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.109");
														}
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.110");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.111");
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.112");
												}
											}
											else if (iExportType == 14 || iExportType == 15 || iExportType == 16 || iExportType == 18 || iExportType == 19)
											{
												// Types 14, 15, 16, 18 and 19 upload the MailBee
												// copy to IMAPDestPath through UploadDestMessage,
												// passing its Date. A failed upload gets one
												// recovery step chosen from the error text and a
												// single retry; a message that still fails is saved
												// as an EML file on the Desktop.
												bool Flag1 = true;
												try
												{
													// messageICS holds the Seen flag string only when
													// save is true. Otherwise an empty flag string is
													// passed to the upload.
													string messageICS = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
													if (!save)
													{
														messageICS = "";
													}
													try
													{
														UploadDestMessage(mailMessage2, IMAPDestPath, messageICS, mailMessage2.Date);
														Flag1 = true;
													}
													catch (Exception ex)
													{
														Flag1 = false;
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.113");
														// Login and connection errors are recognised by
														// text: the literal "Not yet logged in", four
														// ConstantsDll markers and ConnectionDroppedText.
														// The destination client is disconnected and
														// cleared, and Tab2MailBeeLoginRe logs in again. A
														// result of 1 leaves the message failed; any other
														// result allows one retry.
														if (message.IndexOf("Not yet logged in") != -1 || message.IndexOf(ConstantsDll.FIVEFOUR) != -1 || message.IndexOf(ConstantsDll.FIVEFIVE) != -1 || message.IndexOf(ConstantsDll.FIVESIX) != -1 || message.IndexOf(ConstantsDll.FIVESEVEN) != -1 || message.IndexOf(ConnectionDroppedText) != -1)
														{
															try
															{
																// Disconnect errors are ignored so that the fresh
																// login below is always attempted.
																objMailBeeDest.Disconnect();
																objMailBeeDest = null;
															}
															catch
															{
															}
															if (Tab2MailBeeLoginRe() == 1)
															{
																Flag1 = false;
															}
															else
															{
																try
																{
																	UploadDestMessage(mailMessage2, IMAPDestPath, messageICS, mailMessage2.Date);
																	Flag1 = true;
																}
																catch (Exception ex2)
																{
																	string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + message2 + " in VC.1.114");
																}
															}
														}
														else if (message.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || message.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
														{
															// Errors containing ConstantsDll.FIVEEIGHT or
															// ConstantsDll.FIVEEIGHTONE lead to
															// CreateIMAPFolderMailBee, which may change
															// IMAPDestPath through ref, before the single retry.
															Constants.class1Obj.CreateIMAPFolderMailBee(ref IMAPDestPath, objMailBeeDest, ind);
															try
															{
																UploadDestMessage(mailMessage2, IMAPDestPath, messageICS, mailMessage2.Date);
																Flag1 = true;
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.115");
															}
														}
														else
														{
															try
															{
																// Any other error triggers a retry without
																// attachments. File names are collected first and
																// removed in a second loop, so the collection is not
																// changed while it is being enumerated. Removal goes
																// by file name.
																List<string> attachmentNames = new List<string>();
																foreach (MailBee.Mime.Attachment mailBeeAttachment in mailMessage2.Attachments)
																{
																	attachmentNames.Add(mailBeeAttachment.Filename);
																}
																foreach (string attachmentName in attachmentNames)
																{
																	mailMessage2.Attachments.Remove(attachmentName);
																}
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.116");
															}
															try
															{
																UploadDestMessage(mailMessage2, IMAPDestPath, messageICS, mailMessage2.Date);
																Flag1 = true;
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.117");
															}
														}
													}
													// Flag1 is still false only if the first upload and
													// its single retry both failed.
													if (!Flag1)
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
														try
														{
															// The failed message is kept under the Desktop, in
															// ConstantsDll.PRODUCTROOTDIR,
															// ConstantsDll.PRODUCTNAMEDIR and the destination
															// path joined by ConstantsDll.TEN, so failures are
															// grouped by destination folder.
															string strFailedDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
															strFailedDir = strFailedDir + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
															if (!Directory.Exists(strFailedDir))
															{
																Directory.CreateDirectory(strFailedDir);
															}
															// The file name is "(display name) address", then
															// ConstantsDll.NINE, then the subject with every
															// ConstantsDll.TEN replaced by ConstantsDll.NINE, so
															// the subject cannot add a directory level. If that
															// name exists, j = 1, 2, 3 and so on is inserted
															// before ConstantsDll.FIVETHREE until a free name is
															// found.
															string strFrom = "(" + mailMessage2.From.DisplayName + ") " + mailMessage2.From.Email;
															string strSubject = mailMessage2.Subject;
															strSubject = strSubject.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
															string strFailedFile = strFailedDir + ConstantsDll.TEN + strFrom + ConstantsDll.NINE + strSubject + ConstantsDll.FIVETHREE;
															int j = 1;
															while (File.Exists(strFailedFile))
															{
																strFailedFile = strFailedDir + ConstantsDll.TEN + strFrom + ConstantsDll.NINE + strSubject + ConstantsDll.NINE + j.ToString() + ConstantsDll.FIVETHREE;
																j++;
															}
															// The saved copy is the Aspose MailMessage, so the
															// T3C2 and T3C22 removals apply to it, while the
															// attachment stripping done on the MailBee copy for
															// the retry does not.
															mailMessage.Save(strFailedFile, Aspose.Email.SaveOptions.DefaultEml);
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.118");
														}
													}
													else
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.119");
												}
											}
											else if (iExportType == 13)
											{
												// Type 13 uploads the same way but to strDestFolder.
												// When ind is 1, it gets an "INBOX." prefix unless
												// its first five characters read inbox in any letter
												// case. Examples: "Sent" is shorter than five
												// characters, stays "Sent" and becomes "INBOX.Sent";
												// "Inbox.Work" keeps its name.
												bool Flag2 = true;
												string strDestFolder = IMAPDestPath;
												if (ind == 1)
												{
													string strPrefix = IMAPDestPath;
													if (strPrefix.Length >= 5)
													{
														strPrefix = IMAPDestPath.Substring(0, 5);
													}
													if (strPrefix.ToLower() != "inbox")
													{
														strDestFolder = "INBOX." + IMAPDestPath;
													}
												}
												try
												{
													string messageICS = MessageFlagSet.SystemFlagsToString(SystemMessageFlags.Seen);
													if (!save)
													{
														messageICS = "";
													}
													try
													{
														UploadDestMessage(mailMessage2, strDestFolder, messageICS, mailMessage2.Date);
														Flag2 = true;
													}
													catch (Exception ex)
													{
														Flag2 = false;
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.121");
														if (message.IndexOf("Not yet logged in") != -1 || message.IndexOf(ConstantsDll.FIVEFOUR) != -1 || message.IndexOf(ConstantsDll.FIVEFIVE) != -1 || message.IndexOf(ConstantsDll.FIVESIX) != -1 || message.IndexOf(ConstantsDll.FIVESEVEN) != -1 || message.IndexOf(ConnectionDroppedText) != -1)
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
																Flag2 = false;
															}
															else
															{
																try
																{
																	UploadDestMessage(mailMessage2, strDestFolder, messageICS, mailMessage2.Date);
																	Flag2 = true;
																}
																catch (Exception ex2)
																{
																	string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																	LogDll.WriteErrorLog(" " + message2 + " in VC.1.122");
																}
															}
														}
														else if (message.IndexOf(ConstantsDll.FIVEEIGHT) != -1 || message.IndexOf(ConstantsDll.FIVEEIGHTONE) != -1)
														{
															Constants.class1Obj.CreateIMAPFolderMailBee(ref IMAPDestPath, objMailBeeDest, ind);
															try
															{
																UploadDestMessage(mailMessage2, strDestFolder, messageICS, mailMessage2.Date);
																Flag2 = true;
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.123");
															}
														}
														else
														{
															try
															{
																List<string> attachmentNames = new List<string>();
																foreach (MailBee.Mime.Attachment mailBeeAttachment in mailMessage2.Attachments)
																{
																	attachmentNames.Add(mailBeeAttachment.Filename);
																}
																foreach (string attachmentName in attachmentNames)
																{
																	mailMessage2.Attachments.Remove(attachmentName);
																}
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.124");
															}
															try
															{
																UploadDestMessage(mailMessage2, strDestFolder, messageICS, mailMessage2.Date);
																Flag2 = true;
															}
															catch (Exception ex2)
															{
																string message2 = string.Format(ConstantsDll.TWELVE, ex2);
																LogDll.WriteErrorLog(" " + message2 + " in VC.1.125");
															}
														}
													}
													if (!Flag2)
													{
														Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
														iTotFailedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
														try
														{
															// Messages that still fail are stored with the same
															// Desktop layout and naming rule as the types above,
															// based on IMAPDestPath rather than the prefixed
															// strDestFolder.
															string strFailedDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
															strFailedDir = strFailedDir + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
															if (!Directory.Exists(strFailedDir))
															{
																Directory.CreateDirectory(strFailedDir);
															}
															string strFrom = "(" + mailMessage2.From.DisplayName + ") " + mailMessage2.From.Email;
															string strSubject = mailMessage2.Subject;
															strSubject = strSubject.Replace(ConstantsDll.TEN, ConstantsDll.NINE);
															string strFailedFile = strFailedDir + ConstantsDll.TEN + strFrom + ConstantsDll.NINE + strSubject + ConstantsDll.FIVETHREE;
															int j = 1;
															while (File.Exists(strFailedFile))
															{
																strFailedFile = strFailedDir + ConstantsDll.TEN + strFrom + ConstantsDll.NINE + strSubject + ConstantsDll.NINE + j.ToString() + ConstantsDll.FIVETHREE;
																j++;
															}
															mailMessage.Save(strFailedFile, Aspose.Email.SaveOptions.DefaultEml);
														}
														catch (Exception ex)
														{
															string message = string.Format(ConstantsDll.TWELVE, ex);
															LogDll.WriteErrorLog(" " + message + " in VC.1.126");
														}
													}
													else
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.127");
												}
											}
											else if (iExportType == 10)
											{
												// Type 10 first writes an intermediate HTML file,
												// then ConvertMessageToTxt produces the output at
												// the path MakeTxtPath derives from that file. A
												// result of 0 counts a conversion and any other
												// value a failure.
												try
												{
													string iMyCnt5 = string.Empty;
													string strSaveFile5 = string.Empty;
													try
													{
														iMyCnt5 = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.130");
														iMyCnt5 = iCurConvertedEMailsPerFolder.ToString();
													}
													string strPath3 = DFP;
													Constants.class1Obj.GenerateUniqueAttachmentPath(ref strPath3, ref strSaveFile5, DFP, iMyCnt5, curFolderList[index], iCurConvertedEMailsPerFolder);
													string strEmlFile = strSaveFile5;
													try
													{
														Constants.class1Obj.SaveMessageAsHtml(mailMessage, strSaveFile5);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.131");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.132");
														}
													}
													string savingName = "";
													Constants.class1Obj.MakeTxtPath(ref savingName, strSaveFile5);
													int iConvertResult = Constants.class1Obj.ConvertMessageToTxt(mapiMessage, strPath3, mailMessage, strEmlFile, savingName);
													try
													{
														if (iConvertResult == 0)
														{
															try
															{
																Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
																iTotConvertedEmailsCount++;
																BeginInvokeOnMainThread(delegate
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex)
															{
																string message = string.Format(ConstantsDll.TWELVE, ex);
																LogDll.WriteErrorLog(" " + message + " in VC.1.133");
															}
														}
														else
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.134");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.135");
														}
													}
													// The intermediate HTML file is deleted after the
													// conversion, whatever its result.
													if (File.Exists(strEmlFile))
													{
														File.Delete(strEmlFile);
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.137");
												}
											}
											else if (iExportType == 11)
											{
												// Type 11 follows the type 10 pattern with
												// MakeDocPath and ConvertMessageToDoc, but keeps the
												// intermediate HTML file.
												try
												{
													string iMyCnt6 = string.Empty;
													string strSaveFile6 = string.Empty;
													try
													{
														iMyCnt6 = Constants.class1Obj.GetSavingName(mapiMessage, mailMessage, Constants.class1Obj.ConvertedEMailsPerFolderCountList[index], SelectedNamingCon);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.140");
														iMyCnt6 = iCurConvertedEMailsPerFolder.ToString();
													}
													string strPath4 = DFP;
													Constants.class1Obj.GenerateUniqueAttachmentPath(ref strPath4, ref strSaveFile6, DFP, iMyCnt6, curFolderList[index], iCurConvertedEMailsPerFolder);
													string strEmlFile = strSaveFile6;
													try
													{
														Constants.class1Obj.SaveMessageAsHtml(mailMessage, strSaveFile6);
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.141");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.142");
														}
													}
													_ = strEmlFile.Length;
													string savingName = "";
													Constants.class1Obj.MakeDocPath(ref savingName, strSaveFile6);
													int iConvertResult = Constants.class1Obj.ConvertMessageToDoc(mapiMessage, strPath4, mailMessage, strEmlFile, savingName);
													try
													{
														if (iConvertResult == 0)
														{
															try
															{
																Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
																iTotConvertedEmailsCount++;
																BeginInvokeOnMainThread(delegate
																{
																	UpdateExportStatus();
																});
															}
															catch (Exception ex)
															{
																string message = string.Format(ConstantsDll.TWELVE, ex);
																LogDll.WriteErrorLog(" " + message + " in VC.1.143");
															}
														}
														else
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.144");
														try
														{
															Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
															iTotFailedEmailsCount++;
															BeginInvokeOnMainThread(delegate
															{
																UpdateExportStatus();
															});
														}
														catch (Exception ex2)
														{
															string message2 = string.Format(ConstantsDll.TWELVE, ex2);
															LogDll.WriteErrorLog(" " + message2 + " in VC.1.145");
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.146");
												}
											}
											else if (iExportType == 9)
											{
												try
												{
													// Type 9 writes one XML file per message into the
													// folder stored at index in
													// inputListFinOLMFolderInfo, named
													// ConstantsDll.FIVENINE plus iMsgIndexInFolder plus
													// ConstantsDll.SIXTY. iMsgIndexInFolder counts
													// messages that already finished the save block, so
													// the first exported message gets 0 and the next 1,
													// and filtered messages use no number.
													string strXmlFile = Constants.class1Obj.inputListFinOLMFolderInfo[index] + ConstantsDll.TEN + ConstantsDll.FIVENINE + iMsgIndexInFolder.ToString() + ConstantsDll.SIXTY;
													Constants.class1Obj.CreateXMLFile(mailMessage, mapiMessage, strXmlFile, Constants.class1Obj.inputListFinOLMFolderInfo[index], DFP);
													try
													{
														Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
														iTotConvertedEmailsCount++;
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.150");
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.151");
												}
											}
											else if (iExportType == 24)
											{
												// Type 24 lists the message's attachments through
												// Microsoft Graph, page by page, optionally saves
												// matching ones, and afterwards deletes every queued
												// attachment id. attMapiMessage stays null and is
												// passed to GetAttName as it is.
												Aspose.Email.Mapi.MapiMessage attMapiMessage = null;
												// Both flags start true for each message. With
												// bFilter5 off they stay true, so every non-inline
												// attachment qualifies.
												bool bExtMatch = true;
												bool bSizeMatch = true;
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
												{
													break;
												}
												try
												{
													// CountCheckedMessage records the message before any
													// attachment work, and its errors are ignored.
													CountCheckedMessage(index);
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch
												{
												}
												Microsoft.Graph.Models.AttachmentCollectionResponse value = null;
												List<string> lAttList = new List<string>();
												value = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(messageId)).GetAwaiter().GetResult();
												// A null list while ConstantsDll.NetNotAvl is set
												// leads to a wait in RetryUntilNetworkRestoredAsync.
												// If that returns true, NetNotAvlRes 2 sets
												// StopFlag, and any other value retries the call
												// once. The same wait-and-retry pattern wraps every
												// Graph call below.
												if (value == null && ConstantsDll.NetNotAvl)
												{
													if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
													{
														if (NetNotAvlRes == 2)
														{
															StopFlag = true;
														}
														else
														{
															value = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(messageId)).GetAwaiter().GetResult();
														}
													}
												}
												if (value != null)
												{
													// Follows OdataNextLink: after each page,
													// GetAttachmentRef fetches the next page from the
													// previous response. The loop ends when there is no
													// next link or the next page cannot be fetched;
													// prevValue keeps the old response so the retry asks
													// for the same page.
													while (value.Value != null)
													{
														for (int r = 0; r < value.Value.Count; r++)
														{
															Microsoft.Graph.Models.Attachment attachment = value.Value[r];
															// Inline attachments are never touched. The
															// extension is the text after the last dot, or empty
															// when there is none, and an attachment whose
															// ContentType equals ConstantsDll.SIXONE uses
															// ConstantsDll.SIXTWO instead, whatever its name.
															// Example: "scan.final.pdf" gives "pdf".
															if (!(bool)attachment.IsInline)
															{
																bool bIsMessageType = false;
																int iDotPos = -1;
																iDotPos = attachment.Name.LastIndexOf(".");
																string strExt = string.Empty;
																if (iDotPos != -1)
																{
																	strExt = attachment.Name.Substring(iDotPos + 1);
																}
																if (attachment.ContentType == ConstantsDll.SIXONE)
																{
																	bIsMessageType = true;
																}
																if (bIsMessageType)
																{
																	strExt = ConstantsDll.SIXTWO;
																}
																// With bFilter5 on, bFilter6 requires the extension
																// to equal one FilterExt entry exactly, letter case
																// included. bFilter7 requires
																// IsSizeOverAttachmentLimit to return true for the
																// size against dTab3AttSizeCheckDouble1; if that
																// check throws, bSizeMatch stays false.
																if (bFilter5)
																{
																	if (bFilter6)
																	{
																		bExtMatch = false;
																		string[] filterExt = FilterExt.ToArray();
																		foreach (string left in filterExt)
																		{
																			if (left == strExt)
																			{
																				bExtMatch = true;
																				break;
																			}
																		}
																	}
																	if (bFilter7)
																	{
																		try
																		{
																			bSizeMatch = false;
																			bSizeMatch = Constants.class1Obj.IsSizeOverAttachmentLimit((int)attachment.Size, dTab3AttSizeCheckDouble1);
																		}
																		catch (Exception ex)
																		{
																			string message = string.Format(ConstantsDll.TWELVE, ex);
																			LogDll.WriteErrorLog(" " + message + " in VC.1.153");
																		}
																	}
																	// With bFilter8 also on, a matching attachment is
																	// fetched and saved under DFP and the source folder
																	// path. bSizeMatch then takes the save result, so an
																	// attachment that fails to save is not queued for
																	// deletion.
																	if (bFilter8 && bExtMatch && bSizeMatch)
																	{
																		Microsoft.Graph.Models.Attachment iAttachment = null;
																		iAttachment = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment.Id)).GetAwaiter().GetResult();
																		if (iAttachment == null && ConstantsDll.NetNotAvl)
																		{
																			if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
																			{
																				if (NetNotAvlRes == 2)
																				{
																					StopFlag = true;
																				}
																				else
																				{
																					iAttachment = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment.Id)).GetAwaiter().GetResult();
																				}
																			}
																		}
																		// An attachment that could not be fetched, or that
																		// is not a FileAttachment, reaches
																		// SaveGraphAttachmentToFolder as null.
																		Microsoft.Graph.Models.FileAttachment attachment2 = iAttachment as Microsoft.Graph.Models.FileAttachment;
																		string iAttName2 = Constants.class1Obj.GetAttName(attMapiMessage, mailMessage, attachment.Name, 0, iattNameIndex);
																		bSizeMatch = Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, fStr, iAttName2, attachment2);
																	}
																}
																// Only ids that still pass both tests are queued in
																// lAttList. Deletion happens after all pages have
																// been read.
																if (bSizeMatch && bExtMatch)
																{
																	lAttList.Add(attachment.Id);
																}
															}
														}
														if (string.IsNullOrEmpty(value.OdataNextLink))
														{
															break;
														}
														var prevValue = value;
														value = Task.Run(() => Constants.class1Obj.GetAttachmentRef(messageId, value)).GetAwaiter().GetResult();
														if (value == null && ConstantsDll.NetNotAvl)
														{
															if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
															{
																if (NetNotAvlRes == 2)
																{
																	StopFlag = true;
																}
																else
																{
																	value = Task.Run(() => Constants.class1Obj.GetAttachmentRef(messageId, prevValue)).GetAwaiter().GetResult();
																}
															}
														}
														if (value == null)
														{
															break;
														}
													}
												}
												int iTotAtt = 0;
												// Each queued attachment is removed with
												// markGraphMessageDel. A true result raises the
												// folder's and the run's deletion counts and stores
												// the folder total at index. Under the
												// ConstantsDll.TWOFIVE product type, the loop stops
												// once iTotAttDeletedCount reaches 20; an exception
												// is logged and the next id is tried.
												while (iTotAtt < lAttList.Count)
												{
													try
													{
														bool bDeleted = Task.Run(() => Constants.class1Obj.markGraphMessageDel(messageId, lAttList[iTotAtt])).GetAwaiter().GetResult();
														if (!bDeleted && ConstantsDll.NetNotAvl)
														{
															if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
															{
																if (NetNotAvlRes == 2)
																{
																	StopFlag = true;
																}
																else
																{
																	bDeleted = Task.Run(() => Constants.class1Obj.markGraphMessageDel(messageId, lAttList[iTotAtt])).GetAwaiter().GetResult();
																}
															}
														}
														if (bDeleted)
														{
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
														}
														BeginInvokeOnMainThread(delegate
														{
															UpdateExportStatus();
														});
														if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
														{
															break;
														}
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.156");
													}
													iTotAtt++;
												}
											}
											else if (iExportType == 25)
											{
												// Type 25 collects addresses instead of exporting
												// the message. iAttDeleted and iTotAttDeletedCount
												// count the addresses written, so the cap of 20
												// applies to addresses in this mode.
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
												{
													break;
												}
												// With iExtractAttFlag set to 1, messages without
												// attachments are skipped before they are counted.
												if (iExtractAttFlag == 1 && (mailMessage.Attachments == null || mailMessage.Attachments.Count <= 0))
												{
													continue;
												}
												CountCheckedMessage(index);
												// From is used only when it has a non-empty Address.
												// In single-CSV mode, an address goes to
												// fileNameExportEmail in filePathExportEmail only if
												// none of the five lists holds it. Otherwise it goes
												// to From.csv in the folder's directory under
												// pathForDropBox when FromListF lacks it. Each
												// written address joins its list, so it is not
												// written twice.
												if (mailMessage.From != null && !string.IsNullOrEmpty(mailMessage.From.Address))
												{
													try
													{
														if (iSingleCsv == 1)
														{
															if (!Constants.class1Obj.FindFileInFromFList(mailMessage.From.Address) && !Constants.class1Obj.FindFileInToFList(mailMessage.From.Address) && !Constants.class1Obj.FindFileInCcFList(mailMessage.From.Address) && !Constants.class1Obj.FindFileInBccFList(mailMessage.From.Address) && !Constants.class1Obj.FindFileInBodyFList(mailMessage.From.Address))
															{
																Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, mailMessage.From);
																iAttDeleted++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																Constants.class1Obj.FromListF.Add(mailMessage.From.Address);
															}
														}
														else if (!Constants.class1Obj.FindFileInFromFList(mailMessage.From.Address))
														{
															Constants.class1Obj.writeEmailAddr(pathForDropBox + ConstantsDll.TEN + curFolderList[index], "From.csv", mailMessage.From);
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
															Constants.class1Obj.FromListF.Add(mailMessage.From.Address);
														}
													}
													catch (Exception ex)
													{
														string message = string.Format(ConstantsDll.TWELVE, ex);
														LogDll.WriteErrorLog(" " + message + " in VC.1.161");
													}
												}
												try
												{
													// To addresses are compared and stored by their
													// ToString() text under the same two rules, with
													// To.csv as the per-folder file. An exception ends
													// the To loop for this message and is logged under
													// VC.1.162.
													foreach (Aspose.Email.MailAddress toAddress in mailMessage.To)
													{
														if (iSingleCsv == 1)
														{
															if (!Constants.class1Obj.FindFileInFromFList(toAddress.ToString()) && !Constants.class1Obj.FindFileInToFList(toAddress.ToString()) && !Constants.class1Obj.FindFileInCcFList(toAddress.ToString()) && !Constants.class1Obj.FindFileInBccFList(toAddress.ToString()) && !Constants.class1Obj.FindFileInBodyFList(toAddress.ToString()))
															{
																Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, toAddress);
																iAttDeleted++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																Constants.class1Obj.ToListF.Add(toAddress.ToString());
															}
														}
														else if (!Constants.class1Obj.FindFileInToFList(toAddress.ToString()))
														{
															Constants.class1Obj.writeEmailAddr(pathForDropBox + ConstantsDll.TEN + curFolderList[index], "To.csv", toAddress);
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
															Constants.class1Obj.ToListF.Add(toAddress.ToString());
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.162");
												}
												try
												{
													// CC addresses follow the same rules and write
													// Cc.csv per folder. One failing address ends the CC
													// loop for this message.
													foreach (Aspose.Email.MailAddress ccAddress in mailMessage.CC)
													{
														if (iSingleCsv == 1)
														{
															if (!Constants.class1Obj.FindFileInFromFList(ccAddress.ToString()) && !Constants.class1Obj.FindFileInToFList(ccAddress.ToString()) && !Constants.class1Obj.FindFileInCcFList(ccAddress.ToString()) && !Constants.class1Obj.FindFileInBccFList(ccAddress.ToString()) && !Constants.class1Obj.FindFileInBodyFList(ccAddress.ToString()))
															{
																Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, ccAddress);
																iAttDeleted++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																Constants.class1Obj.CcListF.Add(ccAddress.ToString());
															}
														}
														else if (!Constants.class1Obj.FindFileInCcFList(ccAddress.ToString()))
														{
															Constants.class1Obj.writeEmailAddr(pathForDropBox + ConstantsDll.TEN + curFolderList[index], "Cc.csv", ccAddress);
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
															Constants.class1Obj.CcListF.Add(ccAddress.ToString());
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.164");
												}
												try
												{
													// Bcc addresses follow the same rules and write
													// Bcc.csv per folder. One failing address ends the
													// Bcc loop for this message.
													foreach (Aspose.Email.MailAddress bccAddress in mailMessage.Bcc)
													{
														if (iSingleCsv == 1)
														{
															if (!Constants.class1Obj.FindFileInFromFList(bccAddress.ToString()) && !Constants.class1Obj.FindFileInToFList(bccAddress.ToString()) && !Constants.class1Obj.FindFileInCcFList(bccAddress.ToString()) && !Constants.class1Obj.FindFileInBccFList(bccAddress.ToString()) && !Constants.class1Obj.FindFileInBodyFList(bccAddress.ToString()))
															{
																Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, bccAddress);
																iAttDeleted++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																Constants.class1Obj.BccListF.Add(bccAddress.ToString());
															}
														}
														else if (!Constants.class1Obj.FindFileInBccFList(bccAddress.ToString()))
														{
															Constants.class1Obj.writeEmailAddr(pathForDropBox + ConstantsDll.TEN + curFolderList[index], "Bcc.csv", bccAddress);
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
															Constants.class1Obj.BccListF.Add(bccAddress.ToString());
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.165");
												}
												try
												{
													// The loop reads BodyList after
													// GetEmailFromMessageBody has run on the plain body.
													// Per-folder output passes the raw string to
													// writeEmailAddrFromBody. Single-CSV output wraps
													// the string in a MailAddress, and a string that
													// cannot be parsed as an address ends the body loop
													// for this message.
													Constants.class1Obj.GetEmailFromMessageBody(mailMessage.Body);
													foreach (string bodyAddress in Constants.class1Obj.BodyList)
													{
														if (iSingleCsv == 1)
														{
															if (!Constants.class1Obj.FindFileInFromFList(bodyAddress) && !Constants.class1Obj.FindFileInToFList(bodyAddress) && !Constants.class1Obj.FindFileInCcFList(bodyAddress) && !Constants.class1Obj.FindFileInBccFList(bodyAddress) && !Constants.class1Obj.FindFileInBodyFList(bodyAddress))
															{
																Constants.class1Obj.writeEmailAddr(filePathExportEmail, fileNameExportEmail, new Aspose.Email.MailAddress(bodyAddress));
																iAttDeleted++;
																iTotAttDeletedCount++;
																Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																Constants.class1Obj.BodyListF.Add(bodyAddress);
															}
														}
														else if (!Constants.class1Obj.FindFileInBodyFList(bodyAddress))
														{
															Constants.class1Obj.writeEmailAddrFromBody(pathForDropBox + ConstantsDll.TEN + curFolderList[index], "Body.csv", bodyAddress);
															iAttDeleted++;
															iTotAttDeletedCount++;
															Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
															Constants.class1Obj.BodyListF.Add(bodyAddress);
														}
													}
												}
												catch (Exception ex)
												{
													string message = string.Format(ConstantsDll.TWELVE, ex);
													LogDll.WriteErrorLog(" " + message + " in VC.1.166");
												}
											}
											else if (iExportType == 27)
											{
												// Type 27 lists and filters attachments like type
												// 24, but it only saves them and deletes nothing.
												// Each saved attachment raises the deletion counters
												// and iTotAttDeletedEmailsCount.
												Aspose.Email.Mapi.MapiMessage iMapiMsg = null;
												bool bExtMatch = true;
												bool bSizeMatch = true;
												if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
												{
													break;
												}
												try
												{
													CountCheckedMessage(index);
													BeginInvokeOnMainThread(delegate
													{
														UpdateExportStatus();
													});
												}
												catch
												{
												}
												Microsoft.Graph.Models.AttachmentCollectionResponse value = null;
												value = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(messageId)).GetAwaiter().GetResult();
												if (value == null && ConstantsDll.NetNotAvl)
												{
													if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
													{
														if (NetNotAvlRes == 2)
														{
															StopFlag = true;
														}
														else
														{
															value = Task.Run(() => Constants.class1Obj.GetAttachmentListAsync(messageId)).GetAwaiter().GetResult();
														}
													}
												}
												if (value != null)
												{
													while (value.Value != null)
													{
														for (int s = 0; s < value.Value.Count; s++)
														{
															Microsoft.Graph.Models.Attachment attachment3 = value.Value[s];
															if (!(bool)attachment3.IsInline)
															{
																bool bIsMessageType = false;
																int iDotPos = -1;
																iDotPos = attachment3.Name.LastIndexOf(".");
																string strExt = string.Empty;
																if (iDotPos != -1)
																{
																	strExt = attachment3.Name.Substring(iDotPos + 1);
																}
																if (attachment3.ContentType == ConstantsDll.SIXONE)
																{
																	bIsMessageType = true;
																}
																if (bIsMessageType)
																{
																	strExt = ConstantsDll.SIXTWO;
																}
																if (bFilter5)
																{
																	if (bFilter6)
																	{
																		bExtMatch = false;
																		string[] filterExt = FilterExt.ToArray();
																		foreach (string left2 in filterExt)
																		{
																			if (left2 == strExt)
																			{
																				bExtMatch = true;
																				break;
																			}
																		}
																	}
																	if (bFilter7)
																	{
																		try
																		{
																			bSizeMatch = false;
																			bSizeMatch = Constants.class1Obj.IsSizeOverAttachmentLimit((int)attachment3.Size, dTab3AttSizeCheckDouble1);
																		}
																		catch (Exception ex)
																		{
																			string message = string.Format(ConstantsDll.TWELVE, ex);
																			LogDll.WriteErrorLog(" " + message + " in VC.1.153");
																		}
																	}
																	// With filters on, an attachment that fails either
																	// test is skipped, and one that passes is fetched
																	// and saved. With bFilter5 off, the block after this
																	// one saves every non-inline attachment.
																	if (!bExtMatch || !bSizeMatch)
																	{
																		continue;
																	}
																	Microsoft.Graph.Models.Attachment iAttachment2 = null;
																	iAttachment2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment3.Id)).GetAwaiter().GetResult();
																	if (iAttachment2 == null && ConstantsDll.NetNotAvl)
																	{
																		if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
																		{
																			if (NetNotAvlRes == 2)
																			{
																				StopFlag = true;
																			}
																			else
																			{
																				iAttachment2 = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment3.Id)).GetAwaiter().GetResult();
																			}
																		}
																	}
																	Microsoft.Graph.Models.FileAttachment attachment4 = iAttachment2 as Microsoft.Graph.Models.FileAttachment;
																	string iAttName3 = Constants.class1Obj.GetAttName(iMapiMsg, mailMessage, attachment3.Name, 0, iattNameIndex);
																	if (!Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, fStr, iAttName3, attachment4))
																	{
																		continue;
																	}
																	iAttDeleted++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																	iTotAttDeletedEmailsCount++;
																	// The cap break leaves only the loop over this
																	// page's attachments. The outer loop may still fetch
																	// the next page, and the folder-level checks stop
																	// any further messages.
																	if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
																	{
																		break;
																	}
																	continue;
																}
																Microsoft.Graph.Models.Attachment iAttachment3 = null;
																iAttachment3 = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment3.Id)).GetAwaiter().GetResult();
																if (iAttachment3 == null && ConstantsDll.NetNotAvl)
																{
																	if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
																	{
																		if (NetNotAvlRes == 2)
																		{
																			StopFlag = true;
																		}
																		else
																		{
																			iAttachment3 = Task.Run(() => Constants.class1Obj.AttGetAttachments(messageId, attachment3.Id)).GetAwaiter().GetResult();
																		}
																	}
																}
																Microsoft.Graph.Models.FileAttachment attachment5 = iAttachment3 as Microsoft.Graph.Models.FileAttachment;
																string iAttName4 = Constants.class1Obj.GetAttName(iMapiMsg, mailMessage, attachment3.Name, 0, iattNameIndex);
																if (Constants.class1Obj.SaveGraphAttachmentToFolder(DFP, fStr, iAttName4, attachment5))
																{
																	iAttDeleted++;
																	iTotAttDeletedCount++;
																	Constants.class1Obj.DeletedAttPerFolderCountList[index] = iAttDeleted;
																	iTotAttDeletedEmailsCount++;
																	if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
																	{
																		break;
																	}
																}
															}
														}
														if (string.IsNullOrEmpty(value.OdataNextLink))
														{
															break;
														}
														var prevValue = value;
														value = Task.Run(() => Constants.class1Obj.GetAttachmentRef(messageId, value)).GetAwaiter().GetResult();
														if (value == null && ConstantsDll.NetNotAvl)
														{
															if (RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult())
															{
																if (NetNotAvlRes == 2)
																{
																	StopFlag = true;
																}
																else
																{
																	value = Task.Run(() => Constants.class1Obj.GetAttachmentRef(messageId, prevValue)).GetAwaiter().GetResult();
																}
															}
														}
														if (value == null)
														{
															break;
														}
													}
												}
											}
											// After a branch that did not leave with continue,
											// intermediate progress is updated for this folder and
											// message number, except for the upload types 20 and
											// 21.
											try
											{
												if (iExportType != 20 && iExportType != 21)
												{
													IntermediateProgress = ComputeIntermediateProgress(index, iMsgNo);
													BeginInvokeOnMainThread(delegate
													{
														UpdateIntermediateProgressBar();
													});
												}
											}
											catch (Exception ex)
											{
												string message = string.Format(ConstantsDll.TWELVE, ex);
												LogDll.WriteErrorLog(" " + message + " in VC.1.169");
											}
											// A StopFlag set during the branch, for example after
											// a network-retry answer of 2, ends the message loop
											// here.
											if (StopFlag)
											{
												break;
											}
										}
										catch (Exception ex)
										{
											string message = string.Format(ConstantsDll.TWELVE, ex);
											LogDll.WriteErrorLog(" " + message + " in VC.1.170");
										}
										// Reached only by messages that passed the filter and did
										// not leave a branch with continue or break. Type 9 uses
										// this counter for its file numbers.
										iMsgCounter++;
									}
								}
								catch (Exception ex)
								{
									// Any exception not handled inside the message block is logged
									// under VC.1.171, and the loop moves on to the next message.
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.171");
									try
									{
										string strFailedInfo = ConstantsDll.SEVENTHREE + iTotalMessages.ToString();
										if (strMsgInfo.Length > 0)
										{
											strFailedInfo = ConstantsDll.SEVENFOUR + iMyMsgIndex + "(" + strMsgInfo + ConstantsDll.TENTWOEIGHT;
										}
									}
									catch (Exception ex2)
									{
										string message2 = string.Format(ConstantsDll.TWELVE, ex2);
										LogDll.WriteErrorLog(" " + message2 + " in VC.1.172");
									}
								}
								// Intermediate progress is refreshed once more for every message,
								// filtered ones included, using iForIndex, which equals index at
								// this point.
								try
								{
									if (iExportType != 20 && iExportType != 21)
									{
										IntermediateProgress = ComputeIntermediateProgress(iForIndex, iMsgNo);
										BeginInvokeOnMainThread(delegate
										{
											UpdateIntermediateProgressBar();
										});
									}
								}
								catch (Exception ex)
								{
									string message = string.Format(ConstantsDll.TWELVE, ex);
									LogDll.WriteErrorLog(" " + message + " in VC.1.173");
								}
							}
							if (StopFlag)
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
								{
								}
							}
							// start grows by the number of entries seen. Example, assuming a page
							// size of 200 and a folder of 437 messages: pages of 200, 200 and 37
							// move start from 1 to 201, 401 and then 438. The 37-entry page ends
							// the loop because it is shorter than a full page. A folder of exactly
							// 400 needs a third request, which comes back empty or short.
							ConstantsDll.start += iPageCount;
							if (iPageCount < ConstantsDll.pagesize)
							{
								break;
							}
							iFlag1 = 0;
						}
					}
					// For type 20, once the folder's pages are done, the worker waits for a
					// running upload thread. It polls every ConstantsDll.FIHUDL milliseconds for
					// at most ConstantsDll.ONTHDL + 1 rounds, then sets iLastUpload to 1 and makes
					// the final DropBoxImplDll.StartDropBoxSaving call on this thread.
					if (iExportType == 20)
					{
						int iWaitCount = 0;
						while (bIsThreadRunning && iWaitCount <= ConstantsDll.ONTHDL)
						{
							Thread.Sleep(ConstantsDll.FIHUDL);
							iWaitCount++;
						}
						ConstantsDll.iLastUpload = 1;
						DropBoxImplDll.StartDropBoxSaving();
						Constants.nSObject = this;
						// Files directly in PathForDropBox that match ConstantsDll.SEVENSEVEN are
						// renamed by dropping their last seven characters; subfolders are not
						// searched. If no file was renamed, the whole PathForDropBox tree is
						// deleted.
						IEnumerable<string> source = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int iRenamedCount = 0;
						foreach (string pendingFile in source)
						{
							if (File.Exists(pendingFile))
							{
								string destFileName = pendingFile;
								destFileName = pendingFile.Remove(pendingFile.Length - 7);
								File.Move(pendingFile, destFileName);
								iRenamedCount++;
							}
						}
						if (iRenamedCount == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// Type 21 does the same end-of-folder wait, final upload through
					// GoogleDriveAPIV3Dll.upload(), renaming and cleanup.
					if (iExportType == 21)
					{
						int iWaitCount2 = 0;
						while (bIsThreadRunning && iWaitCount2 <= ConstantsDll.ONTHDL)
						{
							Thread.Sleep(ConstantsDll.FIHUDL);
							iWaitCount2++;
						}
						ConstantsDll.iLastUpload = 1;
						GoogleDriveAPIV3Dll.upload();
						Constants.nSObject = this;
						IEnumerable<string> source2 = Directory.EnumerateFiles(ConstantsDll.PathForDropBox, ConstantsDll.SEVENSEVEN);
						int iRenamedCount2 = 0;
						foreach (string pendingFile2 in source2)
						{
							if (File.Exists(pendingFile2))
							{
								string destFileName2 = pendingFile2;
								destFileName2 = pendingFile2.Remove(pendingFile2.Length - 7);
								File.Move(pendingFile2, destFileName2);
								iRenamedCount2++;
							}
						}
						if (iRenamedCount2 == 0)
						{
							Directory.Delete(ConstantsDll.PathForDropBox, true);
						}
					}
					// The folder's status records how it ended: ConstantsDll.SEVENEIGHT when
					// stopped, ConstantsDll.SEVENNINE when iFlag1 is 2, and ConstantsDll.SEVENFIVE
					// otherwise. Overall progress then moves to the end of this folder,
					// ProgressValue * (iForIndex + 1).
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
					Progress = ProgressValue * (iForIndex + 1);
					BeginInvokeOnMainThread(delegate
					{
						UpdateProgressBar();
					});
					LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin[iForIndex]);
					// For the attachment and address types, SettleCheckedMessage runs before the
					// folder summary is logged.
					if (iExportType == 24 || iExportType == 25 || iExportType == 27)
					{
						SettleCheckedMessage();
						LogDll.WriteLog(ConstantsDll.EIGHTONE + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
					}
					else
					{
						LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList[iForIndex].ToString());
					}
					LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList[iForIndex].ToString());
					try
					{
						// Failed subjects and dates are paired by position. If the date list is
						// shorter, the empty catch skips the missing date and logging goes on.
						if (FailedSub.Count > 1)
						{
							LogDll.WriteLog("Messages failed: ");
							int iFailedIndex = 0;
							foreach (string failedSubject in FailedSub)
							{
								try
								{
									LogDll.WriteLog("Message Sub: " + FailedSub[iFailedIndex]);
								}
								catch
								{
								}
								try
								{
									LogDll.WriteLog("Message Date: " + FailedDate[iFailedIndex]);
								}
								catch
								{
								}
								LogDll.WriteLog("\n\n");
								iFailedIndex++;
							}
						}
					}
					catch
					{
					}
					// NewFailedList is logged as one comma-separated line, for example 3, 7, 12.
					if (NewFailedList.Count > 0)
					{
						string strFailedNumbers = "";
						foreach (int newFaile in NewFailedList)
						{
							if (strFailedNumbers.Length < 1)
							{
								strFailedNumbers = newFaile.ToString();
								continue;
							}
							strFailedNumbers = strFailedNumbers + ", " + newFaile;
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strFailedNumbers);
					}
					if (iLibFlag == 2 && FailedList.Count > 0)
					{
						string strFailedNumbers2 = "";
						foreach (int newFaile in NewFailedList)
						{
							if (strFailedNumbers2.Length < 1)
							{
								strFailedNumbers2 = newFaile.ToString();
								continue;
							}
							strFailedNumbers2 = strFailedNumbers2 + ", " + newFaile;
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFOUR + strFailedNumbers2);
					}
					LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList[iForIndex].ToString());
					// The folder's iAttDeleted count is logged under a different label for each of
					// types 24, 25 and 27.
					if (iExportType == 24)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSIX + iAttDeleted.ToString());
					}
					if (iExportType == 25)
					{
						LogDll.WriteLog(ConstantsDll.EIGHTSEVEN + iAttDeleted.ToString());
					}
					if (iExportType == 27)
					{
						LogDll.WriteLog(ConstantsDll.TENNINTEEN + iAttDeleted.ToString());
					}
					LogDll.WriteLog(ConstantsDll.SIX);
					LogDll.WriteLog(ConstantsDll.FOUR);
					// Apart from the empty-folder skip, iForIndex advances only here, so it equals
					// the number of folders handled so far.
					iCurMsgFilesCount++;
					iForIndex++;
				}
				// After all folders are done, the destination connections are closed.
				// objMailBeeDest is disposed whenever it is set, and errors are logged under
				// VC.1.271.
				try
				{
					if (iLibFlag == 1 && imap != null)
					{
						imap.Disconnect();
					}
					if (iLibFlag == 2 && clientI != null)
					{
						clientI.Dispose();
					}
					if (objMailBeeDest != null)
					{
						objMailBeeDest.Dispose();
					}
				}
				catch (Exception ex)
				{
					string message = string.Format(ConstantsDll.TWELVE, ex);
					LogDll.WriteErrorLog(" " + message + " in VC.1.271");
				}
				// bMainThreadComplete is set before MainThreadCompleteProc is queued, so that
				// method sees the flag when it runs on the main thread.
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
				string message = string.Format(ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog(" " + message + " in VC.1.272");
				// A failure that reaches this point leaves the run unfinished. The error is logged
				// and only the start button is restored; bMainThreadComplete stays unset.
				BeginInvokeOnMainThread(delegate
				{
					EnableStartBackupButton();
				});
			}
		}
	}
}

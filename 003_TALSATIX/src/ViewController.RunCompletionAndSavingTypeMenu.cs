/*
 * Finishes an export run, builds the saving-type popup and hooks up the batch-mode dialogs for the
 * main view controller. MainThreadCompleteProc runs after an export: it restores controls and for
 * export type 9 packs the destination folder into an .olm archive. It then writes the run totals
 * to the log and queues status updates onto the main thread. PostActivation reads the product type
 * from config, picks the window title and then calls LoadSavingTypePopup, which fills Tab2Combo
 * with items that carry their export type number. The remaining helpers toggle controls, run cloud
 * uploads that clear bIsThreadRunning afterwards, or read the external IP.
 */
using System;
using System.IO;
using System.ComponentModel;
using AppKit;
using Foundation;
using System.Net;
using System.Net.Sockets;
using Aspose.Email;
using Google.Apis.Gmail.v1;
using CoreGraphics;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Steps run in a fixed order: mark completion, restore the UI, finish the admin log, build
		/// the archive, write the summary, then post UI updates. From the archive step on, each
		/// step has its own try with a distinct log tag (MTCP01 to MTCP06), so a failing step is
		/// logged and the later steps still run.
		/// </summary>
		public void MainThreadCompleteProc ()
		{
			// Set before any other call, so the flag is already 1 even if one of the unguarded
			// calls that follow throws.
			MainThreadCompleteFlag = 1;
			ShowXButton ();
			StopNetworkWatch ();
			// In-progress folders are written to the log only when the run was stopped, and before
			// AdminUserLogFinish and the summary lines.
			if (StopFlag) {
				FlushInProgressFoldersToLog ();
			}

			AdminUserLogFinish ();
			// Export type 9 packs a folder into one .olm file. In admin mode the folder is the
			// per-user subfolder named by strUserEmail under DFP; otherwise DFP itself is used.
			if (iExportType == 9) {
				if (bIAmAdminFlagS) {
					try {
						// The timestamp separates hour and minute with a hyphen rather than a
						// colon so it can sit in a file name; two runs finishing in the same
						// minute get the same name.
						string strTS = DateTime.Now.ToString ("dd-MM-yyyy hh-mm");
						string strFile = "Outlook for Mac Archive_" + strTS + ".olm";
						string strInPath = DFP + ConstantsDll.TEN + strUserEmail;
						string strOutFP = DFP + ConstantsDll.TEN + strUserEmail + ConstantsDll.TEN + strFile;
						// The archive is written inside the same folder it is built from.
						Constants.class1Obj.CreateOLMFile (strInPath, strOutFP);
					} catch (Exception exp) {
						var strEx = string.Format (ConstantsDll.TWELVE, exp);
						LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP01");
					}
					try {
						// The recursive delete of the "Local" subfolder has its own try, so it is
						// still attempted when archive creation failed.
						Directory.Delete (DFP + ConstantsDll.TEN + strUserEmail + ConstantsDll.TEN + "Local", true);
					} catch (Exception exp) {
						var strEx = string.Format (ConstantsDll.TWELVE, exp);
						LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP02");
					}
				} else {
					try {
						string strTS = DateTime.Now.ToString ("dd-MM-yyyy hh-mm");
						string strFile = "Outlook for Mac Archive_" + strTS + ".olm";
						// Without admin mode both the source folder and the archive location are
						// DFP itself.
						string strOutFP = DFP + ConstantsDll.TEN + strFile;
						Constants.class1Obj.CreateOLMFile (DFP, strOutFP);
					} catch (Exception exp) {
						var strEx = string.Format (ConstantsDll.TWELVE, exp);
						LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP01");
					}
					try {
						Directory.Delete (DFP + ConstantsDll.TEN + "Local", true);
					} catch (Exception exp) {
						var strEx = string.Format (ConstantsDll.TWELVE, exp);
						LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP02");
					}
				}
			}
			try {
				LogDll.WriteLog ("Destination Path : " + FormatDestinationPathForLog (DFP));
				LogDll.WriteLog ("==============================================");
				LogDll.WriteLog (ConstantsDll.FOUR);
			} catch (Exception exp) {
				var strEx = string.Format (ConstantsDll.TWELVE, exp);
				LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP03");
			}
			// Starts at 0 so the summary can still be written when counting the processed folders
			// throws.
			int iFoldersProcessedCount = 0;
			try {
				iFoldersProcessedCount = FoldersProcessedCount ();
			} catch (Exception exp) {
				var strEx = string.Format (ConstantsDll.TWELVE, exp);
				LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP04");
			}
			try {
				// The line is made of the processed count, then ConstantsDll.TEN, then the size of
				// inputListFin.
				LogDll.WriteLog ("Total Folders Processed :" + iFoldersProcessedCount.ToString () + ConstantsDll.TEN + Constants.class1Obj.inputListFin.Count.ToString ());
				LogDll.WriteLog ("Total Folders Skipped :" + iTotFoldersSkippedCount.ToString ());
				// Types 24, 25 and 27 say "Processed" rather than "Converted". These types also
				// reuse iTotAttDeletedCount for one extra line: attachments removed for 24, email
				// IDs extracted for 25 and attachments extracted for 27.
				if (iExportType == 24 || iExportType == 25 || iExportType == 27) {
					LogDll.WriteLog ("Total Messages Processed : " + iTotConvertedEmailsCount.ToString ());
				} else {
					LogDll.WriteLog ("Total Messages Converted : " + iTotConvertedEmailsCount.ToString ());
				}
				LogDll.WriteLog ("Total Messages Failed : " + iTotFailedEmailsCount.ToString ());
				if (iExportType == 24) {
					LogDll.WriteLog ("Total Attachments Removed: " + iTotAttDeletedCount.ToString ());
				}
				if (iExportType == 25) {
					LogDll.WriteLog ("Total Email ID Extracted: " + iTotAttDeletedCount.ToString ());
				}
				if (iExportType == 27) {
					LogDll.WriteLog ("Total Attachments Extracted: " + iTotAttDeletedCount.ToString ());
				}
				LogDll.WriteLog (ConstantsDll.FOUR);
				// StopFlag alone decides which final status line is written.
				if (StopFlag) {
					LogDll.WriteLog ("Conversion aborted.");
				} else {
					LogDll.WriteLog ("Conversion completed successfully");
				}
				LogDll.WriteLog (ConstantsDll.SIX);
			} catch (Exception exp) {
				var strEx = string.Format (ConstantsDll.TWELVE, exp);
				LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP05");
			}
			try {
				// Both calls are queued on the main thread in this order, UpdateExportStatus
				// before OnExportComplete. BeginInvokeOnMainThread does not wait, so this method
				// can return before either one runs.
				BeginInvokeOnMainThread (() => {
					UpdateExportStatus ();
				});
			
				BeginInvokeOnMainThread (() => {
					OnExportComplete ();
				});
			
				
			} catch (Exception exp) {
				var strEx = string.Format (ConstantsDll.TWELVE, exp);
				LogDll.WriteErrorLog (" " + strEx + " in VC.MTCP06");
			}
		}

		/// <summary>
		/// The product type read from config is stored in both ConstantsDll.strProdTypeG and
		/// strProductType. "2" gets the standard title, "3" the pro title and any other value the
		/// demo title. LoadSavingTypePopup runs last because it branches on the value set here.
		/// </summary>
		public void PostActivation ()
		{
			ConstantsDll.strProdTypeG = Constants.class1Obj.ReadEntryFromConfigFile ();
			strProductType = ConstantsDll.strProdTypeG;
			if (ConstantsDll.strProdTypeG == "2") {
				try {
					SetWindowTitle (ConstantsDll.STANDARD_PRODUCTNAME);

					// This selection comes before LoadSavingTypePopup, which clears the items and
					// selects item 0 again after rebuilding them.
					Tab2Combo.SelectItem (0);
				} catch (Exception exp) {
					var strEx = string.Format (ConstantsDll.TWELVE, exp);
					LogDll.WriteErrorLog (" " + strEx + " in VC.PA01");
				}
			} else {
				try {
					if (ConstantsDll.strProdTypeG == "3") {
						SetWindowTitle (ConstantsDll.PRO_PRODUCTNAME);
					} else {
						SetWindowTitle (ConstantsDll.PRODUCTNAMEDEMO);
					}
				} catch (Exception exp) {
					var strEx = string.Format (ConstantsDll.TWELVE, exp);
					LogDll.WriteErrorLog (" " + strEx + " in VC.PA02");
				}
			}
			LoadSavingTypePopup ();
		}

		/// <summary>
		/// Handlers are attached to the new dialog instance on every segue. Identifiers other than
		/// the two below only get the base behaviour.
		/// </summary>
		public override void PrepareForSegue (NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue (segue, sender);
			switch (segue.Identifier) {
			case "BatchModeDlg": 
				var dialog = segue.DestinationController as BatchModeDlg;
				dialog.OffTab1CheckBox += (object s, EventArgs e) => {
					Tab1BatchModeCheck.State = 0;
				};
				// Host and port are trimmed and copied into Tab1HostG and Tab1PortG on the calling
				// thread before the worker starts.
				dialog.StartProcessing += (object s, EventArgs e) => {
					Tab1PortG = Tab1Port.StringValue.Trim ();
					Tab1HostG = Tab1Host.StringValue.Trim ();	
					// BatchMode_Thread runs on a BackgroundWorker thread, and no completion
					// handler is attached here.
					BackgroundWorker bwBatchMode = new BackgroundWorker ();
					bwBatchMode.DoWork += new DoWorkEventHandler (BatchMode_Thread);
					bwBatchMode.RunWorkerAsync ();
				};
				dialog.Presentor = this;
				break;
			case "DestBatchModeDlg": 
				var dialogDest = segue.DestinationController as DestBatchModeDlg;
				// Unticking clears both the Tab2BatchModeCheck box and the
				// ConstantsDll.bBatchModeFlagDest flag together.
				dialogDest.OffTab1CheckBox += (object s, EventArgs e) => {
					Tab2BatchModeCheck.State = 0;
					ConstantsDll.bBatchModeFlagDest = false;
					dialogDest.Presentor = this;

				};
				dialogDest.StartProcessing += (object s, EventArgs e) => {

					dialogDest.Presentor = this;
					// Unlike the source batch dialog, processing here starts on the calling thread
					// rather than through a BackgroundWorker.
					Tab2StartBackupClickBatchMode();
				};
				break;
			}
		}

	
		
		/// <summary>
		/// IMAPFlag is fixed at 1001, so only the first branch runs. If IMAPPortDest is not a valid
		/// Int32 (empty, non-numeric or out of range), the outer handler logs IAA02 and sets the
		/// return flag to 0. If login fails, IAA01 is logged and the return flag keeps its previous
		/// value.
		/// </summary>
		public void IMAPAppendAlert ()
		{
			try {
				int IMAPFlag = 1001;
				if (IMAPFlag == 1001) {
					int Port = Int32.Parse (IMAPPortDest);
					try {
						Tab2MailBeeLogin ();
						IMAPAppendAlertReturnFlag = 1;

					} catch (Exception exp) {
						var strEx = string.Format (ConstantsDll.TWELVE, exp);
						LogDll.WriteErrorLog (" " + strEx + " in VC.IAA01");
					}

				}
				if (IMAPFlag == 1002) {
					IMAPAppendAlertReturnFlag = 1;
				}
			} catch (Exception exp) {
				var strEx = string.Format (ConstantsDll.TWELVE, exp);
				LogDll.WriteErrorLog (" " + strEx + " in VC.IAA02");
				IMAPAppendAlertReturnFlag = 0;
			}

		}

		/// <summary>
		/// Dropbox saving runs on the calling thread. bIsThreadRunning is cleared only after
		/// StartDropBoxSaving returns, so it stays set if that call throws.
		/// </summary>
		public void ThreadDPUpload ()
		{
			DropBoxImplDll.StartDropBoxSaving ();
			bIsThreadRunning = false;

		}

		/// <summary>
		/// Same pattern for Google Drive: the flag is cleared only when upload returns normally.
		/// </summary>
		public void ThreadGDUpload ()
		{
			GoogleDriveAPIV3Dll.upload ();
			bIsThreadRunning = false;

		}

		/// <summary>
		/// The auth button and the auth combo are always switched together.
		/// </summary>
		public void DisableAuthButton ()
		{
			DestPopupAuth.Enabled = false;
			AuthCombo.Enabled = false;
		}

		public void EnableAuthButton ()
		{
			DestPopupAuth.Enabled = true;
			AuthCombo.Enabled = true;
		}

		/// <summary>
		/// Focus moves only while the start button is enabled; otherwise it stays where it is.
		/// </summary>
		public void SetFocusOnStartButton ()
		{

			if (Tab2StartBackup.Enabled) {
				Tab2StartBackup.BecomeFirstResponder ();
			}

		}

		/// <summary>
		/// Fetches the page from the check-IP service and returns the text between "Address: " and
		/// the last "&lt;/body&gt;". For the body "&lt;body&gt;Address: A&lt;/body&gt;", IndexOf
		/// gives 6, plus 9 is 15, "&lt;/body&gt;" is at 16, and Substring(15, 1) returns "A".
		/// Network errors are not caught here and reach the caller.
		/// </summary>
		public String GetIP ()
		{
			string externalip = "";
			using (var webResponse = HttpWebRequest.Create ("http://checkip.dyndns.org/").GetResponse ()) {
				using (var stream = new StreamReader (webResponse.GetResponseStream ())) {
					externalip = stream.ReadToEnd ();
				}
			}
			// Get our IP
			const string _find = "Address: ";
			var _startIndex = externalip.IndexOf (_find) + _find.Length;
			var _lastIndex = externalip.LastIndexOf ("</body>");
			externalip = externalip.Substring (_startIndex, _lastIndex - _startIndex);
			return externalip;
		}

		/// <summary>
		/// Passing true hides the third-party button and the password label and field; passing
		/// false shows them.
		/// </summary>
		public void SetGmailIMAPControl (bool hidden)
		{
			DestThrdPartyButton.Hidden = hidden;
			Tab2Box3PassText.Hidden = hidden;
			Tab2Box3PassEdit.Hidden = hidden;
		}

		/// <summary>
		/// The argument is applied the other way round from its name: true enables the OAuth image
		/// button and shows GmailOAuthText.
		/// </summary>
		public void SetGmailOauthControl (bool hidden)
		{
			GmailOAuthImageButton.Enabled = hidden;
			GmailOAuthText.Hidden = !hidden;
		}

		/// <summary>
		/// Appends eight items with export types 13, 15, 16, 22, 26, 20, 21 and 28, none of which
		/// appear in the base list. The row comments only group the calls; the menu itself is one
		/// flat list.
		/// </summary>
		void AddProSavingTypes ()
		{
			// Row 1
			AddSavingType (Tab2Combo, ConstantsDll.TAN43, 13, ConstantsDll.TAN44);
			AddSavingType (Tab2Combo, ConstantsDll.TAN45, 15, ConstantsDll.TAN46);
			AddSavingType (Tab2Combo, ConstantsDll.TAN47, 16, ConstantsDll.TAN48);
			AddSavingType (Tab2Combo, ConstantsDll.TAN49, 22, ConstantsDll.TAN50);
			AddSavingType (Tab2Combo, ConstantsDll.TAN51, 26, ConstantsDll.TAN52);

			// Row 2
			AddSavingType (Tab2Combo, ConstantsDll.TAN53, 20, ConstantsDll.TAN54);
			AddSavingType (Tab2Combo, ConstantsDll.TAN55, 21, ConstantsDll.TAN56);
			AddSavingType (Tab2Combo, ConstantsDll.TAN57, 28, ConstantsDll.TAN58);
		}

		/// <summary>
		/// Items appear in call order, not in export-type order. Index 12 holds type 12, but index
		/// 13 holds type 14 and index 15 holds type 23. Read the export type from an item's
		/// RepresentedObject, not from its index.
		/// </summary>
		void LoadSavingTypePopup ()
		{
			try {
				if (Tab2Combo == null)
					return;

				// Clearing first keeps repeated calls from adding duplicate items.
				Tab2Combo.RemoveAllItems ();

				// Row 1
				AddSavingType (Tab2Combo, ConstantsDll.TAN01, 0, ConstantsDll.TAN02);
				AddSavingType (Tab2Combo, ConstantsDll.TAN03, 1, ConstantsDll.TAN04);
				AddSavingType (Tab2Combo, ConstantsDll.TAN05, 2, ConstantsDll.TAN06);
				AddSavingType (Tab2Combo, ConstantsDll.TAN07, 3, ConstantsDll.TAN08);
				AddSavingType (Tab2Combo, ConstantsDll.TAN09, 4, ConstantsDll.TAN10);

				// Row 2
				AddSavingType (Tab2Combo, ConstantsDll.TAN11, 5, ConstantsDll.TAN12);
				AddSavingType (Tab2Combo, ConstantsDll.TAN13, 6, ConstantsDll.TAN14);
				AddSavingType (Tab2Combo, ConstantsDll.TAN15, 7, ConstantsDll.TAN16);
				AddSavingType (Tab2Combo, ConstantsDll.TAN17, 8, ConstantsDll.TAN18);
				AddSavingType (Tab2Combo, ConstantsDll.TAN19, 9, ConstantsDll.TAN20);

				// Row 3
				AddSavingType (Tab2Combo, ConstantsDll.TAN21, 10, ConstantsDll.TAN22);
				AddSavingType (Tab2Combo, ConstantsDll.TAN23, 11, ConstantsDll.TAN24);
				AddSavingType (Tab2Combo, ConstantsDll.TAN41, 12, ConstantsDll.TAN42);
				AddSavingType (Tab2Combo, ConstantsDll.TAN25, 14, ConstantsDll.TAN26);
				AddSavingType (Tab2Combo, ConstantsDll.TAN27, 17, ConstantsDll.TAN28);

				// Row 4
				AddSavingType (Tab2Combo, ConstantsDll.TAN29, 23, ConstantsDll.TAN30);
				AddSavingType (Tab2Combo, ConstantsDll.TAN31, 18, ConstantsDll.TAN32);
				AddSavingType (Tab2Combo, ConstantsDll.TAN33, 19, ConstantsDll.TAN34);
				AddSavingType (Tab2Combo, ConstantsDll.TAN35, 24, ConstantsDll.TAN36);

				// Row 5
				AddSavingType (Tab2Combo, ConstantsDll.TAN37, 27, ConstantsDll.TAN38);
				AddSavingType (Tab2Combo, ConstantsDll.TAN39, 25, ConstantsDll.TAN40);

				// "1" gets a separator and then the extra types. "2" gets only the base list.
				// Every other value, "3" included, gets the extra types with no separator.
				if (ConstantsDll.strProdTypeG == "1") {
					AddProSeparator (Tab2Combo);
					AddProSavingTypes ();
				} else if (ConstantsDll.strProdTypeG == "2") {
					// Standard edition: no Pro-only saving types.
				} else {
					AddProSavingTypes ();
				}

				// The count can be 0 when Tab2Combo has no menu, because AddSavingType then adds
				// nothing.
				if (Tab2Combo.Items ().Length > 0) {
					Tab2Combo.SelectItem (0);
				}
			} catch (Exception ex) {
				LogDll.WriteErrorLog (ex?.ToString () + " in LoadSavingTypePopup");
			}
		}

		/// <summary>
		/// The export type is stored as an NSNumber in RepresentedObject. The call silently does
		/// nothing without a popup or menu, and the item gets no icon when the image name is blank
		/// or the image fails to load.
		/// </summary>
		private void AddSavingType (NSPopUpButton popup, string title, int exportType, string imageName)
		{
			if (popup == null || popup.Menu == null) return;

			var item = new NSMenuItem (title);
			item.RepresentedObject = NSNumber.FromInt32 (exportType);

			if (!string.IsNullOrWhiteSpace (imageName)) {
				var image = LoadSavingTypeImage (imageName);
				if (image != null) {
					// Keep a consistent icon size across menu items.
					image.Size = new CGSize (18f, 18f);
					item.Image = image;
				}
			}

			popup.Menu.AddItem (item);
		}

		/// <summary>
		/// Looks in the asset catalog first, then in the main bundle. "icon.png" is split into
		/// "icon" and "png"; a name without an extension is looked up with ConstantsDll.NINE19 as
		/// its extension. Every failure, including an exception, returns null.
		/// </summary>
		private NSImage LoadSavingTypeImage (string imageName)
		{
			try {
				if (string.IsNullOrWhiteSpace(imageName)) return null;

				// Prefer Assets.xcassets if present.
				var assetImage = NSImage.ImageNamed(imageName);
				if (assetImage != null) return assetImage;

				// Fallback: load the image file from the bundle.
				var baseName = Path.GetFileNameWithoutExtension(imageName);
				var ext = Path.GetExtension(imageName);
				// Path.GetExtension keeps the leading dot (".png"), but PathForResource expects
				// the extension without it.
				if (!string.IsNullOrEmpty(ext)) ext = ext.TrimStart('.');
				string path;
				if (!string.IsNullOrEmpty(ext)) {
					path = NSBundle.MainBundle.PathForResource(baseName, ext);
				} else {
					path = NSBundle.MainBundle.PathForResource(imageName, ConstantsDll.NINE19);
				}

				// An empty path and a path to a missing file both give null.
				if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
				var bitmapImage = new NSImage(path);
				return bitmapImage;
			} catch (Exception ex) {
				LogDll.WriteErrorLog(ex?.ToString() + " in LoadSavingTypeImage");
				return null;
			}
		}

		/// <summary>
		/// The separator is a disabled item with a red, bold, dot-underlined title from
		/// ConstantsDll.NINE20. Tag 9999 identifies it, and it has no RepresentedObject, unlike the
		/// saving-type items.
		/// </summary>
		private void AddProSeparator (NSPopUpButton popup)
		{
			if (popup == null || popup.Menu == null) return;

			var separator = new NSMenuItem ();
			var attrs = new NSStringAttributes {
				ForegroundColor = NSColor.Red,
				Font = NSFont.BoldSystemFontOfSize (NSFont.SystemFontSize),
				UnderlineStyle = (int)NSUnderlineStyle.PatternDot
			};
			separator.AttributedTitle = new NSAttributedString (ConstantsDll.NINE20, attrs);
			separator.Tag = 9999;
			separator.Enabled = false; 
			popup.Menu.AddItem (separator);
		}

		/// <summary>
		/// Outlet properties are bound to storyboard controls and hold null until the view has
		/// loaded.
		/// </summary>
		[Outlet]
		NSButton ActLic { get; set; }

		[Outlet]
		NSButton AdminCsv { get; set; }

		[Outlet]
		NSButton AdminCSVHelp { get; set; }

		[Outlet]
		NSTextField AdminCsvL1 { get; set; }

		[Outlet]
		NSTextField AdminCsvL2 { get; set; }

		[Outlet]
		NSTextField AdminLabel { get; set; }

		[Outlet]
		NSComboBox AuthCombo { get; set; }

		[Outlet]
		NSButton AuthHelp { get; set; }

		[Outlet]
		NSButton AuthReset { get; set; }

		[Outlet]
		NSTextField AuthText { get; set; }

		[Outlet]
		NSButton BackButton { get; set; }

		[Outlet]
		NSBox Box1 { get; set; }

		[Outlet]
		NSBox Box2 { get; set; }

		[Outlet]
		NSBox Box3 { get; set; }

		[Outlet]
		NSButton ChangeLangCheck { get; set; }

		[Outlet]
		NSPopUpButton ChangeLangPopup { get; set; }

		[Outlet]
		NSButton CheckPST1 { get; set; }

		[Outlet]
		NSButton CheckPst2 { get; set; }

		[Outlet]
		NSPopUpButton CheckPST3 { get; set; }

		[Outlet]
		NSComboBox ComboExportType { get; set; }

		[Outlet]
		NSComboBox ComboNameCon { get; set; }

		[Outlet]
		NSTextField DestPathField { get; set; }

		[Outlet]
		NSPopUpButton DestPopup { get; set; }

		[Outlet]
		NSButton DestPopupAuth { get; set; }

		[Outlet]
		NSTextField DestPopupText { get; set; }

		[Outlet]
		NSButton DestThrdPartyButton { get; set; }

		[Outlet]
		NSButton DateTypeS { get; set; }

		[Outlet]
		NSButton DateTypeR { get; set; }

		[Outlet]
		NSPopUpButton EDate { get; set; }

		[Outlet]
		NSTextField EDLabel { get; set; }

		[Outlet]
		NSButton EmailBkReports { get; set; }

		[Outlet]
		NSPopUpButton EMonth { get; set; }

		[Outlet]
		NSButton EmptyFolder { get; set; }

		[Outlet]
		NSPopUpButton EYear { get; set; }

		[Outlet]
		NSButton FilterOptions { get; set; }

		[Outlet]
		NSProgressIndicator FirstProgressBar { get; set; }

		[Outlet]
		NSButton GmailOAuthCheck { get; set; }

		[Outlet]
		NSButton GmailOAuthCheckSource { get; set; }

		[Outlet]
		NSTextField GmailOAuthText { get; set; }

		[Outlet]
		NSTextField GmailOAuthTextSource { get; set; }

		[Outlet]
		NSButton GmailOAuthImageButton { get; set; }

		[Outlet]
		NSButton GmailOAuthImageButtonSource { get; set; }

		[Outlet]
		NSTextField Help1 { get; set; }

		[Outlet]
		NSTextField HostExServer { get; set; }

		[Outlet]
		NSTextField HostTextExSer { get; set; }

		[Outlet]
		NSTextField DomainExServer { get; set; }

		[Outlet]
		NSTextField DomainTextExSer { get; set; }

		[Outlet]
		NSButton CheckCertExServer { get; set; }

		[Outlet]
		NSButton CheckAdExServer { get; set; }

		[Outlet]
		NSButton NextButton { get; set; }

		[Outlet]
		NSPopUpButtonCell PopupCellExportType { get; set; }

		[Outlet]
		NSPopUpButton PopupExportType { get; set; }

		[Outlet]
		NSPopUpButton PopupNameCon { get; set; }

		[Outlet]
		NSTextField ProdNameLabelText1 { get; set; }

		[Outlet]
		NSTextField ProdNameLabelText2 { get; set; }

		[Outlet]
		NSPopUpButton SDate { get; set; }

		[Outlet]
		NSTextField SDLabel { get; set; }

		[Outlet]
		NSButton SelectEmailBkSource { get; set; }

		[Outlet]
		NSPopUpButton SMonth { get; set; }

		[Outlet]
		NSButton SourceAdminFlag { get; set; }

		[Outlet]
		NSButton SourceAdminFlagHelp { get; set; }

		[Outlet]
		NSTextField SourceAdminFlagText { get; set; }

		/// <summary>
		/// SourceList is bound to a custom SourceListView rather than a stock AppKit view.
		/// </summary>
		[Outlet]
		SourceListView SourceList { get; set; }

		[Outlet]
		NSButton StartEmailBk { get; set; }

		[Outlet]
		NSButton StopButton { get; set; }

		[Outlet]
		NSPopUpButton SYear { get; set; }

		[Outlet]
		NSTabViewItem Tab1 { get; set; }

		[Outlet]
		NSButton Tab1AddFiles { get; set; }

		[Outlet]
		NSButton Tab1AddFolder { get; set; }

		[Outlet]
		NSButton Tab1BatchModeCheck { get; set; }

		[Outlet]
		NSTextField Tab1BatchModeCheckLabel { get; set; }

		[Outlet]
		NSBox Tab1Box1 { get; set; }

		[Outlet]
		NSButton Tab1Box1PassHelp { get; set; }

		[Outlet]
		NSTextField Tab1Box2HostText { get; set; }

		[Outlet]
		NSTextField Tab1Box2PortText { get; set; }

		[Outlet]
		NSProgressIndicator Tab1BusyCursor { get; set; }

		[Outlet]
		NSTextField Tab1ConnectionStatusText { get; set; }

		[Outlet]
		NSTextField Tab1Email { get; set; }

		[Outlet]
		NSTextField Tab1EmailText { get; set; }

		[Outlet]
		NSButton Tab1Help1 { get; set; }

		[Outlet]
		NSTextField Tab1Host { get; set; }

		[Outlet]
		NSBox Tab1HostBox { get; set; }

		[Outlet]
		NSButton Tab1HostHelp { get; set; }

		[Outlet]
		NSScrollView Tab1LeftPane { get; set; }

		[Outlet]
		NSButton Tab1LoginButton { get; set; }

		[Outlet]
		NSTextField Tab1Pass { get; set; }

		[Outlet]
		NSTextField Tab1PassText { get; set; }

		[Outlet]
		NSTextField Tab1Port { get; set; }

		[Outlet]
		NSProgressIndicator Tab1ProgressBar { get; set; }

		[Outlet]
		NSButton Tab1Remove { get; set; }

		[Outlet]
		NSButton Tab1RemoveAll { get; set; }

		[Outlet]
		NSButton Tab1ResetButton { get; set; }

		[Outlet]
		NSView Tab1RightPAne { get; set; }

		[Outlet]
		NSSplitView Tab1SplitView { get; set; }

		[Outlet]
		NSTableView Tab1Table { get; set; }

		[Outlet]
		NSTableColumn Tab1TableColumn1 { get; set; }

		[Outlet]
		NSTabViewItem Tab2 { get; set; }

		[Outlet]
		NSButton Tab2AdminRadio { get; set; }

		[Outlet]
		NSButton Tab2AMailBox { get; set; }

		[Outlet]
		NSButton Tab2BatchModeCheck { get; set; }

		[Outlet]
		NSTextField Tab2BatchModeCheckLabel { get; set; }

		[Outlet]
		NSButton Tab2Box1DestPathBrowseBT { get; set; }

		[Outlet]
		NSTextField Tab2Box1DestPathEdit { get; set; }

		[Outlet]
		NSButton Tab2Box1DestPathHelp { get; set; }

		[Outlet]
		NSTextField Tab2Box1DestPathText { get; set; }

		[Outlet]
		NSBox Tab2Box2 { get; set; }

		[Outlet]
		NSBox Tab2Box3 { get; set; }

		[Outlet]
		NSTextField Tab2Box3EmailEdit { get; set; }

		[Outlet]
		NSTextField Tab2Box3EmailText { get; set; }

		[Outlet]
		NSTextField Tab2Box3HostEdit { get; set; }

		[Outlet]
		NSButton Tab2Box3HostHelp { get; set; }

		[Outlet]
		NSTextField Tab2Box3HostText { get; set; }

		/// <summary>
		/// The destination password is entered in an NSSecureTextField, which masks its input.
		/// </summary>
		[Outlet]
		NSSecureTextField Tab2Box3PassEdit { get; set; }

		[Outlet]
		NSTextField Tab2Box3PassText { get; set; }

		[Outlet]
		NSTextField Tab2Box3PortEdit { get; set; }

		[Outlet]
		NSTextField Tab2Box3PortText { get; set; }

		[Outlet]
		NSTextField Tab2Box3Server { get; set; }

		[Outlet]
		NSBox Tab2Box4 { get; set; }

		[Outlet]
		NSButton Tab2Box4ACheck { get; set; }

		[Outlet]
		NSButton Tab2Box4AdminCheck { get; set; }

		[Outlet]
		NSTextField Tab2Box4EmailEdit { get; set; }

		[Outlet]
		NSTextField Tab2Box4EmailText { get; set; }
	}
}

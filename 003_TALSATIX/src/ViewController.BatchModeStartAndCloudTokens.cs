/*
 * Starts an export or backup run from the user's current UI selections, and handles the logging,
 * stored cloud tokens and Office 365 client refreshes used around such a run.
 * Tab2StartBackupClickBatchMode clears the shared selection lists, copies checkbox and combo
 * states into fields, and rebuilds the selection from nodeTree. For the listed server destinations
 * it checks credentials, sets the destination host and port, and starts a login worker. For other
 * destinations it checks the path, makes a timestamped output folder, and starts an export worker.
 * The refresh methods dispose a client, get a fresh OAuth token and replace the client through a
 * ref parameter or the Client field.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;

namespace MacMBoxExport
{
public partial class ViewController : NSViewController
{
        /// <summary>
        /// Validates the inputs, copies the UI state into fields, and then hands the work to a
        /// BackgroundWorker. Each check that fails shows a modal alert and returns before any
        /// worker starts. Server destinations take the early branch that returns at its end. Every
        /// other destination goes on to the path check and the export-worker setup.
        /// </summary>
        public void Tab2StartBackupClickBatchMode()
	{
		// The selection lists are cleared before GetSelectedItemsBatchMode fills them again, so
		// entries from an earlier run cannot carry over. UpdateLog reads several of these lists
		// with one shared index, so they must stay aligned.
		Constants.class1Obj.inputListFin.Clear();
		Constants.inputListFinFID.Clear();
		Constants.class1Obj.inputListAEmail.Clear();
		Constants.class1Obj.inputListFidAd.Clear();
		Constants.class1Obj.inputListFinRoot.Clear();
		Constants.class1Obj.TotEMailsPerFolderCountList.Clear();
		Constants.class1Obj.inputListFinArchFlag.Clear();
		Constants.class1Obj.inputListFinUserEmail.Clear();
		// A state of 0 means off. Any other state, including a mixed state, sets the flag to true.
		if(Tab2DefaultFolder.State == 0)
			bDF = false;
		else 
			bDF = true;

		if (Tab2AdminRadio.State == 0)
			bAdminFlag = false;
		else 
			bAdminFlag = true;

		// When the language option is off, selectedLang falls back to the NINEONE constant, so it
		// always holds a value.
		if (ChangeLangCheck.State==NSCellStateValue.On)
		{
			ChangeLangFlag = true;
			selectedLang = ChangeLangPopup.SelectedItem.Title;
		} else {
			ChangeLangFlag = false;
			selectedLang = ConstantsDll.NINEONE;
		}

		if (Tab2Box4PCheck.State == 0)
			exAdmin = false;
		else
			exAdmin = true;

		if (Tab2Box4ACheck.State == 0)
			exCert = false;
		else 
			exCert = true;

		// Must run after the clears above, because the empty-selection check below reads the count
		// it produces.
		GetSelectedItemsBatchMode(nodeTree);

		if (Constants.class1Obj.inputListFin.Count <= ConstantsDll.ZEDL)
		{
			NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not selected any files or folders.", MessageText = "Missing User Input", Icon = NSImage.ImageNamed (NSImageName.Caution) };
			alert.RunModal();
			return;
		}

		// Later branches test both this iExportType and the combo title, so the two have to agree.
		iExportType = Constants.class1Obj.GetSelectedExportType (Tab2Combo.SelectedItem.Title);

		// Attachment settings are read only for these two titles.
		if(Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR || Tab2Combo.SelectedItem.Title == ConstantsDll.ONEONEONE)
			GetAttSettings();

		// Covers destinations reached through a server or service. Every path through this block
		// returns, so the path check and folder creation further down never run for these titles.
		if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI || Tab2Combo.SelectedItem.Title == ConstantsDll.MG
			|| Tab2Combo.SelectedItem.Title == ConstantsDll.SG || Tab2Combo.SelectedItem.Title == "Outlook"
			|| Tab2Combo.SelectedItem.Title == "Rediffmail" || Tab2Combo.SelectedItem.Title == "Yahoo"
			|| Tab2Combo.SelectedItem.Title == ConstantsDll.FOS || Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY || Tab2Combo.SelectedItem.Title == ConstantsDll.MH)
		{
			// The IMAP-style titles take their credentials from the Box3 fields. When
			// bBatchModeFlagDest is set, these fields are neither checked nor read.
			if (Tab2Combo.SelectedItem.Title != ConstantsDll.FOS && Tab2Combo.SelectedItem.Title != ConstantsDll.NINETEEN  && Tab2Combo.SelectedItem.Title != ConstantsDll.TWENTY)
			{
				if (!ConstantsDll.bBatchModeFlagDest)
				{
					// The checks run in order: email, then password (skipped when bGmailOAuthDest
					// is set), then host and port for MI only. The first empty field aborts the
					// start.
					if (Tab2Box3EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
					{
						NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " email address.", MessageText = "Missing Email", Icon = NSImage.ImageNamed (NSImageName.Caution) };
						alert.RunModal();
						return;
					}
					else if (!ConstantsDll.bGmailOAuthDest && Tab2Box3PassEdit.StringValue.Length == ConstantsDll.ZEDL)
					{
						NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " password.", MessageText = "Missing Password", Icon = NSImage.ImageNamed (NSImageName.Caution) };
						alert.RunModal();
						return;
					}
					else
					if (Tab2Combo.SelectedItem.Title == ConstantsDll.MI)
					{
						if (Tab2Box3HostEdit.StringValue.Length == ConstantsDll.ZEDL)
						{
							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " host.", MessageText = "Missing Host", Icon = NSImage.ImageNamed (NSImageName.Caution) };
							alert.RunModal();
							return;
						}
						else
						if (Tab2Box3PortEdit.StringValue.Length == ConstantsDll.ZEDL)
						{
							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " port.", MessageText = "Missing Port", Icon = NSImage.ImageNamed (NSImageName.Caution) };
							alert.RunModal();
							return;
						}
					}

					IMAPEmailDest = Tab2Box3EmailEdit.StringValue.Trim();
					IMAPPassDest = Tab2Box3PassEdit.StringValue.Trim();
				}
			}
			else if(!ConstantsDll.bBatchModeFlagDest)
			{
				// FOS needs only an email address. The server and password fields are set to empty
				// strings.
				if (Tab2Combo.SelectedItem.Title == ConstantsDll.FOS)  
				{
					if (Tab2Box4EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
					{
						NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " email address", MessageText = "Missing Server", Icon = NSImage.ImageNamed (NSImageName.Caution) };
						alert.RunModal();
						return;
					}

					EWSServer = "";
					EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
					EWSPass = "";
				}

				// For NINETEEN and TWENTY the email, password and server are checked in that
				// order, and then all three are stored trimmed.
				if (Tab2Combo.SelectedItem.Title == ConstantsDll.NINETEEN || Tab2Combo.SelectedItem.Title == ConstantsDll.TWENTY)
				{
					{
						if (Tab2Box4EmailEdit.StringValue.Length == ConstantsDll.ZEDL)
						{

							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " login details", MessageText = "Missing Server", Icon = NSImage.ImageNamed (NSImageName.Caution) };
							alert.RunModal();
							return;
						}
						if (Tab2Box4PassEdit.StringValue.Length == ConstantsDll.ZEDL)
						{
							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " password", MessageText = "Missing Server", Icon = NSImage.ImageNamed (NSImageName.Caution) };
							alert.RunModal();
							return;
						}

						if (Tab2Box4ServerEdit.StringValue.Length == ConstantsDll.ZEDL)
						{
							NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not entered " + Tab2Combo.SelectedItem.Title + " server name.", MessageText = "Missing Server", Icon = NSImage.ImageNamed (NSImageName.Caution) };
							alert.RunModal();
							return;
						}

						EWSServer = Tab2Box4ServerEdit.StringValue.Trim();
						EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
						EWSPass = Tab2Box4PassEdit.StringValue.Trim();


						// Export types that ExchangeSettings treats as Exchange get an extra
						// validation step. A false result aborts without starting a worker.
						if (ExchangeSettings.IsExchangeExportType(iExportType))
						{
							if (!ExchangeValidateAndCapture())
								return;
						}

					}
				}
			}

			// Gmail, Outlook, Rediffmail, Yahoo and the offline Outlook type get fixed hosts on
			// IMAP_PORT. The IMAP type takes its host and port from the batch-mode destination
			// constants. Any type not listed keeps whatever IMAPHostDest and IMAPPortDest already
			// held.
			if (iExportType == (int)ExportType.GMAIL)
			{
				IMAPHostDest = ConstantsDll.GMAIL_HOST;
				IMAPPortDest = ConstantsDll.IMAP_PORT;
			}
			else
			if (iExportType == (int)ExportType.GMAIL_OAUTH)
			{
				IMAPHostDest = ConstantsDll.GMAIL_HOST;
				IMAPPortDest = ConstantsDll.IMAP_PORT;
			}
			else
			if (iExportType == (int)ExportType.FOS)
			{
				EWSEmail = Tab2Box4EmailEdit.StringValue.Trim();
			}
			else
			if (iExportType == (int)ExportType.OUTLOOK)
			{
				IMAPHostDest = ConstantsDll.OUTLOOK_HOST;
				IMAPPortDest = ConstantsDll.IMAP_PORT;
			}
			else
			if (iExportType == (int)ExportType.REDIFFMAIL)
			{
				IMAPHostDest = ConstantsDll.REDIFF_HOST;
				IMAPPortDest = ConstantsDll.IMAP_PORT;
			}
			else
				if (iExportType == (int)ExportType.YAHOOMAIL)
				{
					IMAPHostDest = ConstantsDll.YAHOO_HOST;
					IMAPPortDest = ConstantsDll.IMAP_PORT;
				}
				else
				if (iExportType == (int)ExportType.IMAP)
				{
					IMAPHostDest = ConstantsDll.BatchModeHostDest;
					IMAPPortDest = ConstantsDll.BatchModePortDest;
				}
				else
				if (iExportType == (int)ExportType.OFFLINE_OUTLOOK)
				{
					IMAPHostDest = ConstantsDll.OUTLOOK_HOST;
					IMAPPortDest = ConstantsDll.IMAP_PORT;
				}

			// A false result from GetTab3Filters aborts the start. An exception is only logged,
			// and the start continues.
			try
			{
				if (!GetTab3Filters())
					return;

			}
			catch (Exception ex)
			{
				string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog (" " + strErMsg + " in VC.T2SBC02.001");
			}

			// Shows the spinner and the connecting message. The progress text and the Stop button
			// stay hidden during the login phase.
			Tab2WaitCursor.Hidden = false;
			Tab2WaitCursor.StartAnimation (this); 
			if (iExportType == (int)ExportType.ONEDRIVE || iExportType == (int)ExportType.SHAREPOINT)
				Tab2WaitMessage2.StringValue = ("Connecting to "+Tab2Combo.SelectedItem.Title+". Please wait...");
			else
				Tab2WaitMessage2.StringValue = ("Connecting to "+Tab2Combo.SelectedItem.Title+" server. Please wait...");
			Tab2WaitMessage.StringValue = "";
			Tab2WaitMessage.Hidden = true; 
			Tab2StopButton.Hidden = true;

			SelectedNamingCon = (int) Tab2Combo2.IndexOfSelectedItem;
			if (iExportType == (int)ExportType.HTML)
				iattNameIndex = (int)Tab2Combo21.IndexOfSelectedItem;

			StopFlag = false;

			HideXButton();
			Tab4ProgressBar.DoubleValue = ConstantsDll.ZEDL;
			// This is the progress step for each selected item: ONHUDL divided by the number of
			// selected items. It is computed only after the empty-selection check has passed.
			ProgressValue = (double)ConstantsDll.ONHUDL / Constants.class1Obj.inputListFin.Count;


			BackgroundWorker backgroundWorker1 = new BackgroundWorker ();
			// The EWS-style types use the EWS login thread. They switch to the batch destination
			// worker only when bBatchModeFlag and bBatchModeFlagDest are both set.
			if (iExportType == (int)ExportType.FOS || iExportType == (int)ExportType.OUTLOOK || iExportType == (int)ExportType.ONEDRIVE || iExportType == (int)ExportType.OFFLINE_OUTLOOK || iExportType == (int)ExportType.SHAREPOINT)
			{
				if (ConstantsDll.bBatchModeFlag)
				{
					if (!ConstantsDll.bBatchModeFlagDest)
					{
						backgroundWorker1.DoWork += new DoWorkEventHandler(Tab2_EWSLoginThread);
					}
					else
					{
						backgroundWorker1.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork_BatchModeDest);
					}
				}
				else
				{
					backgroundWorker1.DoWork += new DoWorkEventHandler(Tab2_EWSLoginThread);
				}
			}
			else
				if (ConstantsDll.bBatchModeFlag)
				{
					if (ConstantsDll.bBatchModeFlagDest)
					{
						backgroundWorker1.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork_BatchModeDest);
					}
					else
					{
						backgroundWorker1.DoWork += new DoWorkEventHandler(Tab2_IMAPLoginThread);
					}
				}
				else
				{
					backgroundWorker1.DoWork += new DoWorkEventHandler(Tab2_IMAPLoginThread);
				}
			// The worker runs on a thread-pool thread, and this method returns at once. The login
			// handlers carry on from there.
			backgroundWorker1.RunWorkerAsync();
			return;
		}

		// From here on, the destination is a local path, so a destination must have been chosen.
		if (DestPathField.StringValue.Length == ConstantsDll.ZEDL)
		{
			NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = "You have not selected destination path.", MessageText = "Missing Path", Icon = NSImage.ImageNamed (NSImageName.Caution) };
			alert.RunModal();
			return;
		}

		// Clears the result table and binds a new delegate to the same data source before the run
		// fills it.
		Tab4DataSourceObj.Tab4TableList.Clear();
		Tab4Table.DataSource = Tab4DataSourceObj;
		Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
		Tab4Table.ReloadData();
		Tab4ProgressBar.DoubleValue = ConstantsDll.ZEDL;

		// The export type and naming options are read again here, because this path did not pass
		// through the server branch that set them.
		iExportType = Constants.class1Obj.GetSelectedExportType (Tab2Combo.SelectedItem.Title);
		SelectedNamingCon = (int) Tab2Combo2.IndexOfSelectedItem;
		if (iExportType == (int)ExportType.HTML)
			iattNameIndex = (int)Tab2Combo21.IndexOfSelectedItem;

		StopButton.Title = "Stop";
		EmailBackupReportsClick(this);
		StopFlag = false;

		// The timestamp uses only hyphens and an underscore, so it adds no path separator or colon
		// to the folder name.
		string strDateTime = DateTime.Now.ToString("dd-MMM-yyyy_HH-mm-ss");
		DFP = strDestFilePathTab3 + ConstantsDll.TEN + strDateTime;

		// The timestamped folder is created only for titles outside this list. The list matches
		// the server titles above, with BT added.
		if (Tab2Combo.SelectedItem.Title != ConstantsDll.MI && Tab2Combo.SelectedItem.Title != ConstantsDll.BT && Tab2Combo.SelectedItem.Title != ConstantsDll.MG
			&& Tab2Combo.SelectedItem.Title != ConstantsDll.SG && Tab2Combo.SelectedItem.Title != ConstantsDll.FOS && Tab2Combo.SelectedItem.Title != "Outlook"
			&& Tab2Combo.SelectedItem.Title != "Rediffmail" && Tab2Combo.SelectedItem.Title != "Yahoo"
			&& Tab2Combo.SelectedItem.Title != ConstantsDll.NINETEEN && Tab2Combo.SelectedItem.Title != ConstantsDll.MH && Tab2Combo.SelectedItem.Title != ConstantsDll.TWENTY)
		{
			try
			{
				// For TENTWOFOUR the folder is created only when bFilter8 is set, and
				// filePathExportEmail is left as it was.
				if (Tab2Combo.SelectedItem.Title == ConstantsDll.TENTWOFOUR)
				{
					if (bFilter8)
						Directory.CreateDirectory(DFP);
				}
				else
				{
					Directory.CreateDirectory(DFP);
					filePathExportEmail = DFP;
				}
			}
			catch (Exception ex)
			{
				// If the folder cannot be created, DFP falls back to the plain destination path
				// without the timestamp, and the run continues.
				string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
				LogDll.WriteErrorLog (" " + strErMsg + " in VC.NextButtonClick03 func");
				DFP = strDestFilePathTab3;
			}
		}

		HideXButton();

		try
		{
			if (!GetTab3Filters())
				return;

		}
		catch (Exception ex)
		{
			string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
			LogDll.WriteErrorLog (" " + strErMsg + " in VC.T2SBC02");
		}

		// The handler is chosen by source first, then by export type, then by the batch flag. For
		// the Office 365 source and destination cases, a handler is attached only when batch mode
		// is off.
		BackgroundWorker backgroundWorker2 = new BackgroundWorker ();
		if (selectedSource == ConstantsDll.FO || selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH || selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
		{
			if (!ConstantsDll.bBatchModeFlag)
				backgroundWorker2.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceOffice365);
		}
		else
		if (iExportType == (int)ExportType.FOS || iExportType == (int)ExportType.OUTLOOK || iExportType == (int)ExportType.ONEDRIVE || iExportType == (int)ExportType.OFFLINE_OUTLOOK || iExportType == (int)ExportType.SHAREPOINT)
		{
			if (!ConstantsDll.bBatchModeFlag)
				backgroundWorker2.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkOffice365);
		}
		else
		if (ConstantsDll.bBatchModeFlag)
		{
			backgroundWorker2.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork_BatchMode);
		}
		else
		{
			backgroundWorker2.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
		}
		backgroundWorker2.RunWorkerAsync();
	}

	/// <summary>
	/// Has the DoWorkEventHandler signature. The ThreadParam argument gives the index of the item
	/// just processed. That index is used across the parallel name, converted, failed and total
	/// count lists, so all of them need an entry at that position.
	/// </summary>
	public void UpdateLog (System.Object data, DoWorkEventArgs eArgs)
	{
		int index = ((ThreadParam)eArgs.Argument).index;

		// For the FO source in admin mode, the entry is prefixed with the mailbox address from
		// inputListAEmail.
		if (selectedSource == ConstantsDll.FO && bIAmAdminFlagS)
		{
			LogDll.WriteLog (ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListAEmail [index] + ConstantsDll.TEN + Constants.class1Obj.inputListFin [index]);
		}
		else
		{
			LogDll.WriteLog (ConstantsDll.FOUREIGHT + Constants.class1Obj.inputListFin [index]);
		}
		LogDll.WriteLog (ConstantsDll.EIGHTTWO + Constants.class1Obj.ConvertedEMailsPerFolderCountList [index].ToString ());
		LogDll.WriteLog (ConstantsDll.EIGHTTHREE + Constants.class1Obj.FailedEMailsPerFolderCountList [index].ToString ());
		LogDll.WriteLog (ConstantsDll.EIGHTFIVE + Constants.class1Obj.TotEMailsPerFolderCountList [index].ToString ());
		LogDll.WriteLog (ConstantsDll.FOUR);
	}

	/// <summary>
	/// Writes the current DAccessCode to the token file under the user profile's product folder.
	/// Errors are logged, not thrown.
	/// </summary>
	public void SaveDropboxToken()
	{
		try
		{
			string roaming = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);

			string filePath = roaming + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.DTokFile;

			// An existing token file is never overwritten. Only the first save after the file is
			// missing stores a value.
			if (!File.Exists(filePath))
			{
				File.WriteAllText(filePath, ConstantsDll.DAccessCode);
			}
		}
		catch (Exception ex)
		{
			string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
			LogDll.WriteErrorLog (" " + strErMsg + " in VC.SDBT01");
		}
	}

	/// <summary>
	/// Loads DAccessCode from the same file that SaveDropboxToken writes. A missing file leaves the
	/// current value unchanged.
	/// </summary>
	public void LoadDropboxToken()
	{
		try
		{
			string roaming = System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile); 

			string filePath = roaming + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.DTokFile;

			if (File.Exists (filePath)) {
				ConstantsDll.DAccessCode = File.ReadAllText (filePath);
			}
		} catch (Exception ex) {
			string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
			LogDll.WriteErrorLog(" " + strErMsg + " in VC.LDBT01");
			// After any read failure, DAccessCode is set to "none", so later code sees a defined
			// value.
			ConstantsDll.DAccessCode = "none";
		}
	}

	public void LoaGDToken()
	{
		try
		{
		string roaming = System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile); 

		// The token path is tested with Directory.Exists. GetAuth runs only when that path exists,
		// and a false result shows a warning alert.
		if (Directory.Exists (roaming + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.TokFile)) {
			if (!GoogleDriveAPIV3Dll.GetAuth())
			{
					NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, InformativeText = ConstantsDll.TENFOURTEEN, MessageText = ConstantsDll.SEVENNINE, Icon = NSImage.ImageNamed (NSImageName.Caution) };
				alert.RunModal();
			}
			}
		} catch (Exception ex) {
			string strErMsg = string.Format (ConstantsDll.TWELVE, ex);
			LogDll.WriteErrorLog(" " + strErMsg + " in VC.LDBT01");
		}
	}

	/// <summary>
	/// Replaces the caller's source EWS client in place through the ref parameter. Any exception is
	/// logged, and the caller keeps whatever objImapClient then holds.
	/// </summary>
	void RefreshOffice365SourceToken(ref IEWSClient objImapClient, string strUserEmailAdd)
	{
		try
		{
			try
			{
				// Disposal has its own catch, so a failure here is logged and the new client is
				// still created.
				if (objImapClient != null)
					objImapClient.Dispose();
			}
			catch (Exception ex)
			{
				string strErMsg = string.Format (ConstantsDll.TWELVE, ex); 
				LogDll.WriteErrorLog (" " + strErMsg + " in VC.ROST01"); 
			}
			// For the FO source, a token is requested silently for the first cached account with a
			// forced refresh. The calls block on .Result until the token arrives.
			if (selectedSource == ConstantsDll.FO)
			{

				var scopes = new[] { ConstantsDll.EIGHTEEN };
				var accounts = publicClientAppBkpSource.GetAccountsAsync().Result;
				var token = publicClientAppBkpSource.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).WithForceRefresh(true).ExecuteAsync().Result.AccessToken;
				credentialsSource = new Aspose.Email.Clients.OAuthNetworkCredential(token);
			}
			// For other sources an existing credentialsSource is reused. Only when it is null does
			// the method log in with the Tab1 email and password.
			if (credentialsSource != null)
			{
				objImapClient = EWSClient.GetEWSClient(strOffice365URINameSource, credentialsSource);
			}
			else
			{
				objImapClient = EWSClient.GetEWSClient(strOffice365URINameSource, Tab1SourceEmail, Tab1SourcePass);
			}
		}
		catch (Exception ex)
		{
			string strErMsg = string.Format (ConstantsDll.TWELVE, ex); 
			LogDll.WriteErrorLog (" " + strErMsg + " in VC.ROST01"); 
		}
	}


	/// <summary>
	/// Rebuilds the target Client with a freshly refreshed OAuth token. It then looks up newDefName
	/// again under the mailbox root and writes the result to exchangeFolderInfo through the ref
	/// parameter. Failures are logged and not thrown.
	/// </summary>
	void RefreshOfficeToken(int iSavingType, string strExchangeUserName, ref ExchangeFolderInfo exchangeFolderInfo, string newDefName, string strFolderOffice365, string strPathFwSlash, bool blCalendarEntry, bool blContactEntry)
	{
			try
			{
				try
				{
					// A failed dispose is logged and the refresh continues, so a broken old client
					// does not stop the rebuild.
					Client.Dispose();
				}
				catch (Exception ex)
				{
					string strErMsg = string.Format (ConstantsDll.TWELVE, ex); 
					LogDll.WriteErrorLog (" " + strErMsg + " in VC.ROT01"); 
				}
				// Uses the target application, not the source application. It takes the first
				// cached account and forces a refresh.
				var scopes = new[] { ConstantsDll.EIGHTEEN };
				var accounts = publicClientAppBkpTarget.GetAccountsAsync().Result;
				var token = publicClientAppBkpTarget.AcquireTokenSilent(scopes, accounts.FirstOrDefault())                                             .WithForceRefresh(true)
                                  .ExecuteAsync().Result.AccessToken;
				credentialsTarget = new Aspose.Email.Clients.OAuthNetworkCredential(token);
				if (credentialsTarget != null)
				{
					Client = EWSClient.GetEWSClient(strOffice365URINameTarget, credentialsTarget);
				}
				else
				{
					Client = EWSClient.GetEWSClient(strOffice365URINameTarget, EWSEmail, EWSPass);
				}
				// Set before any folder call, so slash-separated folder paths work on the new
				// client as they did on the old one.
				Client.UseSlashAsFolderSeparator = true;
				mailboxInfo = Client.GetMailboxInfo(EWSEmail);
				string rootUri = string.Empty;
				// The mailbox's own RootUri is used when bPMailBox is set. Otherwise the EIGHT
				// constant is used as the root.
				if (bPMailBox)
				{
					rootUri = mailboxInfo.RootUri;
				}
				else
				{
					rootUri = ConstantsDll.EIGHT;
				}
				// The boolean result is discarded. The caller reads the outcome only from
				// exchangeFolderInfo.
				Client.FolderExists(rootUri, newDefName, out exchangeFolderInfo);
			}
			catch (Exception ex)
			{
				string strErMsg = string.Format (ConstantsDll.TWELVE, ex); 
				LogDll.WriteErrorLog (" " + strErMsg + " in VC.ROT05"); 
			}
	}

	/// <summary>
	/// Shows a blocking critical alert with a fixed ErrorFolderNotFound message.
	/// </summary>
	public void CreatFolderFailedAlert()
	{
		NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Critical, InformativeText = "Create folder failed. Error code: ErrorFolderNotFound", MessageText = ConstantsDll.SEVENNINE, Icon = NSImage.ImageNamed (NSImageName.Caution) };
		alert.RunModal();
	}
    }
}

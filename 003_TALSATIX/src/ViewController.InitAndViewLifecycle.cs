/*
 * Resets and wires up the main window's controller: it hides, disables and clears the tabs'
 * controls, fills the naming and size pop-ups, and sets the shared flags, counters and default
 * paths back to their starting values. AppKit calls ViewDidLoad once, and it builds the root of
 * the folder tree and attaches the outline view's data source and delegate. ViewWillAppear then
 * runs initFunc and PostActivation, so each time the view appears, state left over from an earlier
 * session goes back to its defaults. GetAttSettings reads the attachment filter checkboxes into
 * the bFilter flags and the shared FilterExt list, using UserDefinedExt for typed extensions, and
 * returns false after an alert when a chosen filter is incomplete. The other helpers show or hide
 * the host box and status controls, pass link constants to Process.Start, and search inputList.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Dynamic;
using Microsoft.Win32;
using System.Diagnostics;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/*-------------------------------------------------------------------------
Function name	: InitFunc
Input variables	: None
Return value	: Nothing
Service			: To initialize elements appropriately
--------------------------------------------------------------------------*/
		public void initFunc()
		{
			// The outer try only catches what the inner blocks let through. Each group of steps
			// has its own try, so a failing control logs an error with a distinct tag and the next
			// group still runs. Only the statements after HideHostBox, which have no inner try,
			// stop the rest of the method when they throw.
			try
			{
				NSTabViewItem TabViewObj;
				try
				{
					string strLogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

					// Adds the product root and product name constants to the desktop path, each
					// preceded by ConstantsDll.TEN. Directory.CreateDirectory also creates the
					// root level if it is missing.
					strLogFilePath = strLogFilePath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR;
					if (!Directory.Exists(strLogFilePath))
					{
						Directory.CreateDirectory(strLogFilePath);
					}
				}
				catch (Exception TControlExcep)
				{
					// Every catch formats the exception through the ConstantsDll.TWELVE format
					// string and appends a tag, so the log shows which block failed.
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF01");
				}
				try
				{
					// If CreateInfoFile throws, SynLic is skipped. MBLic below sits in its own try
					// block and still runs.
					LogDll.CreateInfoFile();
					Constants.class1Obj.SynLic();
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF0101");
				}
				try
				{
					Constants.class1Obj.MBLic();
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF02");
				}

				try
				{

					// The default-folder and admin controls start unchecked and hidden, and
					// bAdminFlag is cleared so that no admin mode carries over from an earlier
					// appearance of the view.
					Tab2DefaultFolder.State = NSCellStateValue.Off;
					Tab2DefaultFolder.Hidden = true;

					Tab2AdminRadio.State = NSCellStateValue.Off;
					Tab2AdminRadio.Hidden = true;
					Tab2Box4AdminCheck.Hidden = true;
					bAdminFlag = false;

					Tab2Box4ACheck.State = NSCellStateValue.Off;
					Tab2Box4PCheck.State = NSCellStateValue.Off;

					SourceAdminFlag.State = NSCellStateValue.Off;
					SourceAdminFlag.Hidden = true;
					SourceAdminFlagText.Hidden = true;
					SourceAdminFlagHelp.Hidden = true;

				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF0202");
				}

				try
				{
					// Hides the whole fourth box of Tab2, including the email, domain, password
					// and server fields. Tab2Box4AdminCheck was already hidden in the block above.
					Tab2Box4.Hidden = true;
					Tab2Box4EmailText.Hidden = true;
					Tab2Box4EmailEdit.Hidden = true;
					Tab4DomainText.Hidden = true;
					Tab4DomainEdit.Hidden = true;
					Tab2Box4PassText.Hidden = true;
					Tab2Box4PassEdit.Hidden = true;
					Tab2Box4ServerText.Hidden = true;
					Tab2Box4ServerEdit.Hidden = true;
					Tab2Box4AdminCheck.Hidden = true;
					Tab2Box4ACheck.Hidden = true;
					Tab2Box4PCheck.Hidden = true;
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF020201");
				}
				try
				{
					// Initilialize initial requried values	
					bResume = false;
					// Resets the resume flag, the connection alert state and iLibFlag to their
					// starting values before any connection is attempted.
					Connection1AlertResponse = 0;
					Connection1AlertFlag = true;
					iLibFlag = 1;

					Tab2LeftPane.Hidden = false;
					Tab1LeftPane.Hidden = true;

					//Disable Start Backup buttons
					Tab2StartBackup.Enabled = false;
					Tab3StartBackup.Enabled = false;
					Tab2StopButton.Enabled = false;

					Tab3Check1.State = NSCellStateValue.Off;
					Tab3Check1DateRangeCheck.State = NSCellStateValue.Off;
					Tab3Check1FromCheck.State = NSCellStateValue.Off;
					Tab3Check1ToCheck.State = NSCellStateValue.Off;
					Tab3Check1SubCheck.State = NSCellStateValue.Off;
					Tab3Check1CcCheck.State = NSCellStateValue.Off;
					Tab3Check1BccCheck.State = NSCellStateValue.Off;
					Tab3Check1BodyCheck.State = NSCellStateValue.Off;
					Tab3Check1SizeCheck.State = NSCellStateValue.Off;
					Tab3Check2.State = NSCellStateValue.Off;
					Tab3Check21.State = NSCellStateValue.Off;
					Tab3Check22.State = NSCellStateValue.Off;

					// Tab2Box2 is shown here but hidden again after the naming pop-up is filled
					// further down, so it ends up hidden. Tab2Combo2 stays visible and Tab2Combo21
					// hidden.
					Tab2Box2.Hidden = false;
					Tab2Combo2.Hidden = false;
					Tab2Combo21.Hidden = true;
					Tab2Combo2Label.Hidden = false;

					Tab2Box3.Hidden = true;
					Tab2Box3EmailText.Hidden = true;
					Tab2Box3PassText.Hidden = true;
					Tab2Box3PassEdit.Hidden = true;
					Tab2Box3EmailEdit.Hidden = true;
					// Clears the stored EWS credentials along with hiding their fields, so no
					// values survive a reappearance of the view.
					EWSEmail = "";
					EWSServer = "";
					EWSPass = "";
					Tab2Box3HostText.Hidden = true;
					Tab2Box3HostEdit.Hidden = true;
					Tab2Box3PortText.Hidden = true;
					Tab2Box3PortEdit.Hidden = true;


					// Every Tab3 filter option starts disabled, in addition to being unchecked
					// above.
					Tab3Check1DateRangeCheck.Enabled = false;
					DateTypeR.Enabled = false;
					DateTypeS.Enabled = false;
					EDate.Enabled = false;
					SDate.Enabled = false;
					EMonth.Enabled = false;
					SMonth.Enabled = false;
					EYear.Enabled = false;
					SYear.Enabled = false;
					Tab3Check1FromCheck.Enabled = false;
					Tab3Check1FromText.Enabled = false;
					Tab3Check1ToCheck.Enabled = false;
					Tab3Check1ToText.Enabled = false;
					Tab3Check1SubCheck.Enabled = false;
					Tab3Check1SubText.Enabled = false;
					Tab3Check1CcCheck.Enabled = false;
					Tab3Check1CcText.Enabled = false;
					Tab3Check1BccCheck.Enabled = false;
					Tab3Check1BccText.Enabled = false;
					Tab3Check1BodyCheck.Enabled = false;
					Tab3Check1BodyText.Enabled = false;
					Tab3Check1SizeCheck.Enabled = false;
					Tab3Check1SizeText.Enabled = false;
					Tab3Check1SizePopup.Enabled = false;
					Tab3Check1SizeLabel.Enabled = false;
					Tab3Check21.Enabled = false;
					Tab3Check22.Enabled = false;
					Tab3AttExtHelp.Hidden = true;

					// Hides the Tab2 stop button, wait cursor and both wait messages.
					HideTab2TreeStatusUI();

				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF02-02");
				}

				try
				{
					// Each tooltip is set in its own try block, so one missing outlet does not
					// stop the others. Some of the blocks share a log tag.
					Tab3Check1ToHelp.ToolTip = ConstantsDll.To_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA028");
				}

				try
				{
					Tab3Check1FromHelp.ToolTip = ConstantsDll.From_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02801");
				}

				try
				{

					Tab3Check1CcHelp.ToolTip = ConstantsDll.Cc_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02802");
				}

				try
				{

					Tab3Check1BccHelp.ToolTip = ConstantsDll.Bcc_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02803");
				}
				try
				{

					Tab3Check1BodyHelp.ToolTip = ConstantsDll.Body_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02802101");
				}

				try
				{

					Tab3Check1SizeHelp.ToolTip = ConstantsDll.Size_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02802101");
				}

				try
				{

					Tab3Check1SubHelp.ToolTip = ConstantsDll.Sub_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02802102");
				}

				try
				{
					Tab3AttExtHelp.ToolTip = ConstantsDll.Att_HELP;
				}
				catch (Exception TControlExcep)
				{
					String strError = String.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VWA02802102");
				}

				try
				{
					// Clears the size units pop-up before adding its three items, so that repeated
					// calls to initFunc do not duplicate the entries.
					Tab3Check1SizePopup.RemoveAllItems();
					Tab3Check1SizePopup.AddItems(new string[] { ConstantsDll.TENTHREETHREE, ConstantsDll.TENTHREEFOUR, ConstantsDll.TENTHREEFIVE });
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.VWA12");
				}

				try
				{
					Tab2Box1DestPathHelp.Hidden = true;
					Tab2Box1DestPathHelp.ToolTip = ConstantsDll.TAB3_TB_HELP_TEXT;

					// Drops any IMAP client references left from an earlier session by setting
					// both source and destination to null.
					SkipFile = false;
					imapClient = null;
					imapClientDest = null;
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF03");
				}

				try
				{
					Tab3ExtractEmailCheck.Hidden = true;
					Tab3ExtractEmailCheck1.Hidden = true;
					// The email address export starts with this default file name and an empty
					// folder path. iSingleCsv and iExtractAttFlag start at 0.
					fileNameExportEmail = "EmailAddress.csv";
					filePathExportEmail = "";
					Tab3ExtractEmailCheck.State = NSCellStateValue.Off;
					Tab3ExtractEmailCheck1.State = NSCellStateValue.Off;
					iSingleCsv = 0;
					iExtractAttFlag = 0;
				}
				catch (Exception TControlExcep)
				{
					string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
					LogDll.WriteErrorLog(" " + strError + " in VC.IF031");
				}

				//Hide Host Box elements
				HostHideFlag = false;
				// HideHostBox sets HostHideFlag to true, so the false assigned just before it does
				// not last.
				HideHostBox();

				// A new data source object replaces the previous one on every call.
				Tab1DataSourceObj = new Tab1TableDataSource();
				// Selects the first tab.
				TabViewObj = TabView.Item(0);
				TabView.Select(TabViewObj);
				Tab2Combo.SelectItem(0);
				// The order of these items fixes the index the pop-up reports, so inserting or
				// reordering entries changes which naming choice each index means. Index 0 is
				// selected by default.
				Tab2Combo2.RemoveAllItems();
				Tab2Combo2.AddItem("Subject + Date (dd-mm-yyyy)");
				Tab2Combo2.AddItem("From + Subject + Date (yyyy-mm-dd)");
				Tab2Combo2.AddItem("From + Subject + Date (dd-mm-yyyy)");
				Tab2Combo2.AddItem("Date (dd-mm-yyyy) + From + Subject");
				Tab2Combo2.AddItem("Date (yyyy-mm-dd hh:mm:ss) + From + Subject");
				Tab2Combo2.AddItem("Date (yyyy-mm-dd-hhmm)");
				Tab2Combo2.AddItem("From + Date(yyyy-mm-dd-hhmm)");
				Tab2Combo2.AddItem("Date (mm-dd-yyyy) + Subject + From");
				Tab2Combo2.AddItem("Date(yyyy-mm-dd) + From + Subject");
				Tab2Combo2.AddItem("Auto Increment");
				Tab2Combo2.SelectItem(0);


				//Hide Combo2 controls
				Tab2Box2.Hidden = true;



				// The attachment naming pop-up is refilled the same way: it is cleared first, its
				// first item is selected, and then it is hidden.
				Tab2Combo21.RemoveAllItems();
				Tab2Combo21.AddItem("Subject + Attachment name");
				Tab2Combo21.AddItem("From + Attachment name");
				Tab2Combo21.AddItem("Date + Attachment name");
				Tab2Combo21.AddItem("Attachment name + Subject");
				Tab2Combo21.AddItem("Attachment name + From");
				Tab2Combo21.AddItem("Attachment name + Date");
				Tab2Combo21.AddItem("From + Subject + Date + Attachment name");
				Tab2Combo21.AddItem("From + Date + Subject + Attachment name");
				Tab2Combo21.AddItem("Date + From + Subject + Attachment name");
				Tab2Combo21.AddItem("Date + Subject + From + Attachment name");
				Tab2Combo21.AddItem("Subject + From + Date + Attachment name");
				Tab2Combo21.AddItem("Subject + Date + From + Attachment name");
				Tab2Combo21.SelectItem(0);

				Tab2Combo21.Hidden = true;


				Tab4DataSourceObj = new Tab4TableDataSource();

				StopFlag = false;
				Tab1ProgressBar.Hidden = true;
				// Forces the split view to redo its layout now that the progress bar is hidden.
				Tab1SplitView.LayoutSubtreeIfNeeded();
				Tab1ConnectionStatusText.Hidden = true;
				Tab2WaitCursor.Hidden = true;

				// All progress and count fields start at zero for a new run.
				ProgressValue = 0;
				Progress = 0;

				iExportType = 0;
				SelectedNamingCon = 0;
				iFileCountForDispaly = 0;
				IntermediateProgress = 0;
				// The destination field, the Tab3 destination path and the temp folder all default
				// to the desktop folder.
				DestPathField.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

				strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strExpString = " ";
				Tab2StopFlag = 0;
				strTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				// Caches the temp folder path's length alongside the path. The two must be
				// reassigned together if the path changes.
				strTempFolderLen = strTempFolder.Length;

				iTotMsgFilesCount = 0;
				iCurConvertedEMailsPerFolder = 0;
				downButton = false;
				iTab1SourceConnectionStatus = false;

				AdminCsv.Hidden = true;
				AdminCsvL1.Hidden = true;
				AdminCsvL2.Hidden = true;

				AdminCSVHelp.Hidden = true;
				// selectedSource defaults to this source name. GetAttSettings compares
				// selectedSource with ConstantsDll.ONEONEONE.
				selectedSource = "1&1 Mail";
				NextBatchModeEmail = "";

				Tab2BatchModeCheck.Hidden = true;
				Tab2BatchModeCheckLabel.Hidden = true;
				DestThrdPartyButton.Hidden = true;

				Tab2PdfCheck1.Hidden = true;
				Tab2PdfCheck2Label.Hidden = true;
				Tab2PdfCheck2.Hidden = true;
				Tab2PdfCheck3Label.Hidden = true;

				bPDFFlag = false;
				bPDFFlag1 = false;
				// Clears both the controller's PDF flags and the shared ConstantsDll copy, then
				// unchecks the PDF boxes to match.
				ConstantsDll.bPDFFlag1 = false;
				Tab2PdfCheck1.State = NSCellStateValue.Off;
				Tab2PdfCheck2.State = NSCellStateValue.Off;


				Tab3IncBackup.Hidden = true;
				bIncBackup = false;
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.initFunc2 func");
			}

		}

		/*-------------------------------------------------------------------------
Function name	: ViewDidLoad
Input variables	: None
Return value	: Nothing
Service			: This method will execute when an application is loaded
--------------------------------------------------------------------------*/
		public override void ViewDidLoad()
		{
			try
			{
				// These three setup calls run before the tree is built. Everything in this method
				// shares one try, so if one of them throws, the tree is not created and
				// base.ViewDidLoad is skipped.
				InstallToolsMenu();
				SetupPasswordReveal();
				SetupFilterCaseSensitiveCheck();
				// Creates the root node of the Tab2 outline. It has a null Parent and State 2, and
				// nodeTreeRoot keeps a reference to it even if nodeTree is reassigned later.
				nodeTree = new Node("Root", "Root", "Root",
																101, 0, 0, 0, 0, 0, "", "", "", 0, "", "");
				nodeTreeRoot = nodeTree;
				nodeTree.Parent = null;
				nodeTree.State = 2;
				// The data source must be assigned first, because the delegate is built from that
				// same data source read back and cast.
				Tab2OutlineView.DataSource = new Tab2TableDataSource(nodeTree);
				Tab2OutlineView.Delegate = new Tab2TableDelegate((Tab2TableDataSource)Tab2OutlineView.DataSource);
				base.ViewDidLoad();
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.ViewDidLoad func");
			}
		}
		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			// initFunc runs after base.ViewWillAppear and before PostActivation, so PostActivation
			// sees the reset defaults.
			initFunc();
			PostActivation();
		}
		/*-------------------------------------------------------------------------
Function name	: SetWindowTitle
Input variables	: strTitle => current Title
Return value	: Nothing
Service			: This method to change window title
--------------------------------------------------------------------------*/
		public void SetWindowTitle(string strTitle)
		{
			try
			{
				// Brings the window to the front and makes it key before changing its title. If
				// View.Window is null, the exception is caught and logged.
				View.Window.MakeKeyAndOrderFront(this);
				View.Window.Title = strTitle;

			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.SetWindowTitle func");
			}
		}
		/*-------------------------------------------------------------------------
Function name	: HideTab2TreeStatusUI
Input variables	: None
Return value	: Nothing
Service			: This method is to hide Tab2 elements
--------------------------------------------------------------------------*/
		public void HideTab2TreeStatusUI()
		{
			// Navigate to start backup page elements are hidden
			Tab2StopButton.Hidden = true;
			// Hides the stop button, the wait cursor and both wait messages.
			// UnHideTab2TreeStatusUI below shows the same four controls.
			Tab2WaitCursor.Hidden = true;
			Tab2WaitMessage.Hidden = true;
			Tab2WaitMessage2.Hidden = true;
		}
		/*-------------------------------------------------------------------------
Function name	: UnHideTab2TreeStatusUI
Input variables	: None
Return value	: Nothing
Service			: This method is to unhide Tab2 elements
--------------------------------------------------------------------------*/
		public void UnHideTab2TreeStatusUI()
		{
			// Navigate to start backup page elements are shown
			Tab2StopButton.Hidden = false;
			Tab2WaitCursor.Hidden = false;
			Tab2WaitMessage.Hidden = false;
			Tab2WaitMessage2.Hidden = false;
		}


		public void UserDefinedExt()
		{
			try
			{
				// UserExtList is cleared here but FilterExt is not, because GetAttSettings clears
				// FilterExt before calling this method.
				UserExtList.Clear();
				string ExtMsg = Tab3AttUserDefinedExtCheckEdit.StringValue;


				// Splits the typed text on the delimiter from the right. For text made of A, B and
				// C joined by that delimiter, the loop adds C and then B, and the remaining A is
				// added after the loop, so both lists receive C, B, A.
				int noOfranges = ExtMsg.LastIndexOf(ConstantsDll.TWOFOUR);
				while (noOfranges != -1)
				{
					// Takes everything after the last delimiter. A trailing delimiter adds an
					// empty string.
					string one = ExtMsg.Substring(noOfranges + 1);
					UserExtList.Add(one);
					FilterExt.Add(one);
					// Cuts the text off at the delimiter so that the next search finds the one
					// before it.
					ExtMsg = ExtMsg.Remove(noOfranges);
					noOfranges = ExtMsg.LastIndexOf(ConstantsDll.TWOFOUR);
				}
				// Adds the text left before the first delimiter. With no delimiter at all, the
				// whole text is added as one entry.
				UserExtList.Add(ExtMsg);
				FilterExt.Add(ExtMsg);
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in UDE01");
			}
		}


		/*-------------------------------------------------------------------------------
			  Function name   : GetAttSettings
			  Input variables : None
			  Return value    : Nothing
			  Service         : This function checks the attachment options(checkboxes, file sizes)
		  --------------------------------------------------------------------------------*/
		public bool GetAttSettings()
		{
			try
			{
				// Clears FilterExt first, so each call rebuilds the extension list from the
				// current checkbox states.
				FilterExt.Clear();//(folder level filtering)
				if (Tab3AttCheck.State == NSCellStateValue.On)//Message file filtering
				{
					bFilter5 = true;
				}
				else
				{
					bFilter5 = false;
				}
				// bOr11 becomes true once any extension source is selected. With the extension
				// filter on and no source selected, the method shows an alert and returns false.
				bool bOr11 = false;
				if (bFilter5 == true)
				{
					//Check Attachment checkbox
					if (Tab3AttExtCheck.State == NSCellStateValue.On) //File Extension filtering
					{

						bFilter6 = true;
						if (Tab3AttDocCheck.State == NSCellStateValue.On)
						{
							bFilter61 = true;
							bOr11 = true;
							// Each checked type adds its extension constants to FilterExt and sets
							// its own bFilter6x flag.
							FilterExt.Add(ConstantsDll.SIXTHREE);
							FilterExt.Add(ConstantsDll.SIXFOUR);
						}
						else
						{
							bFilter61 = false;
							bOr11 = false;
						}
						if (Tab3AttXlsCheck.State == NSCellStateValue.On)
						{
							bFilter62 = true;
							bOr11 = true;
							FilterExt.Add(ConstantsDll.SIXFIVE);
							FilterExt.Add(ConstantsDll.SIXSIX);
						}
						else
						{
							bFilter62 = false;
						}

						if (Tab3AttPdfCheck.State == NSCellStateValue.On)
						{
							bFilter63 = true;
							bOr11 = true;
							FilterExt.Add(ConstantsDll.SIXSEVEN);
						}
						else
						{
							bFilter63 = false;
						}

						if (Tab3AttUserDefinedExtCheck.State == NSCellStateValue.On)
						{
							// The user-defined option only counts when its text field is
							// non-empty. A checked box with empty text leaves bFilter64 false and
							// does not set bOr11.
							if (Tab3AttUserDefinedExtCheckEdit.StringValue.Length > 0)
							{
								bOr11 = true;
								bFilter64 = true;
								UserDefinedExt();

							}
							else
							{
								bFilter64 = false;
							}
						}
						else
						{
							bFilter64 = false;
						}

						if (!bOr11)//(Otherwise show alert message and retutn false)
						{
							NSAlert alert1 = new NSAlert()
							{
								AlertStyle = NSAlertStyle.Warning,
								InformativeText = ConstantsDll.SIXEIGHT,
								MessageText = ConstantsDll.SEVENTY,
								Icon = (NSImage)NSImage.ImageNamed(NSImageName.Caution)
							};
							alert1.RunModal();

							// iErrorFlag records which check failed (6 here, 71 for the size
							// checks) so the caller can tell the causes apart after a false
							// result.
							iErrorFlag = 6;
							return false;
						}

					} // Attachment check box = true
					else
					{
						bFilter6 = false;
					}

					//Check Attachment Size checkbox
					if (Tab3AttSizeCheck.State == NSCellStateValue.On)
					{
						bFilter7 = true;
						string strAttSize = Tab3AttSizeEdit.StringValue;
						// An empty size field with the size filter on also shows an alert and
						// returns false.
						if ((strAttSize.Length) > 0)
						{

						}
						else
						{
							NSAlert alert1 = new NSAlert()
							{
								AlertStyle = NSAlertStyle.Warning,
								InformativeText = ConstantsDll.SIXNINE,
								MessageText = ConstantsDll.SEVENTY,
								Icon = (NSImage)NSImage.ImageNamed(NSImageName.Caution)
							};
							alert1.RunModal();
							bFilter71 = false;
							iErrorFlag = 71;

							return false;

						}

						try
						{
							Char[] chArr1 = ConstantsDll.chArrDll;

							// Rejects the size if its uppercased text contains any character from
							// ConstantsDll.chArrDll, using the same error code 71.
							if (strAttSize.ToUpper().IndexOfAny(chArr1) > -1)
							{
								NSAlert alert1 = new NSAlert()
								{
									AlertStyle = NSAlertStyle.Warning,
									InformativeText = ConstantsDll.SIXNINE,
									MessageText = ConstantsDll.SEVENONE,
									Icon = (NSImage)NSImage.ImageNamed(NSImageName.Caution)
								};
								alert1.RunModal();
								bFilter71 = false;
								iErrorFlag = 71;
								return false;

							}
							else
							{

								// Double.Parse throws on text it cannot read. The inner catch then
								// logs the error, sets the stored size to 0 and clears bFilter71,
								// and the method still goes on to return true.
								double dd = Double.Parse(strAttSize);
								dTab3AttSizeCheckDouble1 = dd;
								bFilter71 = true;
							}
						}
						catch (Exception T)
						{
							string strError = string.Format(ConstantsDll.TWELVE, T);
							LogDll.WriteErrorLog(" " + strError + " in VC.GAS.001");
							dTab3AttSizeCheckDouble1 = 0;
							bFilter71 = false;
						}

					}
					else
					{
						bFilter7 = false;
					}
					//Check "Save attachment only" checkbox
					if (selectedSource != ConstantsDll.ONEONEONE)   // 1and1
					{
						// For sources other than the one matched by ConstantsDll.ONEONEONE,
						// bFilter8 follows the save checkbox. For that source it is always false.
						if (Tab3AttSaveCheck.State == NSCellStateValue.On)
						{
							bFilter8 = true;
						}
						else
						{
							bFilter8 = false;
						}
					}
					else
					{
						bFilter8 = false;
					}

				} //Attachment checkbox == Checked
				else
				{
					// With the attachment filter off, the sub-flags 6, 7 and 8 are cleared.
					// bFilter61 to bFilter64, bFilter71 and the stored size keep their earlier
					// values.
					bFilter6 = false;
					bFilter7 = false;
					bFilter8 = false;
				}
				// Reaching this point means no alert was shown. The caught-exception path below
				// also returns false.
				return true;
			}
			catch (Exception T)
			{
				string strError = string.Format(ConstantsDll.TWELVE, T);
				LogDll.WriteErrorLog(" " + strError + " in VC.GAS.002");
				return false;
			}
		}

		/*-------------------------------------------------------------------------
Function name	: ShowHostBoxForExchangeServer
Input variables	: None
Return value	: Nothing
Service			: To show Host box for Exchange Server
--------------------------------------------------------------------------*/
		public void ShowHostBoxForExchangeServer()
		{
			//When Usage == Exchange Online Call this function to Shows Host button with elements
			HostHideFlag = false;
			// Shows the Exchange server host, domain and check controls instead of the generic
			// host and port fields, and relabels the email text with ConstantsDll.TENTWOONE.
			Tab1Host.Hidden = true;
			HostExServer.Hidden = false;
			HostTextExSer.Hidden = false;
			DomainExServer.Hidden = false;
			DomainTextExSer.Hidden = false;
			CheckCertExServer.Hidden = false;
			CheckAdExServer.Hidden = false;
			Tab1Port.Hidden = true;
			Tab1HostHelp.Hidden = true;
			Tab1Box2HostText.Hidden = true;
			Tab1Box2PortText.Hidden = true;
			Tab1HostBox.Hidden = false;
			Tab1EmailText.StringValue = ConstantsDll.TENTWOONE;
		}
		/*-------------------------------------------------------------------------
Function name	: HideHostBox
Input variables	: None
Return value	: Nothing
Service			: To hide Host box
--------------------------------------------------------------------------*/
		public void HideHostBox()
		{
			//When other than Usage ==AOL,Yahoo,Exchange Online, 1&1 OR Gmail Call this function to hide Host button elements
			HostHideFlag = true;
			// Hides the generic host controls and HostExServer. HostTextExSer, the domain fields
			// and the two Exchange checkboxes are left in whatever state they were in.
			Tab1Host.Hidden = true;
			Tab1Port.Hidden = true;
			Tab1HostHelp.Hidden = true;
			Tab1Box2HostText.Hidden = true;
			Tab1Box2PortText.Hidden = true;
			Tab1HostBox.Hidden = true;
			HostExServer.Hidden = true;
		}
		/*-------------------------------------------------------------------------
Function name	: UnHideHostBox
Input variables	: None
Return value	: Nothing
Service			: To show Host box
--------------------------------------------------------------------------*/
		public void UnHideHostBox()
		{

			// Shows the generic host and port controls and hides all of the Exchange server
			// fields, which is the reverse of ShowHostBoxForExchangeServer.
			HostHideFlag = false;
			Tab1Host.Hidden = false;
			Tab1Port.Hidden = false;
			Tab1HostHelp.Hidden = false;
			Tab1Box2HostText.Hidden = false;
			Tab1Box2PortText.Hidden = false;
			Tab1HostBox.Hidden = false;
			HostExServer.Hidden = true;
			HostTextExSer.Hidden = true;
			DomainExServer.Hidden = true;
			DomainTextExSer.Hidden = true;
			CheckCertExServer.Hidden = true;
			CheckAdExServer.Hidden = true;

		}
		/// <summary>
		/// Passes the value straight through to the base class. No extra behaviour is added.
		/// </summary>
		public override NSObject RepresentedObject
		{
			get
			{
				return base.RepresentedObject;
			}
			set
			{
				base.RepresentedObject = value;
			}
		}

		/*-------------------------------------------------------------------------
Function name	: FindFileInInputList
Input variables	: fileName => input file name
Return value	: bool
Service			: This method to check whether file name is exist in inputlist
--------------------------------------------------------------------------*/
		public Boolean FindFileInInputList(String fileName)
		{
			try
			{
				// Returns true only when some entry contains fileName as a substring. For an entry
				// "dir/report.mbox", a search for "report" gives true. An empty list gives false.
				Boolean bexist = true;
				if (inputList.Count == 0)
				{
					bexist = false;
				}
				if (inputList.Find(x => x.Contains(fileName)) == null)
				{
					bexist = false;
				}
				return bexist;

			}
			catch (Exception T)
			{
				string strError = string.Format(ConstantsDll.TWELVE, T);
				LogDll.WriteErrorLog(" " + strError + " in VC.FindFileInInputList func");
				// If inputList is null, the Count access throws, and the method logs the error and
				// returns false.
				return false;
			}
		}
		/*-------------------------------------------------------------------------
Function name	: HelpButtonClick
Input variables	: sender
Return value	: Nothing
Service			: To open help URL
--------------------------------------------------------------------------*/
		public void HelpButtonClick(NSObject sender)
		{
			try
			{
				// Hands the link constant to Process.Start. If that fails, the error is logged and
				// nothing is shown to the user. The Support and Buy handlers below work the same
				// way.
				System.Diagnostics.Process.Start(ConstantsDll.HELPURL);
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.HelpButtonClick func");
			}
		}
		/*-------------------------------------------------------------------------
Function name	: SuportBottonClick
Input variables	: sender
Return value	: Nothing
Service			: To open support URL
--------------------------------------------------------------------------*/
		public void SuportBottonClick(NSObject sender)
		{
			try
			{
				System.Diagnostics.Process.Start(ConstantsDll.SUPPORTURL);
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.SuportBottonClick func");
			}
		}
		/*-------------------------------------------------------------------------
Function name	: BuyButtonClick
Input variables	: sender
Return value	: Nothing
Service			: To open buy URL
--------------------------------------------------------------------------*/
		public void BuyButtonClick(NSObject sender)
		{
			try
			{
				System.Diagnostics.Process.Start(ConstantsDll.BUYURL);
			}
			catch (Exception TControlExcep)
			{
				string strError = string.Format(ConstantsDll.TWELVE, TControlExcep);
				LogDll.WriteErrorLog(" " + strError + " in VC.BuyBottonClick func");
			}
		}//end of funcion

		/*-------------------------------------------------------------------------
Function name	: UpdateTab2Status
Service			: This function will update status of running tasks in Tab2
--------------------------------------------------------------------------*/
		public void UpdateTab2Status()
		{
			// Joins the source email and the status text with " / ". For example, X and Scanning
			// give "X / Scanning".
			Tab2WaitMessage.StringValue = Tab1SourceEmail + " / " + Tab2StatusText;
		}

		/// <summary>
		/// Retitles the first column of the outline view. This method has no try block, so an
		/// outline view without columns throws to the caller.
		/// </summary>
		public void ChangeColumnName(string name1)
		{
			((NSTableColumn)((NSTableView)Tab2OutlineView).TableColumns().GetValue(0)).Title = name1;
		}
	}
}

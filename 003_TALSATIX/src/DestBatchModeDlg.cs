/*
 * Loads a CSV of email and password pairs, shows them in a checkbox table, and hands only the
 * ticked users on to processing. The shared state is three static lists in ConstantsDll (emails,
 * passwords and selection flags), which stay parallel by index. readCSV fills those lists,
 * LoadCSVData copies them into TableDataSourceDest, and TableDelegateDest draws the cells and
 * writes checkbox clicks back into the flag list by row. BatchModeNextClick reduces the email and
 * password lists to the ticked rows, reads IMAP host and port when IMAP mode is on, raises
 * StartProcessing and dismisses the dialog through Presentor. The expected order is browse, read,
 * load, tick, then Next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using NReco.Csv;

namespace MacMBoxExport
{
	/// <summary>
	/// Registered under this name so the interface file can create the controller, and its outlets
	/// and actions are bound by the names given in the attributes.
	/// </summary>
	[Register("DestBatchModeDlg")]
	public class DestBatchModeDlg : NSViewController
	{
		/// <summary>
		/// Holds the last browsed CSV path, or the Desktop folder path after a failed browse.
		/// </summary>
		string strCSVPath;
        /// <summary>
        /// Created once in AwakeFromNib and reused: LoadCSVData clears and refills it on every
        /// successful browse.
        /// </summary>
        TableDataSourceDest tableDataSourceObjDest;

		/// <summary>
		/// Next and Exit both dismiss through this controller, so it must be set before either
		/// button is used; a null value ends in a NullReferenceException.
		/// </summary>
		NSViewController _presentor;
		public NSViewController Presentor { get { return _presentor; } set { _presentor = value; } }

		/// <summary>
		/// Raised both by the Exit button and by ViewWillDisappear.
		/// </summary>
		public EventHandler OffTab1CheckBox;
		internal void RaiseOffTab1CheckBox()
		{
			// The null check lets the dialog run when nothing has subscribed.
			if (this.OffTab1CheckBox != null)
			{
				this.OffTab1CheckBox(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised only after every check in BatchModeNextClick passes; by then the email and
		/// password lists hold just the ticked users, and host and port are stored when IMAP mode
		/// is on.
		/// </summary>
		public EventHandler StartProcessing;
		internal void RaiseStartProcessing()
		{
			if (this.StartProcessing != null)
			{
				this.StartProcessing(this, EventArgs.Empty);
			}
		}

		[Outlet]
		NSBox BatchModeBox { get; set; }

		[Outlet]
		NSButton BatchModeBrowse { get; set; }

		[Outlet]
		NSButton BatchModeHelp { get; set; }

		[Outlet]
		NSTextField BatchModeLabel1 { get; set; }

		[Outlet]
		NSTextField BatchModeLabel2 { get; set; }

		[Outlet]
		NSButton BatchModeSelectAllCheck { get; set; }

		[Outlet]
		NSTextField BatchModeText { get; set; }

		[Outlet]
		NSTableColumn Col1 { get; set; }

		[Outlet]
		NSTableColumn Col2 { get; set; }

		[Outlet]
		NSTableColumn Col3 { get; set; }

		[Outlet]
		NSButton Exit { get; set; }

		[Outlet]
		NSButton IMAPHostHelp { get; set; }

		[Outlet]
		NSTextField IMAPHostText { get; set; }

		[Outlet]
		NSTextField IMAPHostValue { get; set; }

		[Outlet]
		NSTextField IMAPPortText { get; set; }

		[Outlet]
		NSTextField IMAPPortValue { get; set; }

		[Outlet]
		NSTableView UserTable { get; set; }

		public DestBatchModeDlg(IntPtr handle) : base(handle)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Initialize Table Data Source Object
			tableDataSourceObjDest = new TableDataSourceDest();
			tableDataSourceObjDest.TableList.Clear();

			// Recolours the two help buttons without changing their wording, by wrapping each
			// current title in an attributed string and adding a foreground colour over the full
			// title length.
			try
			{
				NSColor settingUpColor = NSColor.Blue;
				NSColor afterSettingUpColor = NSColor.Green;
				NSMutableAttributedString colorTitle = new NSMutableAttributedString(BatchModeHelp.Cell.Title);
				NSRange titleRange = new NSRange(0, BatchModeHelp.Cell.Title.Length);
				NSMutableAttributedString colorTitle1 = new NSMutableAttributedString(IMAPHostHelp.Cell.Title);
				NSRange titleRange1 = new NSRange(0, IMAPHostHelp.Cell.Title.Length);

				// Mode 2 gives green help titles and a dark grey box fill, and every other mode
				// gives blue titles with the box left as designed.
				if (ConstantsDll.iBKModeG == 2)
				{
					colorTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, afterSettingUpColor, titleRange);
					BatchModeHelp.Cell.AttributedTitle = colorTitle;
					colorTitle1.AddAttribute(NSStringAttributeKey.ForegroundColor, afterSettingUpColor, titleRange);
					IMAPHostHelp.Cell.AttributedTitle = colorTitle1;
					BatchModeBox.FillColor = NSColor.DarkGray;
				}
				else
				{
					colorTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, settingUpColor, titleRange);
					BatchModeHelp.Cell.AttributedTitle = colorTitle;
					colorTitle1.AddAttribute(NSStringAttributeKey.ForegroundColor, settingUpColor, titleRange);
					IMAPHostHelp.Cell.AttributedTitle = colorTitle1;
				}
			}
			catch (Exception exAwake)
			{
				// The exception is logged and not rethrown, so the view still loads with its
				// default titles.
				string exAwakeStr = string.Format("{0} exception caught", exAwake);
				LogDll.WriteErrorLog(" " + exAwakeStr + " in BMD.AFN.001");
			}
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			//Blank Lists and Arrays
			ConstantsDll.bBatchModeFlagDest = true;
			ConstantsDll.BatchModeEmailListDest.Clear();
			ConstantsDll.BatchModePassListDest.Clear();
			ConstantsDll.BatchModeFlagListDest.Clear();

			//Uncheck Select All
			BatchModeSelectAllCheck.State = NSCellStateValue.Off;

			// Update Title Of Windows
			View.Window.Title = ConstantsDll.PRODUCTNAMEFORIMAGE1;

			// Hiding zoom button of main view
			(View.Window.StandardWindowButton(NSWindowButton.ZoomButton)).Hidden = true;

			// Without IMAP mode the host and port controls are hidden, and BatchModeNextClick
			// skips their checks under the same flag.
			if (!ConstantsDll.bBatModeIMAPFlagDest)
			{
				IMAPHostText.Hidden = true;
				IMAPHostValue.Hidden = true;
				IMAPPortValue.Hidden = true;
				IMAPPortText.Hidden = true;
				IMAPHostHelp.Hidden = true;
			}
			else
			{
				// Prefills 993, the usual port for IMAP over TLS; the user can still edit it.
				IMAPPortValue.StringValue = "993";
			}
		}

		public override void ViewWillDisappear()
		{
			RaiseOffTab1CheckBox();
			base.ViewWillDisappear();
		}

		public bool readCSV(string file)
		{
			try
			{
				//Initiaise Lists
				ConstantsDll.BatchModeEmailListDest.Clear();
				ConstantsDll.BatchModePassListDest.Clear();
				ConstantsDll.BatchModeFlagListDest.Clear();

				// The using block closes the file even when a read throws.
				using (StreamReader streamReader = new StreamReader(file))
				{
					string sTemp;
					// Fields are split on commas only.
					CsvReader reader = new CsvReader(streamReader, ",");

					while (reader.Read())
					{
						sTemp = reader[0];
						ConstantsDll.BatchModeEmailListDest.Add(sTemp);

						sTemp = reader[1];
						ConstantsDll.BatchModePassListDest.Add(sTemp);

						ConstantsDll.BatchModeFlagListDest.Add(false);
					}
				}
			}
			catch (Exception exCSV)
			{
				string exCSVStr = string.Format("{0} exception caught", exCSV);
				LogDll.WriteErrorLog(" " + exCSVStr + " in DBMD.RC.01");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds one table row per loaded email, with the literal "Select" as its first column.
		/// Row i matches index i in the ConstantsDll lists, which the delegate relies on when it
		/// reads and writes checkbox flags.
		/// </summary>
		public void LoadCSVData()
		{
			tableDataSourceObjDest.TableList.Clear();

			for (int i = 0; i < ConstantsDll.BatchModeEmailListDest.Count; i++)
			{
				tableDataSourceObjDest.TableList.Add(new TableDest("Select", ConstantsDll.BatchModeEmailListDest[i], ConstantsDll.BatchModePassListDest[i]));
			}

			// The delegate receives the same data source object, so both see the rows just built;
			// ReloadData then asks the delegate for fresh cells.
			UserTable.DataSource = tableDataSourceObjDest;
			UserTable.Delegate = new TableDelegateDest(tableDataSourceObjDest);
			UserTable.ReloadData();
		}

		[Action("BatchModeBrowseClick:")]
		void BatchModeBrowseClick(NSObject sender)
		{
			try
			{
				// A modal panel that accepts a single file with the csv extension and no
				// directories.
				var openPanel = NSOpenPanel.OpenPanel;

				// Enable the selection of files in the dialog.
				openPanel.CanChooseFiles = true;

				// Disable the selection of multiple files
				openPanel.AllowsMultipleSelection = false;

				// Disable the selection of directories in the dialog.
				openPanel.CanChooseDirectories = false;

				//Allow only CSV Files
				openPanel.AllowedFileTypes = new string[] { "csv" };

				// Use the same logic as you would when you present a file to save - run as a model dialog, and if a URL comes back, you can use it.
				if (openPanel.RunModal() == 1)
				{
					// Update Browsed csv file path in editable text box
					string path = openPanel.Url.Path;
					BatchModeText.StringValue = path;

					strCSVPath = path;

					// The table is refreshed only when the whole file parsed; on failure an alert
					// is shown instead.
					if (readCSV(path))
					{
						// Visible Table Data
						LoadCSVData();
					}
					else
					{
						NSAlert alert = new NSAlert
						{
							AlertStyle = NSAlertStyle.Warning,
							InformativeText = "Error occured during csv file loading.",
							MessageText = "Error",
							Icon = NSImage.ImageNamed(NSImageName.Caution)
						};
						alert.RunModal();
					}
				}
			}
			catch (Exception exBB)
			{
				// On any exception the error is logged, an alert is shown and the path field falls
				// back to the Desktop folder.
				string exBBStr = string.Format("{0} exception caught", exBB);
				LogDll.WriteErrorLog(" " + exBBStr + " in BMD.01");

				NSAlert alert = new NSAlert
				{
					AlertStyle = NSAlertStyle.Warning,
					InformativeText = "Error occured during csv file selection.",
					MessageText = "Error",
					Icon = NSImage.ImageNamed(NSImageName.Caution)
				};
				alert.RunModal();

				// Update csv file path in editable text box
				BatchModeText.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

				strCSVPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
		}

		[Action("BatchModeSelectAllClick:")]
		void BatchModeSelectAllClick(NSObject sender)
		{
			// Sets every row's flag to match the Select All box, then reloads the table so it can
			// redraw from the flags.
			if (BatchModeSelectAllCheck.State == NSCellStateValue.On)
				for (int i = 0; i < ConstantsDll.BatchModeEmailListDest.Count; i++)
				{
					ConstantsDll.BatchModeFlagListDest[i] = true;
				}
			else
				for (int i = 0; i < ConstantsDll.BatchModeEmailListDest.Count; i++)
				{
					ConstantsDll.BatchModeFlagListDest[i] = false;
				}
			UserTable.ReloadData();
		}

		/// <summary>
		/// The checks run in this order: a non-empty path field, at least one ticked row, then host
		/// and port in IMAP mode. Any failed check shows a critical alert and returns with the
		/// dialog still open.
		/// </summary>
		[Action("BatchModeNextClick:")]
		void BatchModeNextClick(NSObject sender)
        {
            try
            {
                //Checking csv loaded or not
                string strActualCSV = BatchModeText.StringValue.Trim();
                if (strActualCSV == null || strActualCSV.Length == 0)
                {
                    NSAlert alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = ConstantsDll.TENFOURONE,
                        Icon = NSImage.ImageNamed(NSImageName.Stop),
                        MessageText = "No Input"
                    };
                    alert.RunModal();
                    return;
                }

                var userCountValue = 0;
                List<string> emailList = new List<string>();
                List<string> passList = new List<string>();
                int j = 0;
                // Checking atleaset one user checkbox selected or not
                for (int i = 0; i < ConstantsDll.BatchModeFlagListDest.Count; i++)
                {
                    if (ConstantsDll.BatchModeFlagListDest[i])
                    {
                        userCountValue += 1;

                        emailList.Add(ConstantsDll.BatchModeEmailListDest[i]);
                        passList.Add(ConstantsDll.BatchModePassListDest[i]);
                    }
                }
                if (userCountValue == 0)
                {
                    NSAlert alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = "You have not selected any user email id. Please select atleaset one user email id",
                        Icon = NSImage.ImageNamed(NSImageName.Stop),
                        MessageText = "No Input"
                    };
                    alert.RunModal();
                    return;
                }

                // The shared email and password lists are rewritten to hold only the selected
                // users, so later processing reads just those users.
                ConstantsDll.BatchModeEmailListDest.Clear();
                ConstantsDll.BatchModePassListDest.Clear();

                j = 0;
                // j walks passList in step with emailList, which keeps each password paired with
                // its email.
                foreach (var email in emailList)
                {
                    ConstantsDll.BatchModeEmailListDest.Add(email);
                    ConstantsDll.BatchModePassListDest.Add(passList[j]);
                    j++;
                }

                // Host and port are read only in IMAP mode; the port is stored as trimmed text and
                // is not parsed as a number.
                if (ConstantsDll.bBatModeIMAPFlagDest)
                {
                    ConstantsDll.BatchModeHostDest = IMAPHostValue.StringValue.Trim();
                    if (ConstantsDll.BatchModeHostDest == null || ConstantsDll.BatchModeHostDest.Length == 0)
                    {
                        NSAlert alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            InformativeText = ConstantsDll.TENFOURTWO,
                            Icon = NSImage.ImageNamed(NSImageName.Stop),
                            MessageText = "No Input"
                        };
                        alert.RunModal();
                        return;
                    }

                    ConstantsDll.BatchModePortDest = IMAPPortValue.StringValue.Trim();
                    if (ConstantsDll.BatchModePortDest == null || ConstantsDll.BatchModePortDest.Length == 0)
                    {
                        NSAlert alert = new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            InformativeText = ConstantsDll.TENFOURTHREE,
                            Icon = NSImage.ImageNamed(NSImageName.Stop),
                            MessageText = "No Input"
                        };
                        alert.RunModal();
                        return;
                    }
                }

                // StartProcessing is raised before dismissal, so its handlers run while the dialog
                // is still presented and the lists are filled.
                RaiseStartProcessing();
                Presentor.DismissViewController(this);
            }
            catch (Exception exNB)
            {
                // Errors are formatted with a shared format string and logged, and the dialog
                // stays open.
                string exNBStr = string.Format(ConstantsDll.TWELVE, exNB);
                LogDll.WriteErrorLog(" " + exNBStr + " in DBMD.BMNC.001");
            }
        }

		[Action("BatchModeHelpClick:")]
		void BatchModeHelpClick(NSObject sender)
		{
			try
			{
				// Opens the batch mode help page through the system's default handler; a failure
				// is logged only.
				Process.Start("https://docs.example/help/batchmode-csv.html");
			}
			catch (Exception exHC)
			{
				string exHCStr = string.Format("{0} exception caught", exHC);
				LogDll.WriteErrorLog(" " + exHCStr + " in BM.BMHC.001");
			}
		}

		[Action("BatchModeExitClick:")]
		void BatchModeExitClick(NSObject sender)
		{
			// Leaves without processing: it raises OffTab1CheckBox and dismisses, and the shared
			// lists keep whatever was loaded.
			RaiseOffTab1CheckBox();
			Presentor.DismissViewController(this);
		}

		[Action("IMAPHostHelpClick:")]
		void IMAPHostHelpClick(NSObject sender)
		{
			try
			{
				// Opens the IMAP help page; a failure is logged only.
				Process.Start("https://docs.example/help/imap.html");
			}
			catch (Exception exHC)
			{
				string exHCStr = string.Format("{0} exception caught", exHC);
				LogDll.WriteErrorLog(" " + exHCStr + " in BM.BMHC.001");
			}
		}

		/// <summary>
		/// Disposes each bound outlet and sets it to null, so a repeated call skips outlets that
		/// are already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (Col1 != null)
			{
				Col1.Dispose();
				Col1 = null;
			}

			if (Col2 != null)
			{
				Col2.Dispose();
				Col2 = null;
			}

			if (Col3 != null)
			{
				Col3.Dispose();
				Col3 = null;
			}

			if (BatchModeSelectAllCheck != null)
			{
				BatchModeSelectAllCheck.Dispose();
				BatchModeSelectAllCheck = null;
			}

			if (BatchModeLabel1 != null)
			{
				BatchModeLabel1.Dispose();
				BatchModeLabel1 = null;
			}

			if (BatchModeLabel2 != null)
			{
				BatchModeLabel2.Dispose();
				BatchModeLabel2 = null;
			}

			if (BatchModeText != null)
			{
				BatchModeText.Dispose();
				BatchModeText = null;
			}

			if (BatchModeBrowse != null)
			{
				BatchModeBrowse.Dispose();
				BatchModeBrowse = null;
			}

			if (BatchModeHelp != null)
			{
				BatchModeHelp.Dispose();
				BatchModeHelp = null;
			}

			if (Exit != null)
			{
				Exit.Dispose();
				Exit = null;
			}

			if (UserTable != null)
			{
				UserTable.Dispose();
				UserTable = null;
			}

			if (IMAPHostText != null)
			{
				IMAPHostText.Dispose();
				IMAPHostText = null;
			}

			if (IMAPHostValue != null)
			{
				IMAPHostValue.Dispose();
				IMAPHostValue = null;
			}

			if (IMAPHostHelp != null)
			{
				IMAPHostHelp.Dispose();
				IMAPHostHelp = null;
			}

			if (IMAPPortText != null)
			{
				IMAPPortText.Dispose();
				IMAPPortText = null;
			}

			if (IMAPPortValue != null)
			{
				IMAPPortValue.Dispose();
				IMAPPortValue = null;
			}

			if (BatchModeBox != null)
			{
				BatchModeBox.Dispose();
				BatchModeBox = null;
			}
		}
	}

/// <summary>
/// One table row: the first column holds the "Select" placeholder, the second the email address and
/// the third the password.
/// </summary>
public class TableDest
	{
		public string FirstColumn { get; set; } = "";

		public string SecondColumn { get; set; } = "";

		public string ThirdColumn { get; set; } = "";

		public TableDest()
		{

		}

		public TableDest(string FirstColumn, string SecondColumn, string ThirdColumn)
		{
			this.FirstColumn = FirstColumn;
			this.SecondColumn = SecondColumn;
			this.ThirdColumn = ThirdColumn;
		}
	}

	/// <summary>
	/// Supplies only the row count; every cell's content comes from TableDelegateDest.
	/// </summary>
	public class TableDataSourceDest : NSTableViewDataSource
	{
		public List<TableDest> TableList = new List<TableDest>();

		public TableDataSourceDest()
		{

		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return (nint)TableList.Count;
		}
	}

	/// <summary>
	/// Builds cell views by column title, using the rows in DataSource and the selection flags in
	/// ConstantsDll.
	/// </summary>
	public class TableDelegateDest : NSTableViewDelegate
	{
		/// <summary>
		/// Reuse identifiers for plain and secure text cells, passed to MakeView so those cells can
		/// be reused.
		/// </summary>
		private const string CellIdentifier = "ProdCell";
		private const string SecureCellIdentifier = "ProdSecureCell";
		private TableDataSourceDest DataSource;

		public TableDelegateDest()
		{

		}

		public TableDelegateDest(TableDataSourceDest datasource)
		{
			this.DataSource = datasource;
		}

		/// <summary>
		/// Every row may be selected.
		/// </summary>
		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			//Reserved Return true for allowing to select table row
			return true;
		}

		/// <summary>
		/// The view type depends on the column title: "Select" gives a checkbox cell, "Email
		/// Address" a plain text field and "Password" a secure text field. Any other title gets
		/// null.
		/// </summary>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSButton checkBox = null;
			if (tableColumn.Title == "Select")
			{
				// Select cells are looked up by the column title; a new cell is built only when
				// none is returned.
				NSTableCellView view = (NSTableCellView)tableView.MakeView(tableColumn.Title, this);
				if (view == null)
				{
					view = new NSTableCellView();

					if (tableColumn.Title == "Select")
					{
						//Check Box
						checkBox = new NSButton(new CGRect(5, 6, 16, 16));
						view.AddSubview(checkBox);
						checkBox.SetButtonType(NSButtonType.Switch);
						checkBox.AllowsMixedState = false;
						if (ConstantsDll.BatchModeFlagListDest[(int)row])
						{
							checkBox.State = NSCellStateValue.On;
						}
						else
						{
							checkBox.State = NSCellStateValue.Off;
						}
					}

					// The handler captures this row and this box, so each click writes the box's
					// state back into the flag for the row the box was created for.
					checkBox.Activated += (object sender, EventArgs e) =>
					{
						if (checkBox.State == NSCellStateValue.On)
						{
							ConstantsDll.BatchModeFlagListDest[(int)row] = true;
						}
						else
						{
							ConstantsDll.BatchModeFlagListDest[(int)row] = false;
						}
					};
				}

				return view;
			}
			else if ((tableColumn.Title == "Email Address"))
			{
				// New email cells are transparent, borderless, read-only, and truncated at the
				// tail when too long.
				NSTextField view = (NSTextField)tableView.MakeView(CellIdentifier, this);
				if (view == null)
				{
					view = new NSTextField();
					view.Identifier = CellIdentifier;
					view.BackgroundColor = NSColor.Clear;
					view.Bordered = false;
					view.Selectable = false;
					view.Editable = false;
					view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
				}

				try
				{
					// Only the "Email Address" case can run in this branch, because the branch was
					// chosen by that title.
					switch (tableColumn.Title)
					{
						case "Select":
							view.ToolTip = DataSource.TableList[(int)row].FirstColumn;
							view.StringValue = DataSource.TableList[(int)row].FirstColumn;
							break;
						case "Email Address":
							view.ToolTip = DataSource.TableList[(int)row].SecondColumn;
							view.StringValue = DataSource.TableList[(int)row].SecondColumn;
							break;
						case "Password":
							view.ToolTip = "**********";
							view.StringValue = DataSource.TableList[(int)row].ThirdColumn;
							break;
					}
				}
				catch (Exception exSwitch)
				{
					string exSwitchStr = string.Format("{0} exception caught", exSwitch);
				}

				return view;
			}
			else if (tableColumn.Title == "Password")
			{
				// A secure text field so the password is drawn masked; its tooltip is fixed
				// asterisks, so hovering does not show the password either.
				NSSecureTextField view = (NSSecureTextField)tableView.MakeView(SecureCellIdentifier, this);
				if (view == null)
				{
					view = new NSSecureTextField();
					view.Identifier = SecureCellIdentifier;
					view.BackgroundColor = NSColor.Clear;
					view.Bordered = false;
					view.Selectable = false;
					view.Editable = false;
					view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
				}

				try
				{
					// Only the "Password" case can run in this branch.
					switch (tableColumn.Title)
					{
						case "Select":
							view.ToolTip = DataSource.TableList[(int)row].FirstColumn;
							view.StringValue = DataSource.TableList[(int)row].FirstColumn;
							break;
						case "Email Address":
							view.ToolTip = DataSource.TableList[(int)row].SecondColumn;
							view.StringValue = DataSource.TableList[(int)row].SecondColumn;
							break;
						case "Password":
							view.ToolTip = "**********";
							view.StringValue = DataSource.TableList[(int)row].ThirdColumn;
							break;
					}
				}
				catch (Exception exSwitch)
				{
					string exSwitchStr = string.Format("{0} exception caught", exSwitch);
				}

				return view;
			}

			return null;
		}
	}
}

/*
 * Runs a batch-mode dialog that reads a two-column CSV of email addresses and passwords, shows
 * them in a table with a checkbox per row, and passes on the rows the user checks. readCSV fills
 * three parallel static lists (emails, passwords and selection flags), all indexed by the same row
 * number. LoadCSVData copies the first two lists into Table rows for TableDataSource, and
 * TableDelegate builds each cell, reading and writing the flag list directly when a checkbox is
 * toggled. BatchModeNextClick narrows the lists to the checked rows and checks the IMAP host and
 * port when the IMAP flag is set. It then raises StartProcessing and dismisses the dialog through
 * Presentor, and because the lists are static, the narrowed lists stay readable after the dialog
 * closes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Collections.Generic;
/* Workaround to read csv file */
using System.IO;

using NReco.Csv;
/* End : Workaround */

using static MacMBoxExport.ConstantsDll;

namespace MacMBoxExport
{
    public class EmptyClass
    {
        /* Empty constructor */
        public EmptyClass ()
		{
		}

        public void retry(MailBee.ImapMail.Imap imapClientObjMailBee, string item, int tempIndex)
        {
            return;
        }
      }
    public partial class BatchModeDlg : NSViewController
    {
        /// <summary>
        /// Created once in AwakeFromNib and refilled by LoadCSVData; the table's data source and
        /// its delegate share this same instance, so both see the same TableList.
        /// </summary>
        TableDataSource tableDataSourceObj;

        string strCSVPath;

        private NSViewController _presentor;
        /// <summary>
        /// Must be set by whoever presents this dialog before Exit or Next is clicked, because both
        /// call Presentor.DismissViewController.
        /// </summary>
        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }

        public BatchModeDlg(IntPtr handle) : base(handle)
		{
		}
        /// <summary>
        /// Each time the dialog appears it resets the shared lists and unchecks Select All, so a
        /// new CSV must be browsed before Next can find any selected row.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            bBatchModeFlag = true;
            BatchModeEmailList.Clear();
            BatchModePassList.Clear();
            BatchModeFlagList.Clear();
            BatchModeSelectAllCheck.State = 0;

            View.Window.Title = ConstantsDll.PRODUCTNAMEFORIMAGE1; 
            View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;

            // to hide IMAP parameters when user select Office 365
            if (!bBatModeIMAPFlag)
            {
                IMAPHostText.Hidden = true;
                IMAPHostValue.Hidden = true;
                IMAPPortValue.Hidden = true;
                IMAPPortText.Hidden = true;
                IMAPHostHelp.Hidden = true;
            }
            else
            {
                // Pre-fills the standard IMAP-over-TLS port; the user can still overwrite it
                // before clicking Next.
                IMAPPortValue.StringValue = "993";
            }
            // End : Hiding IMAP parameters

        }

        /// <summary>
        /// Returns true when the whole file was read, and false after logging any exception. On
        /// failure the lists keep whatever rows were added before the error, because they are
        /// cleared only at the start.
        /// </summary>
        public bool readCSV(string file)
        {
            try
            {
                BatchModeEmailList.Clear();
                BatchModePassList.Clear();
                BatchModeFlagList.Clear();

                using (var reader = new StreamReader(file))
                {
                    var csvReader = new CsvReader(reader, ",");
                    while (csvReader.Read()) {
                        var val = "";
                        val = csvReader[0];
                        BatchModeEmailList.Add(val);

                        val = csvReader[1];
                        BatchModePassList.Add(val);
                        // New rows start unchecked; a row is checked only by its checkbox or by
                        // Select All.
                        BatchModeFlagList.Add(false);
                    }
                }

            }
            catch (Exception e)
            {
                string bodytext = String.Format("{0} exception caught", e);
                LogDll.WriteErrorLog(" " + bodytext + " in VC.RC.01");
                return false;
            }
            return true;
        }
        public override void ViewWillDisappear()
        {
            // Raised before the base call so listeners can re-enable their own Select All and user
            // table as the dialog goes away.
            RaiseOffTab1CheckBox(); // for enabling select all and user table
            base.ViewWillDisappear();
        }

        public EventHandler OffTab1CheckBox;
        internal void RaiseOffTab1CheckBox()
        {
            // Copying the delegate to a local first means a listener unsubscribing between the
            // null check and the call cannot cause a null invocation.
            EventHandler handler = OffTab1CheckBox;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised only by BatchModeNextClick, after the lists have been narrowed to the checked
        /// users and the IMAP fields have passed validation.
        /// </summary>
        public EventHandler StartProcessing;
        internal void RaiseStartProcessing()
        {
            EventHandler handler = StartProcessing;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The data source is built here, before any CSV is loaded, so LoadCSVData can always
            // refill it without a null check.
            tableDataSourceObj = new TableDataSource();
            tableDataSourceObj.TableList.Clear();

                // Colours the titles of both help buttons, green with a dark-grey box when
                // iBKModeG is 2 and blue otherwise. Any exception is logged under BMD.AFN.001, and
                // the controls keep their nib appearance.
                try
                {
                    NSColor color1 = NSColor.Blue;
                    NSColor color2 = NSColor.Green;
                    NSMutableAttributedString MyTitle1 = new NSMutableAttributedString(BatchModeHelp.Cell
                                    .Title);
                    NSRange titleRange1 = new NSRange(0, BatchModeHelp.Cell.Title.Length);
                    NSMutableAttributedString MyTitle2 = new NSMutableAttributedString(IMAPHostHelp.Cell
                                    .Title);
                    NSRange titleRange2 = new NSRange(0, IMAPHostHelp.Cell.Title.Length);

                    if (iBKModeG == 2) // For 10.14 dark mode
                    {
                        MyTitle1.AddAttribute(NSStringAttributeKey.ForegroundColor, color2, titleRange1);
                        BatchModeHelp.Cell.AttributedTitle = MyTitle1;
                        MyTitle2.AddAttribute(NSStringAttributeKey.ForegroundColor, color2, titleRange1);
                        IMAPHostHelp.Cell.AttributedTitle = MyTitle2;

                        BatchModeBox.FillColor = NSColor.DarkGray;
                    }
                    else
                    {
                        MyTitle1.AddAttribute(NSStringAttributeKey.ForegroundColor, color1, titleRange1);
                        BatchModeHelp.Cell.AttributedTitle = MyTitle1;
                        MyTitle2.AddAttribute(NSStringAttributeKey.ForegroundColor, color1, titleRange1);
                        IMAPHostHelp.Cell.AttributedTitle = MyTitle2;
                    }
                }
                catch (Exception e)
            {
                string bodytext = String.Format("{0} exception caught", e);
                LogDll.WriteErrorLog(" " + bodytext + " in BMD.AFN.001");
            }
            



        }
        /* Load CSV data on the grid */
        public void LoadCSVData()
        {
            // Rebuilds the table from the email and password lists, so it must run after readCSV.
            // The password list needs at least as many entries as the email list, or indexing it
            // throws.
            tableDataSourceObj.TableList.Clear();

            for (int i = 0; i < BatchModeEmailList.Count; i++)
            { 
 
                // FirstColumn only holds the fixed text "Select"; the checkbox state itself comes
                // from BatchModeFlagList in TableDelegate, not from this row object.
                tableDataSourceObj.TableList.Add(
                    new Table("Select", BatchModeEmailList[i], BatchModePassList[i])); // For checkbox
            }

            UserTable.DataSource = tableDataSourceObj;
            // A new delegate is attached on every load, bound to the same data source instance.
            UserTable.Delegate = new TableDelegate(tableDataSourceObj);
            UserTable.ReloadData();
        }
        /* End : Load CSV data */

        partial void BatchModeBrowseClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = true;
                openPanel.AllowsMultipleSelection = false;
                openPanel.CanChooseDirectories = false;
                openPanel.AllowedFileTypes = new string[] { "csv" };

                // A result of 1 is the OK response; on cancel nothing changes and the previous
                // path and table remain.
                if (openPanel.RunModal() == 1)
                {
                    string path = openPanel.Url.Path;
                    // The path is shown even when reading then fails, and BatchModeNextClick
                    // checks only that this text is non-empty.
                    BatchModeText.StringValue = path;
                    strCSVPath = path;

                    if (readCSV(path))
                    {
                        LoadCSVData();
                    }
                    else
                    {
                        new NSAlert
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            InformativeText = "Error occured during csv file loading.",
                            MessageText = "Error",
                            Icon = NSImage.ImageNamed((NSImageName)29)
                        }.RunModal();
                    }
                }
            }
            catch (Exception e)
            {
                string bodytext = String.Format("{0} exception caught", e);
                LogDll.WriteErrorLog(" " + bodytext + " in BMD.01");
                new NSAlert
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = "Error occured during csv file selection.",
                    MessageText = "Error",
                    Icon = NSImage.ImageNamed((NSImageName)29)
                }.RunModal();
                // After an exception the path field and strCSVPath both fall back to the Desktop
                // folder path instead of a CSV file.
                BatchModeText.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                strCSVPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        partial void BatchModeExitClick(NSObject sender)
        {
            RaiseOffTab1CheckBox();
            Presentor.DismissViewController(this);
        }

        partial void BatchModeHelpClick(NSObject sender)
        {
            try
            {
                // Opens the location held in ConstantsDll.TENFOURFIVE; a failure to launch it is
                // only logged.
                System.Diagnostics.Process.Start(ConstantsDll.TENFOURFIVE);
            }
            catch (Exception e)
            {
                string bodytext = String.Format("{0} exception caught", e);
                LogDll.WriteErrorLog(" " + bodytext + " in BM.BMHC.001");
            }
        }

        partial void BatchModeNextClick(NSObject sender)
        {
            // The trimmed path text is the only proof that a file was chosen; whitespace alone
            // counts as empty.
            string csvPath = BatchModeText.StringValue.Trim();
            if (string.IsNullOrEmpty(csvPath))
            {
                new NSAlert
                {
                    AlertStyle = NSAlertStyle.Critical,
                    InformativeText = "You have not uploaded csv file",
                    Icon = NSImage.ImageNamed((NSImageName)30),
                    MessageText = "No Input"
                }.RunModal();
                return;
            }

            int selectedCount = 0;
            List<string> selectedEmails = new List<string>();
            List<string> selectedPasswords = new List<string>();
            int index = 0;

            // Gathers the checked rows in order. For example, flags [true, false, true] with
            // emails [a, b, c] give selectedEmails [a, c], and the same indexes are taken from the
            // password list.
            for (int i = 0; i < BatchModeFlagList.Count; i++)
            {
                if (BatchModeFlagList[i])
                {
                    selectedCount++;
                    selectedEmails.Add(BatchModeEmailList[i]);
                    selectedPasswords.Add(BatchModePassList[i]);
                }
            }

            if (selectedCount == 0)
            {
                new NSAlert
                {
                    AlertStyle = NSAlertStyle.Critical,
                    InformativeText = "You have not selected any user email id. Please select atleaset one user email id",
                    Icon = NSImage.ImageNamed((NSImageName)30),
                    MessageText = "No Input"
                }.RunModal();
                return;
            }

            // keep only the selected users
            BatchModeEmailList.Clear();
            BatchModePassList.Clear();
            BatchModeFlagList.Clear();
            index = 0;
            foreach (string email in selectedEmails)
            {
                BatchModeEmailList.Add(email);
                BatchModePassList.Add(selectedPasswords[index]);
                BatchModeFlagList.Add(true);
                index++;
            }

            if (bBatModeIMAPFlag)
            {
                // The trimmed host and port are stored in shared fields only when IMAP is enabled;
                // otherwise they keep whatever values they already had.
                BatchModeHost = IMAPHostValue.StringValue.Trim();
                if (string.IsNullOrEmpty(BatchModeHost))
                {
                    new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = ConstantsDll.TENFOURTWO,
                        Icon = NSImage.ImageNamed((NSImageName)30),
                        MessageText = "No Input"
                    }.RunModal();
                    return;
                }

                BatchModePort = IMAPPortValue.StringValue.Trim();
                if (string.IsNullOrEmpty(BatchModePort))
                {
                    new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = ConstantsDll.TENFOURTHREE,
                        Icon = NSImage.ImageNamed((NSImageName)30),
                        MessageText = "No Input"
                    }.RunModal();
                    return;
                }
            }

            // The event fires before the dismiss call, so its handlers run while this dialog is
            // still presented.
            RaiseStartProcessing();
            Presentor.DismissViewController(this);
        }

        partial void BatchModeSelectAllClick(NSObject sender)
        {
            // Sets every flag to match the Select All checkbox. The loop bound is the email count,
            // which readCSV keeps equal to the flag count.
            if (BatchModeSelectAllCheck.State == NSCellStateValue.On)
            {
                for (int i = 0; i < BatchModeEmailList.Count; i++)
                {
                    BatchModeFlagList[i] = true;
                }
            }
            else
            {
                for (int i = 0; i < BatchModeEmailList.Count; i++)
                {
                    BatchModeFlagList[i] = false;
                }
            }
            // Reloading makes the table ask the delegate for its cells again; a checkbox reads its
            // state from BatchModeFlagList when its cell view is built.
            UserTable.ReloadData();
        }

        partial void IMAPHostHelpClick(NSObject sender)
        {
            try
            {
                // Opens the location held in ConstantsDll.TENFOURSIX and logs any failure to
                // launch it.
                System.Diagnostics.Process.Start(ConstantsDll.TENFOURSIX);
            }
            catch (Exception e)
            {
                string bodytext = String.Format("{0} exception caught", e);
                LogDll.WriteErrorLog(" " + bodytext + " in BM.BMHC.001");
            }
        }
 
    }
    /// <summary>
    /// One displayed row: LoadCSVData puts the text "Select" in FirstColumn, the email in
    /// SecondColumn and the password in ThirdColumn.
    /// </summary>
    public class Table
    {
        public string FirstColumn { get; set; } = "";
        public string SecondColumn { get; set; } = "";
        public string ThirdColumn { get; set; } = "";

        public Table() { }
        public Table(string FirstColumn, string SecondColumn, string ThirdColumn)
        {
            this.FirstColumn = FirstColumn;
            this.SecondColumn = SecondColumn;
            this.ThirdColumn = ThirdColumn;
        }        
    }
    public class TableDataSource : NSTableViewDataSource
    {
        public List<Table> TableList = new List<Table>();
        public TableDataSource() { }

        public override nint GetRowCount(NSTableView tableView)
        {
            // The row count comes from TableList, while TableDelegate indexes BatchModeFlagList by
            // the same row, so both must hold the same number of entries.
            return TableList.Count;
        }
    }

    public class TableDelegate : NSTableViewDelegate
    {
        private const string CellIdentifier = "ProdCell";
        private const string PasswordCellIdentifier = "ProdPassCell";
        private TableDataSource DataSource;

        public TableDelegate() { }

        public TableDelegate(TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSButton checkBox = null;

            // Cells are chosen by the column's visible title, so renaming a column in the nib
            // changes which branch runs or leaves the column blank.
            if (tableColumn.Title == "Select")
            {
                NSTableCellView vw = tableView.MakeView(tableColumn.Title, this) as NSTableCellView;
                if (vw == null)
                {
                    vw = new NSTableCellView();

                    if (tableColumn.Title == "Select")
                    {
                        // A checkbox 16 points square, placed 5 points in and 6 points up inside
                        // the cell view.
                        checkBox = new NSButton(new CGRect(5, 6, 16, 16));
                        vw.AddSubview(checkBox);
                        checkBox.SetButtonType(NSButtonType.Switch);
                        checkBox.AllowsMixedState = false;
                        if (BatchModeFlagList[(int)row] == true)
                        {
                            checkBox.State = NSCellStateValue.On;
                        }
                        else checkBox.State = NSCellStateValue.Off;
                    }

                    // The handler captures this row number and writes the toggled state straight
                    // into the shared flag list, which is what BatchModeNextClick later reads.
                    checkBox.Activated += delegate
                    {
                        if (checkBox.State == NSCellStateValue.On)
                        {
                            BatchModeFlagList[(int)row] = true;

                        }
                        else
                            BatchModeFlagList[(int)row] = false;
                    };
                }
                return vw;
            }

            if (tableColumn.Title == "Email Address")
            {
                // Email cells are reused through the "ProdCell" identifier; they are set up only
                // when first created, but their text is set on every call.
                NSTextField tf = tableView.MakeView(CellIdentifier, this) as NSTextField;
                if (tf == null)
                {
                    tf = new NSTextField();
                    tf.Identifier = CellIdentifier;
                    tf.BackgroundColor = NSColor.Clear;  // For Dark mode 
                    tf.Bordered = false;
                    tf.Selectable = false;
                    tf.Editable = false;
                    tf.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
                }
                try
                {
                    switch (tableColumn.Title)
                    {
                        case "Select":
                            tf.ToolTip = DataSource.TableList[(int)row].FirstColumn;
                            tf.StringValue = DataSource.TableList[(int)row].FirstColumn;
                            break;
                        case "Email Address":
                            tf.ToolTip = DataSource.TableList[(int)row].SecondColumn;
                            tf.StringValue = DataSource.TableList[(int)row].SecondColumn;
                            break;
                        case "Password":
                            tf.ToolTip = "**********";
                            tf.StringValue = DataSource.TableList[(int)row].ThirdColumn;
                            break;
                    }
                }
                catch (Exception e)
                {
                    string bodytext = String.Format("{0} exception caught", e);
                }



                return tf;
            }

            if (tableColumn.Title == "Password")
            {
                // NSSecureTextField shows its value masked, and the tooltip is a fixed mask, so
                // the password in ThirdColumn is never shown in plain text.
                NSSecureTextField tf = tableView.MakeView(PasswordCellIdentifier, this) as NSSecureTextField;
                if (tf == null)
                {
                    tf = new NSSecureTextField();
                    tf.Identifier = PasswordCellIdentifier;
                    tf.BackgroundColor = NSColor.Clear; // For Dark mode 
                    tf.Bordered = false;
                    tf.Selectable = false;
                    tf.Editable = false;
                    tf.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
                }
                try
                {
                    switch (tableColumn.Title)
                    {
                        case "Select":
                            tf.ToolTip = DataSource.TableList[(int)row].FirstColumn;
                            tf.StringValue = DataSource.TableList[(int)row].FirstColumn;
                            break;
                        case "Email Address":
                            tf.ToolTip = DataSource.TableList[(int)row].SecondColumn;
                            tf.StringValue = DataSource.TableList[(int)row].SecondColumn;
                            break;
                        case "Password":
                            tf.ToolTip = "**********";
                            tf.StringValue = DataSource.TableList[(int)row].ThirdColumn;
                            break;
                    }
                }
                catch (Exception e)
                {
                    string bodytext = String.Format("{0} exception caught", e);
                }
                return tf;
            }
            // Any other column title gets no view, so that column stays empty.
            return null;
        }
    }
}

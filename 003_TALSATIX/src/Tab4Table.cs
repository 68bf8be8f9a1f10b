/*
 * Backs a results table whose rows are Tab4Table records of five strings. Tab4TableDataSource
 * holds the list and reports its length. Tab4TableDelegate must be given that same data source,
 * and it fills each cell by matching the column title to one of the fields. Cells read rows by
 * index, so the list must keep at least as many rows as the table was last told.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	/// <summary>
	/// One table row. Every field defaults to an empty string, so columns left unset render blank.
	/// </summary>
	public class Tab4Table
	{
		public string FirstColumn { get; set; } = "";
		public string SecondColumn { get; set; } = "";
		public string ThirdColumn { get; set; } = "";
		public string ForthColumn { get; set; } = "";
		public string FifthColumn { get; set; } = "";

		public Tab4Table () { }
		public Tab4Table(string FirstColumn, string SecondColumn, string ThirdColumn, string ForthColumn, string FifthColumn) 
		{
			this.FirstColumn = FirstColumn;
			this.SecondColumn = SecondColumn;
			this.ThirdColumn = ThirdColumn;
			this.ForthColumn = ForthColumn;
			this.FifthColumn = FifthColumn;
		}
	}
	public class Tab4TableDataSource : NSTableViewDataSource
	{
		public List<Tab4Table> Tab4TableList = new List<Tab4Table>();
		public Tab4TableDataSource() { }
		public override nint GetRowCount(NSTableView tableView)
		{
			return Tab4TableList.Count;
		}
	}

	public class Tab4TableDelegate : NSTableViewDelegate
	{
		private const string CellIdentifier = "ProdCell";
		private Tab4TableDataSource DataSource;
		public Tab4TableDelegate() { }
		public Tab4TableDelegate(Tab4TableDataSource datasource)
		{
			this.DataSource = datasource;
		}

		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			return true;
		}
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// A reused cell keeps its earlier settings. A new one is made read-only, borderless,
			// width-resizable and truncated at the tail.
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
				view.AutoresizingMask = NSViewResizingMask.WidthSizable;
				view.AutoresizesSubviews = true;
				view.SizeToFit();
			}
			// Several titles share a field. "Converted Counts" and "Processed Counts" both show
			// ThirdColumn, while "Failed Counts", "Att Removed", "Email Id Extracted" and "Att
			// Extracted" all show ForthColumn. Only "Folders" sets a tooltip. An unlisted title
			// leaves a reused cell's text unchanged.
			switch (tableColumn.Title)
			{

				case "Folders":
					view.StringValue = DataSource.Tab4TableList[(int)row].FirstColumn;
					view.ToolTip = DataSource.Tab4TableList[(int)row].FirstColumn;
					break;
				case "Total Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].SecondColumn;
					break;
				case "Converted Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].ThirdColumn;
					break;
				case "Processed Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].ThirdColumn;
					break;
				case "Failed Counts":
					view.StringValue = DataSource.Tab4TableList[(int)row].ForthColumn;
					break;
				case "Status":
					view.StringValue = DataSource.Tab4TableList[(int)row].FifthColumn;
					break;
				case "Att Removed":
					view.StringValue = DataSource.Tab4TableList[(int)row].ForthColumn;
					break;
				case "Email Id Extracted":
					view.StringValue = DataSource.Tab4TableList[(int)row].ForthColumn;
					break;
				case "Att Extracted":
					view.StringValue = DataSource.Tab4TableList[(int)row].ForthColumn;
					break;

			}
			return view;
		}
	}

}

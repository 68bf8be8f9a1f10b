/*
 * Backs a single-column table of file and folder titles. Tab1TableDataSource holds the Tab1Table
 * rows and reports their count. Tab1TableDelegate reads the same list to fill each cell, so it
 * must be built with the data source instance attached to the table.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	public class Tab1Table
    {
		public string Title { get; set; } = "";
		public Tab1Table() { }
		public Tab1Table(string title)
		{
			this.Title = title;
		}
	}
	public class Tab1TableDataSource : NSTableViewDataSource
	{
		public List<Tab1Table> Tab1TableList = new List<Tab1Table>();
		public Tab1TableDataSource() { }
		public override nint GetRowCount(NSTableView tableView)
		{
			return Tab1TableList.Count;
		}
	}
	public class Tab1TableDelegate : NSTableViewDelegate
	{
		private const string CellIdentifier = "ProdCell";
		private Tab1TableDataSource DataSource;
		public Tab1TableDelegate() { }
		public Tab1TableDelegate(Tab1TableDataSource datasource)
		{
			this.DataSource = datasource;
		}
		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			return true;
		}
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Reuses a view registered under ProdCell when the table has one; otherwise a
			// borderless, read-only text field is built and tagged with that identifier so later
			// calls can reuse it.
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

			// Text is set only for the column titled exactly "Files/ Folders"; in any other column
			// a reused view keeps the text it already held.
			switch (tableColumn.Title)
			{
			case "Files/ Folders":
				view.StringValue = DataSource.Tab1TableList[(int)row].Title;
				view.ToolTip = DataSource.Tab1TableList[(int)row].Title;
				break;
			}
			return view;
		}
	}
}

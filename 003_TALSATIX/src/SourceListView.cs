/*
 * Shows a fixed, flat list of source names in an outline view. Its data source is built from a
 * title array and attached when the view is constructed.
 */
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	// The list of sources on tab 0 that the user picks from (outlet SourceList, action SourceListViewClick:).
	[Register("SourceListView")]
	public class SourceListView : NSOutlineView
	{
		public SourceListDataSource Data = new SourceListDataSource();

		public SourceListView()
		{
			// Data stays reachable as a field, so callers read Items and ItemForRow from the same
			// object the outline draws from.
			DataSource = Data;
		}
	}

	// One source of the list.
	public class SourceListItem : NSObject
	{
		public string Title;

		public SourceListItem(string title)
		{
			Title = title;
		}
	}

	// The sources the code knows, one row each.
	public class SourceListDataSource : NSOutlineViewDataSource
	{
		public List<SourceListItem> Items = new List<SourceListItem>();

		public SourceListDataSource()
		{
			// Row order follows this array, and ItemForRow maps a row straight to this index, so
			// moving a title changes which source a row number means.
			string[] titles =
			{
				"1&1 Mail", "AOL", "AT&T", "Axigen", "Bell", "BlueHost", "Cogeco", "Comcast", "DreamHost", "EarthLink",
				"Exchange Server", "FastMail", "FTP Email Accounts", "G Suite", "Gmail", "GMX", "HostGator", "HostMonster",
				"Hosted Exchange Server", "Hotmail", "iCloud", "IceWarp Cloud", "IMAP Server", "ISP (Internet Service Provider)",
				"NameCheap", "Network Solutions", "Office 365", "Outlook", "Proton Mail", "Rediffmail", "Rogers",
				"Roundcube Webmail", "Shaw", "SiteGround", "SmarterMail", "SquirrelMail Webmail", "Sympatico", "Telus",
				"Verizon", "Videotron", "Webmail", "Yahoo Mail", "Yahoo Small Business Mail", "Yandex", "Yeah",
				"Zimbra Cloud", "Zoho Mail"
			};
			foreach (string title in titles)
			{
				Items.Add(new SourceListItem(title));
			}
		}

		public SourceListItem ItemForRow(int row)
		{
			return Items[row];
		}

		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			// Only the hidden root (null item) has children, which keeps the outline one level
			// deep.
			return item == null ? Items.Count : 0;
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			// The parent is ignored, since only the root is ever asked for children.
			return Items[(int)childIndex];
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return false;
		}

		public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			// Every column shows the same title.
			return (NSString)((SourceListItem)item).Title;
		}
	}
}

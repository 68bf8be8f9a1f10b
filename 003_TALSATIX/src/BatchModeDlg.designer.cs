using Foundation;
using System.CodeDom.Compiler;

namespace MacMBoxExport
{
	[Register ("BatchModeDlg")]
	partial class BatchModeDlg
	{
		[Outlet]
		AppKit.NSBox BatchModeBox { get; set; }

		[Outlet]
		AppKit.NSButton BatchModeBrowse { get; set; }

		[Outlet]
		AppKit.NSButton BatchModeHelp { get; set; }

		[Outlet]
		AppKit.NSTextField BatchModeLabel1 { get; set; }

		[Outlet]
		AppKit.NSTextField BatchModeLabel2 { get; set; }

		[Outlet]
		AppKit.NSButton BatchModeSelectAllCheck { get; set; }

		[Outlet]
		AppKit.NSButton BatchModeSelectAllCheckClick { get; set; }

		[Outlet]
		AppKit.NSTextField BatchModeText { get; set; }

		[Outlet]
		AppKit.NSTableColumn Col1 { get; set; }

		[Outlet]
		AppKit.NSTableColumn Col2 { get; set; }

		[Outlet]
		AppKit.NSTableColumn Col3 { get; set; }

		[Outlet]
		AppKit.NSButton IMAPHostHelp { get; set; }

		[Outlet]
		AppKit.NSTextField IMAPHostText { get; set; }

		[Outlet]
		AppKit.NSTextField IMAPHostValue { get; set; }

		[Outlet]
		AppKit.NSTextField IMAPPortText { get; set; }

		[Outlet]
		AppKit.NSTextField IMAPPortValue { get; set; }

		[Outlet]
		AppKit.NSTableView UserTable { get; set; }

		[Action ("BatchModeBrowseClick:")]
		partial void BatchModeBrowseClick (Foundation.NSObject sender);

		[Action ("BatchModeExitClick:")]
		partial void BatchModeExitClick (Foundation.NSObject sender);

		[Action ("BatchModeHelpClick:")]
		partial void BatchModeHelpClick (Foundation.NSObject sender);

		[Action ("BatchModeNextClick:")]
		partial void BatchModeNextClick (Foundation.NSObject sender);

		[Action ("BatchModeSelectAllClick:")]
		partial void BatchModeSelectAllClick (Foundation.NSObject sender);

		[Action ("IMAPHostHelpClick:")]
		partial void IMAPHostHelpClick (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (BatchModeBox != null) {
				BatchModeBox.Dispose ();
				BatchModeBox = null;
			}

			if (BatchModeBrowse != null) {
				BatchModeBrowse.Dispose ();
				BatchModeBrowse = null;
			}

			if (BatchModeHelp != null) {
				BatchModeHelp.Dispose ();
				BatchModeHelp = null;
			}

			if (BatchModeLabel1 != null) {
				BatchModeLabel1.Dispose ();
				BatchModeLabel1 = null;
			}

			if (BatchModeLabel2 != null) {
				BatchModeLabel2.Dispose ();
				BatchModeLabel2 = null;
			}

			if (BatchModeSelectAllCheck != null) {
				BatchModeSelectAllCheck.Dispose ();
				BatchModeSelectAllCheck = null;
			}

			if (BatchModeSelectAllCheckClick != null) {
				BatchModeSelectAllCheckClick.Dispose ();
				BatchModeSelectAllCheckClick = null;
			}

			if (BatchModeText != null) {
				BatchModeText.Dispose ();
				BatchModeText = null;
			}

			if (Col1 != null) {
				Col1.Dispose ();
				Col1 = null;
			}

			if (Col2 != null) {
				Col2.Dispose ();
				Col2 = null;
			}

			if (Col3 != null) {
				Col3.Dispose ();
				Col3 = null;
			}

			if (UserTable != null) {
				UserTable.Dispose ();
				UserTable = null;
			}

			if (IMAPHostText != null) {
				IMAPHostText.Dispose ();
				IMAPHostText = null;
			}

			if (IMAPHostValue != null) {
				IMAPHostValue.Dispose ();
				IMAPHostValue = null;
			}

			if (IMAPHostHelp != null) {
				IMAPHostHelp.Dispose ();
				IMAPHostHelp = null;
			}

			if (IMAPPortText != null) {
				IMAPPortText.Dispose ();
				IMAPPortText = null;
			}

			if (IMAPPortValue != null) {
				IMAPPortValue.Dispose ();
				IMAPPortValue = null;
			}
		}
	}
}

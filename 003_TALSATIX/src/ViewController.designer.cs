using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	// Designer part of ViewController: the handle constructor, the outlets and actions that no other part declares.
	public partial class ViewController
	{
		public ViewController(IntPtr handle) : base(handle)
		{
		}

		// Controls of the unused folder-migration code (movedrop*).
		[Outlet]
		NSOutlineView OutlineViewTab2 { get; set; }

		[Outlet]
		NSButton btnBrowse { get; set; }

		[Outlet]
		NSButton btnImportExportViewController { get; set; }

		[Outlet]
		NSButton radioFolderMigration { get; set; }

		[Outlet]
		NSTextField textFieldProcessCount { get; set; }

		[Action("SDateClick:")]
		partial void SDateClick(NSObject sender);

		[Action("SelectEmailBackUpClick:")]
		partial void SelectEmailBackUpClick(NSObject sender);

		[Action("SMonthClick:")]
		partial void SMonthClick(NSObject sender);

		[Action("SourceAdminFlagHelpClick:")]
		partial void SourceAdminFlagHelpClick(NSObject sender);

		[Action("SourceListViewClick:")]
		partial void SourceListViewClick(NSObject sender);

		[Action("StartEmailBackupClick:")]
		partial void StartEmailBackupClick(NSObject sender);

		[Action("StopButtonClick:")]
		partial void StopButtonClick(NSObject sender);

		[Action("SYearClick:")]
		partial void SYearClick(NSObject sender);

		[Action("Tab1Box1PassHelpClick:")]
		partial void Tab1Box1PassHelpClick(NSObject sender);

		[Action("Tab1Help1Click:")]
		partial void Tab1Help1Click(NSObject sender);

		[Action("Tab1HostClick:")]
		partial void Tab1HostClick(NSObject sender);

		[Action("Tab1LoginClick:")]
		partial void Tab1LoginClick(NSObject sender);

		[Action("Tab1ResetClick:")]
		partial void Tab1ResetClick(NSObject sender);

		[Action("Tab2Box3HostHelpClick:")]
		partial void Tab2Box3HostHelpClick(NSObject sender);

		[Action("Tab2Box4ACheckClick:")]
		partial void Tab2Box4ACheckClick(NSObject sender);

		[Action("Tab2Box4PCheckClick:")]
		partial void Tab2Box4PCheckClick(NSObject sender);

		[Action("Tab2DefaultFolderClick:")]
		partial void Tab2DefaultFolderClick(NSObject sender);

		[Action("Tab2FilterOptionButtonClick:")]
		partial void Tab2FilterOptionButtonClick(NSObject sender);

		[Action("Tab2StartBackupClick:")]
		partial void Tab2StartBackupClick(NSObject sender);
	}
}

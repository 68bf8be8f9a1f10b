/*
 * A dialog view controller that closes itself when its button action fires, by asking the
 * controller stored in Presentor to dismiss it.
 */
using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	[Register ("CustomDialogController")]
	public class CustomDialogController : NSViewController
	{
		private NSViewController _presentor;
		public CustomDialogController(IntPtr handle) : base (handle)
		{
		}

		public NSViewController Presentor {
			get { return this._presentor; }
			set { this._presentor = value; }
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear();
		}
		[Action("ButtonClick:")]
		void ButtonClick(NSObject sender)
		{
			// Presentor must be assigned by the presenting code before this action fires.
			Presentor.DismissViewController(this);
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}

/*
 * Shows the About dialog. The outlet labels and link buttons are filled from ConstantsDll when the
 * view appears, three actions open the website, support and buy addresses, and the OK action
 * closes the dialog. AwakeFromNib can recolour the product-name label before ViewWillAppear sets
 * its text. The window's close button is hidden, which leaves the OK button as the dialog's own
 * way to close.
 */
using System;
using System.Linq;
using System.Diagnostics;

using Foundation;
using AppKit;
using CoreGraphics;





namespace MacMBoxExport
{
	[Register ("AboutUsDlg")]
	public class AboutUsDlg : AppKit.NSViewController
	{
		#region Constructors

		AppKit.NSViewController _presentor = null;
		public AppKit.NSViewController Presentor
		{
			get { return _presentor; }
			set { _presentor = value; }
		}

		// Called when created from unmanaged code
		public AboutUsDlg (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
		}
		#endregion
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// Takes the nib-defined view size as the preferred size, so whatever presents this
			// controller sizes it to match the layout.
			PreferredContentSize = View.Frame.Size;
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// All steps share one try block with an empty catch, so an exception at any step
			// leaves the later labels with their nib text and nothing is logged.
			try{
				Text4.Title = ConstantsDll.WEBSITEABT;
				Text5.Title = ConstantsDll.SUPPORTURLABT;
				Text6.Title = ConstantsDll.BUYURLABT;
                ProdNameLabelText.StringValue = ConstantsDll.PRODUCTNAMEFORIMAGE1;
                // With the title-bar close button hidden, OkButtonClick is the dialog's own exit;
                // this line needs View.Window to be non-null.
                this.View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
                // Starts from the demo name, so a product type other than "1", "2" or "3" still
                // shows the demo name.
                string prodnameTSP = ConstantsDll.PRODUCTNAMEDEMO;
                if(ConstantsDll.strProdTypeG == "1")    //Demo
                {
                    prodnameTSP = ConstantsDll.PRODUCTNAMEDEMO;
                }
                if (ConstantsDll.strProdTypeG == "2")   //Norma=Standard
                {
                    prodnameTSP = ConstantsDll.STANDARD_PRODUCTNAME;
                }
                if (ConstantsDll.strProdTypeG == "3")   //Pro
                {
                    prodnameTSP = ConstantsDll.PRO_PRODUCTNAME;
                }
                Text1.StringValue = prodnameTSP;
                Text2.StringValue = ConstantsDll.ABOUTUS_COPYRIGHT;
            }
			catch
			{
			}
		}


		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear ();
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			try
			{
                // Only mode value 2 changes the colour; any other value keeps the colour set in
                // the nib.
                if (ConstantsDll.iBKModeG == 2)
                {
                    ProdNameLabelText.TextColor = NSColor.White;
                }
            }
            catch { }
		}

		[Outlet]
		AppKit.NSTextField ProdNameLabelText { get; set; }

		[Outlet]
		AppKit.NSTextField Text1 { get; set; }

		[Outlet]
		AppKit.NSTextField Text2 { get; set; }

		[Outlet]
		AppKit.NSTextField Text3 { get; set; }

		[Outlet]
		AppKit.NSButton Text4 { get; set; }

		[Outlet]
		AppKit.NSButton Text5 { get; set; }

		[Outlet]
		AppKit.NSButton Text6 { get; set; }

		[Action ("AboutBoxURL1:")]
		void AboutBoxURL1 (Foundation.NSObject sender)
		{
			try{
				// All three link actions log failures with the same AUD.001 tag, so the log does
				// not show which link failed.
				Process.Start(ConstantsDll.WEBSITE);
			}
            catch (Exception ex)
            {
                string str = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + str + " in AUD.001 func");
            }
		}

		[Action ("AboutBoxURL2:")]
		void AboutBoxURL2 (Foundation.NSObject sender)
		{
			try{
				Process.Start(ConstantsDll.SUPPORTURL);
			}
            catch (Exception ex)
            {
                string str = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + str + " in AUD.001 func");
            }
		}

		[Action ("AboutBoxURL3:")]
		void AboutBoxURL3 (Foundation.NSObject sender)
		{
			try{
				Process.Start(ConstantsDll.BUYURL);
			}
            catch (Exception ex)
            {
                string str = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + str + " in AUD.001 func");
            }
		}

		[Action ("OkButtonClick:")]
		void OkButtonClick (Foundation.NSObject sender)
		{
			// With no presenting controller the dialog has its own window and that window is
			// closed; otherwise it was presented and is dismissed through the controller that
			// presented it.
			if (this.PresentingViewController == null) {
				this.View.Window.Close ();
			}
			else{
				DismissViewController (this);
			}

		}

		/// <summary>
		/// Disposes each outlet and nulls it, so a second call finds only nulls and does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (ProdNameLabelText != null) {
				ProdNameLabelText.Dispose ();
				ProdNameLabelText = null;
			}

			if (Text1 != null) {
				Text1.Dispose ();
				Text1 = null;
			}

			if (Text2 != null) {
				Text2.Dispose ();
				Text2 = null;
			}

			if (Text3 != null) {
				Text3.Dispose ();
				Text3 = null;
			}

			if (Text4 != null) {
				Text4.Dispose ();
				Text4 = null;
			}

			if (Text5 != null) {
				Text5.Dispose ();
				Text5 = null;
			}

			if (Text6 != null) {
				Text6.Dispose ();
				Text6 = null;
			}
		}
	}
}

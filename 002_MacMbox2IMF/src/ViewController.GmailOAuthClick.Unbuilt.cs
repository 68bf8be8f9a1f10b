/*
 * Handles clicks on the Gmail OAuth checkbox by enabling or disabling the Gmail IMAP and OAuth
 * controls together and storing the choice in the static ConstantsDll.bGmailOAuthDest flag.
 */
using System;
using System.Threading.Tasks; //For Task.Run();
using AppKit;
using Foundation;
using Google.Apis.Util.Store;
using Google.Apis.Auth.OAuth2;
using System.Text; //StringBuilder
using System.ComponentModel; //For BackgroundWorker
using Dropbox.Api;
using Dropbox.Api.Files; //core.cs

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		[Action("GmailOAuthClick:")]
		void GmailOAuthClick(NSObject sender)
		{
			// Any checkbox state other than On, including a mixed state, takes the else branch,
			// which disables both control groups and clears the flag.
			if (GmailOAuthCheck.State == NSCellStateValue.On)
			{
				SetGmailIMAPControl(true);

				SetGmailOauthControl(true);
				ConstantsDll.bGmailOAuthDest = true;
			}
			else
			{
				SetGmailIMAPControl(false);

				SetGmailOauthControl(false);
				ConstantsDll.bGmailOAuthDest = false;
			}
		}
	}
}

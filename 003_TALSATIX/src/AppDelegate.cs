/*
 * Asks the user to confirm before the application quits, unless ConstantsDll.EXIT_STATUS is
 * already 1, and calls GmailOAuthHelper.Dispose when the application terminates. With a main
 * window, the alert's sheet callback dr sets the flag and calls Terminate again, so the second
 * pass returns Now.
 */
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate ()
		{
		}

        public override void DidFinishLaunching(NSNotification notification)
        {
        }

        public override void WillTerminate(NSNotification notification)
        {
            GmailOAuthHelper.Dispose();
        }

        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            if (ConstantsDll.EXIT_STATUS == 1)
            {
                return NSApplicationTerminateReply.Now;
            }

            var alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "Exit Application",
                InformativeText = "Are you sure, you want to exit the application?",
                Icon = NSImage.ImageNamed(NSImageName.Caution)
            };
            alert.AddButton("No");
            alert.AddButton("Exit");

            var window = NSApplication.SharedApplication.MainWindow;
            if (window != null)
            {
                // BeginSheet returns at once, so this pass ends in Cancel and dr performs the exit
                // later.
                alert.BeginSheet(window, dr);
            }
            else
            {
                // 1001 is AppKit's second-button response, the "Exit" button added second.
                if (alert.RunModal() == 1001)
                {
                    return NSApplicationTerminateReply.Now;
                }
            }
            return NSApplicationTerminateReply.Cancel;
        }

        private void dr(NSModalResponse response)
        {
            if ((int)response == 1001)
            {
                // Set before Terminate so the re-entered check quits without showing the alert
                // again.
                ConstantsDll.EXIT_STATUS = 1;
                NSApplication.SharedApplication.Terminate(this);
            }
        }
    }
}

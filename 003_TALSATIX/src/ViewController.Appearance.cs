using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        // Dark appearance: the source tab's help links in green, as the batch dialog shows its links in dark mode
        public void darkmode()
        {
            foreach (NSButton link in new[] { Tab1Box1PassHelp, Tab1Help1, SourceAdminFlagHelp })
            {
                var title = new NSMutableAttributedString(link.Cell.Title);
                title.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Green, new NSRange(0, link.Cell.Title.Length));
                link.Cell.AttributedTitle = title;
            }
        }
    }
}

/*
 * Runs the program through AppSession.Run with scripted commands and checks its printed text. One
 * test covers the opening window and confirmed quitting; the other compares sign-in control
 * visibility after a source row is picked following different earlier rows.
 */
using System.Linq;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The program from main.cs: the main window as the user first sees it, and quitting.
    public class StartTests
    {
        [Fact]
        public void OpensOnTheSourceTabAsDemoAndQuitsOnlyWhenConfirmed()
        {
            // The first quit is answered No, so the next show must still print; the Exit answer
            // then lets the second quit end the run.
            string output = AppSession.Run(
                "show", "show TabView", "show SourceList", "show Tab2Combo",
                "answer No", "quit", "show TabView",
                "answer Exit", "quit");
            Assert.Contains("window: TalsaTix Email Backup (Demo)", output);
            Assert.Contains("TabView: tab \"Source\"", output);
            Assert.Contains("IMAP Server", output);
            Assert.Contains("Tab2Combo: \"PST\"", output);
            Assert.Contains("Exit Application", output);
            int no = output.IndexOf("-> No");
            Assert.True(no > 0 && output.IndexOf("TabView: tab", no) > no, "the program kept running after No");
            Assert.EndsWith("[terminated]", output.TrimEnd());
        }

        // A source row shows the same sign-in panel whether it is the first row picked or follows IMAP Server or Exchange Server.
        [Fact]
        public void SourceRowShowsItsPanelWhateverRowWasPickedBefore()
        {
            string[] panel = { "Tab1Host", "Tab1Port", "Tab1HostBox", "HostExServer", "HostTextExSer", "DomainExServer", "CheckCertExServer" };
            foreach (string row in new[] { "Office 365", "Gmail" })
            {
                // Each earlier row (none, IMAP Server, Exchange Server) gets a fresh session;
                // output lines for panel controls become "name hidden" or "name shown", joined
                // with spaces.
                string[] shown = new[] { "", "IMAP Server", "Exchange Server" }.Select(before => string.Join(" ", AppSession.Run(
                    (before.Length > 0 ? new[] { "row SourceList " + before } : new string[0]).Append("row SourceList " + row)
                    .Concat(panel.Select(c => "show " + c)).ToArray()).Split('\n').Where(l => panel.Any(c => l.StartsWith(c + ":")))
                    .Select(l => l.Split(':')[0] + (l.EndsWith("[hidden]") ? " hidden" : " shown")))).ToArray();
                Assert.StartsWith("Tab1Host hidden Tab1Port hidden Tab1HostBox hidden HostExServer hidden", shown[0]);
                // Picking an earlier row must leave the visibility unchanged.
                Assert.Equal(shown[0], shown[1]);
                Assert.Equal(shown[0], shown[2]);
            }
        }
    }
}

using Xunit;

namespace MacMBoxExport.Tests
{
    // The program from main.cs: the main window as the user first sees it, and quitting.
    public class StartTests
    {
        [Fact]
        public void OpensOnTheSourceTabAsDemoAndQuitsOnlyWhenConfirmed()
        {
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
    }
}

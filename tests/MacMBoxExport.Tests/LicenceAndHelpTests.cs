/*
 * Plays the licence, About, help and saving report dialogs through AppSession.Run and checks the
 * transcript for the expected alerts and texts. Activation attempts always end back in Demo, and
 * AssertStaysDemo checks this after each run by the window title, ConstantsDll.strProdTypeG and
 * the absence of ConfigFile. Links are checked through the error log: RunLogged swaps
 * LogDll.ErrorLogged for a collector during the run, and AssertStarted looks for the URL together
 * with its tag.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Activation, licence details, About, help links and alerts, and the saving report, played through the program.
    // The licence helper msapp is the stand-in that always refuses, so every run must end in Demo with no licence file
    // left behind. Keys that pass the local check are computed by the library for the run; none is kept.
    public class LicenceAndHelpTests
    {
        /// <summary>
        /// The address every key in this class is computed for.
        /// </summary>
        const string Email = "user@example.test";

        /// <summary>
        /// The licence file's path, built from the product folders in the shared application data
        /// folder.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, ConstantsDll.CONFIGFILE);

        [Fact]
        public void OnlineActivationWarnsOfEmptyFieldsRefusesAWrongKeyAndShowsMsappsRefusal()
        {
            // Apply is pressed with no fields, then with only the email, then with a key not made
            // for the email, then with keys computed for it with each of the two hash codes.
            var library = new MailboxExporter();
            string output = AppSession.Run(
                "press ActLic", "press Apply",
                "type EmailText " + Email, "press Apply",
                "type LicText 0123456789ABCDEF0123456789ABCDEF", "press Apply",
                "type LicText " + library.GetEncryptedEmail(Email, ConstantsDll.HASHCODE1), "press Apply",
                "type LicText " + library.GetEncryptedEmail(Email, ConstantsDll.HASHCODE2), "press Apply",
                "close", "show");
            Assert.Contains("[alert Warning] Email id is missing. Please enter Email id.", output);
            Assert.Contains("[alert Warning] License key is missing. Please enter License key.", output);
            Assert.Contains("The licence key is not valid for this email address.", output);
            // Splitting on the text and subtracting one counts its occurrences: two occurrences
            // give three parts, so both computed keys are refused.
            Assert.Equal(2, output.Split("This licence key was not found for this product.").Length - 1);
            AssertStaysDemo(output);
        }

        [Fact]
        public void OfflineActivationShowsItsHelpAndMsappsRefusalOfTheRequestAndTheCode()
        {
            // A key computed for the email, so the request step reaches msapp instead of failing
            // the local check.
            string key = new MailboxExporter().GetEncryptedEmail(Email, ConstantsDll.HASHCODE1);
            string output = AppSession.Run(
                "press ActLic", "press Offline activation", "press ?",
                "type EmailText " + Email, "type LicText " + key, "press Apply",
                "press Copy", "press Install", "type #0 NOT-AN-ACTIVATION-CODE", "press Install",
                "close", "show");
            Assert.Contains("[alert Informational] How offline activation works", output);
            Assert.Contains("[alert Warning] Could not create the request code", output);
            Assert.Contains("This licence key was not found for this product.", output);
            // Copy is disabled because no request code was created.
            Assert.Contains("> press Copy\n(disabled: nothing happens)", output);
            Assert.Contains("[alert Warning] Activation code is missing", output);
            Assert.Contains("That activation code is not valid. Please generate a new request code and try again.", output);
            AssertStaysDemo(output);
        }

        [Fact]
        public void LicenceDetailsShowThatNoLicenceIsThereThenMsappsRefusalForTheEvaluationRecord()
        {
            // Checked first because the finally block below deletes ConfigFile; with a licence
            // file already present the test stops before touching it.
            Assert.False(File.Exists(ConfigFile), "a licence file is already on this machine: " + ConfigFile);
            string none = AppSession.Run("menu License Details...", "wait 30");
            Assert.Contains("No activated licence was found on this computer. Activate the product first, then try again.", none);
            try
            {
                // ActivateLic writes the evaluation record that the second run finds, which leads
                // to the refusal shown below.
                Assert.True(new MailboxExporter().ActivateLic(0, Email, "EVALUATION", 0));
                string output = AppSession.Run("menu License Details...", "wait 30", "show");
                Assert.Contains("[alert Warning] License Details", output);
                Assert.Contains("The licence server refused the request. If this continues, please contact support.", output);
                Assert.Contains("window: TalsaTix Email Backup (Demo)", output);
                // The program stays in its Demo state even with the evaluation record present.
                Assert.Equal("1", ConstantsDll.strProdTypeG);
            }
            finally
            {
                File.Delete(ConfigFile);
            }
        }

        [Fact]
        public void AboutShowsTheEditionAndCopyrightAndItsLinksReachProcessStart()
        {
            string[] log;
            // Each link button runs through Process.Start, which is observed in the error log
            // rather than in the transcript.
            string output = RunLogged(out log,
                "menu About TalsaTix Email Backup", "press Text4", "press Support", "press Buy Now", "press OK", "show");
            Assert.Contains("Text1: TalsaTix Email Backup (Demo)", output);
            Assert.Contains("Text2: Copyright © TalsaTix. All rights reserved.", output);
            Assert.Contains("Text4: docs.example", output);
            Assert.Contains("[closed AboutUsDlg]", output);
            // The tag must appear in the same log message as the URL.
            AssertStarted(log, "https://docs.example/", "in AUD.001");
            AssertStarted(log, "https://docs.example/support.html", "in AUD.001");
            AssertStarted(log, "https://licensing.example/buy.html", "in AUD.001");
        }

        [Fact]
        public void HelpLinksOfTheSourceAndDestinationTabsReachProcessStart()
        {
            string[] log;
            // Help buttons on both tabs, switching the source row and destination type so each
            // button is visible when pressed.
            string output = RunLogged(out log,
                "row SourceList Yahoo Mail", "press Tab1Help1", "press Tab1Box1PassHelp",
                "row SourceList IMAP Server", "press Tab1HostHelp", "press SourceAdminFlagHelp",
                "pick Tab2Combo IMAP Server", "press Tab2Box3HostHelp",
                "pick Tab2Combo Zoho Mail", "press DestThrdPartyButton");
            AssertStarted(log, "https://docs.example/help/yahoo-app-password.html", "in VC.T1H1C01");
            AssertStarted(log, "https://docs.example/help/yahoo-app-password.html", "in VC.T1B1PHC01");
            AssertStarted(log, "https://docs.example/help/imap.html", "in VC.T1HC01");
            // The transcript records that the button is hidden and that pressing it does nothing.
            Assert.Contains("> press SourceAdminFlagHelp\n(hidden: nothing happens)", output);
            AssertStarted(log, "https://docs.example/help/imap.html", "in VC.T1H1C01");
            // This link's exception reaches the transcript rather than only the log.
            Assert.Contains("! Win32Exception: An error occurred trying to start process 'https://docs.example/help/zoho-app-password.html'", output);
        }

        [Fact]
        public void HelpAlertsOfTheDestinationAndFiltersTabs()
        {
            string output = AppSession.Run(
                "pick Tab2Combo Google Drive", "press AuthHelp",
                "press Tab3Check1FromHelp", "press Tab3Check1ToHelp", "press Tab3Check1CcHelp", "press Tab3Check1BccHelp",
                "press Tab3Check1SubHelp", "press Tab3Check1BodyHelp", "press Tab3Check1SizeHelp",
                "pick Tab2Combo Delete Email Attachments", "press Tab3AttExtHelp");
            Assert.Contains("Click Authenticate and sign in to your account in the browser. The app then saves the backup there.", output);
            Assert.Contains("[alert Warning] From Help\n  Only messages whose From address contains the text you type are saved.", output);
            Assert.Contains("[alert Warning] To Help", output);
            Assert.Contains("[alert Warning] Cc Help", output);
            Assert.Contains("[alert Warning] Bcc Help", output);
            Assert.Contains("[alert Warning] Subject Help", output);
            Assert.Contains("[alert Warning] Body Help\n  Only messages whose body holds an e-mail address that contains the text you type are saved.", output);
            Assert.Contains("[alert Warning] Size Help\n  Only messages up to the size you enter are saved.", output);
            Assert.Contains("Type the file extensions to use, separated by commas, for example: .txt,.zip", output);
        }

        [Fact]
        public void ViewSavingReportSaysNoReportYetThenOpensTheDesktopReport()
        {
            // Without a report file the menu shows an alert instead of opening anything.
            string none = AppSession.Run("menu View Saving Report");
            Assert.Contains("[alert Informational] No Report Yet", none);
            Assert.Contains("The saving report is created the first time you run a backup. Nothing has been written yet.", none);

            string report = null;
            // The setup callback runs as part of this run, so Desktop is resolved for this
            // session; report is read only after Run returns.
            string output = AppSession.Run(() =>
            {
                report = AppSession.Desktop("TalsaTix", "TalsaTix Email Backup", "SavingLog.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(report));
                File.WriteAllText(report, "Saving report\n");
            }, "menu View Saving Report");
            // The menu opens the report file instead of showing the alert.
            Assert.Contains("[open file] " + report, output);
            Assert.DoesNotContain("No Report Yet", output);
        }

        /// <summary>
        /// Three checks: Demo in the window title, the Demo product type value, and no licence file
        /// written.
        /// </summary>
        static void AssertStaysDemo(string output)
        {
            Assert.Contains("window: TalsaTix Email Backup (Demo)", output);
            Assert.Equal("1", ConstantsDll.strProdTypeG);
            Assert.False(File.Exists(ConfigFile), "a licence file was written: " + ConfigFile);
        }

        // Runs the program with the error log caught: a link that Process.Start cannot open is logged there.
        static string RunLogged(out string[] log, params string[] actions)
        {
            // A concurrent queue, because errors may be logged from threads other than the test's.
            var logged = new ConcurrentQueue<string>();
            Action<string> old = LogDll.ErrorLogged;
            // Replaces the hook for this run only; the earlier hook is kept in old.
            LogDll.ErrorLogged = message => logged.Enqueue(message);
            try
            {
                return AppSession.Run(actions);
            }
            finally
            {
                // Restored in a finally block so the collector never outlives this run, even when
                // Run throws.
                LogDll.ErrorLogged = old;
                log = logged.ToArray();
            }
        }

        /// <summary>
        /// Passes when a single log message holds both the "start process" text with the URL and
        /// the tag.
        /// </summary>
        static void AssertStarted(string[] log, string url, string tag)
        {
            Assert.Contains(log, message => message.Contains("start process '" + url + "'") && message.Contains(tag));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The IMAP Server source (servers/start.sh: alice, bob, carol) in the jobs that are not file backups: address
    // extraction (25), attachment extraction (27) and removal (24), migration to an IMAP account (13), the Demo
    // limits, and source and destination batch mode. Each test starts from freshly seeded mailboxes and seeds them
    // again when it changed one, so that no test depends on the order.
    public class ImapJobsTests : IDisposable
    {
        /// <summary>
        /// A new name per test class instance, so no test sees another test's output; both the
        /// constructor and Dispose work on this path.
        /// </summary>
        readonly string dest = Path.Combine(Path.GetTempPath(), "talsatix-jobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set to true at the start of any test that writes to a server mailbox, before the first
        /// change, so the reseed in Dispose still happens when a later assertion fails.
        /// </summary>
        bool changed;

        /// <summary>
        /// Seeding comes first, so a failing start script stops the test before any output folder
        /// exists.
        /// </summary>
        public ImapJobsTests()
        {
            Seed();
            Directory.CreateDirectory(dest);
        }

        /// <summary>
        /// The output folder is removed recursively with everything the job wrote into it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(dest, true);
            // Tests that only read the server skip the second run of the start script.
            if (changed)
            {
                Seed();
            }
        }

        /// <summary>
        /// Finds the repository root by its servers/start.sh and runs that script, failing the test
        /// when it exits with a nonzero code.
        /// </summary>
        static void Seed()
        {
            string dir = AppContext.BaseDirectory;
            // The search climbs one parent at a time from the test binaries' folder; above the
            // filesystem root GetDirectoryName returns null and Path.Combine then throws
            // ArgumentNullException.
            while (!File.Exists(Path.Combine(dir, "servers", "start.sh")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            // The script path is passed as the argument after the -c command, so bash binds it to
            // $0 and the quoted "$0" keeps a path with spaces whole; all script output is
            // discarded, so only the exit code is checked.
            var start = new ProcessStartInfo("bash", new[] { "-c", "bash \"$0\" >/dev/null 2>&1", Path.Combine(dir, "servers", "start.sh") });
            using (Process script = Process.Start(start))
            {
                script.WaitForExit();
                Assert.Equal(0, script.ExitCode);
            }
        }

        // A run's IMAP connections close only when collected; the server takes 10 of a user at a time.
        static string Run(IEnumerable<string> actions)
        {
            // Collecting and then waiting for finalizers, in this order, lets the previous run's
            // unreachable clients finish closing before this run opens new connections;
            // DemoEditionStopsAtTwentyItems runs three jobs for the same account in a row.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The returned string is the run's transcript of alerts and shown controls that the
            // tests search with Assert.Contains.
            return AppSession.Run(actions.ToArray());
        }

        /// <summary>
        /// Returns the source-tab actions only, without running them; callers append their own
        /// actions, and the final wait makes the following actions start after the login has
        /// finished.
        /// </summary>
        static string[] SignIn(string email, string password)
        {
            return new[] { "row SourceList IMAP Server", "type Tab1Email " + email, "type Tab1Pass " + password, "type Tab1Host 127.0.0.1",
                "type Tab1Port 143", "click Tab1LoginClick:", "wait" };
        }

        // Signs alice (or another account) in, picks the saving type, applies the settings, saves into dest.
        string Job(string type, string[] settings, string email = "alice@example.test", string password = "alice-pass")
        {
            // The choose action comes before the browse click, so the folder picked for the job is
            // dest; the closing show adds the report table to the transcript so tests can match
            // its rows.
            return Run(SignIn(email, password).Concat(new[] { "pick Tab2Combo " + type }).Concat(settings)
                .Concat(new[] { "choose " + dest, "click BrowseButtonClick:", "click Tab2StartBackupClick:", "wait", "show Tab4Table" }));
        }

        /// <summary>
        /// Plain connection with no TLS, matching the seeded server; the caller owns the client and
        /// disposes it, and a wrong password throws from Authenticate.
        /// </summary>
        static ImapClient Open(string email, string password)
        {
            var client = new ImapClient();
            client.Connect("127.0.0.1", 143, SecureSocketOptions.None);
            client.Authenticate(email, password);
            return client;
        }

        /// <summary>
        /// Picks each run of text between "&lt;br/&gt;" and the next tab that holds no '&lt;' and
        /// no tab, in file order; for "&lt;br/&gt;x\t1&lt;br/&gt;y\t2" it returns x then y.
        /// </summary>
        static string[] Addresses(string file)
        {
            return Regex.Matches(File.ReadAllText(file), @"<br/>([^\t<]+)\t").Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Relative paths of all files under the folder, sorted by the default string comparer; the
        /// expected lists in the tests use '/' between folders.
        /// </summary>
        static string[] Files(string dir)
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f)).OrderBy(f => f).ToArray();
        }

        // "only messages with attachments" and "one CSV file": the addresses of alice's four messages with attachments
        [Fact]
        public void ExtractsAddressesOfMessagesWithAttachmentsIntoOneCsv()
        {
            // Both checkboxes must be on; the expected list below holds only the addresses of
            // messages that carry attachments.
            string output = Job("Extract Email Addresses", new[] { "check Tab3ExtractEmailCheck on", "check Tab3ExtractEmailCheck1 on" });
            Assert.Contains("[alert Informational] Conversion Complete\n  Email ID extraction process is completed successfully.", output);
            // Single fails unless the whole output tree holds exactly one file, so a CSV per
            // folder would break this test.
            string csv = Directory.GetFiles(dest, "*", SearchOption.AllDirectories).Single();
            Assert.Equal("EmailAddress.csv", Path.GetFileName(csv));
            // Sorting the extracted addresses makes the comparison independent of the order the
            // job wrote them in.
            Assert.Equal(new[] { "alice@example.test", "bob@example.test", "dave@example.net", "frank@example.com", "grace@example.org", "support@example.com" },
                Addresses(csv).OrderBy(a => a));
        }

        // The same job in another source's worker (Exchange Server, the EWS stand-in's store under dest): each
        // sender and recipient once in the folder's From.csv and To.csv
        [Fact]
        public void ExtractsAddressesFromExchangeSourceOncePerFolder()
        {
            // The previous value is kept so the finally block can put it back for later tests.
            string old = Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("EWS_STANDIN_ROOT", Path.Combine(dest, "ews"));
            try
            {
                // The account folder and its password file are written before GetEWSClient signs
                // in with the same password.
                string box = Path.Combine(dest, "ews", "ex.example.test", "alice@ex.example.test");
                Directory.CreateDirectory(box);
                File.WriteAllText(Path.Combine(box, "account"), "password=alice-ex\n");
                // The client only seeds the Inbox here; the job itself signs in again through the
                // UI.
                var client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient("https://ex.example.test/EWS/Exchange.asmx", "alice@ex.example.test", "alice-ex");
                string inboxUri = client.GetMailboxInfo().RootUri + "/Inbox";
                // Three messages, two of them from the same sender, so the single From.csv entry
                // per sender shows that duplicates are dropped.
                foreach (var (from, subject) in new[] { ("carol@example.test", "One"), ("carol@example.test", "Two"), ("dan@example.test", "Three") })
                {
                    var message = new Aspose.Email.MailMessage { From = new Aspose.Email.MailAddress(from), Subject = subject, Body = subject };
                    message.To.Add(new Aspose.Email.MailAddress("alice@ex.example.test"));
                    client.AppendMessage(inboxUri, message);
                }
                string backup = Path.Combine(dest, "out");
                Directory.CreateDirectory(backup);
                // The EWS source takes its host in HostExServer and has no port field, so SignIn
                // is not reused; no report table is shown because only files are checked.
                string output = Run(new[] { "row SourceList Exchange Server", "type Tab1Email alice@ex.example.test", "type Tab1Pass alice-ex",
                    "type HostExServer ex.example.test", "click Tab1LoginClick:", "wait", "pick Tab2Combo Extract Email Addresses", "choose " + backup,
                    "click BrowseButtonClick:", "click Tab2StartBackupClick:", "wait" });
                Assert.Contains("Email ID extraction process is completed successfully.", output);
                // The job writes one run folder under the chosen output, with a subfolder per
                // mailbox folder.
                string inbox = Path.Combine(Directory.GetDirectories(backup).Single(), "Inbox");
                // Assert.Equal on arrays is ordered, so the senders must appear in the order their
                // messages were appended.
                Assert.Equal(new[] { "carol@example.test", "dan@example.test" }, Addresses(Path.Combine(inbox, "From.csv")));
                Assert.Equal(new[] { "alice@ex.example.test" }, Addresses(Path.Combine(inbox, "To.csv")));
            }
            finally
            {
                // Restored even when an assertion above fails.
                Environment.SetEnvironmentVariable("EWS_STANDIN_ROOT", old);
            }
        }

        // Extensions typed by the user (".pdf,.txt", each one a filter) and a size floor (0.0003 MB) leave the text
        // attachments; the naming popup puts the sender first
        [Fact]
        public void ExtractsAttachmentsByTypedExtensionsAndSizeNamedBySender()
        {
            // The naming pick puts the sender before the attachment name; both the extension
            // filter and the size floor are enabled, and the expected list below holds only .txt
            // files.
            string output = Job("Extract Email Attachments", new[] { "pick Tab2Combo21 From + Attachment name", "check Tab3AttCheck on",
                "check Tab3AttExtCheck on", "check Tab3AttUserDefinedExtCheck on", "type Tab3AttUserDefinedExtCheckEdit .pdf,.txt",
                "check Tab3AttSizeCheck on", "type Tab3AttSizeEdit 0.0003" });
            Assert.Contains("Email attachments extraction process is completed successfully.", output);
            // Single requires the job to have created exactly one run folder in dest.
            string run = Directory.GetDirectories(dest).Single();
            // Names are sender, underscore, attachment name, under the message's folder path,
            // including the nested Projects/2024.
            Assert.Equal(new[] { "INBOX/bob@example.test_notes-1.txt", "INBOX/dave@example.net_notes-3.txt", "Projects/2024/frank@example.com_notes-8.txt",
                "Sent/alice@example.test_notes-6.txt" }, Files(run));
            // Reading one file proves its content is the attachment of the named message, not only
            // that the name is right.
            Assert.StartsWith("Attachment of message 3\n", File.ReadAllText(Path.Combine(run, "INBOX", "dave@example.net_notes-3.txt")));
        }

        // A folder whose UIDs are not its message numbers (the first message moved back in gets UID 5): each message is
        // fetched by its UID and saved once
        [Fact]
        public void SavesEachMessageOfAFolderByItsUid()
        {
            // Set before the mailbox is changed, so Dispose reseeds even if the setup fails.
            changed = true;
            using (ImapClient client = Open("alice@example.test", "alice-pass"))
            {
                // Read-write access is needed for the copy, the flag change and the expunge.
                client.Inbox.Open(FolderAccess.ReadWrite);
                // Copying message 0 into its own folder appends a new copy with a new UID at the
                // end.
                client.Inbox.CopyTo(0, client.Inbox);
                client.Inbox.AddFlags(0, MessageFlags.Deleted, true);
                // Expunging the flagged original leaves four messages whose sequence numbers no
                // longer equal their UIDs, so a job that fetched by sequence number would save a
                // wrong or repeated message.
                client.Inbox.Expunge();
                client.Disconnect(true);
            }
            // Selecting the account and then its four-message INBOX cell limits the job to that
            // folder; the transcript is not needed, only the saved files.
            Job("EML", new[] { "cell Tab2OutlineView alice@example.test", "cell Tab2OutlineView INBOX (4)" });
            // Ordinal sorting gives a fixed order; a message saved twice or left out changes this
            // list.
            Assert.Equal(new[] { "Invoice 2291", "Quarterly report", "Re: Quarterly report", "Team lunch on Friday" },
                Directory.GetFiles(dest, "*.eml", SearchOption.AllDirectories).Select(f => MimeMessage.Load(f).Subject).OrderBy(t => t, StringComparer.Ordinal));
        }

        // Pictures that an HTML body shows (cid:) are no attachments: neither extracted nor removed
        [Fact]
        public void InlinePicturesAreNeitherExtractedNorRemoved()
        {
            // Set before bob's mailbox gets two extra messages, so Dispose restores it.
            changed = true;
            using (ImapClient bob = Open("bob@example.test", "bob-pass"))
            {
                // The first message carries the inline picture and a real attachment, the second
                // only the inline picture.
                foreach (bool withFile in new[] { true, false })
                {
                    var body = new BodyBuilder { HtmlBody = "<p>Logo: <img src=\"cid:logo@example.test\"></p>" };
                    // The linked resource's ContentId equals the cid in the HTML body, which makes
                    // it an inline picture rather than a file attachment.
                    MimeEntity picture = body.LinkedResources.Add("logo.png", new byte[300], new ContentType("image", "png"));
                    picture.ContentId = "logo@example.test";
                    if (withFile)
                        body.Attachments.Add("plan.txt", System.Text.Encoding.ASCII.GetBytes(new string('p', 400)));
                    bob.Inbox.Append(new MimeMessage(new[] { new MailboxAddress("Dan", "dan@example.net") }, new[] { new MailboxAddress("Bob", "bob@example.test") },
                        withFile ? "Plan with logo" : "Logo only", body.ToMessageBody()), MessageFlags.Seen);
                }
            }
            // No settings: the job runs with its default filters.
            Job("Extract Email Attachments", new string[0], "bob@example.test", "bob-pass");
            // Only the text file is extracted, named by the message subject, an underscore and the
            // file name; the inline picture yields no file.
            Assert.Equal(new[] { "INBOX/Plan with logo_plan.txt" }, Files(Directory.GetDirectories(dest).Single()));
            // The removal job runs on the same mailbox; its transcript row for bob's INBOX is
            // checked below.
            string output = Job("Delete Email Attachments", new string[0], "bob@example.test", "bob-pass");
            Assert.Contains("bob@example.test/INBOX | 3 | 3 | 1", output);
        }

        // The attachments are saved first (asked for), then the source messages keep everything but them
        [Fact]
        public void DeletesAttachmentsInTheSourceMailboxAfterSavingThem()
        {
            // Set before the job strips attachments from alice's mailbox on the server.
            changed = true;
            // Tab3AttSaveCheck asks for the attachments to be saved to dest before they are
            // removed from the source.
            string output = Job("Delete Email Attachments", new[] { "check Tab3AttCheck on", "check Tab3AttSaveCheck on" });
            Assert.Contains("Email attachments deletion is completed successfully.", output);
            Assert.Contains("  6: alice@example.test/INBOX | 4 | 4 | 4", output);
            string run = Directory.GetDirectories(dest).Single();
            // Each message with attachments gives one .pdf and one .txt, with no sender or subject
            // prefix in this mode; eight files across three folders.
            Assert.Equal(new[] { "INBOX/notes-1.txt", "INBOX/notes-3.txt", "INBOX/report-1.pdf", "INBOX/report-3.pdf", "Projects/2024/notes-8.txt",
                "Projects/2024/report-8.pdf", "Sent/notes-6.txt", "Sent/report-6.pdf" }, Files(run));
            // A new connection reads the server state after the job has finished.
            using (ImapClient alice = Open("alice@example.test", "alice-pass"))
            {
                foreach (var (folder, subjects) in new[] { ("INBOX", "Invoice 2291|Quarterly report|Re: Quarterly report|Team lunch on Friday"),
                    ("Sent", "Holiday plans|Signed contract"), ("Projects/2024", "Budget 2024") })
                {
                    IMailFolder box = alice.GetFolder(folder);
                    box.Open(FolderAccess.ReadOnly);
                    // Every message of the folder is downloaded by index to inspect its parts.
                    var messages = Enumerable.Range(0, box.Count).Select(i => box.GetMessage(i)).ToList();
                    Assert.Equal(subjects, string.Join("|", messages.Select(m => m.Subject).OrderBy(s => s)));
                    // No message may keep an attachment.
                    Assert.All(messages, m => Assert.Empty(m.Attachments));
                    // The text body is still there, so only the attachment parts were removed.
                    Assert.All(messages, m => Assert.Contains("This is message", m.TextBody));
                }
            }
        }

        // A fixed-host type (Rediffmail) that can't be reached and a wrong password show the failure text; then
        // alice's folders go under a new root folder of bob's account with their flags and dates
        [Fact]
        public void MigratesToImapAccountWithFlagsAndDates()
        {
            // Set before alice's flags change and before bob's account receives the migrated
            // folders.
            changed = true;
            using (ImapClient alice = Open("alice@example.test", "alice-pass"))
            {
                alice.Inbox.Open(FolderAccess.ReadWrite);
                // Single fails unless exactly one INBOX message matches, so the flag changes hit a
                // known message.
                var lunch = alice.Inbox.Search(MailKit.Search.SearchQuery.SubjectContains("Team lunch")).Single();
                // Silent stores ask the server not to send back the new flags; one message becomes
                // unread and flagged, another gets Answered added.
                alice.Inbox.Store(lunch, new StoreFlagsRequest(StoreAction.Remove, MessageFlags.Seen) { Silent = true });
                alice.Inbox.Store(lunch, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Flagged) { Silent = true });
                var invoice = alice.Inbox.Search(MailKit.Search.SearchQuery.SubjectContains("Invoice")).Single();
                alice.Inbox.Store(invoice, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Answered) { Silent = true });
            }
            // Three attempts in one session: the fixed-host type cannot connect, then the IMAP
            // destination with a wrong password fails and the report stays empty, then the right
            // password migrates; each failure is followed by a show of the wait message.
            string output = Run(SignIn("alice@example.test", "alice-pass").Concat(new[] { "pick Tab2Combo Rediffmail",
                "type Tab2Box3EmailEdit bob", "type Tab2Box3PassEdit bob-pass", "click Tab2StartBackupClick:", "wait", "show Tab2WaitMessage2",
                "pick Tab2Combo IMAP Server", "type Tab2Box3EmailEdit bob@example.test", "type Tab2Box3PassEdit wrong", "type Tab2Box3HostEdit 127.0.0.1",
                "type Tab2Box3PortEdit 143", "click Tab2StartBackupClick:", "wait", "show Tab2WaitMessage2", "show Tab4Table",
                "type Tab2Box3PassEdit bob-pass", "click Tab2StartBackupClick:", "wait", "show Tab4Table" }));
            // Exactly two failure texts, one for each failed attempt.
            Assert.Equal(2, Regex.Matches(output, "Tab2WaitMessage2: \"Unable to connect.\"").Count);
            Assert.Contains("Tab4Table: 0 rows", output);
            // Newsletters holds 30 messages, of which the trial copies 25.
            Assert.Contains("This will convert first 25 items in trial edition.", output);
            Assert.Contains("  0: alice@example.test/Newsletters | 30 | 25 | 0", output);
            using (ImapClient bob = Open("bob@example.test", "bob-pass"))
            {
                // The run's root folder is found as a top-level folder whose name starts with the
                // prefix and holds no '/'.
                IMailFolder root = bob.GetFolders(bob.PersonalNamespaces[0]).Single(f => f.FullName.StartsWith("TalsaTix_") && !f.FullName.Contains("/"));
                var counts = new Dictionary<string, int>();
                foreach (string folder in new[] { "INBOX", "Sent", "Projects", "Projects/2024", "Newsletters" })
                {
                    IMailFolder box = bob.GetFolder(root.FullName + "/" + folder);
                    box.Open(FolderAccess.ReadOnly);
                    counts[folder] = box.Count;
                }
                // Dictionary equality checks every key and count, so an extra or missing migrated
                // folder fails.
                Assert.Equal(new Dictionary<string, int> { { "INBOX", 4 }, { "Sent", 2 }, { "Projects", 1 }, { "Projects/2024", 1 }, { "Newsletters", 25 } }, counts);
                IMailFolder inbox = bob.GetFolder(root.FullName + "/INBOX");
                inbox.Open(FolderAccess.ReadOnly);
                // Fetching 0 to -1 covers every message; ToDictionary needs the INBOX subjects to
                // be unique.
                var summaries = inbox.Fetch(0, -1, MessageSummaryItems.Envelope | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate)
                    .ToDictionary(s => s.Envelope.Subject);
                // Recent is masked out because it reflects the server's session, not the copied
                // flags.
                Assert.Equal(MessageFlags.Flagged, summaries["Team lunch on Friday"].Flags & ~MessageFlags.Recent);
                Assert.Equal(MessageFlags.Answered | MessageFlags.Seen, summaries["Invoice 2291"].Flags & ~MessageFlags.Recent);
                Assert.Equal(MessageFlags.Seen, summaries["Quarterly report"].Flags & ~MessageFlags.Recent);
                // The internal dates must match the source exactly, so the migration has to pass
                // each message's date when appending instead of taking the server's time.
                Assert.Equal(new DateTimeOffset(2024, 3, 5, 9, 15, 0, TimeSpan.Zero), summaries["Quarterly report"].InternalDate);
                Assert.Equal(new DateTimeOffset(2025, 1, 10, 17, 45, 0, TimeSpan.Zero), summaries["Invoice 2291"].InternalDate);
            }
        }

        // Trial edition: 20 addresses (25), 20 attachments extracted (27) and removed (24). carol gets 11 more
        // messages with two attachments each first (24 attachments in all)
        [Fact]
        public void DemoEditionStopsAtTwentyItems()
        {
            // Set because carol's mailbox gets eleven more messages and then loses attachments.
            changed = true;
            string output = Job("Extract Email Addresses", new string[0]);
            Assert.Contains("This will extract first 20 email IDs from emails in trial edition.", output);
            // The cap counts addresses across every CSV file written, not per file.
            Assert.Equal(20, Directory.GetFiles(dest, "*.csv", SearchOption.AllDirectories).Sum(f => Addresses(f).Length));
            Assert.Contains("  6: alice@example.test/INBOX | 4 | 2 | 5", output);

            // Carol's mailbox then holds 13 messages and 24 attachments, more than the 20 the
            // trial handles.
            using (ImapClient carol = Open("carol@example.test", "carol-pass"))
            {
                for (int i = 1; i <= 11; i++)
                {
                    var body = new BodyBuilder { TextBody = "Files " + i };
                    body.Attachments.Add("a-" + i + ".txt", System.Text.Encoding.ASCII.GetBytes("first file " + i));
                    body.Attachments.Add("b-" + i + ".txt", System.Text.Encoding.ASCII.GetBytes("second file " + i));
                    var message = new MimeMessage(new[] { new MailboxAddress("Dan", "dan@example.net") }, new[] { new MailboxAddress("Carol", "carol@example.test") },
                        "Files " + i, body.ToMessageBody());
                    carol.Inbox.Append(message, MessageFlags.Seen);
                }
            }
            // Emptying dest makes the count below include only this run's files.
            Directory.Delete(dest, true);
            Directory.CreateDirectory(dest);
            output = Job("Extract Email Attachments", new string[0], "carol@example.test", "carol-pass");
            Assert.Contains("This will extract first 20 attachments from emails in trial edition.", output);
            // 20 of the 24 attachments are extracted, each as one file.
            Assert.Equal(20, Files(dest).Length);

            output = Job("Delete Email Attachments", new string[0], "carol@example.test", "carol-pass");
            Assert.Contains("This will remove first 20 attachments from emails in trial edition.", output);
            using (ImapClient carol = Open("carol@example.test", "carol-pass"))
            {
                carol.Inbox.Open(FolderAccess.ReadOnly);
                // Removal leaves every message in place: 2 seeded plus 11 appended.
                Assert.Equal(13, carol.Inbox.Count);
                // 24 attachments minus the 20 removed leave 4.
                Assert.Equal(4, Enumerable.Range(0, carol.Inbox.Count).Sum(i => carol.Inbox.GetMessage(i).Attachments.Count()));
            }
        }

        /// <summary>
        /// Loads the CSV through the batch browse button, runs the caller's extra actions while the
        /// account table is shown, then fills host and port and clicks Next.
        /// </summary>
        static string[] SourceBatch(string csv, params string[] pick)
        {
            return new[] { "row SourceList IMAP Server", "check Tab1BatchModeCheck on", "choose " + csv, "click BatchModeBrowseClick:" }.Concat(pick)
                .Concat(new[] { "type IMAPHostValue 127.0.0.1", "type IMAPPortValue 143", "click BatchModeNextClick:", "wait" }).ToArray();
        }

        // Each account of the CSV is saved to EML files in its own folder with its CSV report; bob's wrong password
        // is reported in the summary and the log while the others go on; Next without a CSV warns
        [Fact]
        public void SourceBatchBacksUpEachAccountOfTheCsv()
        {
            string csv = Path.Combine(dest, "accounts.csv");
            File.WriteAllText(csv, "alice@example.test,alice-pass\nbob@example.test,wrong\ncarol@example.test,carol-pass\n");
            string backup = Path.Combine(dest, "backup");
            Directory.CreateDirectory(backup);
            // The first Next comes before any CSV is chosen and produces the No Input alert; close
            // dismisses it before the real batch starts.
            string output = Run(new[] { "row SourceList IMAP Server", "check Tab1BatchModeCheck on", "click BatchModeNextClick:", "close" }
                .Concat(SourceBatch(csv, "show UserTable", "check BatchModeSelectAllCheck on"))
                .Concat(new[] { "show Tab2OutlineView", "pick Tab2Combo EML", "choose " + backup, "click BrowseButtonClick:", "click Tab2StartBackupClick:", "wait" }));
            Assert.Contains("[alert Critical] No Input\n  You have not uploaded csv file", output);
            // Each CSV row appears as a table row whose first column is empty.
            Assert.Contains("UserTable: 3 rows\n  0:  | alice@example.test | alice-pass\n  1:  | bob@example.test | wrong\n  2:  | carol@example.test | carol-pass", output);
            Assert.Contains("  9: carol@example.test\n", output);
            Assert.Contains("Email backup is completed successfully.", output);
            string run = Directory.GetDirectories(backup).Single();
            string[] summary = File.ReadAllLines(Path.Combine(run, "MailboxSummary.csv"));
            // Summary rows are matched by prefix only, so trailing columns may vary.
            Assert.Contains(summary, l => l.StartsWith("alice@example.test,7,2,38,33,0,Completed,"));
            Assert.Contains(summary, l => l.StartsWith("carol@example.test,7,5,3,3,0,Completed,"));
            // The failed account still gets a summary row, with zeros and its failure text, and
            // the other accounts are still saved.
            Assert.Contains(summary, l => l.StartsWith("bob@example.test,0,0,0,0,0,Sign-in failed,mailbox could not be opened (sign-in failed:"));
            Assert.Equal(new[] { "Carol's schedule", "Design review" },
                Directory.GetFiles(Path.Combine(run, "carol@example.test", "INBOX")).Select(f => MimeMessage.Load(f).Subject).OrderBy(s => s));
            Assert.Equal(4, Directory.GetFiles(Path.Combine(run, "alice@example.test", "INBOX"), "*.eml").Length);
            Assert.Contains("INBOX,Completed,2,2,0,", File.ReadAllText(Path.Combine(run, "carol@example.test", "SavingLog.csv")));
            // No folders are written for the account whose sign-in failed.
            Assert.False(Directory.Exists(Path.Combine(run, "bob@example.test", "INBOX")));
            // The failure is also written to the saving log under the desktop.
            Assert.Contains("Login failed for email id: bob@example.test", File.ReadAllText(AppSession.Desktop("TalsaTix", "TalsaTix Email Backup", "SavingLog.txt")));
        }

        // Source accounts alice, bob, carol go to carol, alice and bob (single rows picked); bob's wrong password
        // leaves carol's mailbox reported and the others migrated; Next without a CSV warns
        [Fact]
        public void DestinationBatchMigratesEachMailboxToItsAccount()
        {
            // Set because migrated folders are written into the destination accounts.
            changed = true;
            string sources = Path.Combine(dest, "sources.csv");
            File.WriteAllText(sources, "alice@example.test,alice-pass\nbob@example.test,bob-pass\ncarol@example.test,carol-pass\n");
            string targets = Path.Combine(dest, "targets.csv");
            File.WriteAllText(targets, "carol@example.test,carol-pass\nalice@example.test,alice-pass\nbob@example.test,wrong\n");
            // The target accounts are picked one cell at a time, in the order carol, alice, bob,
            // which pairs them with the sources in CSV order. Host and port are first typed empty
            // and then filled one per Next click, so each missing field raises its own alert
            // before the run starts.
            string output = Run(SourceBatch(sources, "check BatchModeSelectAllCheck on").Concat(new[] { "pick Tab2Combo IMAP Server",
                "check Tab2BatchModeCheck on", "click BatchModeNextClick:", "choose " + targets, "click BatchModeBrowseClick:",
                "cell UserTable carol@example.test", "cell UserTable alice@example.test", "cell UserTable bob@example.test",
                "type IMAPHostValue", "type IMAPPortValue", "click BatchModeNextClick:", "type IMAPHostValue 127.0.0.1", "click BatchModeNextClick:",
                "type IMAPPortValue 143", "click BatchModeNextClick:", "wait" }));
            // The destination batch opens as a sheet.
            Assert.Contains("[sheet DestBatchModeDlg]", output);
            Assert.Contains("[alert Critical] No Input\n  Please select a CSV file with the email addresses and passwords.", output);
            Assert.Contains("[alert Critical] No Input\n  Please enter the IMAP host.", output);
            Assert.Contains("[alert Critical] No Input\n  Please enter the IMAP port.", output);
            Assert.Contains("Email backup is completed successfully.", output);
            // The summary is searched for recursively under the desktop folder and must be the
            // only one there.
            string summary = File.ReadAllText(Directory.GetFiles(AppSession.Desktop("TalsaTix"), "MailboxSummary.csv", SearchOption.AllDirectories).Single());
            Assert.Contains("alice@example.test,carol@example.test,7,2,38,33,0,Completed,", summary);
            Assert.Contains("bob@example.test,alice@example.test,7,6,1,1,0,Completed,", summary);
            Assert.Contains("carol@example.test,bob@example.test,7,7,3,0,0,Sign-in failed,", summary);
            // Carol receives alice's INBOX and the trial-capped Newsletters, and alice receives
            // bob's single INBOX message.
            foreach (var (account, password, folder, count) in new[] { ("carol@example.test", "carol-pass", "INBOX", 4), ("carol@example.test", "carol-pass", "Newsletters", 25),
                ("alice@example.test", "alice-pass", "INBOX", 1) })
            {
                using (ImapClient client = Open(account, password))
                {
                    IMailFolder root = client.GetFolders(client.PersonalNamespaces[0]).Single(f => f.FullName.StartsWith("TalsaTix_") && !f.FullName.Contains("/"));
                    IMailFolder box = client.GetFolder(root.FullName + "/" + folder);
                    box.Open(FolderAccess.ReadOnly);
                    Assert.Equal(count, box.Count);
                }
            }
            using (ImapClient bob = Open("bob@example.test", "bob-pass"))
            {
                // The destination with the wrong password gets no root folder at all.
                Assert.DoesNotContain(bob.GetFolders(bob.PersonalNamespaces[0]), f => f.FullName.StartsWith("TalsaTix_"));
            }
        }
    }
}

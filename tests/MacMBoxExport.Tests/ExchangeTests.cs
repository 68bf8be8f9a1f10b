using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Exchange Server and Hosted Exchange Server, as source and as destination, against the EWSClient stand-in's
    // mailbox store: a temp folder named by EWS_STANDIN_ROOT, seeded through the stand-in's own client.
    // The destination jobs read the local IMAP server (servers/start.sh).
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Used both in the EWS URL and as the first folder level of the store (root/Host/mailbox),
        /// which AssertMigrated reads back directly.
        /// </summary>
        const string Host = "ex.example.test";
        /// <summary>
        /// A GUID makes each test's store distinct, so no test sees another's seeded or migrated
        /// items.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "talsatix-ews-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value from
        /// before this test; Dispose puts it back.
        /// </summary>
        readonly string oldRoot = Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT");

        public ExchangeTests()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_ROOT", root);
            // Each mailbox gets a folder holding an "account" file with its password; the
            // wrong-password tests expect rejection against these values.
            foreach (var (box, password) in new[] { ("alice@ex.example.test", "alice-ex"), ("bob@ex.example.test", "bob-ex") })
            {
                Directory.CreateDirectory(Path.Combine(root, Host, box));
                File.WriteAllText(Path.Combine(root, Host, box, "account"), "password=" + password + "\n");
            }
            var client = EWSClient.GetEWSClient("https://" + Host + "/EWS/Exchange.asmx", "alice@ex.example.test", "alice-ex");
            var info = client.GetMailboxInfo();
            for (int i = 1; i <= 3; i++)
            {
                client.AppendMessage(info.RootUri + "/Inbox", Mail("carol@example.test", "Inbox note " + i));
            }
            // Projects itself gets no message, so it lists as "Projects (0)" while its child 2024
            // lists as "(1)".
            var projects = client.CreateFolder(info.RootUri, "Projects");
            client.AppendMessage(client.CreateFolder(projects.Uri, "2024").Uri, Mail("dan@example.test", "Plan 2024"));
            var contact = new MapiContact { Subject = "Erin Example" };
            contact.NameInfo.DisplayName = "Erin Example";
            contact.ElectronicAddresses.Email1 = new MapiContactElectronicAddress("Erin Example", "SMTP", "erin@example.test");
            client.CreateItem(info.ContactsUri, contact);
            // No folder URI is given, yet the login test expects "Calendar (1)", so the
            // appointment lands in Calendar.
            client.CreateAppointment(new Appointment("Room 1", new DateTime(2025, 3, 5, 9, 0, 0), new DateTime(2025, 3, 5, 10, 0, 0),
                new MailAddress("alice@ex.example.test"), new MailAddressCollection()) { Summary = "Review meeting" });
            client.CreateItem(info.TasksUri, new MapiTask { Subject = "File report", Body = "by Friday" });
            // From here on the client acts as bob, so the following GetMailboxInfo returns bob's
            // root. Bob's only item is this one Inbox message, which matches "Inbox (1)" with
            // zeros elsewhere in the hosted test.
            client.ImpersonateUser(ItemChoice.PrimarySmtpAddress, "bob@ex.example.test");
            client.AppendMessage(client.GetMailboxInfo().RootUri + "/Inbox", Mail("dan@example.test", "Bob inbox"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EWS_STANDIN_ROOT", oldRoot);
            // The recursive delete also takes the backup folder that Backup creates under root.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The body is derived from the subject ("Plan 2024" gives "Plan 2024 body"), and every
        /// message is addressed to alice.
        /// </summary>
        static MailMessage Mail(string from, string subject)
        {
            var message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = subject + " body" };
            message.To.Add(new MailAddress("alice@ex.example.test"));
            return message;
        }

        /// <summary>
        /// An empty server still yields the action "type HostExServer " with nothing after it,
        /// which is how the first test leaves the host blank.
        /// </summary>
        static string[] SourceLogin(string source, string user, string password, string server)
        {
            return new[] { "row SourceList " + source, "type Tab1Email " + user, "type Tab1Pass " + password, "type HostExServer " + server };
        }

        [Fact]
        public void SourceLoginWarnsOfEmptyServerRefusesWrongPasswordThenListsTheFolders()
        {
            // Three login attempts in one session: a blank host gives the "Host is missing" alert,
            // the wrong password gives the HTTP 401 alert, and the right password lists the tree.
            // The tree has 8 rows: the mailbox row plus seven folders, with 2024 listed right
            // after Projects.
            string output = AppSession.Run(SourceLogin("Exchange Server", "alice@ex.example.test", "wrong", "")
                .Concat(new[] { "click Tab1LoginClick:", "type HostExServer " + Host, "click Tab1LoginClick:", "wait",
                    "type Tab1Pass alice-ex", "click Tab1LoginClick:", "wait", "show Tab2OutlineView" }).ToArray());
            Assert.Contains("[alert Warning] Host is missing\n  You have not entered host details.", output);
            Assert.Contains("[alert Warning] Exchange Server\n  Exchange EWS rejected the username or password (HTTP 401).", output);
            Assert.Contains("Tab2OutlineView: 8 rows\n  0: alice@ex.example.test\n  1: Calendar (1)\n  2: Contacts (1)\n  3: Deleted Items (0)\n"
                + "  4: Inbox (3)\n  5: Projects (0)\n  6: 2024 (1)\n  7: Tasks (1)", output);
        }

        // The admin lists the server's mailboxes (GetSearchableMailboxes over HTTPS, so the self-signed certificate is
        // let through), keeps bob's, and Next opens bob's mailbox by impersonation.
        [Fact]
        public void HostedAdminListsMailboxesAndOpensTheChosenOne()
        {
            // The admin and certificate boxes are checked before login. The first listing has the
            // Admin row plus both mailboxes, and the second listing shows only bob's mailbox and
            // its folders.
            string output = AppSession.Run(SourceLogin("Hosted Exchange Server", "alice@ex.example.test", "alice-ex", Host)
                .Concat(new[] { "check CheckAdExServer on", "check CheckCertExServer on", "click Tab1LoginClick:", "wait",
                    "show Tab2OutlineView", "cell Tab2OutlineView alice@ex.example.test", "click Tab2StartBackupClick:", "wait",
                    "show Tab2OutlineView" }).ToArray());
            Assert.Contains("Tab2OutlineView: 3 rows\n  0: Admin (alice@ex.example.test)\n  1: alice@ex.example.test\n  2: bob@ex.example.test", output);
            Assert.Contains("Tab2OutlineView: 7 rows\n  0: Admin (alice@ex.example.test)\n  1: bob@ex.example.test\n  2: Calendar (0)\n"
                + "  3: Contacts (0)\n  4: Deleted Items (0)\n  5: Inbox (1)\n  6: Tasks (0)", output);
        }

        // Signs alice in to Exchange Server and saves her mailbox as the type; the run's folder is returned in run.
        string Backup(string type, out string run)
        {
            // The destination sits under root, so each test's backups are removed with the store.
            string dest = Path.Combine(root, "backup");
            Directory.CreateDirectory(dest);
            string output = AppSession.Run(SourceLogin("Exchange Server", "alice@ex.example.test", "alice-ex", Host)
                .Concat(new[] { "click Tab1LoginClick:", "wait", "pick Tab2Combo " + type, "choose " + dest, "click BrowseButtonClick:",
                    "click Tab2StartBackupClick:", "wait", "show Tab4Table" }).ToArray());
            // Single throws unless the backup created exactly one run folder.
            run = Directory.GetDirectories(dest).Single();
            return output;
        }

        [Fact]
        public void BacksUpMailboxToEmlFilesWithContactsCalendarAndTasks()
        {
            string output = Backup("EML", out string run);
            Assert.Contains("[alert Informational] Conversion Complete", output);
            // Deleted Items and the empty Projects folder are not among the checked rows; each
            // checked row's counts match the seeded items.
            foreach (string row in new[] { "Calendar | 1 | 1 | 0", "Contacts | 1 | 1 | 0", "Inbox | 3 | 3 | 0", "Projects/2024 | 1 | 1 | 0", "Tasks | 1 | 1 | 0" })
            {
                Assert.Contains("alice@ex.example.test/" + row, output);
            }
            // The file order from Directory.GetFiles is not specified, so the subjects are sorted
            // before comparing.
            Assert.Equal(new[] { "Inbox note 1", "Inbox note 2", "Inbox note 3" },
                Directory.GetFiles(Path.Combine(run, "Inbox"), "*.eml").Select(f => MimeKit.MimeMessage.Load(f).Subject).OrderBy(s => s));
            Assert.Equal("Plan 2024", MimeKit.MimeMessage.Load(Directory.GetFiles(Path.Combine(run, "Projects", "2024")).Single()).Subject);
            // The contact is saved as a message whose single attachment holds the vCard; the cast
            // throws if that attachment is not a TextPart.
            var card = (MimeKit.TextPart)MimeKit.MimeMessage.Load(Directory.GetFiles(Path.Combine(run, "Contacts")).Single()).Attachments.Single();
            Assert.Contains("EMAIL;TYPE=INTERNET:erin@example.test", card.Text);
            Assert.Contains("SUMMARY:Review meeting", File.ReadAllText(Directory.GetFiles(Path.Combine(run, "Calendar")).Single()));
            var task = MimeKit.MimeMessage.Load(Directory.GetFiles(Path.Combine(run, "Tasks")).Single());
            Assert.Equal("File report", task.Subject);
            // Trim allows for line endings around the saved body text.
            Assert.Equal("by Friday", task.TextBody.Trim());
        }

        // CSV: one file a folder, its header line and a row a message
        [Fact]
        public void BacksUpMailboxToCsvFiles()
        {
            Assert.Contains("alice@ex.example.test/Inbox | 3 | 3 | 0", Backup("CSV", out string run));
            foreach (var (folder, subjects) in new[] { ("Inbox", new[] { "Inbox note 1", "Inbox note 2", "Inbox note 3" }), ("Projects/2024", new[] { "Plan 2024" }) })
            {
                // The CSV file takes the last segment of the folder path as its name, so
                // "Projects/2024" is read from Projects/2024/2024.csv.
                using (var csv = new Microsoft.VisualBasic.FileIO.TextFieldParser(Path.Combine(run, folder, Path.GetFileName(folder) + ".csv")) { HasFieldsEnclosedInQuotes = true })
                {
                    csv.SetDelimiters(",");
                    // The first ReadFields call returns the header line, and field 1 is the
                    // Subject column.
                    Assert.Equal("Subject", csv.ReadFields()[1]);
                    var rows = new System.Collections.Generic.List<string>();
                    while (!csv.EndOfData)
                        rows.Add(csv.ReadFields()[1]);
                    // Row order is not asserted, only the set of subjects.
                    Assert.Equal(subjects, rows.OrderBy(s => s));
                }
            }
        }

        // IMAP Server (alice@example.test) into bob's mailbox as Exchange Server (22), the first try with a wrong
        // password; then into alice's as Hosted Exchange Server (26) with the certificate and impersonation boxes on
        // (no field names another target mailbox, so the signed-in one is written).
        [Fact]
        public void MigratesImapMailboxIntoExchangeMailbox()
        {
            string[] imap = { "row SourceList IMAP Server", "type Tab1Email alice@example.test", "type Tab1Pass alice-pass",
                "type Tab1Host 127.0.0.1", "type Tab1Port 143", "click Tab1LoginClick:", "wait" };
            // The first start uses a wrong password and must alert. The password is then retyped
            // in the same session and the job started again.
            string output = AppSession.Run(imap.Concat(new[] { "pick Tab2Combo Exchange Server", "type Tab2Box4EmailEdit bob@ex.example.test",
                "type Tab2Box4PassEdit wrong", "type Tab2Box4ServerEdit " + Host, "click Tab2StartBackupClick:", "wait",
                "type Tab2Box4PassEdit bob-ex", "click Tab2StartBackupClick:", "wait", "show Tab4Table" }).ToArray());
            Assert.Contains("[alert Warning] Exchange Server\n  Exchange auth was rejected.", output);
            AssertMigrated(output, "bob@ex.example.test");

            // A fresh AppSession with a new HOME, but the same store, because this is the same
            // test instance. AssertMigrated's Single therefore needs exactly one TalsaTix_ run
            // folder in alice's mailbox, besides her seeded items.
            output = AppSession.Run(imap.Concat(new[] { "pick Tab2Combo Hosted Exchange Server", "check Tab2Box4ACheck on", "check Tab2Box4PCheck on",
                "type Tab2Box4EmailEdit alice@ex.example.test", "type Tab2Box4PassEdit alice-ex", "type Tab2Box4ServerEdit " + Host,
                "click Tab2StartBackupClick:", "wait", "show Tab4Table" }).ToArray());
            Assert.Contains("Tab2Box4PCheck: On", output);
            AssertMigrated(output, "alice@ex.example.test");
        }

        // Every source folder that had messages copied is a folder of the run's root folder holding as many messages.
        void AssertMigrated(string output, string mailbox)
        {
            Assert.Contains("[alert Informational] Conversion Complete", output);
            string run = Directory.GetDirectories(Path.Combine(root, Host, mailbox), "TalsaTix_*").Single();
            var rows = Regex.Matches(output, @"\n  \d+: alice@example\.test/(.+) \| (\d+) \| (\d+) \| 0").Cast<Match>()
                .Where(m => m.Groups[3].Value != "0").ToList();
            Assert.Contains(rows, m => m.Groups[1].Value == "INBOX" && m.Groups[3].Value == "4");
            Assert.Contains(rows, m => m.Groups[1].Value == "Projects/2024" && m.Groups[3].Value == "1");
            foreach (Match row in rows)
            {
                // For each kept row, the run folder with the same path must hold exactly that many
                // .eml files; the INBOX row above, for example, needs 4.
                Assert.Equal(int.Parse(row.Groups[3].Value), Directory.GetFiles(Path.Combine(run, row.Groups[1].Value), "*.eml").Length);
            }
            // At least one migrated INBOX message must carry the subject "Quarterly report".
            Assert.Contains("Quarterly report", Directory.GetFiles(Path.Combine(run, "INBOX")).Select(f => MimeKit.MimeMessage.Load(f).Subject));
        }
    }
}

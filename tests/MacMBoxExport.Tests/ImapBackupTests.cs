/*
 * Drives the whole program through AppSession.Run with scripted action strings against a local
 * IMAP server. It then checks the printed transcript, the files written under a fresh temporary
 * folder, and the saving log on the desktop. Each script is built from SignIn, then the
 * folder-ticking and settings steps of SaveThen, then the actions that start the run, wait for it
 * and print the progress grid. Saved files are read back per format by Subjects, Mbox and PdfText,
 * which return ordinal-sorted subject lists for comparison with fixed arrays. The constructor
 * creates the destination and Dispose removes it, so RunFolder can expect exactly one run folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;
using MimeKit;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace MacMBoxExport.Tests
{
    // The generic IMAP Server source (alice@example.test on the local server, servers/start.sh) saved to files:
    // sign-in, each saving type 0-12 read back with a reader of its format, naming, filters, stop, the progress grid
    // and saving log, and the Demo limit.
    public class ImapBackupTests : IDisposable
    {
        /// <summary>
        /// The four INBOX subjects already in ordinal order, as Subjects returns them: 'I' &lt; 'Q'
        /// &lt; 'R' &lt; 'T', so 'Re: Quarterly report' follows 'Quarterly report'.
        /// </summary>
        static readonly string[] Inbox = { "Invoice 2291", "Quarterly report", "Re: Quarterly report", "Team lunch on Friday" };
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, giving each test instance its
        /// own destination folder.
        /// </summary>
        readonly string dest = Path.Combine(Path.GetTempPath(), "talsatix-imap-" + Guid.NewGuid().ToString("N"));

        public ImapBackupTests()
        {
            // The folder must exist before a script's "choose" step names it and before Dispose
            // deletes it.
            Directory.CreateDirectory(dest);
        }

        public void Dispose()
        {
            // The recursive delete removes the run folders and everything the program wrote; it
            // throws if a test has already removed dest itself.
            Directory.Delete(dest, true);
        }

        // Runs the program. The IMAP connections of earlier runs in this process are let go first: the server takes a
        // limited number of connections of a user at a time, and a run's connections close only when collected.
        static string Run(string[] actions)
        {
            // WaitForPendingFinalizers after Collect lets the finalizers of unreachable connection
            // objects finish before the next session opens new connections.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return AppSession.Run(actions);
        }

        static string[] SignIn(string email = "alice@example.test", string password = "alice-pass")
        {
            // The trailing "wait" lets sign-in finish before later actions read the folder tree;
            // an empty email or a wrong password drives the failure paths that the first test
            // checks.
            return new[] { "row SourceList IMAP Server", "type Tab1Email " + email, "type Tab1Pass " + password, "type Tab1Host 127.0.0.1",
                "type Tab1Port 143", "click Tab1LoginClick:", "wait" };
        }

        // Signs in, ticks only the given folders of the tree, applies the settings, saves as the type into dest.
        string Save(string type, string[] folders, params string[] settings)
        {
            return SaveThen(type, folders, settings);
        }

        // The same, then the actions after the run.
        string SaveThen(string type, string[] folders, string[] settings, params string[] after)
        {
            // Order matters: the account row is clicked first, then each folder cell, then the
            // settings, the saving type, the destination, start and wait, and only then are the
            // grid and progress bar printed. The first test shows that clicking the account row
            // reports its button Off while a folder row reports On. Actions passed in "after" run
            // once the backup has ended.
            return Run(SignIn().Append("cell Tab2OutlineView alice@example.test").Concat(folders.Select(f => "cell Tab2OutlineView " + f))
                .Concat(settings).Concat(new[] { "pick Tab2Combo " + type, "choose " + dest, "click BrowseButtonClick:", "click Tab2StartBackupClick:",
                    "wait", "show Tab4Table", "show Tab4ProgressBar" }).Concat(after).ToArray());
        }

        /// <summary>
        /// Single throws on zero or several folders, so tests that save twice delete the first run
        /// folder in between.
        /// </summary>
        string RunFolder => Directory.GetDirectories(dest).Single();

        /// <summary>
        /// Ordinal comparison sorts by UTF-16 code unit, so uppercase comes before lowercase
        /// regardless of culture and the expected arrays can be written in one fixed order.
        /// </summary>
        static string[] Sorted(IEnumerable<string> items) => items.OrderBy(s => s, StringComparer.Ordinal).ToArray();

        [Fact]
        public void SignInWarnsOfEmptyEmailShowsFailureOfWrongPasswordThenListsFoldersWithCheckBoxes()
        {
            // One session covers three attempts: an empty email, then a wrong password whose
            // status text is printed, then a good sign-in after which the tree is shown and two
            // cells are clicked.
            string output = Run(SignIn("", "alice-pass").Concat(SignIn("alice@example.test", "wrong")).Append("show Tab1ConnectionStatusText")
                .Concat(SignIn()).Concat(new[] { "show Tab2OutlineView", "cell Tab2OutlineView alice@example.test", "cell Tab2OutlineView INBOX (4)" }).ToArray());
            Assert.Contains("[alert Warning] Email is missing\n  You have not entered email address.", output);
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", output);
            // The tree shows the account row and then each folder with its message count in
            // parentheses; a nested folder such as 2024 gets its own row, and these labels are
            // what the other tests pass to "cell".
            Assert.Contains("Tab2OutlineView: 8 rows\n  0: alice@example.test\n  1: Newsletters (30)\n  2: Trash (0)\n  3: Projects (1)\n  4: 2024 (1)\n"
                + "  5: Sent (2)\n  6: Drafts (0)\n  7: INBOX (4)", output);
            Assert.Contains("> cell Tab2OutlineView alice@example.test\npressed button: Off\n> cell Tab2OutlineView INBOX (4)\npressed button: On", output);
        }

        // Provider rows sign in to the server the library names for them: a fixed host, Yahoo's for its Small Business row,
        // EarthLink's port 143, and for Bell the address's domain. None can be reached from here.
        [Fact]
        public void PresetProviderRowsTryTheirProvidersServer()
        {
            // ConcurrentQueue accepts Enqueue calls from several threads without extra locking, so
            // the hook can be called from whatever thread logs the error.
            var logged = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The previous handler is kept so the finally block restores it even when an assertion
            // fails.
            Action<string> old = LogDll.ErrorLogged;
            LogDll.ErrorLogged = message => logged.Enqueue(message);
            try
            {
                // Each pair is a row label and the host:port expected inside parentheses in a
                // logged error message.
                foreach (var (row, server) in new[] { ("AOL", "imap.aol.com:993"), ("Yahoo Small Business Mail", "imap.mail.yahoo.com:993"),
                    ("EarthLink", "imap.earthlink.net:143"), ("Bell", "imap.bell.net:993") })
                {
                    // Cleared per row so a match cannot come from an earlier row's attempt.
                    logged.Clear();
                    // The same address is typed for every row; only the last row's expected host
                    // is derived from that address's domain.
                    string output = Run(new[] { "row SourceList " + row, "type Tab1Email user@bell.net", "type Tab1Pass secret", "click Tab1LoginClick:",
                        "wait", "show Tab1ConnectionStatusText" });
                    Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", output);
                    Assert.Contains(logged, m => m.Contains("(" + server + ")"));
                }
            }
            finally
            {
                LogDll.ErrorLogged = old;
            }
        }

        // Each saving type, INBOX and Projects/2024 ticked: the files hold the folders' messages, read back by a reader of the format.
        [Theory]
        [InlineData("PST")]
        [InlineData("EML")]
        [InlineData("EMLX")]
        [InlineData("MSG")]
        [InlineData("MBOX")]
        [InlineData("HTML")]
        [InlineData("MHTML")]
        [InlineData("CSV")]
        [InlineData("Thunderbird")]
        [InlineData("OLM")]
        [InlineData("TXT")]
        [InlineData("DOC")]
        [InlineData("PDF")]
        public void SavesTickedFoldersAsSavingType(string type)
        {
            // INBOX and the nested 2024 folder are ticked, but not Projects itself, so the grid
            // has two rows.
            string output = Save(type, new[] { "INBOX (4)", "2024 (1)" });
            Assert.Contains("[alert Informational] Conversion Complete", output);
            // Each grid row reads path | total | converted | failed, and the nested folder is
            // listed first.
            Assert.Contains("Tab4Table: 2 rows\n  0: alice@example.test/Projects/2024 | 1 | 1 | 0\n  1: alice@example.test/INBOX | 4 | 4 | 0", output);
            Assert.Equal(Inbox, Subjects(type, "INBOX"));
            Assert.Equal(new[] { "Budget 2024" }, Subjects(type, "Projects/2024"));
            string run = RunFolder;
            // Beyond the subjects, some formats also get a check of how attachments or page
            // structure are stored.
            switch (type)
            {
                case "MSG":
                    // The file name is the subject plus the date as day-month-year: the naming
                    // test dates this message 2024-03-05, which gives "_05-03-2024". MsgReader
                    // lists its two attachments in this order.
                    using (var msg = new MsgReader.Outlook.Storage.Message(Path.Combine(run, "INBOX", "Quarterly report_05-03-2024.msg")))
                        Assert.Equal(new[] { "notes-1.txt", "report-1.pdf" }, msg.Attachments.Cast<MsgReader.Outlook.Storage.Attachment>().Select(a => a.FileName));
                    break;
                case "CSV":
                    // The header line may begin with a byte order mark, which TrimStart removes
                    // before comparing.
                    Assert.Equal("Date,Subject,Body,From,To,Cc,Attachments,Path", File.ReadLines(Path.Combine(run, "INBOX", "INBOX.csv")).First().TrimStart('\uFEFF'));
                    // Jumps to the shared attachment checks; for CSV, only the attachment folder's
                    // name differs.
                    goto case "DOC";
                case "TXT":
                case "DOC":
                    // CSV writes INBOX_Attachments and TXT and DOC write INBOXAttachments, beside
                    // the INBOX folder. Either folder holds both attachment-bearing messages'
                    // files with the message number in the name.
                    string attachments = Path.Combine(run, type == "CSV" ? "INBOX_Attachments" : "INBOXAttachments");
                    Assert.Equal(new[] { "notes-1.txt", "notes-3.txt", "report-1.pdf", "report-3.pdf" }, Sorted(Directory.GetFiles(attachments).Select(Path.GetFileName)));
                    Assert.StartsWith("Attachment of message 1", File.ReadAllText(Path.Combine(attachments, "notes-1.txt")));
                    break;
                case "OLM":
                    // The OLM output is one zip archive: attachments sit under
                    // Local/INBOX/Attachments, and each message is a Message_ entry.
                    using (ZipArchive olm = ZipFile.OpenRead(Directory.GetFiles(run, "*.olm").Single()))
                    {
                        var report = new MemoryStream();
                        olm.GetEntry("Local/INBOX/Attachments/report-3.pdf").Open().CopyTo(report);
                        // the message's page shows the attachment as a picture of its data, linked, with its size
                        string shown = "<img src=\"data:image/pdf;base64," + Convert.ToBase64String(report.ToArray()) + "\" /> " + report.Length + " bytes</a>";
                        // At least one INBOX message entry must contain that exact markup: the
                        // base64 of the stored attachment bytes followed by their length.
                        Assert.Contains(olm.Entries, e => e.FullName.StartsWith("Local/INBOX/Message_") && new StreamReader(e.Open()).ReadToEnd().Contains(shown));
                    }
                    // Nothing but the .olm archive is written into the run folder.
                    Assert.Single(Directory.GetFileSystemEntries(run));
                    break;
                case "HTML":
                    // The file name is subject_date, here 21-06-2024.
                    string page = File.ReadAllText(Path.Combine(run, "INBOX", "Team lunch on Friday_21-06-2024.htm"));
                    // Each string must occur exactly once, so the page is one HTML document with
                    // the subject label printed once.
                    Assert.Equal(new[] { 1, 1, 1 }, new[] { "Subject:", "<html", "<body" }.Select(s => Regex.Matches(page, s).Count));
                    break;
                case "PDF":
                    using (PdfDocument pdf = PdfReader.Open(Path.Combine(run, "INBOX", "Quarterly report_05-03-2024.pdf"), PdfDocumentOpenMode.Import))
                    {
                        // Embedded files are listed in the catalog's /Names /EmbeddedFiles name
                        // tree; its /Names array alternates name strings with file specifications,
                        // so only the PdfString items are kept.
                        PdfArray names = pdf.Internals.Catalog.Elements.GetDictionary("/Names").Elements.GetDictionary("/EmbeddedFiles").Elements.GetArray("/Names");
                        Assert.Equal(new[] { "notes-1.txt", "report-1.pdf" }, Sorted(names.Elements.OfType<PdfString>().Select(s => s.Value)));
                    }
                    break;
            }
        }

        // The subjects of one folder's saved messages, read from the files of the saving type
        string[] Subjects(string type, string folder)
        {
            string run = RunFolder;
            string dir = Path.Combine(run, folder);
            // GetFiles with a pattern searches only the folder itself, so INBOX does not pick up
            // files of nested folders.
            string[] Files(string pattern) => Directory.GetFiles(dir, pattern);
            // Takes the first capture group of the first match, trims it and decodes HTML
            // entities; when there is no match the group value is empty, so the subject becomes
            // "".
            string First(string text, string pattern) => WebUtility.HtmlDecode(Regex.Match(text, pattern).Groups[1].Value.Trim());
            switch (type)
            {
                case "PST":
                    // The PST output is read as a zip whose entry paths mirror the folders. Only
                    // .eml entries exactly one level below the folder count: for "Projects/2024"
                    // an entry needs two slashes, so "Projects" cannot collect the nested folder's
                    // messages.
                    using (ZipArchive pst = ZipFile.OpenRead(Path.Combine(run, "TalsaTix.pst")))
                        return Sorted(pst.Entries.Where(e => e.FullName.StartsWith(folder + "/") && e.FullName.Count(c => c == '/') == folder.Count(c => c == '/') + 1
                            && e.Name.EndsWith(".eml")).Select(e => MimeMessage.Load(e.Open()).Subject));
                case "EML":
                    return Sorted(Files("*.eml").Select(f => MimeMessage.Load(f).Subject));
                case "MHTML":
                    // A message without an HTML body shows up as "no HTML part" and fails the
                    // comparison.
                    return Sorted(Files("*.eml").Select(f => MimeMessage.Load(f)).Select(m => m.HtmlBody != null ? m.Subject : "no HTML part"));
                case "EMLX":
                    // An EMLX file starts with an ASCII byte count on its own line, followed by
                    // the message. The reader loads exactly that slice and ignores what follows:
                    // for a first line "1234\n" the newline is at index 4, so bytes 5 through 1238
                    // are loaded.
                    return Sorted(Files("*.EMLX").Select(f =>
                    {
                        byte[] data = File.ReadAllBytes(f);
                        int newline = Array.IndexOf(data, (byte)'\n');
                        int length = int.Parse(Encoding.ASCII.GetString(data, 0, newline).Trim());
                        return MimeMessage.Load(new MemoryStream(data, newline + 1, length)).Subject;
                    }));
                case "MSG":
                    return Sorted(Files("*.msg").Select(f =>
                    {
                        using (var msg = new MsgReader.Outlook.Storage.Message(f))
                            return msg.Subject;
                    }));
                case "MBOX":
                    // The mbox file is named after the last path segment, for example
                    // Projects/2024/2024.mbox.
                    return Mbox(Path.Combine(dir, Path.GetFileName(folder) + ".mbox"));
                case "Thunderbird":
                    // The profile has one top-level .sbd directory, and each parent folder becomes
                    // a ".sbd" directory: "Projects/2024" maps to "Projects.sbd/2024", an mbox
                    // file with no extension.
                    return Mbox(Path.Combine(Directory.GetDirectories(run, "TalsaTix_*.sbd").Single(), folder.Replace("/", ".sbd/")));
                case "HTML":
                    // The subject is the table cell after the "Subject:" label cell; the lazy
                    // match stops at the first closing cell tag.
                    return Sorted(Files("*.htm").Select(f => First(File.ReadAllText(f), "Subject:</td><td>(.*?)</td>")));
                case "CSV":
                    // With HasFieldsEnclosedInQuotes set, commas inside quoted fields such as the
                    // body do not split a record.
                    using (var csv = new TextFieldParser(Path.Combine(dir, Path.GetFileName(folder) + ".csv")) { HasFieldsEnclosedInQuotes = true })
                    {
                        csv.SetDelimiters(",");
                        // The first ReadFields skips the header row, so each later record's column
                        // 1 is Subject, matching the header checked in the CSV case.
                        csv.ReadFields();
                        var subjects = new List<string>();
                        while (!csv.EndOfData)
                            subjects.Add(csv.ReadFields()[1]);
                        return Sorted(subjects);
                    }
                case "OLM":
                    using (ZipArchive olm = ZipFile.OpenRead(Directory.GetFiles(run, "*.olm").Single()))
                        return Sorted(olm.Entries.Where(e => Regex.IsMatch(e.FullName, "^Local/" + Regex.Escape(folder) + "/Message_\\d+\\.xml$"))
                            .Select(e => First(new StreamReader(e.Open()).ReadToEnd(), "WIDTH: 23px;[^>]*>\\s*(.*?)<div")));
                case "TXT":
                    // "." does not match a newline, so only the rest of the first "Subject:" line
                    // is taken and trimmed.
                    return Sorted(Files("*.txt").Select(f => First(File.ReadAllText(f), "Subject:(.*)")));
                case "DOC":
                    return Sorted(Files("*.doc").Select(f =>
                    {
                        using (ZipArchive doc = ZipFile.OpenRead(f))
                        {
                            // The .doc file is read as a WordprocessingML zip. Its w:t text runs
                            // are joined with newlines, so the match takes only the rest of the
                            // run that holds "Subject:".
                            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                            var text = XDocument.Load(doc.GetEntry("word/document.xml").Open()).Descendants(w + "t").Select(t => t.Value);
                            return First(string.Join("\n", text), "Subject:(.*)");
                        }
                    }));
                case "PDF":
                    // PdfText returns raw content-stream operators, so the subject is read from
                    // the string operand of a Tj that begins "Subject: ".
                    return Sorted(Files("*.pdf").Select(f => First(PdfText(f), "\\(Subject: (.*?)\\) Tj")));
            }
            // Reached only for a type that has no case above.
            throw new ArgumentException(type);
        }

        static string[] Mbox(string path)
        {
            var subjects = new List<string>();
            using (FileStream stream = File.OpenRead(path))
            {
                // In Mbox format the parser splits the stream into messages at their mbox
                // separator lines and stops when IsEndOfStream turns true.
                var parser = new MimeParser(stream, MimeFormat.Mbox);
                while (!parser.IsEndOfStream)
                    subjects.Add(parser.ParseMessage().Subject);
            }
            return Sorted(subjects);
        }

        // The page content streams of a PDF, decoded, as text
        static string PdfText(string path)
        {
            // Opened in Import mode for reading. Each page's Contents array holds references to
            // content streams, whose UnfilteredValue is the decompressed data. Latin-1 maps each
            // byte to one character, and all streams are concatenated in page order.
            using (PdfDocument pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                return string.Concat(pdf.Pages.Cast<PdfPage>().SelectMany(p => p.Contents.Elements.Cast<PdfItem>())
                    .Select(item => Encoding.Latin1.GetString(((PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)item).Value).Stream.UnfilteredValue)));
        }

        [Fact]
        public void NamesFilesByTheChosenPattern()
        {
            // The date uses underscores for the time's colons, and other characters that file
            // names do not allow become spaces. "<address>" therefore turns into " address " after
            // the quoted name, giving two spaces, and "Re: Quarterly report" becomes "Re
            // Quarterly report".
            Save("EML", new[] { "INBOX (4)" }, "pick Tab2Combo2 Date (yyyy-mm-dd hh:mm:ss) + From + Subject");
            Assert.Equal(new[] { "2024-03-05_09_15_00_\"Bob Sender\"  bob@example.test _Quarterly report.eml",
                "2024-06-21_12_30_00_\"Carol Jones\"  carol@example.org _Team lunch on Friday.eml",
                "2025-01-10_17_45_00_\"Dave Miller\"  dave@example.net _Invoice 2291.eml",
                "2025-02-02_08_05_00_\"Bob Sender\"  bob@example.test _Re  Quarterly report.eml" },
                Sorted(Directory.GetFiles(Path.Combine(RunFolder, "INBOX")).Select(Path.GetFileName)));
            // Removed so the next Save leaves a single run folder for RunFolder.
            Directory.Delete(RunFolder, true);

            Save("MSG", new[] { "INBOX (4)" }, "pick Tab2Combo2 Auto Increment");
            // Auto Increment numbers the files from 0 within the folder.
            Assert.Equal(new[] { "0.msg", "1.msg", "2.msg", "3.msg" }, Sorted(Directory.GetFiles(Path.Combine(RunFolder, "INBOX")).Select(Path.GetFileName)));
        }

        /// <summary>
        /// Each case is a list of filter-tab actions and the INBOX subjects expected to survive, in
        /// ordinal order. A 2024 date range plus subject "Quarterly" keeps one message, and a 1 KB
        /// size filter keeps two. Lowercase "quarterly" matches both quarterly messages until the
        /// case-sensitive button is pressed, which leaves none.
        /// </summary>
        public static IEnumerable<object[]> Filters => new[]
        {
            new object[] { new[] { "check Tab3Check1DateRangeCheck on", "pick SYear 2024", "pick EYear 2024", "check Tab3Check1SubCheck on",
                "type Tab3Check1SubText Quarterly" }, new[] { "Quarterly report" } },
            new object[] { new[] { "check Tab3Check1DateRangeCheck on", "pick SYear 2024", "pick SMonth Mar", "pick SDate 5", "pick EYear 2024", "pick EMonth Mar",
                "pick EDate 5" }, new[] { "Quarterly report" } },
            new object[] { new[] { "check Tab3Check1FromCheck on", "type Tab3Check1FromText bob@example.test", "check Tab3Check1ToCheck on", "type Tab3Check1ToText alice@example.test",
                "check Tab3Check1CcCheck on", "type Tab3Check1CcText grace@example.org", "check Tab3Check1BodyCheck on", "type Tab3Check1BodyText support@example.com" },
                new[] { "Quarterly report" } },
            new object[] { new[] { "check Tab3Check1BccCheck on", "type Tab3Check1BccText grace" }, new string[0] },
            new object[] { new[] { "check Tab3Check1SizeCheck on", "type Tab3Check1SizeText 1", "pick Tab3Check1SizePopup KB" },
                new[] { "Re: Quarterly report", "Team lunch on Friday" } },
            new object[] { new[] { "check Tab3Check1SubCheck on", "type Tab3Check1SubText quarterly" }, new[] { "Quarterly report", "Re: Quarterly report" } },
            new object[] { new[] { "check Tab3Check1SubCheck on", "type Tab3Check1SubText quarterly",
                "press Use case sensitive search filter (From, To, Cc, Bcc, Subject, Body)" }, new string[0] },
        };

        // The advance settings of the filter tab keep only the INBOX messages that match all ticked filters.
        [Theory]
        [MemberData(nameof(Filters))]
        public void FiltersNarrowTheSavedMessages(string[] filters, string[] saved)
        {
            // "check Tab3Check1 on" enables the filter section before the case's own settings are
            // applied.
            string output = Save("EML", new[] { "INBOX (4)" }, filters.Prepend("check Tab3Check1 on").ToArray());
            // The total column stays 4; only the converted column shrinks to the number of
            // surviving messages.
            Assert.Contains("alice@example.test/INBOX | 4 | " + saved.Length + " | 0", output);
            Assert.Equal(saved, Subjects("EML", "INBOX"));
        }

        [Fact]
        public void SavesOnlySentWithoutBodiesAndAttachmentsAndKeepsEmptyFolders()
        {
            // Tab3Check2 and its two sub-options give a Sent-only save without bodies or
            // attachments, as the assertions below show.
            string output = Save("EML", new[] { "INBOX (4)", "Sent (2)" }, "check Tab3Check2 on", "check Tab3Check21 on", "check Tab3Check22 on");
            // INBOX keeps its total of 4 but converts 0 and gets no directory on disk.
            Assert.Contains("Tab4Table: 2 rows\n  0: alice@example.test/Sent | 2 | 2 | 0\n  1: alice@example.test/INBOX | 4 | 0 | 0", output);
            Assert.Contains("Folder Name: INBOX\nStatus: Skipped - only the Sent folder is exported", File.ReadAllText(SavingLog()));
            Assert.False(Directory.Exists(Path.Combine(RunFolder, "INBOX")));
            var sent = Directory.GetFiles(Path.Combine(RunFolder, "Sent")).Select(f => MimeMessage.Load(f)).OrderBy(m => m.Subject).ToList();
            Assert.Equal(new[] { "Holiday plans", "Signed contract" }, sent.Select(m => m.Subject));
            Assert.All(sent, m => Assert.Empty(m.Attachments));
            // With bodies dropped, TextBody is null or blank.
            Assert.All(sent, m => Assert.True(string.IsNullOrWhiteSpace(m.TextBody)));
            Directory.Delete(RunFolder, true);

            // With EmptyFolder on, folders with no messages still get a directory, as the check
            // below shows.
            output = Save("EML", new[] { "Trash (0)", "Drafts (0)" }, "check EmptyFolder on");
            Assert.Contains("Tab4Table: 2 rows\n  0: alice@example.test/Trash | 0 | 0 | 0\n  1: alice@example.test/Drafts | 0 | 0 | 0", output);
            Assert.Equal(new[] { "Drafts", "Trash" }, Sorted(Directory.GetDirectories(RunFolder).Select(Path.GetFileName)));
        }

        /// <summary>
        /// A fixed path shared by every run, so each test reads the log right after its own run.
        /// </summary>
        static string SavingLog() => AppSession.Desktop("TalsaTix", "TalsaTix Email Backup", "SavingLog.txt");

        [Fact]
        public void StopEndsTheRunAsAborted()
        {
            // Stop is clicked right after start without clicking any tree cells, and the confirm
            // alert is answered Ok, as the transcript's "-> Ok" shows.
            string output = Run(SignIn().Concat(new[] { "pick Tab2Combo PDF", "choose " + dest, "click BrowseButtonClick:",
                "click Tab2StartBackupClick:", "click StopButtonClick:", "wait", "show Tab4Table" }).ToArray());
            Assert.Contains("[alert Informational] Abort\n  Are you sure, you want to stop ?\n  buttons: Ok | Cancel -> Ok", output);
            Assert.Contains("[alert Informational] Conversion Aborted\n  Email backup conversion aborted. Please check destination folder " + dest + "/", output);
            Assert.DoesNotContain("Conversion Complete", output);
            string log = File.ReadAllText(SavingLog());
            Assert.Contains("Conversion aborted.", log);
            Assert.Contains("ABORTED", log);
            // The converted column is summed over every grid row printed after the stop; that sum
            // must equal the number of PDFs on disk.
            int converted = Regex.Matches(output, @"\n  \d+: alice@example\.test/.+ \| \d+ \| (\d+) \| 0").Sum(m => int.Parse(m.Groups[1].Value));
            Assert.Equal(converted, Directory.GetFiles(dest, "*.pdf", System.IO.SearchOption.AllDirectories).Length);
            // 33 is what a full run would save under the Demo limit: 25 of Newsletters plus 1 + 1
            // + 2 + 4 from the other folders. A smaller count shows the stop took effect.
            Assert.True(converted < 33, converted + " messages saved after the stop");
        }

        [Fact]
        public void ShowsProgressGridWritesSavingLogAndViewSavingReportOpensIt()
        {
            // No settings are applied; "View Saving Report" runs after the backup ends.
            string output = SaveThen("MBOX", new[] { "INBOX (4)", "Projects (1)", "Trash (0)" }, new string[0], "menu View Saving Report");
            // Projects and its nested 2024 are separate rows, each converting its own one message,
            // and the progress bar ends at 100.
            Assert.Contains("Tab4Table: 4 rows\n  0: alice@example.test/Trash | 0 | 0 | 0\n  1: alice@example.test/Projects | 1 | 1 | 0\n"
                + "  2: alice@example.test/Projects/2024 | 1 | 1 | 0\n  3: alice@example.test/INBOX | 4 | 4 | 0\n> show Tab4ProgressBar\nTab4ProgressBar: 100", output);
            string log = File.ReadAllText(SavingLog());
            Assert.Contains("Saving type                     : MBOX\nDestination                     : " + dest, log);
            Assert.Contains("Source                          : IMAP Server\nSource Account                  : alice@example.test", log);
            Assert.Contains("Saving Type: MBOX\n\nFolder Name: Trash\nStatus: Skipped - folder has no messages\n\nFolder Name: Projects\nConverted Messages: 1\n"
                + "Failed Messages: 0\nTotal Messages: 1", log);
            Assert.Contains("Folder Name: INBOX\nConverted Messages: 4\nFailed Messages: 0\nTotal Messages: 4", log);
            // Three of the four rows are processed, with Trash skipped for having no messages; 1 +
            // 1 + 4 gives the 6 converted messages.
            Assert.Contains("Total Folders Processed :3/4\nTotal Folders Skipped :1\nTotal Messages Converted : 6\nTotal Messages Failed : 0", log);
            Assert.Contains("SUCCESS - Conversion ended normally.", log);
            // Without the EmptyFolder setting, the skipped empty folder gets no directory.
            Assert.False(Directory.Exists(Path.Combine(RunFolder, "Trash")));
            // The menu action opens the same log path, reported as an "[open file]" line.
            Assert.Contains("[open file] " + SavingLog(), output);
        }

        [Fact]
        public void DemoSavesTwentyFiveMessagesAFolder()
        {
            // Newsletters holds 30 messages, more than the Demo limit of 25; Sent holds 2.
            string output = Save("MBOX", new[] { "Newsletters (30)", "Sent (2)" });
            // Only 25 of 30 are converted and none count as failed; Sent is under the limit and is
            // saved whole.
            Assert.Contains("Tab4Table: 2 rows\n  0: alice@example.test/Newsletters | 30 | 25 | 0\n  1: alice@example.test/Sent | 2 | 2 | 0", output);
            Assert.Contains("[alert Informational] Trial version\n  This will convert first 25 items in trial edition. Purchase licensed edition for converting all data.", output);
            // Reading the mbox back confirms that exactly 25 messages were written, not just
            // counted in the grid.
            Assert.Equal(25, Mbox(Path.Combine(RunFolder, "Newsletters", "Newsletters.mbox")).Length);
            Assert.Equal(new[] { "Holiday plans", "Signed contract" }, Mbox(Path.Combine(RunFolder, "Sent", "Sent.mbox")));
        }
    }
}

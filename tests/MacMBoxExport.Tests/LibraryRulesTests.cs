/*
 * Tests for MailboxExporter and the LogDll resume file. Most tests load one fixed multipart
 * message from a string and convert it with MapiMessage.FromMailMessage. They then check the
 * saving name, the CSV row, the attachment name and the PDF path. Other tests build files in
 * temporary directories to check the OLM archive, or use a GUID-keyed entry in the shared resume
 * file. The last test reads the type, provider and data-centre tables directly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email;
using Aspose.Email.Mapi;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Rules of the library that the saving jobs rest on: file names, CSV rows, the OLM archive, the resume file, provider and type tables.
    public class LibraryRulesTests
    {
        /// <summary>
        /// The message has one plain-text body holding an address and one attachment, notes.txt,
        /// whose content is "notes". Lines end in CRLF as MIME expects.
        /// </summary>
        private const string Eml =
            "From: Bob Sender <bob@example.test>\r\n" +
            "To: Alice Example <alice@example.test>\r\n" +
            "Cc: Carol <carol@example.org>\r\n" +
            "Subject: Quarterly report\r\n" +
            "Date: Tue, 05 Mar 2024 09:15:00 +0000\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
            "--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nFigures attached, reach me at dave@example.net.\r\n" +
            "--b1\r\nContent-Type: text/plain; name=\"notes.txt\"\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\nnotes\r\n" +
            "--b1--\r\n";

        private static MailMessage Message()
        {
            // ASCII encoding is enough because the message text holds only ASCII characters.
            return MailMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(Eml)));
        }

        /// <summary>
        /// Pattern 0 joins the subject and the day as dd-MM-yyyy. Pattern 5 turns 2024-03-05 09:15
        /// into "2024-03-05-0915". Pattern 9 yields only the number passed in, 7.
        /// </summary>
        [Theory]
        [InlineData(0, "Quarterly report_05-03-2024")]
        [InlineData(5, "2024-03-05-0915")]
        [InlineData(9, "7")]
        public void SavingNameFollowsTheChosenPattern(int pattern, string expected)
        {
            MailMessage mail = Message();
            MapiMessage mapi = MapiMessage.FromMailMessage(mail);
            // Fixing the delivery time keeps the expected date strings independent of how the Date
            // header converts to local time.
            mapi.DeliveryTime = new DateTime(2024, 3, 5, 9, 15, 0);
            Assert.Equal(expected, new MailboxExporter().GetSavingName(mapi, mail, 7, pattern));
        }

        [Fact]
        public void CsvRowHoldsTheMessageFieldsAndSavesItsAttachments()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            MailMessage mail = Message();
            string row = new MailboxExporter().GetCSVStringFromEmail(MapiMessage.FromMailMessage(mail), mail, dir);
            // The trailing comma is trimmed, the row is split on the quoted "," separator and the
            // outer quotes are stripped. This works only while no field itself holds that
            // separator.
            string[] fields = row.TrimEnd(',').Split("\",\"").Select(f => f.Trim('"')).ToArray();
            Assert.Equal("Quarterly report", fields[1]);
            Assert.Contains("Figures attached", fields[2]);
            Assert.Contains("bob@example.test", fields[3]);
            // Each attachment name is followed by a semicolon, even when it is the only one.
            Assert.Equal("notes.txt;", fields[6]);
            // The attachment is written into the given directory under its own name. Trim drops
            // any line break carried over from the MIME part.
            Assert.Equal("notes", File.ReadAllText(Path.Combine(dir, "notes.txt")).Trim());
        }

        [Fact]
        public void CsvFieldDoublesTheQuotesItHolds()
        {
            // The subject is swapped for one holding quotes, so Say "hi" now should appear as "Say
            // ""hi"" now" between separators.
            MailMessage mail = MailMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(Eml.Replace("Subject: Quarterly report", "Subject: Say \"hi\" now"))));
            string row = new MailboxExporter().GetCSVStringFromEmail(MapiMessage.FromMailMessage(mail), mail, Directory.CreateTempSubdirectory().FullName);
            Assert.Contains("\",\"Say \"\"hi\"\" now\",\"", row);
        }

        [Fact]
        public void ShortAttachmentNameKeepsItsNameAndExtension()
        {
            MailMessage mail = Message();
            string name = new MailboxExporter().GetAttName(MapiMessage.FromMailMessage(mail), mail, "a.txt", 1, 0);
            // The name must not fall back to the placeholder text and must keep the .txt
            // extension.
            Assert.DoesNotContain("NoAttachmentName", name);
            Assert.EndsWith(".txt", name);
        }

        // A PDF name that is taken, with its numbered form taken too, gets a further number; the files already saved stay.
        [Fact]
        public void PdfNameNeverReusesASavedFile()
        {
            string dfp = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dfp, "INBOX"));
            File.WriteAllText(Path.Combine(dfp, "INBOX", "x.pdf"), "old");
            File.WriteAllText(Path.Combine(dfp, "INBOX", "x_0.pdf"), "old");
            var exporter = new MailboxExporter();
            // The exporter keeps one count per folder, so an entry is added here before the path
            // is prepared.
            exporter.ConvertedEMailsPerFolderCountList.Add(0);
            string att = "", html = "", pdf = "";
            exporter.PreparePdfExportPaths(ref att, ref html, "x", dfp, "INBOX", ref pdf, 0);
            Assert.Equal("old", File.ReadAllText(Path.Combine(dfp, "INBOX", "x_0.pdf")));
            // The chosen path must differ from both x.pdf and x_0.pdf, so no file exists there
            // yet.
            Assert.False(File.Exists(pdf));
        }

        // The resume file keeps one entry a folder: saving or removing "Projects" leaves "Projects/2024" as it was.
        [Fact]
        public void ResumeEntriesMatchTheWholeFolderKey()
        {
            // A GUID in the key keeps these entries apart from any others in the shared resume
            // file.
            string key = "Office 365,ann@example.test," + Guid.NewGuid().ToString("N");
            // The info file is created before any entry is added.
            LogDll.CreateInfoFile();
            LogDll.AddEntryToInfoFile(key + "/2024", 7);
            LogDll.AddEntryToInfoFile(key, 3);
            LogDll.RemoveEntryFromInfoFile(key);
            int count = 0;
            bool found = false;
            LogDll.FindEntryInInfoFile(key + "/2024", ref count, ref found);
            // Cleanup runs before the asserts, so a failing assert still leaves no entry behind.
            LogDll.RemoveEntryFromInfoFile(key + "/2024");
            Assert.True(found);
            Assert.Equal(7, count);
        }

        [Fact]
        public void OlmArchiveOpensInAZipReader()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string src = Path.Combine(root, "Accounts", "Inbox");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "message_0001.xml"), "<email>Quarterly report</email>");
            File.WriteAllText(Path.Combine(root, "Accounts", "Categories.xml"), "<categories/>");
            string olm = Path.Combine(root, "archive.olm");
            // CreateOLMFile packs the Accounts folder into archive.olm.
            new MailboxExporter().CreateOLMFile(Path.Combine(root, "Accounts"), olm);
            using (ZipArchive zip = ZipFile.OpenRead(olm))
            {
                // EndsWith is used because the test does not fix the path prefix inside the
                // archive. The content must come back unchanged.
                ZipArchiveEntry entry = zip.Entries.Single(e => e.FullName.EndsWith("message_0001.xml"));
                using (var reader = new StreamReader(entry.Open()))
                    Assert.Equal("<email>Quarterly report</email>", reader.ReadToEnd());
                Assert.Contains(zip.Entries, e => e.FullName.EndsWith("Categories.xml"));
            }
        }

        [Fact]
        public void ProviderAndSavingTypeTablesResolve()
        {
            var exporter = new MailboxExporter();
            // Export type names map to numbers: EML is 1, IMAP Server is 13 and Extract Email
            // Addresses is 25.
            Assert.Equal(1, exporter.GetSelectedExportType("EML"));
            Assert.Equal(13, exporter.GetSelectedExportType("IMAP Server"));
            Assert.Equal(25, exporter.GetSelectedExportType("Extract Email Addresses"));
            string email = "alice", host = "", port = "";
            exporter.Tab1LoginProcDll("1&1 Mail", ref email, ref host, ref port, "", "");
            Assert.Equal(("alice@1und1.de", ConstantsDll.ONEAND1_HOST, "993"), (email, host, port));   // a bare name gets the provider's domain
            email = "alice@example.test"; host = ""; port = "";
            // For a plain IMAP server, the host and port passed in come back as given.
            exporter.Tab1LoginProcDll("IMAP Server", ref email, ref host, ref port, "127.0.0.1", "143");
            Assert.Equal(("alice@example.test", "127.0.0.1", "143"), (email, host, port));
            // Zoho's three-letter data-centre locations
            foreach (var (location, domain) in new[] { ("SAU", "sa"), ("POL", "pl"), ("IRL", "ie") })
            {
                string dc = "", mailDc = "";
                // GetDC returns 1 for a known location and sets dc to the two-letter domain, so
                // SAU gives sa.
                Assert.Equal(1, exporter.GetDC(location, ref dc, ref mailDc));
                Assert.Equal(domain, dc);
            }
        }
    }
}

/*
 * Drives the program end to end through AppSession.Run, which plays a script of UI actions ("row",
 * "type", "click", "wait", "show" and so on) in a fresh HOME that an optional callback fills
 * first. Each test checks the printed output text and every message passed to LogDll.ErrorLogged
 * during the run. Cloud sign-ins and uploads are followed only until their call fails, and the
 * asserted status texts, alerts and log call sites show which path each job took. Where a rule can
 * run locally, a LocalService subclass listens on a free loopback port and plays the service, and
 * the test points the static clients in ConstantsDll at it. Static state changed by a test is put
 * back in a finally block, because later tests in the same process read the same fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Office 365 / Outlook / Hotmail, Google, Zoho, Dropbox and Google Drive can't be reached from here. Each job is played
    // from the program's start to its sign-in or upload call, and the call's failure must come out the code's own way.
    // Token files are laid in the fresh HOME as the code writes them. The rules that run locally (Drive folder mapping,
    // the Demo limit, the Graph message request, the admin users CSV) are checked against a local listener that
    // plays the service, through the project's own code.
    public class CloudServiceTests
    {
        /// <summary>
        /// Actions shared by the destination tests: they choose the IMAP source row, fill its
        /// address, password, loopback host and port 143, and press login. The destination tests
        /// append their own steps to a copy of this array through Concat, so the array itself is
        /// never changed.
        /// </summary>
        static readonly string[] ImapSource =
        {
            "row SourceList IMAP Server", "type Tab1Email alice@example.test", "type Tab1Pass alice-pass",
            "type Tab1Host 127.0.0.1", "type Tab1Port 143", "click Tab1LoginClick:", "wait 120"
        };

        [Fact]
        public void Office365OutlookAndHotmailSourcesReachMsalInteractiveSignIn()
        {
            string[] log;
            // Each service row repeats the same steps and ends with a "show", so the status text
            // is printed once per row and Count can tell whether all three rows reached the same
            // failure.
            string output = RunLogged(out log, null,
                "row SourceList Office 365", "type Tab1Email user@contoso.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText",
                "row SourceList Outlook", "type Tab1Email user@outlook.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText",
                "row SourceList Hotmail", "type Tab1Email user@hotmail.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText");
            // Count gives occurrences across the whole output, so three means every row printed
            // the failure, not just one of them.
            Assert.Equal(3, Count(output, "Tab1ConnectionStatusText: \"Unable to connect.\""));
            // The call site in the log ties each failure to the sign-in step that tries to open a
            // browser, so a row that failed earlier with the same status text would lower this
            // count.
            Assert.Equal(3, log.Count(m => m.Contains("linux_xdg_open_failed") && m.Contains("in VC.Tab1ELogin1.003")));
            Assert.DoesNotContain("! ", output);
        }

        [Fact]
        public void Office365AdminSourceOpensTheConsentPageAndStopsWhenSafarisTabsCannotBeRead()
        {
            string[] log;
            // With the admin flag checked the job takes another path: the log must show an 'open'
            // process from one call site, then an 'osascript' process reading the browser's tabs,
            // and then the logged auth failure.
            string output = RunLogged(out log, null,
                "row SourceList Office 365", "check SourceAdminFlag on", "type Tab1Email admin@contoso.example",
                "click Tab1LoginClick:", "wait 200", "show Tab1ConnectionStatusText");
            Assert.Contains(log, m => m.Contains("start process 'open'") && m.Contains("in DL.IL.001"));
            Assert.Contains(log, m => m.Contains("start process 'osascript'") && m.Contains("in GetSafariTabUrls1"));
            // Assert.Contains on a string array looks for an equal element, so the log must hold
            // this message as a whole entry, not inside a longer one.
            Assert.Contains("Auth failed 001", log);
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", output);
        }

        [Fact]
        public void GmailAndGSuiteSourcesReachGoogleSignIn()
        {
            string[] log;
            string output = RunLogged(out log, null,
                "row SourceList Gmail", "type Tab1Email someone@gmail.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText",
                "row SourceList G Suite", "type Tab1Email someone@corp.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText");
            // Both rows must raise the warning alert and both must log the Google authorization
            // address from the same call site, so each row is checked separately through the
            // counts.
            Assert.Equal(2, Count(output, "[alert Warning] Google Sign-in Failed"));
            Assert.Equal(2, Count(output, "Tab1ConnectionStatusText: \"Unable to connect.\""));
            Assert.Equal(2, log.Count(m => m.Contains("https://accounts.google.com/o/oauth2/v2/auth") && m.Contains("in VC.LGOS.001")));
        }

        [Fact]
        public void GSuiteAdminAsksTheTokenServerOrSignsWithTheLocalServiceAccountKey()
        {
            // The same actions run twice in separate homes: first with no key file, then with a
            // service-account key laid in place. The two alert headings tell which branch the
            // admin sign-in took.
            string[] actions = { "row SourceList G Suite", "check SourceAdminFlag on", "type Tab1Email admin@corp.example",
                "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText" };
            string[] log;
            string server = RunLogged(out log, null, actions);
            Assert.Contains("[alert Warning] Google Workspace admin login failed\n  Google Workspace token server not reachable:", server);
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", server);

            // The callback runs before the program starts, with AppSession.Home already naming the
            // fresh home, so the key file is on disk when the admin sign-in looks for it.
            string local = RunLogged(out log, () =>
            {
                string dir = Path.Combine(AppSession.Home, "Library", "Application Support", ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR);
                Directory.CreateDirectory(dir);
                // A newly generated 2048-bit RSA key exported as PKCS#8 PEM gives the JSON a
                // well-formed private_key field, and the expected alert is the one headed by the
                // key rather than the token-server one.
                using (RSA rsa = RSA.Create(2048))
                {
                    File.WriteAllText(Path.Combine(dir, "GoogleWorkspaceKey.json"), JsonSerializer.Serialize(new Dictionary<string, string>
                    {
                        ["type"] = "service_account", ["project_id"] = "example", ["private_key_id"] = "1",
                        ["private_key"] = rsa.ExportPkcs8PrivateKeyPem(), ["client_email"] = "backup@example.iam.gserviceaccount.com",
                        ["client_id"] = "1", ["token_uri"] = "https://oauth2.googleapis.com/token"
                    }));
                }
            }, actions);
            Assert.Contains("[alert Warning] Google Workspace admin login failed\n  Google Workspace key:", local);
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", local);
        }

        [Fact]
        public void ZohoSourceOpensZohosSignInPageAndShowsUnableToConnect()
        {
            string[] log;
            string output = RunLogged(out log, null,
                "row SourceList Zoho Mail", "type Tab1Email someone@zoho.example", "click Tab1LoginClick:", "wait 120", "show Tab1ConnectionStatusText", "show TabView");
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", output);
            Assert.Contains("TabView: tab \"Source\"", output);
            Assert.Contains(log, m => m.Contains("start process 'https://accounts.zoho.com/oauth/v2/auth?response_type=code&client_id=" + ConstantsDll.ZCI));
        }

        [Fact]
        public void Office365OutlookAndHotmailDestinationsReachMsalFromTheImapSource()
        {
            string[] log;
            // The IMAP source steps run first, then each destination is picked in Tab2Combo.
            // Office 365 takes its address in the Tab2Box4 field, while Outlook and Hotmail use
            // Tab2Box3.
            string output = RunLogged(out log, null, ImapSource.Concat(new[]
            {
                "pick Tab2Combo Office 365", "type Tab2Box4EmailEdit me@contoso.example", "click Tab2StartBackupClick:", "wait 120", "show Tab2WaitMessage2",
                "pick Tab2Combo Outlook", "type Tab2Box3EmailEdit me@outlook.example", "click Tab2StartBackupClick:", "wait 120", "show Tab2WaitMessage2",
                "pick Tab2Combo Hotmail", "type Tab2Box3EmailEdit me@hotmail.example", "click Tab2StartBackupClick:", "wait 120", "show Tab2WaitMessage2"
            }).ToArray());
            Assert.Equal(3, Count(output, "Tab2WaitMessage2: \"Unable to connect.\""));
            // Each of the three starts must log an MsalClientException from Tab2EWS_LoginO, and no
            // run may reach the completion alert.
            Assert.Equal(3, log.Count(m => m.Contains("MsalClientException") && m.Contains("Tab2EWS_LoginO")));
            Assert.DoesNotContain("Conversion Complete", output);
        }

        [Fact]
        public void GmailDestinationReachesGoogleSignInAndZohoDestinationItsImapServers()
        {
            string[] log;
            // The Gmail OAuth check is turned off again before Zoho is picked and its password is
            // typed. The log must then show the Gmail start failing at Google's authorization
            // address and the Zoho start failing in its IMAP login.
            string output = RunLogged(out log, null, ImapSource.Concat(new[]
            {
                "pick Tab2Combo Gmail", "check GmailOAuthCheck on", "type Tab2Box3EmailEdit me@gmail.example",
                "click Tab2StartBackupClick:", "wait 120", "show Tab2WaitMessage2", "check GmailOAuthCheck off",
                "pick Tab2Combo Zoho Mail", "type Tab2Box3EmailEdit me@zoho.example", "type Tab2Box3PassEdit app-pass",
                "click Tab2StartBackupClick:", "wait 120", "show Tab2WaitMessage2"
            }).ToArray());
            Assert.Contains("[alert Warning] Google Sign-in Failed", output);
            Assert.Contains(log, m => m.Contains("https://accounts.google.com/o/oauth2/v2/auth") && m.Contains("in VC.LGOA.001"));
            Assert.Contains(log, m => m.Contains("Tab2MailBeeLoginZReDLL") && m.Contains("IMAP Exception 7 Error: Login failed."));
            Assert.Equal(2, Count(output, "Tab2WaitMessage2: \"Unable to connect.\""));
            Assert.DoesNotContain("Conversion Complete", output);
        }

        [Fact]
        public void DropboxSignInFailsAndTheBackupUploadsWithTheSavedTokenToDropbox()
        {
            // A value unlike the default "none", so the assertion after the run shows the program
            // loaded it from the token file.
            const string token = "sl.saved-dropbox-token";
            string[] log;
            string output;
            try
            {
                // The Dropbox token file sits directly under the home's product folders, unlike
                // the Google Workspace key under Library/Application Support. Choosing a folder of
                // 30 items gives the backup something to save. Pressing DestPopupAuth tries a
                // fresh sign-in, which must fail, and the backup then starts anyway.
                output = RunLogged(out log, () =>
                {
                    string dir = Path.Combine(AppSession.Home, ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR);
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, ConstantsDll.DTokFile), token);
                }, ImapSource.Concat(new[]
                {
                    "cell Tab2OutlineView Newsletters (30)", "pick Tab2Combo Dropbox", "press DestPopupAuth", "show DestPopupAuth",
                    "click Tab2StartBackupClick:", "wait 300"
                }).ToArray());
                // ConstantsDll.DAccessCode is static, so it is checked inside the try and set back
                // to "none" in finally, whether or not the run threw.
                Assert.Equal(token, ConstantsDll.DAccessCode);
            }
            finally
            {
                ConstantsDll.DAccessCode = "none";
            }
            Assert.Contains("[alert Warning] Error\n  Authentication failed. Please try again.", output);
            // The trailing line break makes the match exact, so the button must read Off with no
            // further state after it.
            Assert.Contains("DestPopupAuth: \"Authenticate Dropbox\" Off\n", output);
            Assert.Contains(log, m => m.Contains("start process 'open'") && m.Contains("in DBI.GDA.001"));
            // Both the API host and the content host must appear in failures logged by the same
            // upload routine, which shows the upload was tried with the saved token.
            Assert.Contains(log, m => m.Contains("(api.dropboxapi.com:443)") && m.Contains("in DBI.SDS.001"));
            Assert.Contains(log, m => m.Contains("(content.dropboxapi.com:443)") && m.Contains("in DBI.SDS.001"));
            Assert.Contains("[alert Informational] Conversion Complete", output);
            string[] saved = SavedFiles();   // every saved file failed to go up and is still there
            Assert.NotEmpty(saved);
            // Each file left on the Desktop needs a logged failure that names its own path, so no
            // file was skipped without an upload attempt.
            Assert.All(saved, f => Assert.Contains(log, m => m.Contains("in DBI.SDS.001 (" + f + ")")));
        }

        [Fact]
        public void GoogleDriveProfilesKeepTheirTokenFilesAndTheBackupReachesDrive()
        {
            string tokens = null;
            // The name this token file must keep: the check after the run expects it to be the
            // only file left in the token folder.
            const string saved = "me@example.test___Google.Apis.Auth.OAuth2.Responses.TokenResponse-user";
            string[] log;
            string output;
            try
            {
                // The first typed profile has no saved token and the second does. AuthReset is
                // pressed and the profile is picked from the list again before the backup starts.
                output = RunLogged(out log, () =>
                {
                    // As the app leaves them: FileDataStore writes the token of "user", DestPopupAuthClick renames it to profile___file.
                    tokens = Path.Combine(AppSession.Home, ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, ConstantsDll.TokFile);
                    // FileDataStore with fullPath true uses the folder exactly as given.
                    // StoreAsync names the file after the token type's full name plus "-user",
                    // which is the source name of the rename below. Wait blocks because the
                    // callback is synchronous.
                    new FileDataStore(tokens, true).StoreAsync("user", new TokenResponse
                    {
                        AccessToken = "ya29.expired", RefreshToken = "1//saved-refresh", TokenType = "Bearer", ExpiresInSeconds = 3599,
                        Scope = "https://www.googleapis.com/auth/drive.file", IssuedUtc = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc)
                    }).Wait();
                    File.Move(Path.Combine(tokens, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"), Path.Combine(tokens, saved));
                }, ImapSource.Concat(new[]
                {
                    "cell Tab2OutlineView Newsletters (30)", "pick Tab2Combo Google Drive",
                    "type AuthCombo other@example.test", "press DestPopupAuth",
                    "type AuthCombo me@example.test", "press DestPopupAuth", "show AuthCombo", "show DestPopupAuth",
                    "press AuthReset", "pick AuthCombo me@example.test", "press DestPopupAuth", "show AuthCombo",
                    "click Tab2StartBackupClick:", "wait 300"
                }).ToArray());
            }
            finally
            {
                // The Drive service is a static the sign-in may have set, so it is cleared for
                // later tests even when the run throws.
                ConstantsDll.driveServiceG = null;
            }
            // Exactly one authentication failure is allowed across the two DestPopupAuth presses
            // for typed profiles.
            Assert.Equal(1, Count(output, "[alert Warning] Error\n  Authentication failed. Please try again."));
            Assert.Contains(log, m => m.Contains("Failed to launch browser with \"https://accounts.google.com/o/oauth2/v2/auth") && m.Contains("in getCredential"));
            Assert.Contains("AuthCombo: \"\" of [me@example.test] [disabled]", output);   // typed, signed in with its saved token, listed
            Assert.Contains("DestPopupAuth: \"Authenticate Google Drive\" Off [disabled]", output);
            Assert.Contains("AuthCombo: \"me@example.test\" of [me@example.test] [disabled]", output);   // picked again after Reset
            // Only the renamed file may remain: no token file for the other profile and no copy
            // under the library's default name.
            Assert.Equal(new[] { saved }, Directory.GetFiles(tokens).Select(Path.GetFileName).ToArray());
            // A failure logged at the token host from createFolderToDrive shows the backup reached
            // Drive with the stored credential before failing.
            Assert.Contains(log, m => m.Contains("(oauth2.googleapis.com:443)") && m.Contains("in createFolderToDrive"));
            Assert.Contains("[alert Informational] Conversion Complete", output);
            Assert.NotEmpty(SavedFiles());   // nothing went up
        }

        [Fact]
        public void DriveUploadKeepsTheSavedFoldersAndStopsAfterThreeFilesInDemo()
        {
            // A private temporary root holds one run folder named the way the program names its
            // runs. Five files are spread over four saved folders, one of them nested two levels.
            string root = Path.Combine(Path.GetTempPath(), "talsatix-drive-" + Guid.NewGuid().ToString("N"));
            string run = Path.Combine(root, "10-Dec-2026_10-00-00");
            string[] files = { "INBOX/a.eml", "INBOX/b.eml", "Sent/c.eml", "Projects/2024/d.eml", "Projects/e.eml" };
            using (var drive = new FakeDrive())
            {
                try
                {
                    foreach (string f in files)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(run, f)));
                        File.WriteAllText(Path.Combine(run, f), "Subject: " + f + "\r\n\r\nbody\r\n");
                    }
                    // The upload reads where to start and where to map paths from these statics.
                    // lUploadFiles is cleared so entries left by an earlier test don't join this
                    // run.
                    ConstantsDll.strDestRoot = root;
                    ConstantsDll.PathForDropBox = run;
                    ConstantsDll.iLastUpload = 1;   // the end of a run, as the workers call it
                    ConstantsDll.lUploadFiles.Clear();
                    ConstantsDll.driveServiceG = drive.Service;
                    // With five files present, three uploads and two files left on disk show that
                    // the Demo limit ends the run after three and that each uploaded file is
                    // removed locally.
                    Assert.True(GoogleDriveAPIV3Dll.upload());
                    Assert.Equal(3, drive.Uploads.Count);
                    Assert.Equal(2, Directory.GetFiles(run, "*", SearchOption.AllDirectories).Length);
                }
                finally
                {
                    // Reset and cleanup run before the assertions on the fake, which reads only
                    // its own dictionaries after this point.
                    ConstantsDll.driveServiceG = null;
                    Directory.Delete(root, true);
                }
                // Each file went to the Drive folder of its saved folder, under <export>/<run>/...; folders made once.
                foreach (var upload in drive.Uploads)
                {
                    // Uploads is keyed by file name, and the five names are distinct, so Single
                    // finds the local path. PathOf turns the parent id back into a slash path, so
                    // Projects/2024/d.eml must land in the export folder, then the run folder,
                    // then Projects/2024.
                    string f = files.Single(p => Path.GetFileName(p) == upload.Key);
                    Assert.Equal("IxviTraExport/10-Dec-2026_10-00-00/" + Path.GetDirectoryName(f), drive.PathOf(upload.Value));
                }
                // If any folder had been created twice under the same parent, the distinct
                // parent/name pairs would be fewer than the folder entries.
                Assert.Equal(drive.Folders.Values.Select(v => v.Parent + "/" + v.Name).Distinct().Count(), drive.Folders.Count);
                // The export folder has the literal parent "root", which FakeDrive gives when the
                // create request names no parents.
                Assert.Equal("root", drive.Folders.Single(p => p.Value.Name == "IxviTraExport").Value.Parent);
            }
        }

        [Fact]
        public void Office365DestinationRequestIsBuiltFromTheSourceMessage()
        {
            // A two-part message, with an HTML body and a text attachment, so the request must
            // carry the HTML body, the attachment's bytes, and to, cc and from addresses.
            string eml = Path.Combine(Path.GetTempPath(), "talsatix-graph-" + Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllText(eml,
                "From: Alice <alice@example.test>\r\nTo: Bob <bob@example.test>\r\nCc: carol@example.test\r\nSubject: Quarterly report\r\n" +
                "Date: Tue, 05 Mar 2024 09:30:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n" +
                "--b\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<p>See the report.</p>\r\n" +
                "--b\r\nContent-Type: text/plain; name=\"report.txt\"\r\nContent-Disposition: attachment; filename=\"report.txt\"\r\n\r\nfigures\r\n--b--\r\n");
            using (var graph = new FakeGraph())
            {
                try
                {
                    // CreateMessageMSGraph posts through this static client, so pointing it at the
                    // fake routes the request to the loopback listener.
                    ConstantsDll.graphClientTar = graph.Client;
                    // The call is awaited synchronously. FakeGraph answers the first request it
                    // sees with item-1, so this id shows the message was created in one POST.
                    var message = new MailboxExporter().CreateMessageMSGraph(Aspose.Email.MailMessage.Load(eml), false, "folder-7").GetAwaiter().GetResult();
                    Assert.Equal("item-1", message.Id);
                }
                finally
                {
                    ConstantsDll.graphClientTar = null;
                    File.Delete(eml);
                }
                // The POST went to the messages of the folder id passed in, under users/me.
                Assert.Equal("/v1.0/users/me/mailFolders/folder-7/messages", graph.Path);
                JsonElement body = graph.Body.RootElement;
                Assert.Equal("Quarterly report", body.GetProperty("subject").GetString());
                Assert.Equal("html", body.GetProperty("body").GetProperty("contentType").GetString());
                Assert.Contains("See the report.", body.GetProperty("body").GetProperty("content").GetString());
                Assert.Equal("bob@example.test", body.GetProperty("toRecipients")[0].GetProperty("emailAddress").GetProperty("address").GetString());
                Assert.Equal("carol@example.test", body.GetProperty("ccRecipients")[0].GetProperty("emailAddress").GetProperty("address").GetString());
                Assert.Equal("alice@example.test", body.GetProperty("from").GetProperty("emailAddress").GetProperty("address").GetString());
                Assert.False(body.GetProperty("isRead").GetBoolean());   // unread in the source
                JsonElement att = body.GetProperty("attachments")[0];
                Assert.Equal("report.txt", att.GetProperty("name").GetString());
                // contentBytes is base64; decoding gives the attachment text, and Trim drops the
                // line break the MIME part ends with.
                Assert.Equal("figures", Encoding.UTF8.GetString(Convert.FromBase64String(att.GetProperty("contentBytes").GetString())).Trim());
                var props = body.GetProperty("singleValueExtendedProperties").EnumerateArray()
                    .ToDictionary(p => p.GetProperty("id").GetString(), p => p.GetProperty("value").GetString());
                Assert.Equal("1", props["Integer 0xE07"]);   // not a draft
                // The Date header's time must come through as UTC with milliseconds.
                Assert.Equal("2024-03-05T09:30:00.000Z", props["SystemTime 0x39"]);
            }
        }

        // An Exchange contact as the Office 365 destination creates it: its own addresses only, and when its photo can't
        // be saved the contact, made once, is still handed back.
        [Fact]
        public void Office365DestinationContactKeepsItsAddressesWhenItsPhotoFails()
        {
            // The three photo bytes are not JSON, so FakeGraph's parse of the photo PUT throws.
            // That request is answered with 500, while Body still holds the contact POST's JSON.
            var contact = new Aspose.Email.Mapi.MapiContact { ThumbnailPhoto = new List<byte> { 1, 2, 3 } };
            contact.NameInfo.DisplayName = "Ann Lee";
            contact.ElectronicAddresses.Email1 = new Aspose.Email.Mapi.MapiContactElectronicAddress("Ann Lee", "SMTP", "ann@example.test");
            contact.ProfessionalInfo.Title = "Engineer";
            using (var graph = new FakeGraph())
            {
                try
                {
                    ConstantsDll.graphServiceClientTar = graph.Client;
                    // The null-conditional turns a null result into a failed comparison rather
                    // than a NullReferenceException.
                    Assert.Equal("item-1", new MailboxExporter().CreateSingleContact(contact, "contacts-2", false).GetAwaiter().GetResult()?.Id);
                }
                finally
                {
                    ConstantsDll.graphServiceClientTar = null;
                }
                // The contact is posted once and the photo is then put to the new id. No second
                // POST follows the failed photo.
                Assert.Equal(new[] { "POST /v1.0/me/contacts", "PUT /v1.0/me/contacts/item-1/photo/$value" }, graph.Requests);
                // Only Email1 was set, so the first address is the contact's own, and the other
                // two entries must hold the same placeholder address.
                Assert.Equal(new[] { "ann@example.test", "unknown@mail.example", "unknown@mail.example" },
                    graph.Body.RootElement.GetProperty("emailAddresses").EnumerateArray().Select(a => a.GetProperty("address").GetString()));
            }
        }

        [Fact]
        public void AdminUsersCsvGivesTheEmailsOfItsFourthColumn()
        {
            string csv = Path.Combine(Path.GetTempPath(), "talsatix-admin-" + Guid.NewGuid().ToString("N") + ".csv");
            // The second row's third field is quoted and holds a comma, so splitting on every
            // comma would push the address out of the fourth column.
            File.WriteAllText(csv, "Ann,Lee,Ann Lee,ann@contoso.example\nBen,Ray,\"Ray, Ben\",ben@contoso.example\n");
            var library = new MailboxExporter();
            try
            {
                Assert.True(library.readCSV(csv));
                // Both rows yield their fourth-column address in file order, and neither the names
                // nor the quoted field appears in the list.
                Assert.Equal(new[] { "ann@contoso.example", "ben@contoso.example" }, library.OfficeAdminUserList.ToArray());
            }
            finally
            {
                File.Delete(csv);
            }
        }

        // The Office 365 source's tree reads the counts of the contacts and events responses, which Graph gives only
        // when the request asks for them; the tree and the backup read each chosen contacts folder and calendar.
        [Fact]
        public void Office365SourceReadsTheCountsAndItemsOfEachChosenFolder()
        {
            using (var graph = new FakeGraph())
            {
                var library = new MailboxExporter();
                try
                {
                    ConstantsDll.graphClient = graph.Client;
                    // Each Read call's count comes back as 0 only if its request carried
                    // $count=true, since FakeGraph adds @odata.count just then; without it
                    // OdataCount would be null.
                    Assert.Equal(0, library.GetContactsFromRootRead().Result.OdataCount);
                    Assert.Equal(0, library.GetContactsFromFoldersRead("contacts-2").Result.OdataCount);
                    Assert.Equal(0, library.GetCalendarsFromFoldersRead("calendar-3").Result.OdataCount);
                    library.GetContactsFromFolders("contacts-2").Wait();
                    library.GetCalendarsFromFolders("calendar-3").Wait();
                    // Only the path of each request is compared: splitting on space and '?' puts
                    // the path at index 1, without the method or query. The three Read paths come
                    // first, then the two item reads.
                    Assert.Equal(new[] { "/v1.0/me/contacts", "/v1.0/me/contactFolders/contacts-2/contacts", "/v1.0/me/calendars/calendar-3/events",
                        "/v1.0/me/contactFolders/contacts-2/contacts", "/v1.0/me/calendars/calendar-3/events" }, graph.Requests.Select(r => r.Split(' ', '?')[1]));
                }
                finally
                {
                    ConstantsDll.graphClient = null;
                }
            }
        }

        // The Office 365 destination makes the run's top folder at the top of the mailbox, and each folder under it.
        [Fact]
        public void Office365DestinationMakesTheRunFolderAtTheTopOfTheMailbox()
        {
            using (var graph = new FakeGraph())
            {
                try
                {
                    ConstantsDll.graphClientTar = graph.Client;
                    // The nested path gives two POSTs. The run folder under msgfolderroot gets
                    // item-1, then INBOX under item-1 gets item-2, which is returned.
                    Assert.Equal("item-2", new MailboxExporter().CreateFolderOut("TalsaTix_10-Dec-2026_10-00-00/INBOX"));
                }
                finally
                {
                    ConstantsDll.graphClientTar = null;
                }
                Assert.Equal(new[] { "POST /v1.0/me/mailFolders/msgfolderroot/childFolders", "POST /v1.0/me/mailFolders/item-1/childFolders" }, graph.Requests);
            }
        }

        // Zoho's sign-in redirect names the data centre in "location": the sign-in goes on to exchange the code (which
        // can't reach Zoho from here) instead of stopping for a field the redirect doesn't send. A script plays the browser.
        [Fact]
        public void ZohoSignInReadsTheDataCentreFromZohosRedirect()
        {
            string bin = Path.Combine(Path.GetTempPath(), "talsatix-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/bash\nstate=$(printf '%s' \"$1\" | sed -n 's/.*[?&]state=\\([^&]*\\).*/\\1/p')\n"
                + "( sleep 1; exec 3<>/dev/tcp/127.0.0.1/" + new Uri(ConstantsDll.ZRU).Port + "; printf 'GET /?state=%s&code=1000.test&location=eu&"
                + "accounts-server=https%%3A%%2F%%2Faccounts.zoho.eu HTTP/1.0\\r\\n\\r\\n' \"$state\" >&3; cat <&3 ) >/dev/null 2>&1 &\n");
            // Owner read, write and execute, and read and execute for group and others, so the
            // shell can run the script.
            File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
            string path = Environment.GetEnvironmentVariable("PATH");
            string[] log;
            string output;
            try
            {
                // PATH changes for the whole process, so it is restored in finally and the script
                // folder deleted there.
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                output = RunLogged(out log, null, "row SourceList Zoho Mail", "type Tab1Email someone@zoho.example", "click Tab1LoginClick:", "wait 120",
                    "show Tab1ConnectionStatusText");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
            // No "Zoho OAuth response" error must be logged, and a failure from the code exchange
            // must be. Together they show the redirect's fields were accepted and the flow went on
            // to the token request.
            Assert.DoesNotContain(log, m => m.Contains("Zoho OAuth response"));
            Assert.Contains(log, m => m.Contains("at MacMBoxExport.MailboxExporter.ExchangeCodeForTokensAsync") || m.Contains("Zoho token exchange fail"));
            Assert.Contains("Tab1ConnectionStatusText: \"Unable to connect.\"", output);
        }

        // Zoho's mail API as the source's tree and workers read it: the account from the mail host, the folders as
        // Zoho's JSON with each one's path, a folder's message count, a message's MIME content.
        [Fact]
        public void ZohoReadsGiveTheTreeAndWorkersZohosAnswers()
        {
            // The three Zoho statics are saved before the test repoints them and restored in
            // finally.
            System.Net.Http.HttpClient mail = ConstantsDll.httpZ, accounts = ConstantsDll.httpZD;
            string api = ConstantsDll.ZD;
            using (var zoho = new FakeZoho())
            {
                var library = new MailboxExporter();
                try
                {
                    // The base address ends with a slash so relative request paths are appended
                    // under api/v1 instead of replacing its last segment.
                    ConstantsDll.httpZ = new System.Net.Http.HttpClient { BaseAddress = new Uri(zoho.Prefix + "api/v1/") };
                    ConstantsDll.httpZD = new System.Net.Http.HttpClient { BaseAddress = new Uri("http://127.0.0.1:9/") };   // the accounts host
                    ConstantsDll.ZD = zoho.Prefix + "api/v1";
                    // The fake sends the account id as a JSON number, and it must come back as the
                    // string "123456".
                    Assert.Equal(new[] { "123456" }, library.GetAccountsAsync("token", "com").Result);
                    using (JsonDocument folders = JsonDocument.Parse(library.ListFoldersAsync("token", "123456", "com").Result))
                    {
                        // The folders JSON is passed through as the fake sent it, including each
                        // folder's path, such as the nested /Projects/2024.
                        Assert.Equal(new[] { "1001 Inbox /Inbox", "1002 2024 /Projects/2024" }, folders.RootElement.GetProperty("data").EnumerateArray()
                            .Select(f => f.GetProperty("folderId").GetString() + " " + f.GetProperty("folderName").GetString() + " " + f.GetProperty("path").GetString()));
                    }
                    // The message count is the number of entries the fake lists for folder 1001,
                    // two here.
                    Assert.Equal(2, library.ListMessagesAsync("token", "123456", "1001", "com").Result);
                    // The download hits the fake's fallback answer, and MimeKit must parse the
                    // text and find its subject.
                    Assert.Equal("Plans", MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(library.DownloadOriginalMessageAsync("123456", "2001").Result))).Subject);
                }
                finally
                {
                    ConstantsDll.httpZ = mail;
                    ConstantsDll.httpZD = accounts;
                    ConstantsDll.ZD = api;
                }
            }
        }

        // The files the backup saved on the Desktop (what an upload that failed leaves behind).
        static string[] SavedFiles()
        {
            // Run folders match two characters, a dash, three, a dash, four and an underscore.
            // Every .eml file at any depth below them counts.
            return Directory.GetDirectories(AppSession.Desktop(), "??-???-????_*")
                .SelectMany(d => Directory.GetFiles(d, "*.eml", SearchOption.AllDirectories)).ToArray();
        }

        static int Count(string text, string part)
        {
            // Splitting on the part gives one more piece than there are occurrences: "a x a" split
            // on "a" is "", " x ", "", so 2. Occurrences that overlap are counted once.
            return text.Split(part).Length - 1;
        }

        static string RunLogged(out string[] log, Action prepareHome, params string[] actions)
        {
            // A ConcurrentQueue, because messages can be logged from threads other than the
            // test's.
            var logged = new ConcurrentQueue<string>();
            // The previous handler is kept and restored in finally, and the log array is filled
            // there too, so both happen even when Run throws.
            Action<string> old = LogDll.ErrorLogged;
            LogDll.ErrorLogged = message => logged.Enqueue(message);
            try
            {
                return AppSession.Run(prepareHome, actions);
            }
            finally
            {
                LogDll.ErrorLogged = old;
                log = logged.ToArray();
            }
        }

        // Plays the Drive REST API on a loopback port: files.list by parent, folder create, resumable upload.
        sealed class FakeDrive : LocalService
        {
            /// <summary>
            /// Folder id to its name and parent id. A folder created without parents gets the
            /// parent "root".
            /// </summary>
            public readonly Dictionary<string, (string Name, string Parent)> Folders = new Dictionary<string, (string, string)>();
            public readonly Dictionary<string, string> Uploads = new Dictionary<string, string>();   // file name -> parent id
            /// <summary>
            /// Resumable upload sessions by id, holding the name and parent from the session's
            /// start request until the content arrives.
            /// </summary>
            readonly Dictionary<string, (string Name, string Parent)> sessions = new Dictionary<string, (string, string)>();

            /// <summary>
            /// Each read builds a new DriveService whose base URI points at this listener.
            /// </summary>
            public Google.Apis.Drive.v3.DriveService Service => new Google.Apis.Drive.v3.DriveService(
                new Google.Apis.Services.BaseClientService.Initializer { BaseUri = Prefix + "drive/v3/", ApplicationName = "test" });

            public string PathOf(string id)
            {
                // Walks parent ids up to "root" and joins names with slashes: folder-2 under
                // folder-1 under root gives "" then "/A" trimmed to "A", then "A/B".
                return id == "root" ? "" : (PathOf(Folders[id].Parent) + "/" + Folders[id].Name).TrimStart('/');
            }

            protected override string Answer(HttpListenerContext c, string body)
            {
                string path = c.Request.Url.AbsolutePath;
                if (c.Request.HttpMethod == "GET" && path == "/drive/v3/files")
                {
                    // The parent id is the quoted value before "in parents" in the q query, and
                    // only folders with that exact parent are listed.
                    string parent = Regex.Match(c.Request.QueryString["q"], "'([^']+)'\\s*in parents").Groups[1].Value;
                    var found = Folders.Where(f => f.Value.Parent == parent).Select(f => new { id = f.Key, name = f.Value.Name });
                    return JsonSerializer.Serialize(new { files = found });
                }
                // Metadata is parsed only when the body looks like JSON. Upload content leaves
                // meta at its default and is handled below without reading it.
                JsonElement meta = body.Length > 0 && body.TrimStart().StartsWith("{") ? JsonDocument.Parse(body).RootElement : default;
                string Parent() => meta.TryGetProperty("parents", out JsonElement p) ? p[0].GetString() : "root";
                if (path == "/drive/v3/files")
                {
                    // Ids count up from folder-1 and nothing is removed, so each new folder gets a
                    // fresh id.
                    string id = "folder-" + (Folders.Count + 1);
                    Folders[id] = (meta.GetProperty("name").GetString(), Parent());
                    return "{\"id\":\"" + id + "\"}";
                }
                if (path == "/upload/drive/v3/files")
                {
                    // Starting an upload stores its name and parent under a new session id and
                    // answers with an empty body and a Location header. The client then sends the
                    // content to that address.
                    string session = "s" + (sessions.Count + 1);
                    sessions[session] = (meta.GetProperty("name").GetString(), Parent());
                    c.Response.AddHeader("Location", Prefix + "upload/session/" + session);
                    return "";
                }
                // Any other path is taken as content sent to a session, and the session's saved
                // name and parent record where the file went.
                var (name, parent2) = sessions[path.Substring("/upload/session/".Length)];
                Uploads[name] = parent2;
                return "{\"id\":\"file-" + name + "\"}";
            }
        }

        // Plays Graph on a loopback port and keeps the requests: a GET list is empty and holds @odata.count when the
        // request asks for it ($count=true), as Graph does; a POST creates ("item-N") and keeps its body.
        sealed class FakeGraph : LocalService
        {
            /// <summary>
            /// Each request as method plus unescaped path and query, in arrival order.
            /// </summary>
            public readonly List<string> Requests = new List<string>();
            public string Path;
            public JsonDocument Body;

            public Microsoft.Graph.GraphServiceClient Client => new Microsoft.Graph.GraphServiceClient(new System.Net.Http.HttpClient(),
                new Microsoft.Kiota.Abstractions.Authentication.AnonymousAuthenticationProvider(), Prefix + "v1.0");

            protected override string Answer(HttpListenerContext c, string body)
            {
                // Unescaping makes $count and $value readable, both in the query check below and
                // in the paths the tests compare.
                Requests.Add(c.Request.HttpMethod + " " + Uri.UnescapeDataString(c.Request.Url.PathAndQuery));
                if (c.Request.HttpMethod == "GET")
                {
                    // Lists are always empty; @odata.count is added only when the query asks for
                    // it.
                    return c.Request.QueryString["$count"] == "true" ? "{\"value\":[],\"@odata.count\":0}" : "{\"value\":[]}";
                }
                // Path is set before the body is parsed, so a non-JSON body updates Path but
                // leaves Body from the last JSON request.
                Path = c.Request.Url.AbsolutePath;
                Body = JsonDocument.Parse(body);
                c.Response.StatusCode = 201;
                // The id uses the request count after this request was added. The first request
                // gets item-1 and the second item-2, whatever their methods.
                return "{\"id\":\"item-" + Requests.Count + "\"}";
            }
        }

        // Plays Zoho's mail API on a loopback port: one account, two folders (one nested), two messages in the Inbox.
        sealed class FakeZoho : LocalService
        {
            protected override string Answer(HttpListenerContext c, string body)
            {
                string path = c.Request.Url.AbsolutePath;
                // Checked by path suffix in this order. The messages path ends in "/messages", not
                // "/folders", so it doesn't match the folders branch.
                if (path.EndsWith("/api/accounts"))
                {
                    return "{\"status\":{\"code\":200},\"data\":[{\"accountId\":123456,\"primaryEmailAddress\":\"ann@zoho.example\"}]}";
                }
                if (path.EndsWith("/folders"))
                {
                    return "{\"status\":{\"code\":200},\"data\":[{\"folderId\":\"1001\",\"folderName\":\"Inbox\",\"path\":\"/Inbox\"},"
                        + "{\"folderId\":\"1002\",\"folderName\":\"2024\",\"path\":\"/Projects/2024\"}]}";
                }
                if (path.EndsWith("/folders/1001/messages"))
                {
                    return "{\"status\":{\"code\":200},\"data\":[{\"messageId\":\"2001\"},{\"messageId\":\"2002\"}]}";
                }
                // Any other path gets a raw MIME message with a matching content type instead of
                // JSON.
                c.Response.ContentType = "message/rfc822";
                return "From: ann@zoho.example\r\nSubject: Plans\r\n\r\nSee you.\r\n";
            }
        }

        abstract class LocalService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Prefix;

            protected LocalService()
            {
                // Binding to port 0 lets the system pick a free port. The probe is stopped so
                // HttpListener can take that port in its prefix.
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Prefix = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                // A background thread, so a listener left running can't keep the test process
                // alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            protected abstract string Answer(HttpListenerContext c, string body);

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try
                    {
                        // GetContext blocks until a request arrives and throws once Dispose closes
                        // the listener, which ends the loop.
                        c = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Stream input = c.Request.InputStream;
                    // Request bodies sent with gzip encoding are decompressed, so Answer always
                    // sees plain text.
                    if (c.Request.Headers["Content-Encoding"] == "gzip")
                    {
                        input = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress);
                    }
                    string body = new StreamReader(input).ReadToEnd();
                    byte[] answer;
                    // Answer and the state it changes run under a lock on the service object.
                    lock (this)
                    {
                        c.Response.ContentType = "application/json";
                        try
                        {
                            answer = Encoding.UTF8.GetBytes(Answer(c, body));
                        }
                        catch (Exception e)
                        {
                            // An exception from Answer becomes a 500 response carrying its text.
                            // This is how a request the fake can't parse fails on the client side.
                            c.Response.StatusCode = 500;
                            answer = Encoding.UTF8.GetBytes(e.ToString());
                        }
                    }
                    c.Response.OutputStream.Write(answer, 0, answer.Length);
                    c.Response.Close();
                }
            }

            public void Dispose()
            {
                // Closing the listener makes the blocked GetContext throw, so the serving thread
                // returns.
                listener.Close();
            }
        }
    }
}

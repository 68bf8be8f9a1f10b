/*
 * Handles several start-up and run helpers for the exporter. It lists the other IMAP hosts tried
 * for Gmail, AOL and Yahoo and reads Safari's open tab URLs by running an external script process.
 * For incremental backups, it finds or records the run in a local SQLite database. It sets library
 * licences, creates the HTML to PDF converter, and writes Graph attachments to disk under unique
 * names. FindOrAddIncrementalRun leaves the run's row id in ConstantsDll.RootTableIndex for the
 * later steps of the backup.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        // Other IMAP hosts that Tab1NextThread_LoginForLib2 tries when the typed host fails.
        private const string imapURL_Gmail2 = "imap.googlemail.com";
        private const string imapURL_Gmail3 = "imap.gmail.com";
        private const string imapURL_Aol2 = "imap.aol.com";
        private const string imapURL_Aol3 = "imap.aim.com";
        private const string imapURL_Yahoo2 = "imap.mail.yahoo.com";
        private const string imapURL_Yahoo3 = "export.imap.mail.yahoo.com";

        // The URLs open in Safari's tabs (AppleScript through appsctnm); null when they can't be read.
        public string[] GetSafariTabUrls1()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = ConstantsDll.appsctnm,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                // ArgumentList passes the script text as a single argument, so it needs no
                // quoting.
                psi.ArgumentList.Add("-e");
                psi.ArgumentList.Add(ConstantsDll.appsct);
                using (Process process = Process.Start(psi))
                {
                    // Standard output is read to the end before WaitForExit, so a full output pipe
                    // cannot block the child process while this thread waits.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The output is split on commas and newlines and trimmed, with blanks dropped:
                    // "a, b\n" gives ["a", "b"].
                    return output.Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(u => u.Trim()).Where(u => u.Length > 0).ToArray();
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, ex) + " in GetSafariTabUrls1");
                return null;
            }
        }

        // Incremental backup: finds (or adds) the run's RootTable row in the local database, creating the database and its
        // tables on first use, and sets ConstantsDll.RootTableIndex. Returns 1 when the same backup ran before.
        public int FindOrAddIncrementalRun(RootTableRecord obj)
        {
            // The database lives under the user's Documents folder, in PRODUCTROOTDIR and then
            // PRODUCTNAMEDIR.
            string szdir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTNAMEDIR;
            Mono.Data.Sqlite.SqliteConnection con = null;
            try
            {
                Directory.CreateDirectory(szdir);
                con = new Mono.Data.Sqlite.SqliteConnection(ConstantsDll.SQLITECONNECTIONSTRING + szdir + ConstantsDll.PATHSEP + ConstantsDll.DBNAME);
                con.Open();
                if (con.State != ConnectionState.Open)
                {
                    // This returns 0 without setting RootTableIndex.
                    LogDll.WriteErrorLog(ConstantsDll.LOGDBNOTOPENED);
                    return 0;
                }
                Mono.Data.Sqlite.SqliteCommand c = con.CreateCommand();
                // Both tables are created in one command on first use; IF NOT EXISTS makes later
                // runs leave them as they are.
                c.CommandText = "CREATE TABLE IF NOT EXISTS RootTable (rid INTEGER PRIMARY KEY, licemail TEXT, source TEXT, sourceemail TEXT, exporttype TEXT, destemail TEXT, ipaddr TEXT);"
                    + "CREATE TABLE IF NOT EXISTS FolderTable (fid INTEGER PRIMARY KEY, fkey INTEGER, fname TEXT, totmess INTEGER, messsaved INTEGER, cmesssaved INTEGER, messfailed INTEGER, uidnext INTEGER, status INTEGER);";
                c.ExecuteNonQuery();
                c.Dispose();

                c = con.CreateCommand();
                // A run is the same backup when licence email, source, source email, export type
                // and destination email all match; the IP address is not compared.
                c.CommandText = "SELECT rid FROM RootTable WHERE licemail=@licemail AND source=@source AND sourceemail=@sourceemail AND exporttype=@exporttype AND destemail=@destemail;";
                AddRootParams(c, obj);
                object rid = c.ExecuteScalar();
                c.Dispose();
                // ExecuteScalar gives null when no row matches.
                if (rid != null && rid != DBNull.Value)
                {
                    ConstantsDll.RootTableIndex = Convert.ToInt32(rid);
                    return 1;
                }

                c = con.CreateCommand();
                c.CommandText = "INSERT INTO RootTable (licemail, source, sourceemail, exporttype, destemail, ipaddr) VALUES (@licemail, @source, @sourceemail, @exporttype, @destemail, @ipaddr);";
                AddRootParams(c, obj);
                c.ExecuteNonQuery();
                // The same command object is reused; SELECTLASTINSERTROWID runs on this connection
                // and its scalar becomes the new row's index.
                c.CommandText = ConstantsDll.SELECTLASTINSERTROWID;
                ConstantsDll.RootTableIndex = Convert.ToInt32(c.ExecuteScalar());
                c.Dispose();
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as a new run (0); RootTableIndex may keep an
                // earlier value.
                LogDll.WriteErrorLog(ConstantsDll.HASH + string.Format(ConstantsDll.TWELVE, ex) + " in FindOrAddIncrementalRun");
                return 0;
            }
            finally
            {
                // Close errors are ignored, including the one raised when the connection was never
                // created.
                try { con.Close(); } catch { }
            }
        }

        private static void AddRootParams(Mono.Data.Sqlite.SqliteCommand c, RootTableRecord obj)
        {
            // Null fields are stored and compared as empty strings, so null and "" match the same
            // row.
            c.Parameters.Add("@licemail", DbType.String).Value = obj.licEmail ?? string.Empty;
            c.Parameters.Add("@source", DbType.String).Value = obj.source ?? string.Empty;
            c.Parameters.Add("@sourceemail", DbType.String).Value = obj.sourceEmail ?? string.Empty;
            c.Parameters.Add("@exporttype", DbType.String).Value = obj.exportType ?? string.Empty;
            c.Parameters.Add("@destemail", DbType.String).Value = obj.destEmail ?? string.Empty;
            c.Parameters.Add("@ipaddr", DbType.String).Value = obj.ipAddress ?? string.Empty;
        }

        // At start-up: the licences of the document and mail libraries (the embedded licence data of ReadEncodedLic).
        public void SynLic()
        {
            ReadEncodedLic();
        }

        // At start-up: the MailBee licence key (none is shipped with this build).
        public void MBLic()
        {
            MailBee.Global.LicenseKey = ConstantsDll.MBLICKEY;
        }

        // Before a PDF export: the HTML to PDF converter that ExportMessage uses.
        public bool CreatePdfConverter()
        {
            // The method returns true whenever construction succeeds; a constructor exception
            // reaches the caller.
            ConstantsDll.htmlToPdfConv = new NReco.PdfGenerator.HtmlToPdfConverter();
            return true;
        }
    
        // Saves an Office 365 (Graph) attachment into the extraction folder, as SaveMapiAttachmentToFolder does for a MAPI attachment.
        public bool SaveGraphAttachmentToFolder(string DFP, String strTempItem, String strAttachmentName, Microsoft.Graph.Models.FileAttachment att)
        {
            try
            {
                // Attachments go in a subfolder named by strTempItem under DFP, joined with
                // ConstantsDll.TEN.
                String strAttachmentExtractionFolder = DFP + ConstantsDll.TEN + strTempItem;
                if (!Directory.Exists(strAttachmentExtractionFolder))
                {
                    Directory.CreateDirectory(strAttachmentExtractionFolder);
                }
                String strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + strAttachmentName;
                // A separator is appended before the prefix test so that a sibling folder such as
                // "...\ab" does not pass as inside "...\a".
                string strFolderFull = Path.GetFullPath(strAttachmentExtractionFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Names with ".." or rooted paths that resolve outside the folder are rejected;
                // the IOException is caught below and gives false.
                if (!Path.GetFullPath(strAttachmentPath).StartsWith(strFolderFull, StringComparison.Ordinal))
                {
                    throw new IOException("Attachment path is outside the extraction folder: " + strAttachmentName);
                }
                int iCount = 0;
                string strName = Path.GetFileNameWithoutExtension(strAttachmentName);
                string strExt = Path.GetExtension(strAttachmentName);
                // Names taken by existing files are skipped by adding a counter: if "a.pdf"
                // exists, the next tries are "a" + NINE + "0.pdf", then "a" + NINE + "1.pdf", and
                // so on.
                while (File.Exists(strAttachmentPath))
                {
                    strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + strName + ConstantsDll.NINE + iCount.ToString() + strExt;
                    iCount = iCount + 1;
                }
                // An attachment with no content bytes is written as an empty file.
                File.WriteAllBytes(strAttachmentPath, att.ContentBytes ?? new byte[0]);
                return true;
            }
            catch (Exception e6)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, e6) + " in SaveGraphAttachmentToFolder");
                return false;
            }
        }
    }
}

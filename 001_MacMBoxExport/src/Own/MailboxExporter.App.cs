using System;
using System.Diagnostics;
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
                psi.ArgumentList.Add("-e");
                psi.ArgumentList.Add(ConstantsDll.appsct);
                using (Process process = Process.Start(psi))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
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

        // Before a PDF export: the HTML to PDF converter that ExportMessage uses.
        public bool FourTwo()
        {
            ConstantsDll.htmlToPdfConv = new NReco.PdfGenerator.HtmlToPdfConverter();
            return true;
        }
    }
}

using System;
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
    
        // Saves an Office 365 (Graph) attachment into the extraction folder, as ThreeTwo does for a MAPI attachment.
        public bool ThreeTwoO(string DFP, String strTempItem, String strAttachmentName, Microsoft.Graph.Models.FileAttachment att)
        {
            try
            {
                String strAttachmentExtractionFolder = DFP + ConstantsDll.TEN + strTempItem;
                if (!Directory.Exists(strAttachmentExtractionFolder))
                {
                    Directory.CreateDirectory(strAttachmentExtractionFolder);
                }
                String strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + strAttachmentName;
                string strFolderFull = Path.GetFullPath(strAttachmentExtractionFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(strAttachmentPath).StartsWith(strFolderFull, StringComparison.Ordinal))
                {
                    throw new IOException("Attachment path is outside the extraction folder: " + strAttachmentName);
                }
                int iCount = 0;
                string strName = Path.GetFileNameWithoutExtension(strAttachmentName);
                string strExt = Path.GetExtension(strAttachmentName);
                while (File.Exists(strAttachmentPath))
                {
                    strAttachmentPath = strAttachmentExtractionFolder + ConstantsDll.TEN + strName + ConstantsDll.NINE + iCount.ToString() + strExt;
                    iCount = iCount + 1;
                }
                File.WriteAllBytes(strAttachmentPath, att.ContentBytes ?? new byte[0]);
                return true;
            }
            catch (Exception e6)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.TWELVE, e6) + " in ThreeTwoO");
                return false;
            }
        }
    }
}

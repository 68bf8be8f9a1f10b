/*
 * Watermarks exported PDFs and chooses and writes per-message output files for a mailbox export.
 * WaterMarkPdf stamps red, translucent text onto some pages of a PDF and then replaces the
 * original file with the stamped copy. MakeUniqueEmlPath and GenerateUniqueAttachmentPath return a
 * free .eml or .htm path through a ref parameter; that path can then go to SaveMessageAsMhtml or
 * SaveMessageAsHtml as strActualName. Both path methods test the chosen name by creating and then
 * deleting an empty file, and fall back to a numbered name directly in DFP when that test fails.
 */
using Aspose.Email;
using System;
using System.IO;
using System.Collections.Generic;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        /// <summary>
        /// Writes the stamped copy beside the input, then deletes the input and moves the copy to
        /// the input's name, so callers keep using the same path.
        /// </summary>
        public void WaterMarkPdf(string strFile)
        {
            // Drops the last four characters, which assumes a four-character extension, for
            // example "mail.pdf" becomes "mail", then "mail-W.pdf".
            string str = strFile.Remove(strFile.Length - 4);
            str += "-W.pdf";
            iText.Kernel.Pdf.PdfReader pdfReader = new iText.Kernel.Pdf.PdfReader(strFile);
            iText.Kernel.Pdf.PdfWriter pdfWriter = new iText.Kernel.Pdf.PdfWriter(str);
            iText.Kernel.Pdf.PdfDocument pdfDocument = new iText.Kernel.Pdf.PdfDocument(pdfReader, pdfWriter);
            iText.Kernel.Pdf.PdfPage page = pdfDocument.GetFirstPage();
            iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas = new iText.Kernel.Pdf.Canvas.PdfCanvas(page.NewContentStreamBefore(), new iText.Kernel.Pdf.PdfResources(), pdfDocument);
            iText.Kernel.Font.PdfFont font = iText.Kernel.Font.PdfFontFactory.CreateFont(iText.IO.Font.FontProgramFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.HELVETICA));
            string watermarkText = "Professional Demo Version, Shareit.com";
            // The shorter text is used only when the product root setting matches this exact
            // value.
            if (ConstantsDll.PRODUCTROOTDIR == "MBOX Viewer")
            {
                watermarkText = "Professional Demo Version";
            }
            int numberOfPages = pdfDocument.GetNumberOfPages();
            // Stamps every third page starting at page 1, so a 7-page document gets pages 1, 4 and
            // 7.
            for (int i = 1; i <= numberOfPages; i = i + 3)
            {
                iText.Kernel.Pdf.Canvas.PdfCanvas wmpdfCanvas = new iText.Kernel.Pdf.Canvas.PdfCanvas(pdfDocument.GetPage(i));
                iText.Kernel.Pdf.Canvas.PdfCanvas wmpdfCanvasSetFill = wmpdfCanvas.SetFillColor(iText.Kernel.Colors.ColorConstants.RED);
                iText.Layout.Element.Paragraph paragraph = new iText.Layout.Element.Paragraph(watermarkText).SetFont(font).SetFontSize(30);

                // The saved graphics state is restored below, so the 0.35 fill opacity and red
                // fill stay limited to the watermark and do not affect later content on the page.
                iText.Kernel.Pdf.Canvas.PdfCanvas wmpdfCanvasSaveState = wmpdfCanvas.SaveState();
                iText.Kernel.Pdf.Extgstate.PdfExtGState pdfExtGState = new iText.Kernel.Pdf.Extgstate.PdfExtGState();
                pdfExtGState.SetFillOpacity(0.35f);
                iText.Kernel.Pdf.Canvas.PdfCanvas wmpdfCanvasSetGState = wmpdfCanvas.SetExtGState(pdfExtGState);

                iText.Layout.Canvas canvas = new iText.Layout.Canvas(wmpdfCanvas, (iText.Kernel.Geom.Rectangle)pdfDocument.GetDefaultPageSize());
                iText.Layout.Canvas canvasShowTextAligned = canvas.ShowTextAligned(paragraph, 298, 421, 1, iText.Layout.Properties.TextAlignment.CENTER, iText.Layout.Properties.VerticalAlignment.MIDDLE, 45);
                iText.Kernel.Pdf.Canvas.PdfCanvas dpdfCanvasRestoreState = wmpdfCanvas.RestoreState();
            }
            // Closing the document is what writes the stamped output; the file swap below needs
            // the output file to be complete.
            pdfDocument.Close();
            File.Delete(strFile);
            File.Move(str, strFile);
            File.Delete(str); 
        }
        /// <summary>
        /// Starts from DFP, str and strFileSavingName, adds a counter until the name is free, and
        /// cuts names longer than 200 characters. If the name can't be created and removed again,
        /// the result becomes DFP plus the folder's message index.
        /// </summary>
        public void MakeUniqueEmlPath(ref string strActualName, string DFP, string strFileSavingName, string str, int iCurConvertedEMailsPerFolder)
        {
            strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".eml";
            int iiCurConvertedEMailsPerFolder = 1;
            // If "x.eml" exists, this tries x with the NINE separator and 1, then 2, and so on
            // until no file has that name.
            while (File.Exists(strActualName))
            {
                strActualName = string.Empty;
                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + iiCurConvertedEMailsPerFolder + ".eml";
                iiCurConvertedEMailsPerFolder = iiCurConvertedEMailsPerFolder + 1;
            }
            try //Long File Path Check
            {
                // For example, a 250-character candidate keeps its first 200 characters and gets
                // ".eml", giving 204, then goes through its own numbering loop.
                if (strActualName.Length > 200)
                {
                    string strMessageN = "";
                    strMessageN = strActualName.Remove(200, strActualName.Length - 200);
                    strActualName = strMessageN;
                    strActualName = strActualName + ".eml";
                    int iLong2 = 1;
                    while (File.Exists(strActualName))
                    {
                        strActualName = strMessageN + ConstantsDll.NINE + iLong2.ToString() + ".eml";
                        iLong2 = iLong2 + 1;
                    }
                }
                // Creates an empty file only to prove the name is usable; an exception here is
                // logged, and the check below then decides the name.
                File.Create(strActualName).Close();
            }
            catch (Exception enameEx)
            {
                string strTemp = string.Format(ConstantsDll.TWELVE, enameEx);
                bool boolLog = LogDll.WriteErrorLog("SysErrorMessage:" + strTemp + ",LongFilePath8,XX");
            }
            // The test file is deleted so the later save starts without an empty file in the way.
            if (File.Exists(strActualName))
            {
                try
                {
                    File.Delete(strActualName);
                }
                catch (Exception enameEx)
                {
                    string strTemp = string.Format(ConstantsDll.TWELVE, enameEx);
                    bool boolLog = LogDll.WriteErrorLog("SysErrorMessage:" + strTemp + ",LongFilePath8DelD,XX");
                    // If the test file can't be deleted, the name falls back to the numbered form
                    // based on iCurConvertedEMailsPerFolder.
                    strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder.ToString() + ".eml";
                }
            }

            else
            {
                // The file was not created, so the long or unusual name is replaced with the short
                // numbered fallback.
                strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder.ToString() + ".eml";
            }
        }

        public void SaveMessageAsMhtml(MailMessage mailMessage, string strActualName)
        {
            mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
            mailMessage.Save(strActualName, SaveOptions.DefaultMhtml);
        }
        /// <summary>
        /// Works like MakeUniqueEmlPath but for .htm output, and also sets the attachment folder
        /// passed in through strAttDir.
        /// </summary>
        public void GenerateUniqueAttachmentPath(ref string strAttDir, ref string strActualName, string DFP, string strFileSavingName, string str, int iCurConvertedEMailsPerFolder)
        {
            strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".htm";
            try
            {
                // An existing strAttDir gets a subfolder name built from str and "Attachments"; a
                // missing one, or any exception, sends attachments to DFP itself.
                if (Directory.Exists(strAttDir))
                {
                    strAttDir = strAttDir + ConstantsDll.TEN + str + @"Attachments";
                }
                else
                {
                    strAttDir = DFP;
                }
            }
            catch (Exception enameEx)
            {
                string strTemp = string.Format(ConstantsDll.TWELVE, enameEx);
                bool boolLog = LogDll.WriteErrorLog("SysErrorMessage:" + strTemp + ",OutDir-4,XX");
                strAttDir = DFP;
            }
            int iiCurConvertedEMailsPerFolder = 1;
            while (File.Exists(strActualName))
            {
                strActualName = string.Empty;
                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + iiCurConvertedEMailsPerFolder + ".htm";
                iiCurConvertedEMailsPerFolder = iiCurConvertedEMailsPerFolder + 1;
            }
            try//Long File Path Check
            {
                // Uses the same 200-character cut and numbering loop as the .eml method, here with
                // the .htm extension.
                if (strActualName.Length > 200)
                {
                    string strMessageN = "";
                    strMessageN = strActualName.Remove(200, strActualName.Length - 200);
                    strActualName = strMessageN;
                    strActualName = strActualName + ".htm";
                    int iLong2 = 1;
                    while (File.Exists(strActualName))
                    {
                        strActualName = strMessageN + ConstantsDll.NINE + iLong2.ToString() + ".htm";
                        iLong2 = iLong2 + 1;
                    }
                }
                File.Create(strActualName).Close();

            }
            catch (Exception enameEx)
            {
                string strTemp = string.Format(ConstantsDll.TWELVE, enameEx);
                bool boolLog = LogDll.WriteErrorLog("SysErrorMessage:" + strTemp + ",bkFolderPDF6666,XX");
            }
            if (File.Exists(strActualName))
            {
                try
                {
                    File.Delete(strActualName);
                }
                catch (Exception enameEx)
                {
                    string strTemp = string.Format(ConstantsDll.TWELVE, enameEx);
                    bool boolLog = LogDll.WriteErrorLog("SysErrorMessage:" + strTemp + ",OutDir-5,XX");
                    strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder.ToString() + ".htm";
                }
            }
            else
            {
                // Without a usable test file the result falls back to DFP plus the message index
                // and ".htm".
                strActualName = DFP + ConstantsDll.TEN + iCurConvertedEMailsPerFolder.ToString() + ".htm";
            }
        }
        /// <summary>
        /// The body encoding is set to UTF-8 before saving, so the HTML output is written with it;
        /// SaveMessageAsMhtml does the same for MHTML.
        /// </summary>
        public void SaveMessageAsHtml(MailMessage mailMessage, string strActualName)
        {
            mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
            mailMessage.Save(strActualName, SaveOptions.DefaultHtml);

        }
    }
}

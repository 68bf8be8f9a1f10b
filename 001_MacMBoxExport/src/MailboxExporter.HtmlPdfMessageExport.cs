/*
 * Turns one mail message into a PDF. It saves the message's non-inline attachments into an
 * attachment folder and builds an HTML header with date, sender, recipients, subject and
 * attachment names. It prepends that header to the HTML body file at str and converts the file to
 * PDF, trying the converter held in ConstantsDll first, then iText's HTML converter, then
 * Aspose.Words. The saved attachments are then embedded in the PDF, either with iText directly or
 * through AppendAttachmentsToPdf depending on bPDFFlag, and an optional watermark is applied.
 * Finally the HTML file and the attachment files are deleted. Errors in single steps are logged
 * and skipped; the failure code comes back only when every conversion fails or an unhandled error
 * reaches the outer catch.
 */
using System;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Filespec;
using iText.Layout;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns eSUCCESS or eCONVFAILURE as an int. str must name an existing HTML body file,
        /// which is overwritten and finally deleted. strAttPath is the folder where attachments are
        /// saved and later cleared. strActualPDFName is the output PDF path, which must end in a
        /// four-character extension because that suffix is cut off for the temporary file name.
        /// </summary>
        public int ExportMessage(string strAttPath, MapiMessage mapiMessage, Aspose.Email.MailMessage mailMessage, string str, string strActualPDFName, bool bPDFFlag)
        {
            // Holds the HTML path only after the normal cleanup; until then it is empty, so the
            // outer catch has no file to delete for earlier failures.
            string strProcessingFileI = string.Empty;
            // Collects every listed attachment name, each followed by the separator, so the list
            // ends with a trailing separator. Being non-empty is also what later triggers
            // embedding attachments in the bPDFFlag == false path.
            string strAttachmentList = string.Empty;
            try
            {
                foreach (var attachment in mapiMessage.Attachments)
                {
                    // Each attachment has its own try, so one bad attachment is logged and the
                    // loop moves on to the next.
                    try
                    {
                        // Attachments with this MIME tag and inline attachments are neither saved
                        // nor listed.
                        if (attachment.MimeTag == ConstantsDll.ResultsdAJsonFile)
                        {
                            continue;

                        }
                        if (attachment.IsInline != false)
                        {
                            continue;
                        }
                        string attachmentFile = string.Empty;
                        // The first non-null name wins, in this order: long file name, display
                        // name, short file name, then a fixed fallback.
                        if (attachment.LongFileName != null)
                        {
                            attachmentFile = attachment.LongFileName;
                        }
                        else if (attachment.DisplayName != null)
                        {
                            attachmentFile = attachment.DisplayName;
                        }
                        else if (attachment.FileName != null)
                        {
                            attachmentFile = attachment.FileName;
                        }
                        else
                            attachmentFile = ConstantsDll.UnknownGV;

                        // For this MIME type a fixed extension is appended, but only when the name
                        // lacks it as its last four characters and contains no separator character
                        // at all. A name shorter than four characters makes Substring throw, so
                        // the inner catch logs it and that attachment is not saved.
                        if (attachment.MimeTag == ConstantsDll.application_ms_tnef)
                        {

                            string Ext = attachmentFile.Substring(attachmentFile.Length - (4));
                            int index = attachmentFile.IndexOf(ConstantsDll.Dot);
                            if (Ext != ConstantsDll.ExtDat)
                            {
                                if (index == (-1))
                                {

                                    attachmentFile += ConstantsDll.ExtDat;
                                }

                            }
                        }
                        // The list records the name before the character replacement below, so the
                        // summary shows the name as it appears in the message, not as it was
                        // saved.
                        if (attachmentFile.Length > (0))
                        {
                            strAttachmentList += attachmentFile;
                            strAttachmentList += ConstantsDll.CommaSeparator;

                        }
                        // Each listed character code is replaced with the same single replacement
                        // character before the name is joined to the folder path.
                        attachmentFile = attachmentFile.Replace((char)8206, (char)95);
                        attachmentFile = attachmentFile.Replace((char)34, (char)95);
                        attachmentFile = attachmentFile.Replace((char)8234, (char)95);
                        attachmentFile = attachmentFile.Replace((char)65279,(char)95);
                        attachmentFile = attachmentFile.Replace((char)65506,(char)95);
                        attachmentFile = attachmentFile.Replace((char)63, (char)95);
                        attachmentFile = attachmentFile.Replace((char)47, (char)95);
                        attachmentFile = attachmentFile.Replace((char)92, (char)95);
                        attachmentFile = attachmentFile.Replace((char)58, (char)95);
                        attachmentFile = attachmentFile.Replace((char)42, (char)95);
                        attachmentFile = attachmentFile.Replace((char)124, (char)95);
                        string attachmentFilePath = strAttPath+ ConstantsDll.TEN + attachmentFile;

                        // Suffixes are always derived from the first candidate path, so they do
                        // not stack. If name.txt exists, the loop tries name plus NINE plus 1 plus
                        // .txt, then the same with 2, and so on until a free path is found.
                        string originalFilePath = attachmentFilePath;
                        int counter = 1;
                        while (System.IO.File.Exists(attachmentFilePath))
                        {
                            // If path exists, create a new path by adding a counter
                            var originalFileInfo = new FileInfo(originalFilePath);
                            string originalFileName = originalFileInfo.Name;
                            string extension = originalFileInfo.Extension;
                            // Strips the extension from the name. For a name without an extension,
                            // Extension is empty and nothing is removed.
                            string fileNameOnly = originalFileName.Remove(originalFileName.Length - extension.Length, extension.Length);
                            attachmentFilePath = strAttPath + ConstantsDll.TEN + fileNameOnly + ConstantsDll.NINE + counter + extension;
                            counter += 1;
                        }
                        attachment.Save(attachmentFilePath);

                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and goes on; an attachment that failed here was still
                        // added to strAttachmentList if it got that far.
                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                        bool bReturn7 = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlockPdfgen);
                    }
                }
                // The summary is built piece by piece, each in its own try block, so a failure in
                // one field only drops that field.
                string strEmailSummery = ConstantsDll.EmailSummaryStart;
                try
                {
                    DateTime strDateII = mapiMessage.DeliveryTime;
                    if ( strDateII.ToString().Length > (0))
                    {
                        strEmailSummery += ConstantsDll.DivStart + strDateII.ToString()+ ConstantsDll.DivEnd ;

                    }
                    else
                    {
                        strDateII = mailMessage.Date;
                        if (strDateII.ToString().Length > (0))
                        {
                            strEmailSummery += ConstantsDll.DivStart + strDateII.ToString() + ConstantsDll.DivEnd;

                        }

                    }
                }

                catch (Exception ex)
                {
                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock1);
                }
                try
                {
                  
                    // The sender, To, CC and BCC text has two fixed markup strings replaced with
                    // double quotes, while the subject and attachment list are HTML-encoded
                    // instead.
                    if (mailMessage.From.ToString().Length > (0))
                    {
                        string strFromEmail = mailMessage.From.ToString();
                        strFromEmail = strFromEmail.Replace(ConstantsDll.HTMLScript1, ConstantsDll.DoubleQuotes);
                        strFromEmail = strFromEmail.Replace(ConstantsDll.HTMLScript2, ConstantsDll.DoubleQuotes);
                        strEmailSummery += ConstantsDll.from + strFromEmail + ConstantsDll.DivEnd;
                    }

                }

                catch (Exception ex)
                {
                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock2);
                }
                try
                {
                  
                    if (mailMessage.To.ToString().Length > (0))
                    {
                        string strToEmail = mailMessage.To.ToString();
                        strToEmail = strToEmail.Replace(ConstantsDll.HTMLScript1, ConstantsDll.DoubleQuotes);
                        strToEmail = strToEmail.Replace(ConstantsDll.HTMLScript2, ConstantsDll.DoubleQuotes);
                        strEmailSummery += ConstantsDll.to + strToEmail + ConstantsDll.DivEnd;
                    }
                }

                catch (Exception ex)
                {

                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock3);
                }
                try
                {
                  
                    // CC and BCC are added only when their collections are non-empty, while From
                    // and To are tested by the length of their string form.
                    if (mailMessage.CC.Count > (0))
                    {
                        string strCCEmail = mailMessage.CC.ToString();
                        strCCEmail = strCCEmail.Replace(ConstantsDll.HTMLScript1, ConstantsDll.DoubleQuotes);
                        strCCEmail = strCCEmail.Replace(ConstantsDll.HTMLScript2, ConstantsDll.DoubleQuotes);
                        strEmailSummery += ConstantsDll.cc + strCCEmail + ConstantsDll.DivEnd;
                    }

                }

                catch (Exception ex)
                {
                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock4);
                }
                try
                {
               
                    if (mailMessage.Bcc.Count > (0))
                    {
                        string strBCCEmail = mailMessage.Bcc.ToString();
                        strBCCEmail=strBCCEmail.Replace(ConstantsDll.HTMLScript1, ConstantsDll.DoubleQuotes);
                        strBCCEmail = strBCCEmail.Replace(ConstantsDll.HTMLScript2, ConstantsDll.DoubleQuotes);
                        strEmailSummery += ConstantsDll.bcc + strBCCEmail+ ConstantsDll.DivEnd;
                    }
                }

                catch (Exception ex)
                {
                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock5);
                }
                try
                {

                    if (mailMessage.Subject.ToString().Length > (0))
                    {
                        strEmailSummery += ConstantsDll.Subject + System.Net.WebUtility.HtmlEncode(mailMessage.Subject.ToString()) + ConstantsDll.DivEnd;
                    }
                }
                catch (Exception ex)
                {
                    string strException = string.Format(ConstantsDll.TWELVE, ex);
                    bool bReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock6);
                }
                // Reads the existing body before str is overwritten, and decodes it as UTF-8
                // regardless of how it was written.
                byte[] byteArrayMailBody = File.ReadAllBytes(str);

                if (strAttachmentList.Length > (0))
                {
                    strEmailSummery += ConstantsDll.Attachment + System.Net.WebUtility.HtmlEncode(strAttachmentList.ToString()) + ConstantsDll.DivEnd;
                }
                strEmailSummery = strEmailSummery + ConstantsDll.EmailSummaryEnd;
                strEmailSummery = strEmailSummery + System.Text.Encoding.UTF8.GetString(byteArrayMailBody);
                strEmailSummery=strEmailSummery + ConstantsDll.HTMLend;
                // Rewrites str as header, body and closing markup, so every converter below reads
                // the combined document.
                File.WriteAllBytes(str, System.Text.Encoding.UTF8.GetBytes(strEmailSummery));
                // An in-memory copy of the same HTML, used only by the Aspose.Words fallback.
                var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strEmailSummery));
                try
                {
                    // A thrown exception is not treated as failure on its own. If a non-empty PDF
                    // still exists afterwards, bBool becomes true and no fallback runs.
                    ConstantsDll.htmlToPdfConv.GeneratePdfFromFile(str, null, strActualPDFName);
                }
                catch (Exception ex)
                {
                    bool bBool = false;
                    string strException = string.Format(ConstantsDll.ExceptionToPringMessage, ex);
                    if (strException.IndexOf(ConstantsDll.withhtmlpdfgenerator) != (-1))
                    {
                        try
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(strActualPDFName);
                            // FileInfo.Length throws when the file does not exist; the empty catch
                            // then leaves bBool false, which sends control into the fallbacks.
                            if (file.Length > 0)
                            {
                                bBool = true;
                            }
                        }
                        catch
                        {

                        }

                    }
                    else
                    {
                        try
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(strActualPDFName);
                            if (file.Length > 0)
                            {
                                bBool = true;
                            }
                        }
                        catch
                        {
                           
                        }
                    }

                    if (bBool == false)
                    {

                        // Each fallback first deletes any partial output so the next converter
                        // writes a fresh file.
                        bool bReturnPDF = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.BlockPdfConvertion);
                        try
                        {
                            if (System.IO.File.Exists(strActualPDFName))
                            {
                                System.IO.File.Delete(strActualPDFName);
                            }
                            var converterProperties = new iText.Html2pdf.ConverterProperties();
                            using (FileStream htmlSource = new FileStream(str, FileMode.Open, FileAccess.Read))
                            using (FileStream pdfDest = new FileStream(strActualPDFName, FileMode.Create, FileAccess.Write))
                            {
                                // Both streams are disposed by the using blocks, so the HTML file
                                // is released before the Aspose path or the final delete touches
                                // it.
                                iText.Html2pdf.HtmlConverter.ConvertToPdf(htmlSource, pdfDest, converterProperties);
                            }

                        }
                        catch (Exception expdf)
                        {
                            string strExceptionconvOne = string.Format(ConstantsDll.ExceptionToPringMessage, expdf);
                            bool bReturnconv = LogDll.WriteErrorLog(ConstantsDll.LogPath + strExceptionconvOne + ConstantsDll.BlockPdfConvertionfails);
                            try
                            {
                                if (System.IO.File.Exists(strActualPDFName))
                                {
                                    System.IO.File.Delete(strActualPDFName);
                                }
                                var options = new Aspose.Words.Loading.HtmlLoadOptions();
                                options.LoadFormat = Aspose.Words.LoadFormat.Html;
                                options.PreserveIncludePictureField = false;
                                // HTMLCallBack is given control over external resource loading
                                // while Aspose.Words reads the HTML from the in-memory stream.
                                options.ResourceLoadingCallback = new HTMLCallBack();
                                var doc = new Aspose.Words.Document(stream, options);

                                var result = doc.Save(strActualPDFName, Aspose.Words.SaveFormat.Pdf);

                            }

                            catch (Exception exasp)
                            {
                                string strExceptionconv = string.Format(ConstantsDll.ExceptionToPringMessage, exasp);
                                bool bReturnconvII = LogDll.WriteErrorLog(ConstantsDll.LogPath + strExceptionconv + ConstantsDll.FileName);

                                // When all three converters have failed, the HTML file is removed
                                // and the method returns early. The saved attachment files are
                                // left in strAttPath on this path.
                                if (System.IO.File.Exists(str))
                                {
                                    System.IO.File.Delete(str);
                                }
                                return (int)EnumDll.enumMbox.eCONVFAILURE;

                            }


                        }
                    }
                }


                // Builds the temporary output path by cutting the last four characters and
                // appending a fixed suffix. For example, C:\out\mail.pdf becomes C:\out\mail
                // followed by FIVETWO.
                string file_pdfa = strActualPDFName.Remove(strActualPDFName.Length-(4));
                file_pdfa += ConstantsDll.FIVETWO;
               
                if (bPDFFlag==false)
                {
                    try
                    {
                        // Embedding happens only when at least one attachment name was listed. The
                        // search uses SearchOption.AllDirectories, so every matching file under
                        // strAttPath, including subfolders, is embedded, not only this message's
                        // files.
                        if (strAttachmentList.Length > (0))
                        {
                            var pdfReader = new PdfReader(strActualPDFName);
                            // The reader opens the finished PDF and the writer produces a PDF 2.0
                            // copy at the temporary path; the original cannot be overwritten while
                            // it is open for reading.
                            var writer = new PdfWriter(file_pdfa, new WriterProperties().SetPdfVersion(PdfVersion.PDF_2_0));
                            var pdfDoc = new PdfDocument(pdfReader, writer);
                            var document=new Document(pdfDoc);
                            foreach (string file in Directory.EnumerateFiles(strAttPath, ConstantsDll.listOfFiles, SearchOption.AllDirectories))
                            {
                                FileInfo fi = new FileInfo(file);
                                byte[] contentsEmbeed = File.ReadAllBytes(file);
                                // Each file is embedded under its bare file name, with no
                                // description or MIME type given.
                                PdfFileSpec dataAttach = PdfFileSpec.CreateEmbeddedFileSpec(pdfDoc, contentsEmbeed, null, fi.Name, null, null, null);
                                pdfDoc.AddFileAttachment(fi.Name, dataAttach);
                            }
                            
                            // Closing the document flushes the copy and releases both the reader
                            // and the writer, which must happen before the original is deleted and
                            // replaced.
                            pdfDoc.Close();

                            System.IO.File.Delete(strActualPDFName);

                            System.IO.File.Move(file_pdfa, strActualPDFName);

                            // After the Move the temporary path no longer exists, and File.Delete
                            // does not throw for a missing file.
                            System.IO.File.Delete(file_pdfa);

                        }
                    }
                    catch (Exception ex)
                    {
                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                        bool bReturn5 = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlockPdf);
                    }
                }
                else
                {
                    try
                    {
                        // The returned status is not checked here; only exceptions are logged.
                        int iPdfExport = AppendAttachmentsToPdf(strActualPDFName, strAttPath);
                    }
                    catch (Exception ex)
                    {
                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                        bool bReturn5 = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlockPdfPdff);
                    }
                }

                // The watermark is applied to the final PDF, after attachments are embedded, and
                // only for one product type value.
                if (ConstantsDll.strProdTypeG== ConstantsDll.TWOFIVE)
                {
                    try
                    {
                        WaterMarkPdf(strActualPDFName);
                    }
                    catch (Exception ex)
                    {
                        string strException = string.Format(ConstantsDll.TWELVE, ex);
                        bool bReturn5 = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlockPdfWatermark);
                    }
                }
                // Cleanup removes the HTML file and then every matching file under strAttPath, so
                // the folder starts empty for the next message and the name-collision counter only
                // has to handle duplicates within one message.
                if (System.IO.File.Exists(str))
                {
                    System.IO.File.Delete(str);
                }
                // From here on, if deleting attachment files throws, the outer catch tries to
                // delete str again, which is already gone.
                strProcessingFileI = str;
                foreach (string file in Directory.EnumerateFiles(strAttPath, ConstantsDll.listOfFiles, SearchOption.AllDirectories))
                {
                    System.IO.File.Delete(file);
                }

                return (int)EnumDll.enumMbox.eSUCCESS;
            }
            catch (Exception ex)
            {
                // Any exception not caught by an inner block ends up here, for example when the
                // body file cannot be read. It is logged with the same tag as the subject step and
                // returns the failure code.
                string strException = string.Format(ConstantsDll.TWELVE, ex);
                bool SevenReturn = LogDll.WriteErrorLog(ConstantsDll.LogPath + strException + ConstantsDll.TryBlock6);
                if (System.IO.File.Exists(strProcessingFileI))
                {
                    System.IO.File.Delete(strProcessingFileI);
                }
                return (int)EnumDll.enumMbox.eCONVFAILURE;

            }
        }

    }
}

/*
 * Folds a mailbox item's attachments into the item's existing PDF. AppendAttachmentsToPdf first
 * loads that PDF into an empty Syncfusion document. It then walks every file under the attachment
 * folder and picks a branch by the file-name ending: Word, Excel, PowerPoint, text, RTF, msg and
 * image files are converted with Syncfusion or Aspose to a sibling "<name>.pdf", and that PDF's
 * pages are merged onto the end, while existing PDFs are merged directly. Each attachment is
 * deleted once its merge call returns, and per-file failures are logged so one bad attachment does
 * not stop the rest. The combined document is saved to a temporary path and then moved over the
 * original PDF name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;

using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;

using Syncfusion.PresentationToPdfConverter;
using Syncfusion.Presentation;
using Aspose.Words.Saving;
using Syncfusion.XlsIORenderer;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Takes the full path of the item's PDF and the folder of its extracted attachments, and
        /// replaces the PDF at strActualPDFName with the combined document. The method returns 0 on
        /// every path, including failure, so callers learn of problems only through the error log.
        /// Subfolders are included because enumeration is recursive. Files whose ending matches no
        /// branch are neither merged nor deleted.
        /// </summary>
        public int AppendAttachmentsToPdf(string strActualPDFName, string strAttPath)
        {

            // The temporary path drops the last four characters, which for a ".pdf" name is the
            // extension, then appends a fixed suffix: "C:\out\mail1.pdf" becomes
            // "C:\out\mail1str4e1". This line runs before the try, so a path shorter than four
            // characters makes Remove throw out of the method.
            string PDFFirstPageAttachmentPath = strActualPDFName.Remove(strActualPDFName.Length - 4);
            PDFFirstPageAttachmentPath += "str4e1";
            try
            {
                // loadedDocument1 is the accumulator. Every branch merges into it and it is saved
                // once after the loop, so the item's own pages come first, followed by attachments
                // in enumeration order.
                PdfDocument loadedDocument1 = new PdfDocument();


                // stream1 is closed only after the combined document has been saved, and before
                // the original file is deleted below.
                FileStream stream1 = new FileStream(strActualPDFName, FileMode.Open, FileAccess.Read);
                // The item's own pages are merged first, so they form the start of the output.
                PdfDocumentBase doc1 = PdfDocument.Merge(loadedDocument1, stream1);

                // Each file under strAttPath, at any depth, is tested against the branches in
                // order, and the first matching ending wins.
                foreach (var AttName in Directory.EnumerateFiles(strAttPath, "*", SearchOption.AllDirectories))
                {
                    // Only this test and the ".pdf" test include the dot. The other branches
                    // compare bare trailing letters, so any name whose last letters match takes
                    // that branch.
                    if (AttName.EndsWith(".doc", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Syncfusion is tried first. Any exception anywhere in this block,
                            // including in the merge or the deletes, drops to the catch below,
                            // which retries the same file with Aspose.
                            DocIORenderer render = new DocIORenderer();

                            FileStream inputStream = new FileStream(AttName, FileMode.Open, FileAccess.Read); ;
                            WordDocument wordDocument = new WordDocument(inputStream, Syncfusion.DocIO.FormatType.Automatic);
                            // The rendered pages are saved beside the attachment, so "report.docx"
                            // gives "report.docx.pdf". Every converting branch reads such a
                            // sibling file back for merging.
                            PdfDocument pdfDocument = render.ConvertToPDF(wordDocument);
                            FileStream outputStream = new FileStream(AttName + ".pdf", FileMode.Create, FileAccess.ReadWrite);
                            pdfDocument.Save(outputStream);

                            pdfDocument.Close();
                            render.Dispose();
                            wordDocument.Dispose();

                            // Both streams are closed before the new PDF is reopened, so the file
                            // is complete on disk when the merge reads it.
                            inputStream.Close();
                            outputStream.Close();

                            FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                            // The attachment's pages are appended to the accumulator; the returned
                            // document is not used.
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            // The attachment is deleted only after its merge call has returned.
                            File.Delete(AttName);
                            // A failure to delete the intermediate PDF is only logged. The
                            // attachment has already been merged and deleted, and the loop moves
                            // on.
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                string strError1 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                                // The fallback is logged before it runs, so a Word file handled by
                                // Aspose still leaves an entry in the error log.
                                bool Blog1 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strError1 + "Syncfusion Word Format conversion not supporting!..Aspose Words Format Conversion");

                                Aspose.Words.Loading.LoadOptions options = new Aspose.Words.Loading.LoadOptions();
                                // Aspose loads the same attachment and saves straight to the
                                // sibling PDF path by name, so no output stream has to be managed
                                // here.
                                Aspose.Words.Document doc = new Aspose.Words.Document(new FileStream(AttName, FileMode.Open, FileAccess.Read), options);
                                doc.Save(AttName + ".pdf", Aspose.Words.SaveFormat.Pdf);

                                FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                                PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                                File.Delete(AttName);
                                try
                                {
                                    File.Delete(AttName + ".pdf");
                                }
                                catch (Exception ex2)
                                {
                                    string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                    bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Aspose word not able to convert");
                                }
                            }
                            catch (Exception exOne)
                            {
                                string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, exOne);
                                // When the Aspose path fails as well, the error is logged and the
                                // loop moves to the next file.
                                bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "Word Format conversion not supporting!..remove the attachment");
                            }

                            continue;
                        }


                    }
                    else if (AttName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase) || (AttName.EndsWith("xls", StringComparison.OrdinalIgnoreCase)))
                    {
                        try
                        {
                            // XlsIORenderer converts the workbook directly from the input stream,
                            // so there is no separate workbook object to dispose.
                            XlsIORenderer render = new XlsIORenderer();
                            FileStream inputStream = new FileStream(AttName, FileMode.Open, FileAccess.Read);
                            PdfDocument pdf = render.ConvertToPDF(inputStream);

                            //Save the document to the stream
                            FileStream outputStream = new FileStream(AttName + ".pdf", FileMode.Create, FileAccess.ReadWrite);
                            pdf.Save(outputStream);

                            pdf.Close();
                            inputStream.Close();
                            outputStream.Close();

                            // As in the Word branch, the sibling PDF is reopened only after pdf,
                            // inputStream and outputStream have been closed.
                            FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            File.Delete(AttName);
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                            // There is no second converter for Excel, so a failure is only logged
                            // and the file is skipped.
                            bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            continue;
                        }

                    }
                    else if (AttName.EndsWith("pptx", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("ppt", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The presentation is opened by path and converted in one expression,
                            // so no Presentation variable is kept.
                            PdfDocument outputDocument = Syncfusion.PresentationToPdfConverter.PresentationToPdfConverter.Convert(Syncfusion.Presentation.Presentation.Open(AttName));
                            FileStream outputFileStream = new FileStream(AttName + ".pdf", FileMode.Create, FileAccess.Write);
                            outputDocument.Save(outputFileStream);
                            // The document and its output stream are closed before the sibling PDF
                            // is reopened for the merge.
                            outputDocument.Close();
                            outputFileStream.Close();
                            FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            File.Delete(AttName);
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                            // As with Excel, a PowerPoint failure has no fallback and is only
                            // logged.
                            bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            continue;
                        }
                    }
                    else if (AttName.EndsWith("txt", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Plain-text files are loaded by Aspose with default load options. The
                            // using block closes the input stream before the PDF is saved.
                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            Aspose.Words.Document d;
                            using (FileStream inStream = new FileStream(AttName, FileMode.Open, FileAccess.Read))
                                d = new Aspose.Words.Document(inStream, loadOptions);
                            // Aspose writes the sibling PDF by path, e.g. "notes.txt" gives
                            // "notes.txt.pdf".
                            d.Save(AttName + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            File.Delete(AttName);
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Text Format conversion not able to delete");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                            // A text conversion failure is logged and the file is skipped.
                            bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "Text file not able to convert so we will add in PDF file");
                            continue;
                        }
                    }
                    else if (AttName.EndsWith("txt", StringComparison.OrdinalIgnoreCase))
                    {

                        try
                        {
                            byte[] bytes = File.ReadAllBytes(AttName);
                            string strText = Encoding.UTF8.GetString(bytes);
                            try
                            {
                                MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(strText));
                                StreamWriter writer = new StreamWriter(memoryStream);
                                writer.Write(strText);
                                writer.Flush();
                                memoryStream.Position = 0;

                                Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions() { Encoding = Encoding.UTF8 };
                                Aspose.Words.Document d = new Aspose.Words.Document(memoryStream, loadOptions);
               
                                d.Save(AttName+".pdf", Aspose.Words.SaveFormat.Pdf);
                            }
                            catch (Exception exc)
                            {
                                string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, exc);
                                bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            }

                            FileStream stream = new FileStream(AttName+".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            File.Delete(AttName);
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception exll)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, exll);
                            bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            continue;
                        }

                    }
                    else if (AttName.EndsWith("rtf", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("rtfd", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Names ending in "rtf" or "rtfd" follow the same steps as the text
                            // branch: load with default options, save by path, merge, then delete.
                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            Aspose.Words.Document d;
                            using (FileStream inStream = new FileStream(AttName, FileMode.Open, FileAccess.Read))
                                d = new Aspose.Words.Document(inStream, loadOptions);
                            d.Save(AttName + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            File.Delete(AttName);
                            try
                            {
                                File.Delete(AttName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                            MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            continue;
                        }
                    }
                    else if (AttName.EndsWith("msg", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The file is renamed on disk before loading. The new path is the full
                            // path with every "msg" replaced by "txt", so "C:\mail\a.msg" becomes
                            // "C:\mail\a.txt". From here on, every step uses the renamed path.
                            string insertMSGFileName = AttName.Replace("msg", "txt");
                            File.Move(AttName, insertMSGFileName);

                            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                            Aspose.Words.Document d;
                            using (FileStream inStream = new FileStream(insertMSGFileName, FileMode.Open, FileAccess.Read))
                                d = new Aspose.Words.Document(inStream, loadOptions);
                            // The output is the renamed path plus ".pdf", for example "a.txt.pdf".
                            d.Save(insertMSGFileName + ".pdf", Aspose.Words.SaveFormat.Pdf);

                            FileStream stream = new FileStream(insertMSGFileName + ".pdf", FileMode.Open, FileAccess.Read);
                            PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                            // Deleting the renamed file removes the attachment, because the .msg
                            // name was moved away above.
                            File.Delete(insertMSGFileName);
                            try
                            {
                                File.Delete(insertMSGFileName + ".pdf");
                            }
                            catch (Exception ex2)
                            {
                                string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "Word Format conversion not able to convert");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                            // A failure at any step, including the rename, is logged and the loop
                            // goes to the next file.
                            MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            continue;
                        }
                    }
                        else if (AttName.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("png", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase) || AttName.EndsWith("gif", StringComparison.OrdinalIgnoreCase))
                        {
                            // An image is placed in a new empty Aspose document through
                            // DocumentBuilder and saved as a one-image PDF beside the original.
                            try
                            {
                                // This inner catch only logs a conversion failure. Execution still
                                // goes on to open the sibling PDF, and if that file was never
                                // written the open throws and the outer catch logs it.
                                try
                                {
                                    Aspose.Words.Document doc = new Aspose.Words.Document();
                                    Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(doc);
                                    Aspose.Words.Drawing.Shape image = builder.InsertImage(AttName);
                                    Aspose.Words.Saving.SaveOutputParameters parameters = doc.Save(AttName + ".pdf", Aspose.Words.SaveFormat.Pdf);
                                }
                                catch (Exception ex2)
                                {
                                    string strErrorNew2 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex2);
                                    bool Blog2 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew2 + "File not able to convert so we will add in PDF file");
                                }
                                // The merge reads the single-image PDF just written, then the
                                // image and the intermediate PDF are deleted.
                                FileStream stream = new FileStream(AttName + ".pdf", FileMode.Open, FileAccess.Read);
                                PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                                File.Delete(AttName);
                                try
                                {
                                    File.Delete(AttName + ".pdf");
                                }
                                catch (Exception ex21)
                                {
                                    string strErrorNew21 = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex21);
                                    bool Blog21 = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew21 + "Word Format conversion not able to convert");
                                }
                                continue;
                            }
                            catch (Exception ex)
                            {
                                string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                                // This catch has no continue; none is needed because nothing after
                                // the if-else chain runs in the loop body.
                                MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                              
                            }
                        }
                        else if (AttName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                        {
                            // Attachments that are already PDFs are merged as they are, with no
                            // intermediate file, and the source is deleted after the merge call.
                            try
                            {
                                FileStream stream = new FileStream(AttName, FileMode.Open, FileAccess.Read);
                                PdfDocumentBase docNew = PdfDocument.Merge(loadedDocument1, stream);
                                File.Delete(AttName);
                            }
                            catch (Exception ex)
                            {
                                string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, ex);
                                // A PDF that fails to open or merge is logged, and the loop moves
                                // to the next file.
                                MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "File not able to convert so we will add in PDF file");
                            }
                        }
                    }
                    
                // A file already at the temporary path is removed before the combined document is
                // written there.
                if (File.Exists(PDFFirstPageAttachmentPath))
                {
                    File.Delete(PDFFirstPageAttachmentPath);
                }
                FileStream outputPDFStream = new FileStream(PDFFirstPageAttachmentPath, FileMode.Create, FileAccess.ReadWrite);
                // This single save writes the item's pages together with every attachment merged
                // in the loop.
                loadedDocument1.Save(outputPDFStream);

                loadedDocument1.Close();
                outputPDFStream.Close();
                stream1.Close();
                loadedDocument1 = null;

                // The original is deleted before the move because File.Move with two arguments
                // does not overwrite an existing destination.
                if (File.Exists(strActualPDFName))
                {
                    File.Delete(strActualPDFName);
                }
                    File.Move(PDFFirstPageAttachmentPath, strActualPDFName);
                // After the move nothing is left at the temporary path, and File.Delete does not
                // throw for a missing file, so this call normally does nothing.
                File.Delete(PDFFirstPageAttachmentPath);

            }
            catch (Exception exMain)
            {
                // Failures outside the per-file handlers are logged here, such as opening the
                // original PDF, enumerating the folder or saving the result. If one happens before
                // the original is deleted above, that PDF is left as it was, but attachments
                // already merged in the loop stay deleted.
                string strErrorNew = string.Format(MacMBoxExport.ConstantsDll.TWELVE, exMain);
                bool Blog = MacMBoxExport.LogDll.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name + strErrorNew + "Attachment Size is 00");
            }

            // The caller gets 0 whether the merge succeeded or failed.
            return 0;
        }
    }
}

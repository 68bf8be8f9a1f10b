// Stand-in for Syncfusion (Pdf, DocIO, DocIORenderer, XlsIORenderer, Presentation, PresentationToPdfConverter): own code over PDFsharp 6.2.4; not Syncfusion's code.
// Merging PDFs is real (PDFsharp imports the pages). No served package renders Word, Excel or PowerPoint files, so
// their conversion to PDF is a plain stand-in: the file's text (DOCX paragraphs, XLSX shared strings, PPTX slide
// texts; RTF, HTML and plain text too) as simple pages (PdfText.cs). Binary .doc/.xls/.ppt files are refused.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf.IO;
using PdfStandIn;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;

namespace Syncfusion.Pdf
{
    public class PdfDocumentBase
    {
        internal PdfSharp.Pdf.PdfDocument Pdf;

        // Appends every page of each source PDF to dest.
        public static PdfDocumentBase Merge(PdfDocumentBase dest, params Stream[] sourceDocuments)
        {
            foreach (Stream source in sourceDocuments)
            {
                MemoryStream data = new MemoryStream();
                source.CopyTo(data);
                data.Position = 0;
                using (PdfSharp.Pdf.PdfDocument pdf = PdfReader.Open(data, PdfDocumentOpenMode.Import))
                {
                    foreach (PdfSharp.Pdf.PdfPage page in pdf.Pages)
                    {
                        dest.Pdf.AddPage(page);
                    }
                }
            }
            return dest;
        }

        public void Save(Stream stream)
        {
            Pdf.Save(stream, false);
        }

        public void Close()
        {
            Pdf.Dispose();
        }
    }

    public class PdfDocument : PdfDocumentBase
    {
        public PdfDocument()
        {
            Pdf = new PdfSharp.Pdf.PdfDocument();
        }

        internal PdfDocument(List<Block> blocks)
        {
            Pdf = TextPdf.Write(blocks);
        }

        internal static List<Block> Read(Stream stream)
        {
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            return TextPdf.Read(data.ToArray(), null, false, TextPdf.LoadImage);
        }
    }
}

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Automatic
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        internal readonly List<Block> Blocks;

        public WordDocument(Stream stream, FormatType type)
        {
            Blocks = PdfDocument.Read(stream);
        }

        public void Dispose()
        {
        }
    }
}

namespace Syncfusion.DocIORenderer
{
    public class DocIORenderer : IDisposable
    {
        public PdfDocument ConvertToPDF(WordDocument wordDocument)
        {
            return new PdfDocument(wordDocument.Blocks);
        }

        public void Dispose()
        {
        }
    }
}

namespace Syncfusion.XlsIORenderer
{
    public class XlsIORenderer
    {
        public PdfDocument ConvertToPDF(Stream stream)
        {
            return new PdfDocument(PdfDocument.Read(stream));
        }
    }
}

namespace Syncfusion.Presentation
{
    public class Presentation
    {
        internal List<Block> Blocks;

        public static Presentation Open(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return new Presentation { Blocks = PdfDocument.Read(stream) };
            }
        }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    public class PresentationToPdfConverter
    {
        public static PdfDocument Convert(global::Syncfusion.Presentation.Presentation presentation)
        {
            return new PdfDocument(presentation.Blocks);
        }
    }
}

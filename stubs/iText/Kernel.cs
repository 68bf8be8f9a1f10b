// Stand-in for iText 7 kernel (iText.Kernel.Pdf, .Canvas, .Extgstate, .Filespec, .Colors, .Font, .Geom; iText.IO.Font): own code over PDFsharp 6.2.4; not iText's code.
// A PdfDocument opens the reader's file with PDFsharp and saves it to the writer's file on Close. A PdfCanvas on a
// page keeps the fill colour and opacity that iText.Layout.Canvas draws with.
using System.Collections.Generic;
using System.IO;
using iText.IO.Font;
using iText.Kernel.Colors;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Extgstate;
using iText.Kernel.Pdf.Filespec;
using PdfSharp.Pdf.IO;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly string FileName;

        public PdfReader(string filename)
        {
            FileName = filename;
        }
    }

    public class PdfWriter
    {
        internal readonly string FileName;
        internal readonly WriterProperties Properties;

        public PdfWriter(string filename) : this(filename, new WriterProperties())
        {
        }

        public PdfWriter(string filename, WriterProperties properties)
        {
            FileName = filename;
            Properties = properties;
        }
    }

    public class WriterProperties
    {
        internal PdfVersion Version;

        public WriterProperties SetPdfVersion(PdfVersion version)
        {
            Version = version;
            return this;
        }
    }

    public class PdfVersion
    {
        public static readonly PdfVersion PDF_2_0 = new PdfVersion(20);

        internal readonly int Number;

        PdfVersion(int number)
        {
            Number = number;
        }
    }

    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Pdf;
        readonly PdfWriter writer;

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            Pdf = PdfSharp.Pdf.IO.PdfReader.Open(reader.FileName, PdfDocumentOpenMode.Modify);
            this.writer = writer;
        }

        public PdfPage GetFirstPage()
        {
            return GetPage(1);
        }

        public PdfPage GetPage(int pageNum)
        {
            return new PdfPage(Pdf.Pages[pageNum - 1]);
        }

        public int GetNumberOfPages()
        {
            return Pdf.PageCount;
        }

        // iText's default page size: A4.
        public Rectangle GetDefaultPageSize()
        {
            return new Rectangle(0, 0, 595, 842);
        }

        public void AddFileAttachment(string key, PdfFileSpec fs)
        {
            Pdf.AddEmbeddedFile(key, new MemoryStream(fs.Data));
        }

        public void Close()
        {
            if (writer.Properties.Version != null)
            {
                Pdf.Version = writer.Properties.Version.Number;
            }
            Pdf.Save(writer.FileName);
            Pdf.Dispose();
        }
    }

    public class PdfPage
    {
        internal readonly PdfSharp.Pdf.PdfPage Page;

        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            Page = page;
        }

        // An empty stream standing for the new content stream; nothing the project draws goes into it.
        public PdfStream NewContentStreamBefore()
        {
            return new PdfStream();
        }
    }

    public class PdfStream
    {
    }

    public class PdfResources
    {
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        internal readonly PdfSharp.Pdf.PdfPage Page;
        internal Color FillColor = new Color(0, 0, 0);
        internal float FillOpacity = 1;
        readonly Stack<(Color, float)> states = new Stack<(Color, float)>();

        // A canvas over a bare content stream: nothing drawn on it reaches a page.
        public PdfCanvas(PdfStream contentStream, PdfResources resources, PdfDocument document)
        {
        }

        public PdfCanvas(PdfPage page)
        {
            Page = page.Page;
        }

        public PdfCanvas SetFillColor(Color color)
        {
            FillColor = color;
            return this;
        }

        public PdfCanvas SaveState()
        {
            // In this stub, saving the state only pushes the fill colour and opacity in memory and
            // writes nothing to the page, unlike iText, which writes a save operator into the
            // content stream.
            states.Push((FillColor, FillOpacity));
            return this;
        }

        public PdfCanvas SetExtGState(PdfExtGState extGState)
        {
            // Only the fill opacity is taken from the graphics state in this stub, and nothing is
            // written to the page, unlike iText, which adds the whole state to the page resources.
            FillOpacity = extGState.FillOpacity ?? FillOpacity;
            return this;
        }

        public PdfCanvas RestoreState()
        {
            (FillColor, FillOpacity) = states.Pop();
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Extgstate
{
    public class PdfExtGState
    {
        internal float? FillOpacity;

        public PdfExtGState SetFillOpacity(float fillingAlpha)
        {
            FillOpacity = fillingAlpha;
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Filespec
{
    public class PdfFileSpec
    {
        internal byte[] Data;

        // Only the bytes are kept: the name is the key given to PdfDocument.AddFileAttachment.
        public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, byte[] fileStore, string description, string fileDisplay, object mimeType, object fileParameter, object relationship)
        {
            return new PdfFileSpec { Data = fileStore };
        }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal readonly int R, G, B;

        internal Color(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    public class ColorConstants
    {
        public static readonly Color RED = new Color(255, 0, 0);
    }
}

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        /// <summary>
        /// This stub keeps none of the four values, unlike iText's Rectangle, which stores its
        /// position and size.
        /// </summary>
        internal Rectangle(float x, float y, float width, float height)
        {
        }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly string Name;

        internal PdfFont(string name)
        {
            Name = name;
        }
    }

    public class PdfFontFactory
    {
        public static PdfFont CreateFont(FontProgram fontProgram)
        {
            return new PdfFont(fontProgram.Name);
        }
    }
}

namespace iText.IO.Font
{
    public class FontProgram
    {
        internal readonly string Name;

        internal FontProgram(string name)
        {
            Name = name;
        }
    }

    public class FontProgramFactory
    {
        public static FontProgram CreateFont(string fontProgram)
        {
            // The name is only kept here and is not loaded or checked, unlike iText, which loads
            // the font program when it is created.
            return new FontProgram(fontProgram);
        }
    }
}

namespace iText.IO.Font.Constants
{
    public class StandardFonts
    {
        public const string HELVETICA = "Helvetica";
    }
}

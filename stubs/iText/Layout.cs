// Stand-in for iText 7 layout and pdfHTML (iText.Layout, .Element, .Properties; iText.Html2pdf): own code over PDFsharp 6.2.4; not iText's code.
// HtmlConverter renders no HTML (no served package does): it writes the page's text and images as simple pages (PdfText.cs).
using System;
using System.IO;
using System.Text;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;
using PdfStandIn;

namespace iText.Layout
{
    public class Document
    {
        /// <summary>
        /// Nothing is kept from the PdfDocument in this stub.
        /// </summary>
        public Document(PdfDocument pdfDoc)
        {
        }
    }

    public class Canvas
    {
        readonly PdfCanvas canvas;

        /// <summary>
        /// The root area is ignored in this stub, unlike iText's Canvas, which lays its content out
        /// within that area.
        /// </summary>
        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea)
        {
            canvas = pdfCanvas;
        }

        // Draws the paragraph at (x, y) (PDF units, origin bottom left) turned by radAngle radians, on the canvas's page.
        public Canvas ShowTextAligned(Paragraph p, float x, float y, int pageNumber, TextAlignment? textAlign, VerticalAlignment? vertAlign, float radAngle)
        {
            TextPdf.UseFont();
            XStringFormat format = new XStringFormat
            {
                Alignment = textAlign == TextAlignment.CENTER ? XStringAlignment.Center : XStringAlignment.Near,
                LineAlignment = vertAlign == VerticalAlignment.MIDDLE ? XLineAlignment.Center : XLineAlignment.BaseLine
            };
            XColor color = XColor.FromArgb((int)Math.Round(canvas.FillOpacity * 255), canvas.FillColor.R, canvas.FillColor.G, canvas.FillColor.B);
            using (XGraphics gfx = XGraphics.FromPdfPage(canvas.Page, XGraphicsPdfPageOptions.Append))
            {
                gfx.TranslateTransform(x, canvas.Page.Height.Point - y);
                gfx.RotateTransform(-radAngle * 180 / Math.PI);
                gfx.DrawString(p.Text, new XFont(p.Font == null ? "Helvetica" : p.Font.Name, p.FontSize), new XSolidBrush(color), 0, 0, format);
            }
            return this;
        }
    }
}

namespace iText.Layout.Element
{
    public class Paragraph
    {
        internal readonly string Text;
        internal PdfFont Font;
        internal float FontSize = 12;

        public Paragraph(string text)
        {
            Text = text;
        }

        public Paragraph SetFont(PdfFont font)
        {
            Font = font;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            FontSize = fontSize;
            return this;
        }
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        CENTER
    }

    public enum VerticalAlignment
    {
        MIDDLE
    }
}

namespace iText.Html2pdf
{
    public class ConverterProperties
    {
    }

    public class HtmlConverter
    {
        /// <summary>
        /// The converter properties are ignored in this stub.
        /// </summary>
        public static void ConvertToPdf(Stream htmlStream, Stream pdfStream, ConverterProperties converterProperties)
        {
            string html = new StreamReader(htmlStream, Encoding.UTF8, true).ReadToEnd();
            using (PdfSharp.Pdf.PdfDocument pdf = TextPdf.Write(TextPdf.FromHtml(html, TextPdf.LoadImage)))
            {
                pdf.Save(pdfStream, true);
            }
        }
    }
}

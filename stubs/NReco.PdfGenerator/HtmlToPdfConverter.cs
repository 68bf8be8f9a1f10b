// Stand-in for NReco.PdfGenerator (HtmlToPdfConverter): own code over PDFsharp, not NReco's code. No served package
// renders HTML, so the PDF holds the page's text and images laid out plainly (see PdfText.cs).
using System.IO;
using System.Text;
using PdfStandIn;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        public void GeneratePdfFromFile(string htmlFilePath, string coverHtml, string outputPdfFilePath)
        {
            string html = File.ReadAllText(htmlFilePath, Encoding.UTF8);
            if (!string.IsNullOrEmpty(coverHtml))
                html = coverHtml + html;
            using (PdfSharp.Pdf.PdfDocument pdf = TextPdf.Write(TextPdf.FromHtml(html, TextPdf.LoadImage)))
            {
                pdf.Save(outputPdfFilePath);
            }
        }
    }
}

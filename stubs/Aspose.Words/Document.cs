// Stand-in for Aspose.Words (Document, DocumentBuilder, License, SaveOutputParameters, Shape): own code over PDFsharp 6.2.4; not Aspose's code.
// No served package renders HTML or writes Word files. A document here is its plain text and images (PdfText.cs):
// PDF gets them as simple pages of text, DOCX as a minimal WordprocessingML package and Text as UTF-8 lines,
// all holding the text only.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Drawing;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using PdfStandIn;

namespace Aspose.Words
{
    public enum LoadFormat
    {
        Auto,
        Html
    }

    public enum SaveFormat
    {
        Docx,
        Pdf,
        Text
    }

    public class License
    {
        // The stand-in needs no licence.
        public void SetLicense(Stream stream)
        {
        }
    }

    public class Document
    {
        internal readonly List<Block> Blocks = new List<Block>();

        public Document()
        {
        }

        // Reads the whole stream from its start; each image an HTML page references goes through the callback.
        public Document(Stream stream, LoadOptions loadOptions)
        {
            ResourceLoadingCallback = loadOptions.ResourceLoadingCallback;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            Blocks = TextPdf.Read(data.ToArray(), loadOptions.Encoding, loadOptions.LoadFormat == LoadFormat.Html, LoadImage);
        }

        public IResourceLoadingCallback ResourceLoadingCallback { get; set; }

        byte[] LoadImage(string uri)
        {
            ResourceLoadingArgs args = new ResourceLoadingArgs(uri);
            ResourceLoadingAction action = ResourceLoadingCallback == null ? ResourceLoadingAction.Default : ResourceLoadingCallback.ResourceLoading(args);
            if (action == ResourceLoadingAction.UserProvided)
            {
                return args.Data;
            }
            return action == ResourceLoadingAction.Skip ? null : TextPdf.LoadImage(uri);
        }

        public SaveOutputParameters Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Pdf)
            {
                using (PdfSharp.Pdf.PdfDocument pdf = TextPdf.Write(Blocks))
                {
                    pdf.Save(fileName);
                }
                return new SaveOutputParameters();
            }
            string[] lines = string.Join("\n", Blocks.Where(b => b.Text != null).Select(b => b.Text)).Split('\n');
            File.WriteAllBytes(fileName, saveFormat == SaveFormat.Text ? Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n")
                : Docx(lines));
            return new SaveOutputParameters();
        }

        static byte[] Docx(string[] lines)
        {
            const string head = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
            StringBuilder body = new StringBuilder(head + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>");
            foreach (string line in lines)
            {
                body.Append("<w:p><w:r><w:t xml:space=\"preserve\">").Append(SecurityElement.Escape(Regex.Replace(line, @"[\x00-\x1F\uFFFE\uFFFF]", ""))).Append("</w:t></w:r></w:p>");
            }
            body.Append("</w:body></w:document>");
            MemoryStream data = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                Part(zip, "[Content_Types].xml", head + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Part(zip, "_rels/.rels", head + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                Part(zip, "word/document.xml", body.ToString());
            }
            return data.ToArray();
        }

        static void Part(ZipArchive zip, string name, string xml)
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }
    }

    public class DocumentBuilder
    {
        readonly Document document;

        public DocumentBuilder(Document doc)
        {
            document = doc;
        }

        public Shape InsertImage(string fileName)
        {
            byte[] image = File.ReadAllBytes(fileName);
            PdfSharp.Drawing.XImage.FromStream(new MemoryStream(image)).Dispose(); // throws for a format PDFsharp does not read
            document.Blocks.Add(new Block { Image = image });
            // The returned Shape is a new empty object with no link to the added image, unlike
            // Aspose, whose InsertImage returns the image shape it put into the document.
            return new Shape();
        }
    }
}

namespace Aspose.Words.Saving
{
    /// <summary>
    /// This class is empty, so Save returns no details, unlike Aspose, where these parameters carry
    /// the saved file's content type.
    /// </summary>
    public class SaveOutputParameters
    {
    }
}

namespace Aspose.Words.Drawing
{
    public class Shape
    {
    }
}

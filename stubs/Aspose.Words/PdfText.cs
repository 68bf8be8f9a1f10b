// Shared by the Aspose.Words, iText and Syncfusion stand-ins (linked into each project): own code over PDFsharp 6.2.4; not any product's code.
// No served package renders HTML or reads Office files, so a document here is its plain text and the images an HTML
// page references, laid out as simple pages of text (no styles, tables or columns). The font is DejaVu Sans from
// Debian's fonts-dejavu-core (/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace PdfStandIn
{
    // A paragraph of text or an image.
    internal sealed class Block
    {
        public string Text;
        public byte[] Image;
    }

    // Every family resolves to DejaVu Sans (bold and italic simulated).
    internal sealed class DejaVuFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo("DejaVuSans", bold, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }
    }

    internal static class TextPdf
    {
        const double Margin = 50;
        static readonly object fontLock = new object();

        public static void UseFont()
        {
            lock (fontLock)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
                }
            }
        }

        // Lays the blocks out on A4 pages: text wrapped at the margins, images scaled to fit.
        public static PdfDocument Write(IEnumerable<Block> blocks)
        {
            UseFont();
            PdfDocument pdf = new PdfDocument();
            XFont font = new XFont("DejaVu Sans", 11);
            XGraphics gfx = null;
            double y = 0, width = 0, bottom = 0, lineHeight = font.GetHeight();
            void NewPage()
            {
                gfx?.Dispose();
                PdfSharp.Pdf.PdfPage page = pdf.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = Margin;
                width = page.Width.Point - 2 * Margin;
                bottom = page.Height.Point - Margin;
            }
            NewPage();
            foreach (Block block in blocks)
            {
                if (block.Image != null)
                {
                    XImage image;
                    try
                    {
                        image = XImage.FromStream(new MemoryStream(block.Image));
                    }
                    catch (Exception)
                    {
                        continue; // a format PDFsharp does not read is left out
                    }
                    double w = image.PixelWidth * 0.75, h = image.PixelHeight * 0.75; // 96 pixels an inch, as in a browser
                    double scale = Math.Min(1, Math.Min(width / w, (bottom - Margin) / h));
                    if (y + h * scale > bottom)
                    {
                        NewPage();
                    }
                    gfx.DrawImage(image, Margin, y, w * scale, h * scale);
                    y += h * scale + lineHeight / 2;
                    continue;
                }
                foreach (string line in Wrap(gfx, font, block.Text, width))
                {
                    if (y + lineHeight > bottom)
                    {
                        NewPage();
                    }
                    gfx.DrawString(line, font, XBrushes.Black, new XRect(Margin, y, width, lineHeight), XStringFormats.TopLeft);
                    y += lineHeight;
                }
            }
            gfx.Dispose();
            return pdf;
        }

        static IEnumerable<string> Wrap(XGraphics gfx, XFont font, string text, double width)
        {
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (gfx.MeasureString(next, font).Width <= width)
                    {
                        line = next;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        yield return line;
                    }
                    line = word;
                    double w;
                    while (line.Length > 1 && (w = gfx.MeasureString(line, font).Width) > width)
                    {
                        int n = Math.Max(1, (int)(line.Length * width / w));
                        while (n > 1 && gfx.MeasureString(line.Substring(0, n), font).Width > width)
                        {
                            n--;
                        }
                        yield return line.Substring(0, n);
                        line = line.Substring(n);
                    }
                }
                yield return line;
            }
        }

        // Reads a document: a Word/Excel/PowerPoint (OOXML) package, RTF, HTML or plain text.
        public static List<Block> Read(byte[] data, Encoding encoding, bool html, Func<string, byte[]> loadImage)
        {
            if (data.Length > 4 && data[0] == 'P' && data[1] == 'K' && data[2] == 3 && data[3] == 4)
            {
                return Text(OoxmlText(data));
            }
            if (data.Length > 8 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0)
            {
                // Binary .doc, .xls and .ppt files throw here, whereas Aspose.Words loads .doc
                // files.
                throw new NotSupportedException("Binary (OLE) Office files are not read by this stand-in.");
            }
            string s = new StreamReader(new MemoryStream(data), encoding ?? Encoding.UTF8, true).ReadToEnd();
            if (s.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal))
            {
                return Text(RtfText(s));
            }
            if (html || Regex.IsMatch(s, @"<(html|body|p|div|br|table)\b", RegexOptions.IgnoreCase))
            {
                return FromHtml(s, loadImage);
            }
            return Text(s);
        }

        static List<Block> Text(string text)
        {
            return new List<Block> { new Block { Text = Clean(text) } };
        }

        static string Clean(string text)
        {
            text = Regex.Replace(text.Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' '), @"[\x00-\x09\x0B-\x1F]", "");
            text = Regex.Replace(text, @"[ \u00A0]*\n[ \u00A0]*", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim('\n', ' ');
        }

        // The text of an HTML page, with its images (loadImage gets each src and returns the bytes or null) in place.
        public static List<Block> FromHtml(string html, Func<string, byte[]> loadImage)
        {
            List<Block> blocks = new List<Block>();
            StringBuilder text = new StringBuilder();
            html = Regex.Replace(html, @"<!--.*?-->|<![^>]*>|<\?[^>]*>|<(script|style|head|title)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            int pos = 0;
            foreach (Match tag in Regex.Matches(html, @"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>"))
            {
                text.Append(Regex.Replace(html.Substring(pos, tag.Index - pos), @"\s+", " "));
                pos = tag.Index + tag.Length;
                string name = tag.Groups[2].Value.ToLowerInvariant();
                if (name == "img")
                {
                    Match src = Regex.Match(tag.Groups[3].Value, @"\bsrc\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
                    byte[] image = src.Success && loadImage != null ? loadImage(WebUtility.HtmlDecode(src.Groups[1].Value + src.Groups[2].Value + src.Groups[3].Value)) : null;
                    if (image != null)
                    {
                        AddText(blocks, text);
                        blocks.Add(new Block { Image = image });
                    }
                }
                else if (Regex.IsMatch(name, "^(br|p|div|tr|li|h[1-6]|table|ul|ol|hr|blockquote|pre|dt|dd)$"))
                {
                    text.Append('\n');
                }
                else if (name == "td" || name == "th")
                {
                    text.Append(' ');
                }
            }
            text.Append(Regex.Replace(html.Substring(pos), @"\s+", " "));
            AddText(blocks, text);
            return blocks;
        }

        static void AddText(List<Block> blocks, StringBuilder text)
        {
            string s = Clean(WebUtility.HtmlDecode(text.ToString()));
            if (s.Length > 0)
            {
                blocks.Add(new Block { Text = s });
            }
            text.Clear();
        }

        // An image an HTML page references: a data: URI or a local file; anything else is not fetched.
        public static byte[] LoadImage(string uri)
        {
            try
            {
                Match data = Regex.Match(uri, @"^data:[^,]*;base64,(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (data.Success)
                {
                    return Convert.FromBase64String(data.Groups[1].Value);
                }
                string path = uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(uri).LocalPath : uri;
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // The text of a .docx (paragraphs), .xlsx (shared strings) or .pptx (slide texts).
        static string OoxmlText(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                IEnumerable<ZipArchiveEntry> parts = zip.Entries
                    .Where(e => Regex.IsMatch(e.FullName, @"^(word/document|xl/sharedStrings|ppt/slides/slide\d+)\.xml$"))
                    .OrderBy(e => e.FullName.Length).ThenBy(e => e.FullName, StringComparer.Ordinal);
                foreach (ZipArchiveEntry part in parts)
                {
                    bool inText = false;
                    using (XmlReader xml = XmlReader.Create(part.Open()))
                    {
                        while (xml.Read())
                        {
                            if (xml.NodeType == XmlNodeType.Element)
                            {
                                inText = xml.LocalName == "t" && !xml.IsEmptyElement;
                                if (xml.LocalName == "tab")
                                {
                                    text.Append(' ');
                                }
                                else if (xml.LocalName == "br")
                                {
                                    text.Append('\n');
                                }
                            }
                            else if (xml.NodeType == XmlNodeType.EndElement)
                            {
                                inText = false;
                                if (xml.LocalName == "p" || xml.LocalName == "si")
                                {
                                    text.Append('\n');
                                }
                            }
                            else if (inText)
                            {
                                text.Append(xml.Value);
                            }
                        }
                    }
                    text.Append('\n');
                }
            }
            return text.ToString();
        }

        // The text of an RTF document (destinations such as font tables and pictures are skipped).
        static string RtfText(string rtf)
        {
            StringBuilder text = new StringBuilder();
            Stack<bool> groups = new Stack<bool>();
            bool skip = false;
            Regex control = new Regex(@"\G\\(?:([a-zA-Z]+)(-?\d+)? ?|'([0-9a-fA-F]{2})|([\s\S]))");
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    groups.Push(skip);
                }
                else if (c == '}')
                {
                    skip = groups.Count > 0 && groups.Pop();
                }
                else if (c != '\\')
                {
                    if (!skip && c != '\r' && c != '\n')
                    {
                        text.Append(c);
                    }
                }
                else
                {
                    Match m = control.Match(rtf, i);
                    if (!m.Success)
                    {
                        break;
                    }
                    i = m.Index + m.Length - 1;
                    string word = m.Groups[1].Value;
                    if (m.Groups[4].Value == "*" || Regex.IsMatch(word, "^(fonttbl|colortbl|stylesheet|info|pict|object|header|footer|themedata|datastore|latentstyles|listtable|listoverridetable|rsidtbl|generator|xmlnstbl|mmathPr)$"))
                    {
                        skip = true;
                    }
                    if (skip)
                    {
                        continue;
                    }
                    if (word == "par" || word == "line" || m.Groups[4].Value == "\n" || m.Groups[4].Value == "\r")
                    {
                        text.Append('\n');
                    }
                    else if (word == "tab" || m.Groups[4].Value == "~")
                    {
                        text.Append(' ');
                    }
                    else if (word == "u" && m.Groups[2].Success)
                    {
                        text.Append((char)(ushort)short.Parse(m.Groups[2].Value));
                        i += i + 1 < rtf.Length && rtf[i + 1] == '\\' && i + 2 < rtf.Length && rtf[i + 2] == '\'' ? 4 : 1;
                    }
                    else if (m.Groups[3].Success)
                    {
                        text.Append(Encoding.Latin1.GetString(new[] { Convert.ToByte(m.Groups[3].Value, 16) }));
                    }
                    else if (m.Groups[4].Success && "\\{}".IndexOf(m.Groups[4].Value, StringComparison.Ordinal) >= 0)
                    {
                        text.Append(m.Groups[4].Value);
                    }
                }
            }
            return text.ToString();
        }
    }
}

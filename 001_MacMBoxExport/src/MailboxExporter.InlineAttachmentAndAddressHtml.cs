/*
 * Decides whether a MAPI attachment counts as inline, and appends email addresses as HTML-encoded,
 * tab-separated entries to an HTML file under a folder. IsInlineAttachment branches on the message
 * body type: plain text never counts, RTF checks the attach method, and HTML walks a chain of
 * attachment properties. writeEmailAddr and writeEmailAddrFromBody share one write pattern: create
 * the file with a UTF-8 HTML header on first use, then append one entry per call.
 * writeEmailAddrFromBody first tries to parse its string as a MailAddress and falls back to
 * writing the raw string.
 */
using Aspose.Email.Mapi;
using Aspose.Email;
using System;
using System.Text;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public bool IsInlineAttachment(MapiAttachment att, MapiMessage msg)
        {
            switch (msg.BodyType)
            {
                case BodyContentType.PlainText:
                    return false;

                case BodyContentType.Html:
                    // The HTML branch takes one of two paths depending on whether property 0x3705
                    // is present. If it is missing, only the 0x3712/0x370D check below can make
                    // the attachment inline.
                    if (att.Properties.ContainsKey(0x3705))
                    {
                        // The pattern match rejects a missing value before the bit test. Flags 6
                        // give 6 & 4 = 4, so that path is taken; flags 2 go to the else branch.
                        if (att.GetPropertyLong(0x3714) is long value && (value & 0x00000004) == 0x00000004)
                        {
                            // The narrow content-id property is preferred over the wide one. A
                            // content id only counts when the HTML body actually contains it.
                            if (att.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) || att.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
                            {
                                string cid = (att.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID)) ? att.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : att.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
                                if (msg.BodyHtml.Contains(cid))
                                {
                                    return true;
                                }
                            }
                            // If no content id matched, either of these properties alone is enough
                            // to mark the attachment inline.
                            if (att.Properties.ContainsKey(0x370E) || att.Properties.ContainsKey(0x370F))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // && binds tighter than ||, so each property is tested for presence
                            // before its value is read. The comparison is case-sensitive.
                            if (att.Properties.ContainsKey(0x3712) && att.GetPropertyString(0x3712) == "ipm.note" || att.Properties.ContainsKey(0x370D) && att.GetPropertyString(0x370D) == "ipm.note")
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (att.Properties.ContainsKey(0x3712) && att.GetPropertyString(0x3712) == "ipm.note" || att.Properties.ContainsKey(0x370D) && att.GetPropertyString(0x370D) == "ipm.note")
                        {
                            return true;
                        }
                    }
                    return false;

                case BodyContentType.Rtf:
                    // For RTF bodies, only attachments whose attach method equals Embedded count
                    // as inline.
                    return att.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_METHOD) && att.GetPropertyLong(MapiPropertyTag.PR_ATTACH_METHOD) == (long)AttachmentMethod.Embedded;

                default:
                    // Any body type other than the three above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void writeEmailAddr(string path, string file, MailAddress data)
        {
            // The target path is plain concatenation of path, ConstantsDll.TEN and file.
            string fileName = path + ConstantsDll.TEN + file;
            if (!System.IO.File.Exists(fileName))
            {
                // The header is written only when the file does not exist yet. No closing tags are
                // ever written, so later calls keep appending entries after the body tag.
                System.IO.File.WriteAllText(fileName, @"<html><head><meta charset=""utf-8"" /></head><body>", Encoding.UTF8);
                System.IO.File.AppendAllText(fileName, "<br/>");
                // Tab is the field separator, so tabs inside a field become spaces. For example,
                // "A\tB" is written as "A B".
                string displayName = data.DisplayName.Replace("\t", " ");
                string originalEmail = data.OriginalAddressString.Replace("\t", " ");
                // The field order is address, display name, original string, and each field is
                // encoded. For example, "<x@y>" becomes "&lt;x@y&gt;".
                string text = HtmlText(data.Address) + "\t" + HtmlText(displayName) + "\t" + HtmlText(originalEmail);
                System.IO.File.AppendAllText(fileName, text);
                System.IO.File.AppendAllText(fileName, "<br/>");
            }
            else
            {
                string displayName = data.DisplayName.Replace("\t", " ");
                string originalEmail = data.OriginalAddressString.Replace("\t", " ");
                string text = HtmlText(data.Address) + "\t" + HtmlText(displayName) + "\t" + HtmlText(originalEmail);
                System.IO.File.AppendAllText(fileName, text);
                System.IO.File.AppendAllText(fileName, "<br/>");
            }
        }

        private static string HtmlText(string value)
        {
            // WebUtility.HtmlEncode escapes characters such as <, > and &.
            return System.Net.WebUtility.HtmlEncode(value);
        }

        public string ImagePathToHtml(String imagePath)
        {
            // The path is inserted into the src attribute as given, without encoding.
            return string.Format("<div><img src=\"{0}\"></div>", imagePath);
        }

        public void writeEmailAddrFromBody(string path, string file, String email)
        {
            try
            {
                // If this conversion or any later write throws, the catch below lets control fall
                // through to the raw-string attempt. That attempt may run on a file whose header
                // is already written.
                MailAddress data = (MailAddress)email;
                string fileName = path + ConstantsDll.TEN + file;
                if (!System.IO.File.Exists(fileName))
                {
                    System.IO.File.WriteAllText(fileName, @"<html><head><meta charset=""utf-8"" /></head><body>", Encoding.UTF8);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                    string displayName = data.DisplayName.Replace("\t", " ");
                    string originalEmail = data.OriginalAddressString.Replace("\t", " ");
                    string text = HtmlText(data.Address) + "\t" + HtmlText(displayName) + "\t" + HtmlText(originalEmail);
                    System.IO.File.AppendAllText(fileName, text);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                }
                else
                {
                    string displayName = data.DisplayName.Replace("\t", " ");
                    string originalEmail = data.OriginalAddressString.Replace("\t", " ");
                    string text = HtmlText(data.Address) + "\t" + HtmlText(displayName) + "\t" + HtmlText(originalEmail);
                    System.IO.File.AppendAllText(fileName, text);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                }
                // This return skips the fallback once the parsed address has been written.
                return;
            }
            catch (Exception e)
            {
                string exception = string.Format("Exception: {0}", e);
            }

            try
            {
                string fileName = path + ConstantsDll.TEN + file;
                if (!System.IO.File.Exists(fileName))
                {
                    System.IO.File.WriteAllText(fileName, @"<html><head><meta charset=""utf-8"" /></head><body>", Encoding.UTF8);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                    string displayName = HtmlText(email.Replace("\t", " "));
                    // The fallback puts the raw string in all three columns. Only the last two
                    // have tabs replaced.
                    string text = HtmlText(email) + "\t" + displayName + "\t" + displayName;
                    System.IO.File.AppendAllText(fileName, text);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                }
                else
                {
                    string displayName = HtmlText(email.Replace("\t", " "));
                    string text = HtmlText(email) + "\t" + displayName + "\t" + displayName;
                    System.IO.File.AppendAllText(fileName, text);
                    System.IO.File.AppendAllText(fileName, "<br/>");
                }
            }
            catch (Exception e)
            {
                string exception = string.Format("Exception: {0}", e);
                // Only failures of the fallback attempt reach the error log.
                LogDll.WriteErrorLog(" " + exception + " : 53");
            }
        }
    }
}

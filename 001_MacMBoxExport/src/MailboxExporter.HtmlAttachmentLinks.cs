/*
 * Rewrites an exported HTML message file in place so it opens with a styled header of date,
 * sender, recipients and subject, then a list of the message's attachments, then the original body
 * and, if any, a block of image attachments. Attachments with data are embedded as base64 data
 * URIs. Those already present in the body are skipped, those referenced by content ID replace that
 * reference in the body, and the rest become list links. Attachments with no data, or that fail to
 * embed, are saved to a folder by AppendSavedAttachmentLink and linked by path; it shares the
 * running attachment count by reference. Each header field and each attachment is guarded on its
 * own, so one failure is logged and the rest of the page is still written.
 */
using System;
using System.Text;
using System.IO;
using Aspose.Email;
using Aspose.Email.Mapi;
using System.Text.RegularExpressions;
using System.Net;
using System.Linq;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Attachments and delivery time come from the MAPI form of the message; addresses,
        /// fallback date and subject come from the MIME form. The HTML file at str is read
        /// completely first and overwritten completely at the end, so it must exist and be
        /// writable.
        /// </summary>
        public void AddHeaderAndAttachmentsToHtml(string str, MapiMessage mapiMessage, MailMessage mailMessage, string strAttDir)
        {
            byte[] arrb = File.ReadAllBytes(str);
            // Decoded as UTF-8 to match the encoding used when the result is written back.
            string strBody = System.Text.Encoding.UTF8.GetString(arrb);
            // Rows for the attachment list in the header; sbCidStyles, despite its name, collects
            // image blocks placed after the body.
            StringBuilder sbAttachmentLinks = new StringBuilder();
            StringBuilder sbCidStyles = new StringBuilder();
            // Counts both embedded links and saved-file links; the attachment list section is
            // emitted only when this is above zero.
            int iAttachmentCount = 0;
            MapiAttachment mAtt;
            try
            {
                foreach (MapiAttachment item in mapiMessage.Attachments)
                {
                    mAtt = item;
                    string strAttachmentName = "Attachment";
                    try
                    {
                        // Name precedence is LongFileName, then DisplayName, then FileName, with
                        // "Attachment" kept when all three are null.
                        if (mAtt.LongFileName != null)
                        {
                            strAttachmentName = mAtt.LongFileName;
                        }
                        else if (mAtt.DisplayName != null)
                        {
                            strAttachmentName = mAtt.DisplayName;
                        }
                        else if (mAtt.FileName != null)
                        {
                            strAttachmentName = mAtt.FileName;
                        }

                        // A name that is only whitespace trims to empty and reverts to the
                        // default.
                        strAttachmentName = strAttachmentName.Trim();
                        if (strAttachmentName.Length == 0)
                        {
                            strAttachmentName = "Attachment";
                        }

                        byte[] attachmentBytes = mAtt.BinaryData;
                        // With no bytes there is nothing to embed, so the attachment goes through
                        // the save-to-disk path instead.
                        if (attachmentBytes == null || attachmentBytes.Length == 0)
                        {
                            AppendSavedAttachmentLink(mAtt, strAttachmentName, strAttDir, str, sbAttachmentLinks, ref iAttachmentCount);
                            continue;
                        }

                        string strMimeType = HtmlAttachmentMimeType(mAtt, strAttachmentName);
                        // The whole attachment is base64-encoded; the data URI is the prefix, the
                        // MIME type, the base64 marker and this text joined together.
                        string strBase64 = Convert.ToBase64String(attachmentBytes);
                        string strReplacementUri = ConstantsDll.DATA_PREFIX + strMimeType + ConstantsDll.BASE64_SUFFIX + strBase64;

                        // If the body already holds this exact base64 text, the attachment is
                        // treated as already shown and is neither listed nor counted.
                        if (strBody.IndexOf(strBase64, StringComparison.Ordinal) >= ConstantsDll.ZERO)
                        {
                            continue;
                        }

                        string strContentId = HtmlAttachmentContentId(mAtt);
                        if (strContentId.Length > ConstantsDll.ZERO)
                        {
                            // The content ID is escaped so characters such as dots match
                            // literally, and matching ignores case. Every match is replaced, for
                            // example every reference to ID "logo01" becomes the data URI, and the
                            // attachment then gets no list row.
                            Regex cidRegex = new Regex(ConstantsDll.CID_REGEX_PREFIX + Regex.Escape(strContentId), RegexOptions.IgnoreCase);
                            if (cidRegex.IsMatch(strBody))
                            {
                                strBody = cidRegex.Replace(strBody, strReplacementUri);
                                continue;
                            }
                        }

                        // Reached only when the attachment is neither already embedded nor
                        // referenced by content ID; the row shows a link, the encoded name and the
                        // formatted byte size.
                        iAttachmentCount += ConstantsDll.ONE;
                        sbAttachmentLinks.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<a href=\"")
                            .Append(strReplacementUri)
                            .Append("\" target=\"_blank\" rel=\"noopener\">")
                            .Append(HtmlAttribute(strAttachmentName))
                            .Append("</a>&nbsp;&nbsp;<span style=\"color:#666666;\">&lt;")
                            .Append(WebUtility.HtmlEncode(strAttachmentName))
                            .Append("&gt;&nbsp;")
                            .Append(FormatAttachmentSize(attachmentBytes.Length))
                            .Append("</span><br/>");

                        // Image types also get a full-width copy after the body; their list row is
                        // kept as well.
                        if (strMimeType.StartsWith(ConstantsDll.IMAGE_MIME_PREFIX, StringComparison.OrdinalIgnoreCase))
                        {
                            sbCidStyles.Append("<br/><img src=\"")
                                .Append(strReplacementUri)
                                .Append("\" alt=\"")
                                .Append(HtmlAttribute(strAttachmentName))
                                .Append("\" style=\"max-width:98%;height:auto;border:0;\"><br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;")
                                .Append(WebUtility.HtmlEncode(strAttachmentName))
                                .Append("<br/>");
                        }
                    }
                    catch (Exception exAtt)
                    {
                        // Any failure while embedding one attachment is logged and that attachment
                        // falls back to being saved to disk, so the loop continues with the next
                        // one.
                        string strAttachmentError = string.Format(ConstantsDll.TWELVE, exAtt);
                        LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strAttachmentError + ConstantsDll.DEL);
                        AppendSavedAttachmentLink(mAtt, strAttachmentName, strAttDir, str, sbAttachmentLinks, ref iAttachmentCount);
                    }
                }

            }
            catch (Exception ex1)
            {
                // A failure outside a single attachment ends the loop; the header and body are
                // still written with the rows gathered so far.
                string strTwelveMethodError = string.Format(ConstantsDll.TWELVE, ex1);
                LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strTwelveMethodError + ConstantsDll.END);
            }

            string strStyle = string.Empty;
            string strStyle1 = string.Empty;
            try
            {
                // If the CSS cannot be produced, the style wrapper is still emitted around an
                // empty string.
                strStyle1 = HtmlExportCss();
            }
            catch (Exception ex2)
            {
                string strDefaultCssTextError = string.Format(ConstantsDll.TWELVE, ex2);
                bool bLogged = LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strDefaultCssTextError + ConstantsDll.SIX);
            }
            strStyle = ConstantsDll.STYLE_OPEN + strStyle1 + ConstantsDll.STYLE_CLOSE;

            try
            {
                // Delivery time from the MAPI message is preferred; the MIME date is used only
                // when that string is empty.
                if (mapiMessage.DeliveryTime.ToString().Length > ConstantsDll.ZERO)
                {
                    strStyle += ConstantsDll.DATEANDTIME_IN + mapiMessage.DeliveryTime.ToString() + ConstantsDll.DATEANDTIME_TD;
                }
                else if (mailMessage.Date.ToString().Length > ConstantsDll.ZERO)
                {
                    strStyle += ConstantsDll.DATEANDTIME_IN + mailMessage.Date.ToString() + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception ex3)
            {
                string strMailDateError = string.Format(ConstantsDll.TWELVE, ex3);
                bool bLogged3 = LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailDateError + ConstantsDll.NINE);
            }
            try
            {
                // Each address field sits in its own try so one bad field does not drop the
                // others; the OP and CP constants are stripped before HTML-encoding.
                if (mailMessage.From.ToString().Length > ConstantsDll.ZERO)
                {
                    string strMailFrom = (mailMessage.From).ToString();
                    strMailFrom = strMailFrom.Replace(ConstantsDll.OP, "");
                    strMailFrom = strMailFrom.Replace(ConstantsDll.CP, "");
                    strStyle += ConstantsDll.FROM_IN + WebUtility.HtmlEncode(strMailFrom) + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception ex5)
            {
                string strMailFromError = string.Format(ConstantsDll.TWELVE, ex5);
                LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailFromError + ConstantsDll.END2);
            }
            try
            {
                if (mailMessage.To.ToString().Length > ConstantsDll.ZERO)
                {
                    string strMailTo = (mailMessage.To).ToString();
                    strMailTo = strMailTo.Replace(ConstantsDll.OP, "");
                    strMailTo = strMailTo.Replace(ConstantsDll.CP, "");
                    strStyle += ConstantsDll.TO_IN + WebUtility.HtmlEncode(strMailTo) + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception ex6)
            {
                string strMailToError = string.Format(ConstantsDll.TWELVE, ex6);
                bool bLogged6 = LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailToError + ConstantsDll.MTO);
            }

            try
            {
                // CC and Bcc are tested by collection count rather than by string length, so empty
                // collections add no row.
                if (mailMessage.CC.Count > ConstantsDll.ZERO)
                {
                    string strMailCC = (mailMessage.CC).ToString();
                    strMailCC = strMailCC.Replace(ConstantsDll.OP, "");
                    strMailCC = strMailCC.Replace(ConstantsDll.CP, "");
                    strStyle += ConstantsDll.CC_IN + WebUtility.HtmlEncode(strMailCC) + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception ex7)
            {
                string strMailCCError = string.Format(ConstantsDll.TWELVE, ex7);
                bool bLogged7 = LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailCCError + ConstantsDll.MCC);
            }
            try
            {
                if (mailMessage.Bcc.Count > ConstantsDll.ZERO)
                {
                    string strMailBCC = (mailMessage.Bcc).ToString();
                    strMailBCC = strMailBCC.Replace(ConstantsDll.OP, "");
                    strMailBCC = strMailBCC.Replace(ConstantsDll.CP, "");
                    strStyle += ConstantsDll.BCC_IN + WebUtility.HtmlEncode(strMailBCC) + ConstantsDll.DATEANDTIME_TD;
                }
            }
            catch (Exception ex8)
            {
                string strMailBCCError = string.Format(ConstantsDll.TWELVE, ex8);
                LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailBCCError + ConstantsDll.END3);
            }

            try
            {
                if (mailMessage.Subject.ToString().Length > ConstantsDll.ZERO)
                {
                    // The subject row is HTML-encoded so markup in a subject line is shown as
                    // text.
                    strStyle += ConstantsDll.SUBJECT_IN + WebUtility.HtmlEncode((mailMessage.Subject).ToString()) + ConstantsDll.DATEANDTIME_TD;
                    string strMailSub = (mailMessage.Subject).ToString();
                    string strNewStringOne = strMailSub.Trim();
                    string strMailSubTrimmed = strMailSub.Replace(ConstantsDll.LR, ConstantsDll.REMOVE).Replace(ConstantsDll.TB, ConstantsDll.REMOVE).Replace(ConstantsDll.FF, ConstantsDll.REMOVE)
                        .Replace(ConstantsDll.VT, ConstantsDll.REMOVE).Replace(ConstantsDll.HT, ConstantsDll.REMOVE).Replace(ConstantsDll.NULL, ConstantsDll.REMOVE)
                        .Replace(ConstantsDll.LF, ConstantsDll.REMOVE).Replace(ConstantsDll.EOF, ConstantsDll.REMOVE).Replace(ConstantsDll.FS, ConstantsDll.REMOVE)
                        .Replace(ConstantsDll.GS, ConstantsDll.REMOVE).Replace(ConstantsDll.BEL, ConstantsDll.REMOVE);
                }
            }
            catch (Exception ex9)
            {
                string strMailSubError = string.Format(ConstantsDll.TWELVE, ex9);
                LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strMailSubError + ConstantsDll.NINETHREE);
            }

            // The section title carries the count, e.g. three embedded links plus one saved file
            // gives 4, followed by all collected rows.
            if (iAttachmentCount > ConstantsDll.ZERO)
            {
                strStyle = string.Concat(strStyle,
                    ConstantsDll.DATEANDTIME_TWO,
                    iAttachmentCount.ToString(),
                    ConstantsDll.DATEANDTIME_THREE,
                    sbAttachmentLinks.ToString(),
                    ConstantsDll.DATEANDTIME_FOUR);
            }

            // Final order is style and header, the PREORINT constant, the original body, the
            // optional image block and the closing constant.
            strStyle = strStyle + ConstantsDll.PREORINT;
            strStyle = strStyle + strBody;
            if (sbCidStyles.Length > ConstantsDll.ZERO)
            {
                strStyle = string.Concat(strStyle, ConstantsDll.STYLE_TWO, sbCidStyles.ToString());
            }
            strStyle = strStyle + ConstantsDll.ONLYUSED;

            // Overwrites the source file; if this write fails the exception reaches the caller,
            // unlike the guarded steps above.
            File.WriteAllBytes(str, System.Text.Encoding.UTF8.GetBytes(strStyle));
        }

        /// <summary>
        /// Saves one attachment under strAttDir with a name that does not clash with an existing
        /// file, then adds a link row to links and increments the shared count. The link is
        /// relative to the HTML file's folder when the attachment lies inside it, otherwise the
        /// full path.
        /// </summary>
        private void AppendSavedAttachmentLink(MapiAttachment att, string strAttachmentName, string strAttDir, string strHtmlPath, StringBuilder links, ref int iAttachmentCount)
        {
            try
            {
                string strSafeName = strAttachmentName;
                // Every character the platform rejects in file names is replaced, so the name from
                // the message can be used as a file name.
                char[] invalid = Path.GetInvalidFileNameChars();
                for (int i = ConstantsDll.ZERO; i < invalid.Length; i += ConstantsDll.ONE)
                {
                    char ch = invalid[i];
                    strSafeName = strSafeName.Replace(ch, ConstantsDll.REPLACER);
                }
                // CreateDirectory does nothing when the folder already exists, so repeated calls
                // for one message are fine.
                DirectoryInfo strAttachmentsDir = Directory.CreateDirectory(strAttDir);
                string strAttachmentPath = strAttDir + ConstantsDll.TEN + strSafeName;
                string strAttachmentExtension = Path.GetExtension(strSafeName);
                // GetExtension returns the trailing part including its dot, or empty, so cutting
                // its length from the end leaves the base name.
                string strAttachmentNameOnly = strSafeName.Substring(ConstantsDll.ZERO, strSafeName.Length - strAttachmentExtension.Length);
                int iCounter = ConstantsDll.HUNGTWOFIVESIX;

                // For "report.pdf" already present, the loop tries "report" plus the NINE
                // constant, the counter and ".pdf", increasing the counter until a free path is
                // found.
                while (File.Exists(strAttachmentPath))
                {
                    strAttachmentPath = strAttDir + ConstantsDll.TEN + strAttachmentNameOnly + ConstantsDll.NINE + iCounter.ToString() + strAttachmentExtension;
                    iCounter += ConstantsDll.ONE;
                }

                att.Save(strAttachmentPath);

                string strHref = strAttachmentPath;
                // A path with no directory part yields empty, and then the full attachment path is
                // used as the link.
                string strHtmlDirectory = Path.GetDirectoryName(strHtmlPath) ?? string.Empty;
                if (strHtmlDirectory.Length > ConstantsDll.ZERO)
                {
                    if (strAttachmentPath.StartsWith(strHtmlDirectory + ConstantsDll.SLASH, StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops the HTML folder and the one separator character after it, e.g.
                        // folder "out" and "out/att/a.png" give "att/a.png".
                        strHref = strAttachmentPath.Substring(strHtmlDirectory.Length + ConstantsDll.ONE);
                    }
                }

                // Counted only after Save succeeded, so a failed save adds neither a row nor a
                // count.
                iAttachmentCount += ConstantsDll.ONE;
                links.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<a href=\"")
                     .Append(HtmlAttribute(Uri.EscapeUriString(strHref)))
                     .Append("\" target=\"_blank\" rel=\"noopener\">")
                     .Append(WebUtility.HtmlEncode(strAttachmentName))
                     .Append("</a><br/>");
            }
            catch (Exception exSave)
            {
                // Failures are logged and swallowed; the caller's loop carries on with the next
                // attachment.
                string strAttachmentSaveError = string.Format(ConstantsDll.TWELVE, exSave);
                bool bLogged = LogDll.WriteErrorLog(LogDll.MethodName(LogDll.LSF) + strAttachmentSaveError + ConstantsDll.FONE);
            }
        }
    }
}

/*
 * Builds an HTML page for one mail message by copying a template file to the output path and
 * splicing message data into it as text. The whole page is read into one string, and a fixed
 * series of steps then edits it: attachments are saved to an Attachments folder and described,
 * then the body, CC, sender, To recipients, subject and delivery time are placed at marker strings
 * that must already exist in the template. Each step finds its markers with IndexOf, removes the
 * span between them and inserts new content at the same index, so later steps rely on the markers
 * that earlier steps put back. Each step catches and logs its own exceptions, the remaining steps
 * still run, and the string is then written back to the output path as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Aspose.Email.Mapi;
using Aspose.Email;
using System.Xml;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The MailMessage supplies the saved attachments and the From, CC and To addresses. The
        /// MapiMessage supplies the attachments named in the HTML body, plus the body, subject and
        /// delivery time. strXMLPath is the page that gets written, and strFolderPath is the folder
        /// whose Attachments subfolder receives saved files. DFP's length plus one separator is cut
        /// from the front of each saved attachment path to form its link.
        /// </summary>
        public void CreateXMLFile(Aspose.Email.MailMessage mailMessage, MapiMessage mapiMessage,String strXMLPath,String strFolderPath,String DFP)
        {
            try
            {
                // The template is copied over strXMLPath, replacing any earlier page there, so
                // each call starts from an untouched template; if the template is missing, Copy
                // throws and the outer catch logs it without writing anything.
                String strsrcXMLPath = LogDll.TemplatePath + @"/PstSolution/PreviousPageTemplate/template.html";

                //Copy XML Template File
                System.IO.File.Copy(strsrcXMLPath, strXMLPath, true);

                //Read Xml File
                byte[] byteArray = File.ReadAllBytes(strXMLPath);
                // The whole page is held in this one string: every later step edits it by index,
                // and it reaches disk only in the final WriteAllBytes. A byte-order mark at the
                // start of the template survives decoding as a character and is written back with
                // the rest.
                var text = Encoding.UTF8.GetString(byteArray);

                //To Check Attachment
                try
                {
                    // Collects the HTML for every described attachment; it is inserted into the
                    // page in one piece after both attachment loops finish.
                    var strAttachmentDetails = string.Empty;
                    StringBuilder strBuilder1 = new StringBuilder();
                    strBuilder1.Append("");
                    strBuilder1.Append(strFolderPath);
                    strBuilder1.Append(@"/");
                    strBuilder1.Append("Attachments");
                    // Attachment files go to strFolderPath followed by "/Attachments", e.g. a
                    // folder "/out/Inbox" gives "/out/Inbox/Attachments".
                    var strAttachmentPath = strBuilder1.ToString();

                    //To create Folder
                    if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                    {
                        // The folder is created only when either message reports at least one
                        // attachment, so a mail without attachments leaves no folder behind.
                        if (!Directory.Exists(strAttachmentPath))
                        {
                            //If No Any Folder, Creating New Mail Folder.
                            DirectoryInfo dirinfo = Directory.CreateDirectory(strAttachmentPath);
                        }
                        try
                        {
                            // Starts the details with a line break so the first attachment block
                            // begins on its own line in the page.
                            strAttachmentDetails = "" + "\r\n";
                        }
                        catch (Exception em)
                        {
                            var strError = $"{em}";
                            // Logged with the exception text and a location label, after which
                            // both attachment loops below still run.
                            var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-To Save attachment - Email");
                        }
                    }

                    //To Save attachment
                    var strattachfilepath = string.Empty;
                    // A MAPI attachment is saved only when its display name occurs literally in
                    // the HTML body, so a message with no HTML body saves none here and an
                    // attachment without a display name is skipped; the MailMessage loop below has
                    // no such check.
                    foreach (MapiAttachment objattachment in mapiMessage.Attachments)
                    {
                        //To check attached file for save
                        if (mapiMessage.BodyHtml != null && objattachment.DisplayName != null && mapiMessage.BodyHtml.Contains(objattachment.DisplayName))
                        {
                            try
                            {
                                var strcontentID = string.Empty;
                                try
                                {
                                    // The content ID is taken from whichever of the two content-ID
                                    // property tags is present, preferring PR_ATTACH_CONTENT_ID; a
                                    // failure here is only logged, the ID stays empty and saving
                                    // still goes ahead.
                                    if (objattachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) || objattachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
                                    {
                                        strcontentID = (objattachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID)) ? objattachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : objattachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
                                    }
                                }
                                catch (Exception eAttach)
                                {
                                    var strError = $"{eAttach}";
                                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Attachment Duplication/Validation/Existing");
                                }

                                var strOutputFilename = string.Empty;

                                //If Attachment file name contains null then 
                                if (objattachment.LongFileName != null)
                                {
                                    // The saved name is chosen in order: LongFileName, then
                                    // DisplayName, then FileName; if all three are null the name
                                    // stays empty.
                                    strOutputFilename = objattachment.LongFileName;
                                }
                                else if (objattachment.DisplayName != null)
                                {
                                    strOutputFilename = objattachment.DisplayName;
                                }
                                else if (objattachment.FileName != null)
                                {
                                    strOutputFilename = objattachment.FileName;
                                }


                                //If no then saving Attachment for Email
                                var strfilepath = strAttachmentPath + @"/" + Path.GetFileName(strOutputFilename.Replace('\\', '/'));
                                // Backslashes become slashes before GetFileName, so a name such as
                                // dir\pic.png is cut to pic.png even where only '/' separates
                                // folders; because folders in the name are dropped, two
                                // attachments with the same file name map to the same path.
                                objattachment.Save(strfilepath);
                                //Name of a file with attachments

                                if (System.IO.File.Exists(strfilepath))
                                {
                                    //Name of a file with attachments
                                    var attlength = new FileInfo(strfilepath).Length;
                                    // Each entry starts as an anchor whose href is the root "/"
                                    // and whose content is the attachment itself, embedded as an
                                    // image data URI.
                                    strattachfilepath = @"<a href=""/";
                                    var strextension = string.Empty;

                                    //Check To Get File Extension
                                    if (objattachment.Extension != null)
                                    {
                                        // The attachment's own Extension property is used when it
                                        // is set.
                                        strextension = objattachment.Extension;
                                    }
                                    else
                                    {
                                        // Without an Extension, the text after the last dot of the
                                        // chosen name is used, e.g. "report.final.png" gives
                                        // "png"; a name with no dot leaves the extension empty.
                                        int FileExtIndex = strOutputFilename.LastIndexOf(".");
                                        if (FileExtIndex != -1)
                                        {
                                            strextension = strOutputFilename.Substring(FileExtIndex + 1);
                                        }
                                    }
                                    // The extension becomes the image subtype in the data URI,
                                    // e.g. "png" gives "data:image/png;base64,".
                                    strattachfilepath = strattachfilepath + @"""><img src=""data:image/" + strextension + @";base64,";

                                    // The "#,##0" format groups thousands with the current
                                    // culture's separator, so 1234567 bytes shows as "1,234,567".
                                    var fileSize = attlength.ToString("#,##0");

                                    // The saved file is read back whole and Base64-encoded into
                                    // the src attribute, so the page grows by about four thirds of
                                    // the attachment's size.
                                    strattachfilepath = strattachfilepath + Convert.ToBase64String(File.ReadAllBytes(strfilepath)) + @""" /> " + fileSize + @" bytes</a>";

                                    // A content ID longer than one character is appended after the
                                    // anchor, followed by a closing parenthesis; the empty default
                                    // from above is skipped.
                                    if (strcontentID.Length > 1)
                                    {
                                        strattachfilepath = strattachfilepath + strcontentID + ")";
                                    }


                                    // Three two-column tables follow the anchor: the MIME tag as
                                    // the content type, the chosen file name, and a link to the
                                    // saved file.
                                    strattachfilepath = strattachfilepath + @" <p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""600"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Content Type: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black"">" + objattachment.MimeTag.ToString() + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                    strattachfilepath = strattachfilepath + @"<p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""600"" style=""border-collapse: collapse; border: medium none;"">
													<tr>													
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Attachment Name: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black"">" + strOutputFilename + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                    var strfolpath = string.Empty;
                                    // The link path drops DFP and the one separator after it from
                                    // the front of the saved path, e.g. DFP "/out" and
                                    // "/out/Inbox/Attachments/a.png" give
                                    // "Inbox/Attachments/a.png"; a saved path shorter than DFP
                                    // plus one throws, and the catch below then leaves this
                                    // attachment out of the details although its file was saved.
                                    strfolpath = strfilepath.Remove(0, DFP.Length + 1);
                                    // Backslashes become slashes so the link reads as a URL path
                                    // whichever separator the saved path used.
                                    strfolpath = strfolpath.Replace(@"\", "/");

                                    // The link opens in a new browsing context through target
                                    // _blank.
                                    strattachfilepath = strattachfilepath + @"<p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""600"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Attachment Path: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<a href="" " + strfolpath + @""" target=""_blank"" style=""color: blue; text-decoration: underline;""></a>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                    // Entries accumulate in loop order; nothing is put into the
                                    // page until both loops end.
                                    strAttachmentDetails = strAttachmentDetails + strattachfilepath;
                                }
                            }
                            catch (Exception em)
                            {
                                var strError = $"{em}";
                                // A failing attachment is logged and the loop moves on to the next
                                // one.
                                var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-To check attached file for save - MapiMessage");
                            }

                        }
                    }

                    //To check attached file for save - Email
                    foreach (Attachment objMailattachment in mailMessage.Attachments)
                    {
                        // Every MailMessage attachment is saved, whatever the body holds, under
                        // its Name reduced to a bare file name in the same way as above.
                        try
                        {
                            var strfilepath = strAttachmentPath + @"/" + Path.GetFileName(objMailattachment.Name.Replace('\\', '/'));
                            //Name of a file with attachments
                            objMailattachment.Save(strfilepath);

                            // Details are built only when a file exists at the target path after
                            // Save.
                            if (System.IO.File.Exists(strfilepath))
                            {
                                //Name of a file with attachments
                                var attlength = new FileInfo(strfilepath).Length;
                                var strattachMailfilepath = @"<a href=""/";
                                var strextension = string.Empty;

                                //To Get File Extension
                                int FileExtIndex = objMailattachment.Name.LastIndexOf(".");
                                // The extension here always comes from the text after the last dot
                                // of Name; with no dot it stays empty.
                                if (FileExtIndex != -1)
                                {
                                    strextension = objMailattachment.Name.Substring(FileExtIndex + 1);
                                }

                                strattachMailfilepath = strattachMailfilepath + @"""><img src=""data:image/" + strextension + @";base64,";

                                var fileSize = attlength.ToString("#,##0");
                                // The embedding matches the MAPI entry: the whole file is
                                // Base64-encoded, and the size is grouped by thousands.
                                strattachMailfilepath = strattachMailfilepath + Convert.ToBase64String(File.ReadAllBytes(strfilepath)) + @""" /> " + fileSize + @" bytes</a>";
                                // These tables are 610 wide and show ContentType.MediaType, e.g.
                                // "image/png", where the MAPI entries show the MIME tag.
                                strattachMailfilepath = strattachMailfilepath + @"<p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Content Type: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black"">" + objMailattachment.ContentType.MediaType.ToString() + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                strattachMailfilepath = strattachMailfilepath + @"<p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>													
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Attachment Name: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black"">" + objMailattachment.Name + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                var strfolpath = string.Empty;
                                // The path is stripped of DFP in the same way as above, with the
                                // same need for the saved path to start with DFP plus one
                                // separator.
                                strfolpath = strfilepath.Remove(0, DFP.Length + 1);
                                strfolpath = strfolpath.Replace(@"\", "/");
                                strattachMailfilepath = strattachMailfilepath + @"<p>
												<table border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<span style=""font-size: 10.0pt; color: black""><strong>Attachment Path: </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 4.5in; padding: 0in 5.4pt 0in 5.4pt; border: medium none; border-bottom: 1px solid windowtext;"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px; background: white"">
																<a href="""+ strfolpath + @""" target=""_blank"" style=""color: blue; text-decoration: underline;""></a>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                                // MailMessage entries follow the MAPI ones in the collected
                                // details.
                                strAttachmentDetails = strAttachmentDetails + strattachMailfilepath;
                            }
                        }
                        catch (Exception em)
                        {
                            var strError = $"{em}";
                            var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-To check attached file for save - Email");
                        }

                    }

                    //To append attachment details in xml tag
                    if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                    {
                        // A trailing "<p>-</p>" closes the list whenever either message reports
                        // attachments, even if no file was saved.
                        strAttachmentDetails = strAttachmentDetails + @"<p>-</p>";
                        string strStartAttachmentTag = "<!--Attachments-->";
                        int intStartAttachmentTagLocation = text.IndexOf(strStartAttachmentTag);
                        // The details go in just before the first "<!--Attachments-->" marker,
                        // which stays in place. The plain-text body step below removes everything
                        // from that marker onward, so this insertion must come first to survive.
                        // If the marker is missing, IndexOf gives -1, Insert throws and the catch
                        // logs it.
                        text = text.Insert(intStartAttachmentTagLocation, strAttachmentDetails);
                    }
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-To Create Attachment Folder-Email/MapiMessage");
                }


                //To append Body details in xml tag
                try
                {
                    var strStartStringTag = string.Empty;
                    var strEndStringTag = string.Empty;
                    // BodyType 3 is handled as HTML and any other value as plain text; the choice
                    // sets both the markers to replace and the body property to insert.
                    if ((int)mapiMessage.BodyType == 3)
                    {
                        //To append Body details in xml tag for HTML
                        strStartStringTag = "<!--Body Details-->";
                        // The HTML end marker is a verbatim literal that spans a line break and
                        // indentation before "</div>", so it matches only if the template's
                        // whitespace is the same.
                        strEndStringTag = @" 
			    </div>";
                    }
                    else
                    {
                        //To append Body details in xml tag for Plain Text
                        strStartStringTag = "<!--Attachments-->";
                        // For plain text, the replaced span runs from the "<!--Attachments-->"
                        // marker to the first "</html>" after it, so the body lands after the
                        // attachment details and the page's closing tag is restored by the insert.
                        strEndStringTag = "</html>";
                    }
                    int intStartEmailTagLocation = text.IndexOf(strStartStringTag);
                    // The end marker is searched from the start index, so an earlier copy of it is
                    // never used; a missing start marker gives -1, which makes this IndexOf throw,
                    // and the catch logs it.
                    int intEndEmailTagLocation = text.IndexOf(strEndStringTag, intStartEmailTagLocation);
                    intEndEmailTagLocation += strEndStringTag.Length;
                    // The removal covers the start marker, everything between, and the whole end
                    // marker, e.g. a start at 100 and an end marker of length 7 found at 180 give
                    // 187, so 87 characters are removed.
                    text = text.Remove(intStartEmailTagLocation, intEndEmailTagLocation - intStartEmailTagLocation);
                    var strInsertBody = string.Empty;
                    var strBody = string.Empty;
                    if ((int)mapiMessage.BodyType == 3)
                    {
                        //Set Body address for HTML
                        strBody = mapiMessage.BodyHtml;
                    }
                    else
                    {
                        //Set Body address for Plain Text
                        strBody = mapiMessage.Body;
                    }
                    // Each of these three exact strings in the body is replaced by two quote
                    // characters and a space, so they do not appear inside the template's own
                    // page; Replace is case-sensitive, so other spellings pass through.
                    strBody = strBody.Replace("<html>", @""""" ");
                    strBody = strBody.Replace(@"<!DOCTYPE html >", @""""" ");
                    strBody = strBody.Replace("<html id\"ROOT_FOR_EMBED_IMG\">", @""""" ");
                    // The start and end markers are written back around the body, so later steps
                    // can still find them.
                    strInsertBody = strStartStringTag + @"
" + strBody + strEndStringTag;
                    // Inserting at the saved start index puts the new block exactly where the
                    // removed span was.
                    text = text.Insert(intStartEmailTagLocation, strInsertBody); //Insert New value
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Body");
                }

                //To append CC Recipients in xml tag
                try
                {
                    var strCCValue = string.Empty;
                    // The CC header and the closing bar are added only when there is at least one
                    // CC address.
                    if (mailMessage.CC.Count > 0)
                    {
                        strCCValue = @" <p style=""background-color:#F2F2F2 ;width: 610px;height: 20px;""> CC Recipients:</p>";
                    }
                    for (int i = 0; i < mailMessage.CC.Count; i++)
                    {
                        // User is shown as the display name and Address as the email address; each
                        // CC entry gets two tables and a "<p>-</p>" separator.
                        var strCCDispName = mailMessage.CC[i].User;
                        var strCCEmail = mailMessage.CC[i].Address;

                        strCCValue = strCCValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Email Address:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strCCEmail + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strCCValue = strCCValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Display Name:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strCCDispName + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strCCValue = strCCValue + "<p>-</p>";
                    }
                    if (mailMessage.CC.Count > 0)
                    {
                        // A grey closing table ends the CC block.
                        strCCValue = strCCValue + @"<p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""662"" style=""border-collapse: collapse; border: medium none;"">
													<tr style="""">
														<td valign=""top"" style=""background:#F2F2F2; padding: 0in 5.4pt 0in 5.4pt"">
															<p style=""margin-bottom: 12.0pt; line-height: 23.25px"">
																<span style=""color:black""></span></p>
														</td>
													</tr>
												</table>
											</p>";
                        if (strCCValue.Length > 20)
                        {
                            string strStartCCTag = "<!--Recipients-->";
                            int intStartCCTagLocation = text.IndexOf(strStartCCTag);
                            // The CC block goes in before the first "<!--Recipients-->" marker;
                            // the To step later inserts at that same marker, so CC ends up above
                            // To in the page.
                            text = text.Insert(intStartCCTagLocation, strCCValue);
                        }
                    }
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-CC Recipients");
                }

                //To append From details in xml
                try
                {
                    // The sender step replaces the span from this exact td opening tag to the
                    // first "     </tr>" (five spaces) after it.
                    var strStartRcpRowTag = "<td rowspan=\"2\" valign=\"top\" style=\"width: 150px;padding: 7px 10px 10px 10px;\">";
                    var strEndRcpRowTag = "     </tr>";
                    int intStartEmlTagLocation = text.IndexOf(strStartRcpRowTag);
                    int intEndEmlTagLocation = text.IndexOf(strEndRcpRowTag, intStartEmlTagLocation);
                    intEndEmlTagLocation += strEndRcpRowTag.Length;
                    text = text.Remove(intStartEmlTagLocation, intEndEmlTagLocation - intStartEmlTagLocation);
                    // The replacement rebuilds that cell with a fixed 128 by 64 image, closes the
                    // cell and row, and is followed by the From entries.
                    var strRecipientsValue = @" 	
																			<td rowspan=""2"" valign=""top"" style=""width: 150px;padding: 7px 10px 10px 10px;"">
				<table border=""0"" cellspacing=""0"" cellpadding=""1"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
					<tr style=""height: 22.5pt"">
						<td valign=""top"" style=""width: 142.5pt; padding: 0in 5.4pt 0in 5.4pt; height: 22.5pt"">
							<p style=""margin-bottom: 12.0pt""> <span style=""font-size: 13.5pt; color: #702F8A""><img width=""128"" height=""64"" src=""/Users/exportuser/Downloads/images.png""></span></p>
						</td>
					</tr>
				</table>
			</td>
			</tr> ";
                    // Each From address gets the same pair of tables as a CC entry, plus a
                    // separator.
                    for (int i = 0; i < mailMessage.From.Count; i++)
                    {
                        var strFromDispName = mailMessage.From[i].User;
                        var strFromEmail = mailMessage.From[i].Address;

                        strRecipientsValue = strRecipientsValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Email Address:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strFromEmail + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strRecipientsValue = strRecipientsValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Display Name:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strFromDispName + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strRecipientsValue = strRecipientsValue + "<p>-</p>";
                    }
                    // The row-end string is appended last, so the span's end marker is present
                    // again after the sender entries.
                    strRecipientsValue = strRecipientsValue + strEndRcpRowTag;
                    text = text.Insert(intStartEmlTagLocation, strRecipientsValue); //Insert New tag
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-CC Recipients");
                }

                //To append To Recipients in xml tag
                try
                {
                    var strStartToTag = "<!--Recipients-->";
                    // Start and end are the same "<!--Recipients-->" string, so IndexOf from the
                    // start finds the same occurrence and only the 17-character marker itself is
                    // removed.
                    var strEndToTag = "<!--Recipients-->";
                    int intStartToTagLocation = text.IndexOf(strStartToTag);
                    int intEndToTagLocation = text.IndexOf(strEndToTag, intStartToTagLocation);
                    intEndToTagLocation += strEndToTag.Length;
                    text = text.Remove(intStartToTagLocation, intEndToTagLocation - intStartToTagLocation);
                    // The To header is added even when there are no To addresses.
                    var strToValue = @" <p style=""background-color:#F2F2F2 ;width: 610px;height: 20px;""> To Recipients:</p>";
                    for (int i = 0; i < mailMessage.To.Count; i++)
                    {
                        var strToDispName = mailMessage.To[i].User;
                        var strToEmail = mailMessage.To[i].Address;

                        strToValue = strToValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Email Address:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strToEmail + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strToValue = strToValue + @" <p>
												<table  border=""0"" cellspacing=""0"" cellpadding=""0"" width=""610"" style=""border-collapse: collapse; border: medium none;"">
													<tr>
														<td valign=""top"" style=""width: 1.5in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black""> <strong>Display Name:  </strong></span>
															</p>
														</td>
														<td valign=""top"" style=""width: 7.0in; padding: 0.75pt 5.4pt 0.75pt 5.4pt;"">
															<p style=""margin-bottom: 12.0pt; margin-left: 0in; line-height: 23.25px"">
																<span style=""font-size: 10.0pt; color: black"">" + strToDispName + @"</span>
															</p>
														</td>
													</tr>
												</table>
											</p>";
                        strToValue = strToValue + "<p>-</p>";
                    }
                    // The marker is put back after the To entries, so the page ends with the CC
                    // block, then the To block, then one marker.
                    strToValue = strToValue + strEndToTag;
                    text = text.Insert(intStartToTagLocation, strToValue);
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-To Recipients");
                }

                try
                {
                    //To append subject tag in xml
                    var strStartSubjTag = "<div style=\"JUSTIFY-CONTENT: center;WIDTH: 23px;BORDER-COLLAPSE: separate;BORDER-SPACING: 0px\">";
                    // The subject step replaces everything from the 23px div to the first 19px div
                    // after it, dropping whatever the template had between them.
                    var strEndSubjTag = "<div style=\"WIDTH: 19px;BORDER-COLLAPSE: separate;BORDER-SPACING: 0px\">";
                    int intStartSubTagLocation = text.IndexOf(strStartSubjTag);
                    int intEndSubTagLocation = text.IndexOf(strEndSubjTag, intStartSubTagLocation);
                    intEndSubTagLocation += strEndSubjTag.Length;
                    text = text.Remove(intStartSubTagLocation, intEndSubTagLocation - intStartSubTagLocation);

                    var strInsertedValue = string.Empty;

                    // The subject follows a CRLF after the start div and sits directly before the
                    // end div.
                    strInsertedValue = strStartSubjTag + "\r\n" + mapiMessage.Subject + strEndSubjTag;
                    text = text.Insert(intStartSubTagLocation, strInsertedValue);
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Subject");
                }

                //To Insert Date
                try
                {
                    //To append date & time tag in xml
                    var strStartDateTag = "<div style=\"text-align: center;width: 640px;\">";
                    // The first date step replaces the span from the centred 640px div to the
                    // first grey paragraph opening tag after it.
                    var strEndDateTag = "<p style=\"color: #777777 ;text-size: 5px;text-align: center;\">";
                    int intStartDTTagLocation = text.IndexOf(strStartDateTag);
                    int intEndDTTagLocation = text.IndexOf(strEndDateTag, intStartDTTagLocation);
                    intEndDTTagLocation += strEndDateTag.Length;
                    text = text.Remove(intStartDTTagLocation, intEndDTTagLocation - intStartDTTagLocation);

                    var strInsertedValue = string.Empty;

                    // Date parts are joined as Year/Month/Day-Hour:Minute:Second without zero
                    // padding, so a minute of 5 shows as "5", not "05".
                    strInsertedValue = strStartDateTag + "\r\n" + mapiMessage.DeliveryTime.Year + "/" + mapiMessage.DeliveryTime.Month + "/" + mapiMessage.DeliveryTime.Day
                        + @"-" + mapiMessage.DeliveryTime.Hour + ":" + mapiMessage.DeliveryTime.Minute + ":" + mapiMessage.DeliveryTime.Second + strEndDateTag;
                    // The inserted value ends with the grey paragraph's opening tag, which the
                    // next step searches for.
                    text = text.Insert(intStartDTTagLocation, strInsertedValue);
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Date/Time");
                }


                //To Insert time
                try
                {
                    //To append time tag in xml
                    var strStartDateTag = "<p style=\"color: #777777 ;text-size: 5px;text-align: center;\">";
                    // The second date step runs from the first grey paragraph opening tag in the
                    // page to the next "</p>", so that paragraph's content becomes the same
                    // delivery time.
                    var strEndDateTag = "</p>";
                    int intStartDTTagLocation = text.IndexOf(strStartDateTag);
                    int intEndDTTagLocation = text.IndexOf(strEndDateTag, intStartDTTagLocation);
                    intEndDTTagLocation += strEndDateTag.Length;
                    text = text.Remove(intStartDTTagLocation, intEndDTTagLocation - intStartDTTagLocation);

                    var strInsertedValue = string.Empty;

                    strInsertedValue = strStartDateTag + "\r\n" + mapiMessage.DeliveryTime.Year + "/" + mapiMessage.DeliveryTime.Month + "/" + mapiMessage.DeliveryTime.Day
                        + @"-" + mapiMessage.DeliveryTime.Hour + ":" + mapiMessage.DeliveryTime.Minute + ":" + mapiMessage.DeliveryTime.Second + strEndDateTag;
                    text = text.Insert(intStartDTTagLocation, strInsertedValue);
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Date/Time");
                }

                //To Insert sent date
                try
                {
                    var strStartDateTag = "<!--Date-->";
                    // Both markers are the same string, so only the first "<!--Date-->" is removed
                    // and the insert puts the time between two copies of it; the page ends up with
                    // one more marker than the template had.
                    var strEndDateTag = "<!--Date-->";
                    int intStartDTTagLocation = text.IndexOf(strStartDateTag);
                    int intEndDTTagLocation = text.IndexOf(strEndDateTag, intStartDTTagLocation);
                    intEndDTTagLocation += strEndDateTag.Length;
                    text = text.Remove(intStartDTTagLocation, intEndDTTagLocation - intStartDTTagLocation);

                    var strInsertedValue = string.Empty;

                    strInsertedValue = strStartDateTag + "\r\n" + mapiMessage.DeliveryTime.Year + "/" + mapiMessage.DeliveryTime.Month + "/" + mapiMessage.DeliveryTime.Day
                        + @"-" + mapiMessage.DeliveryTime.Hour + ":" + mapiMessage.DeliveryTime.Minute + ":" + mapiMessage.DeliveryTime.Second + strEndDateTag;
                    text = text.Insert(intStartDTTagLocation, strInsertedValue);
                }
                catch (Exception em)
                {
                    var strError = $"{em}";
                    var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Date/Time");
                }

                //To append Body Text details in xml tag for Plain Text
                if ((int)mapiMessage.BodyType == 1)
                {
                    // This runs only for BodyType 1, after the earlier step has already inserted
                    // the body.
                    try
                    {
                        string strStartStringTag = "<div style=\"width: 640px;\">";
                        string strEndStringTag = "</div>";
                        int intStartBodyTagLocation = text.IndexOf(strStartStringTag);
                        int intEndBodyTagLocation = text.IndexOf(strEndStringTag, intStartBodyTagLocation);
                        intEndBodyTagLocation += strEndStringTag.Length;
                        // The first 640px-wide div, up to the first "</div>" after it, is replaced
                        // with a fixed bordered table whose cell is empty.
                        text = text.Remove(intStartBodyTagLocation, intEndBodyTagLocation - intStartBodyTagLocation);
                        var strInsertBodyText = strStartStringTag + @"<table border=""2"" width=""590px"" height=""400px"" align=""left"" cellpadding=""15"">
                        <tr style="""">
                            <td align=""middle"" valign=""middle"" width=""250px""><p style=""font-size:0.85rem""></p></td>
                        </tr>
                        </table>" + strEndStringTag;
                        text = text.Insert(intStartBodyTagLocation, strInsertBodyText);
                    }
                    catch (Exception em)
                    {
                        var strError = $"{em}";
                        var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-Body");
                    }
                }
                //Save/Append new XML Tags
                File.WriteAllBytes(strXMLPath, Encoding.UTF8.GetBytes(text));
            }
            catch (Exception em)
            {
                // Reached when copying, reading or writing the page fails, or for anything the
                // inner catches do not cover; the page may then be missing or left as an unchanged
                // copy of the template.
                var strError = $"{em}";
                var abcd = LogDll.WriteErrorLog($"{LogDll.clsErrorLogpath}" + strError + @" Location-CreateXMLFile");
            }
        }
    }
    
}

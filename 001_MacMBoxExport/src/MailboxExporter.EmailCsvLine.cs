/*
 * Builds one CSV row for a mail message and saves the message's attachments to disk. The row is
 * made from the MAPI message's delivery time, subject, body, sender, To and Cc, then the
 * attachment names, then the folder path. Each field is wrapped in double quotes and followed by a
 * comma, so the row ends with a trailing comma and no line break. The MailMessage argument is not
 * read here. Any field that fails is written as an empty quoted field, so the column order stays
 * the same for the other fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public string GetCSVStringFromEmail(Aspose.Email.Mapi.MapiMessage mapiMessageObj, Aspose.Email.MailMessage mailMessageObj, string strFolderPath)
        {
            // Holds the row built so far and is returned as it stands. If the outer catch fires,
            // the caller gets the fields finished before the failure, or an empty string.
            string retrunString = string.Empty;
            try
            {
                // Get Dilimiter to be Used 
                char strDelimiter = Convert.ToChar(34);
                // Character codes 34 and 44 are the double quote and the comma, so every field is
                // written as "value", with the comma acting as the field separator.
                char strLineTerminator = Convert.ToChar(44);

                //Adding Date Time
                try
                {
                    retrunString = retrunString + strDelimiter + mapiMessageObj.DeliveryTime.ToString() + strDelimiter + strLineTerminator;
                }
                catch
                {
                    // Writes an empty quoted field when reading the delivery time fails, which
                    // keeps the later columns in place.
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }

                //Adding Subject
                try
                {
                    // Doubles each quote inside the value, the usual CSV escape, so a subject such
                    // as Say "hi" becomes Say ""hi"". A null subject throws here and falls to the
                    // empty field below.
                    retrunString = retrunString + strDelimiter + mapiMessageObj.Subject.Replace("\"", "\"\"") + strDelimiter + strLineTerminator;
                }
                catch
                {
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }


                //Adding Body
                try
                {
                    string strBody = mapiMessageObj.Body;
                    // Removes carriage returns but keeps line feeds. Line feeds stay safely inside
                    // the quoted field.
                    strBody = strBody.Replace("\r", "");
                    // A body longer than 32767 characters is cut to its first 32766. The cut comes
                    // before quotes are doubled, so the limit counts characters before escaping.
                    if (strBody.Length > 32767)
                    { strBody = strBody.Remove(32766); }
                    strBody = strBody.Replace("\"", "\"\"");
                    retrunString = retrunString + strDelimiter + strBody + strDelimiter + strLineTerminator;

                }
                catch
                {
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }

                //Adding From
                try
                {
                    // Sender, To and Cc are cleaned the same way as the body: carriage returns are
                    // removed and quotes are doubled, with no length cut.
                    string strFrom = mapiMessageObj.SenderEmailAddress;
                    strFrom = strFrom.Replace("\r", "");
                    strFrom = strFrom.Replace("\n", "\n").Replace("\"", "\"\"");
                    retrunString = retrunString + strDelimiter + strFrom + strDelimiter + strLineTerminator;

                }
                catch
                {
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }

                //Adding To
                try
                {
                    string strTo = mapiMessageObj.DisplayTo;
                    strTo = strTo.Replace("\r", "");
                    strTo = strTo.Replace("\n", "\n").Replace("\"", "\"\"");
                    retrunString = retrunString + strDelimiter + strTo + strDelimiter + strLineTerminator;
                }
                catch
                {
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }

                //Adding CC
                try
                {
                    string strCC = mapiMessageObj.DisplayCc;
                    strCC = strCC.Replace("\r", "");
                    strCC = strCC.Replace("\n", "\n").Replace("\"", "\"\"");
                    retrunString = retrunString + strDelimiter + strCC + strDelimiter + strLineTerminator;

                }
                catch
                {
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;

                }


                //Adding Attachments
                string attachmentString = string.Empty;

                try
                {
                    // A failure on one attachment is caught inside the loop and logged, so the
                    // remaining attachments are still processed.
                    foreach (Aspose.Email.Mapi.MapiAttachment attachmentItem in mapiMessageObj.Attachments) // open each file in attachment array
                    {
                        try
                        {
                            string strFileName = string.Empty;

                            // Picks the first name that is not null, checking the long file name,
                            // then the display name, then the file name. If all three are null it
                            // uses "File".
                            if (attachmentItem.LongFileName != null)
                            { strFileName = attachmentItem.LongFileName; }
                            else if (attachmentItem.DisplayName != null)
                            { strFileName = attachmentItem.DisplayName; }
                            else if (attachmentItem.FileName != null)
                            { strFileName = attachmentItem.FileName; }
                            else
                            { strFileName = "File"; }
                            // Names of two characters or fewer are skipped entirely: they are
                            // neither listed in the row nor saved.
                            if(strFileName.Length > 2)
                            {
                                // The row lists the raw name followed by a semicolon, for example
                                // "a.pdf;b.doc;". A name is listed even if saving it fails below.
                                attachmentString = attachmentString + strFileName;
                                attachmentString = attachmentString + ";";

                                try
                                {
                                    // Replaces characters that are not allowed in Windows paths,
                                    // plus the CSV and list separators, with spaces before the
                                    // name is used as a file name.
                                    strFileName = strFileName.Trim();
                                    strFileName = strFileName.Replace('?', ' ');
                                    strFileName = strFileName.Replace('*', ' ');
                                    strFileName = strFileName.Replace('{', ' ');
                                    strFileName = strFileName.Replace('}', ' ');
                                    strFileName = strFileName.Replace('[', ' ');
                                    strFileName = strFileName.Replace(']', ' ');
                                    strFileName = strFileName.Replace(':', ' ');
                                    strFileName = strFileName.Replace(';', ' ');
                                    strFileName = strFileName.Replace(',', ' ');
                                    strFileName = strFileName.Replace('"', ' ');
                                    strFileName = strFileName.Replace('/', ' ');
                                    strFileName = strFileName.Replace('|', ' ');
                                    strFileName = strFileName.Replace('\\', ' ');
                                    string strFolder = strFolderPath + ConstantsDll.TEN + strFileName;
                                    string strActFolder = strFolder;
                                    int flagCount = 1;
                                    // Checking if File already exists in the Array if yes than Rename the File
                                    while (File.Exists(strFolder))
                                    {
                                        // Each pass builds the candidate from the original path in
                                        // strActFolder, not the last candidate. The counter,
                                        // starting at 1 and rising by 1, is placed between the
                                        // base name and the extension until no file exists at that
                                        // path.
                                        FileInfo info = new FileInfo(strActFolder);
                                        string fileDirectory = info.DirectoryName;
                                        string fileName = info.Name;
                                        string fileExt = info.Extension;
                                        string fileNameWithoutExt = fileName.Remove((fileName.Length - fileExt.Length), (fileExt.Length));
                                        strFolder = strFolderPath + ConstantsDll.TEN + fileNameWithoutExt + " (" + flagCount + fileExt;
                                        flagCount += 1;
                                    }

                                    // Saving Attachment In new Folder Created Earlier
                                    attachmentItem.Save(strFolder);
                                }
                                catch (Exception exSaving)
                                {
                                    // A save failure is only logged and does not remove the name
                                    // already added to the list.
                                    string strErrorMsg = string.Format("Error -> {0}", exSaving);
                                    var success = LogDll.WriteErrorLog("ELNONOR Serivce  >> Getting Error while Downloading Attachment  " + strErrorMsg + "  >> ");
                                }
                            }
                            
                        }
                        catch (Exception exAttachment)
                        {
                            string strErrorMsg2 = string.Format("Error -> {0}", exAttachment);
                            var success = LogDll.WriteErrorLog("ELNONOR Serivce  >> Getting Error while File Count not more than 5  " + strErrorMsg2 + "  >> ");
                        }
                    }

                    // All listed names go into a single quoted field, separated by semicolons.
                    retrunString = retrunString + strDelimiter + attachmentString + strDelimiter + strLineTerminator;

                }
                catch (Exception exMain)
                {
                    // If the attachment collection itself fails, an empty field is written. Names
                    // collected before the failure remain in attachmentString, so the folder field
                    // below can still be written.
                    retrunString = retrunString + strDelimiter + strDelimiter + strLineTerminator;
                    string strErrorMsg = string.Format("Error -> {0}", exMain);
                    var success = LogDll.WriteErrorLog("ELNONOR Serivce  >> Getting Error while Processing Attachment  " + strErrorMsg + "  >> ");
                }

                //Adding Attachment Folder Path
                try
                {
                    // The folder path field is added only when at least one name was listed. Rows
                    // without attachments therefore have one field fewer.
                    if (attachmentString.Length > 0)
                    {
                        retrunString = retrunString + strDelimiter + strFolderPath + strDelimiter + strLineTerminator;
                    }
                }
                catch (Exception exDlt)
                {
                    string strErrorMsg = string.Format("Error -> {0}", exDlt);
                    var success = LogDll.WriteErrorLog("ELNONOR Serivce  >> Getting Error while Deleting file  " + strErrorMsg + "  >> ");
                }


            }
            catch (Exception ex)
            {
                string strErrorMsg = string.Format("Error -> {0}", ex);
                // Only this catch logs the failure. The row returned is whatever was built before
                // the exception.
                var success = LogDll.WriteErrorLog("ELNONOR Serivce  >> Getting From Mac Mbox File function >> " + strErrorMsg + " >> ");
            }

            return retrunString;

        }
    }
}

/*
 * Exports one mail message as a text file with a .doc name. It first saves the message's
 * attachments into an attachment folder under names that do not collide with existing files. It
 * then builds an HTML page from the header fields and a body read from a separate file, and
 * Aspose.Words loads that page and saves it as plain text. Failures in header fields or
 * attachments are logged and skipped; only failures in the output steps change the returned
 * status. MakeDocPath derives the output path from a source path by replacing its last four
 * characters with ".doc".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns eSUCCESS when the text file is written, eCONVFAILURE if choosing the output name
        /// or preparing the stream throws, and ePARTIALCONV if Aspose.Words cannot load or save. An
        /// exception from reading the body file at str is not caught here and reaches the caller.
        /// </summary>
        public int ConvertMessageToTxt(Aspose.Email.Mapi.MapiMessage mapiMessage, string strAttDir, Aspose.Email.MailMessage mailMessage, string str, string strDOCFileName)
        {
            string attachmentNames = string.Empty;
            string sBodyContent = string.Empty;
            byte[] buffer;
            MemoryStream ms;

            try
            {
                // Each attachment has its own try, so one that cannot be named or saved is logged
                // and the loop moves on to the next.
                foreach (var att in mapiMessage.Attachments)
                {
                    try
                    {
                        // The name is taken from LongFileName, then DisplayName, then FileName,
                        // and is "Unknown" when all three are null.
                        string fileName = string.Empty;
                        if (att.LongFileName != null)
                        {
                            fileName = att.LongFileName;
                        }
                        else if (att.DisplayName != null)
                        {
                            fileName = att.DisplayName;
                        }
                        else if (att.FileName != null)
                        {
                            fileName = att.FileName;
                        }
                        else
                        {
                            fileName = "Unknown";
                        }
                        // Only names longer than 55 characters, checked before cleanup, are
                        // collected for the header paragraph built later; shorter names are saved
                        // but not listed.
                        if (fileName.Length > 55)
                        {
                            attachmentNames += fileName;
                            attachmentNames += "; ";
                        }
                        // Slashes, angle brackets, double quotes, backslashes, tabs, line breaks
                        // and spaces become underscores, so the name forms a single file name
                        // inside strAttDir; e.g. "my file.pdf" becomes "my_file.pdf".
                        fileName = fileName.Trim();
                        fileName = fileName.Replace('/', '_');
                        fileName = fileName.Replace('<', '_');
                        fileName = fileName.Replace('>', '_');
                        fileName = fileName.Replace('\"', '_');
                        fileName = fileName.Replace('\\', '_');
                        fileName = fileName.Replace('\r', '_');
                        fileName = fileName.Replace('\t', '_');
                        fileName = fileName.Replace('\n', '_');
                        fileName = fileName.Replace(' ', '_');

                        string fileName_test = strAttDir + ConstantsDll.TEN + fileName;

                        // strBase stays fixed, so each retry builds from the first name rather
                        // than the last one tried. For report.pdf the candidates are report + NINE
                        // + 1 + .pdf, then report + NINE + 2 + .pdf, and so on until one does not
                        // exist.
                        string strBase = fileName_test;
                        int su = 1;
                        while (File.Exists(fileName_test) == true)
                        {
                            FileInfo fi1 = new FileInfo(strBase);
                            string fiName = fi1.DirectoryName;
                            string ms_FileName = fi1.Name;
                            string ms_Extension = fi1.Extension;
                            string ms_FileNamewithoutExt = ms_FileName.Remove(ms_FileName.Length - ms_Extension.Length, ms_Extension.Length);
                            fileName_test = strAttDir + ConstantsDll.TEN + ms_FileNamewithoutExt + ConstantsDll.NINE + su + ms_Extension;
                            su = su + 1;
                        }

                        // Creating the folder just before saving covers the first attachment of a
                        // message whose folder is not there yet; CreateDirectory does nothing if
                        // it already exists.
                        Directory.CreateDirectory(strAttDir);
                        att.Save(fileName_test);
                    }
                    catch(Exception ex1)
                    {
                        string lstrErrorLog1 = string.Format(ConstantsDll.TWELVE, ex1);
                        LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog1 + "in attchment loop");
                    }
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in attchment loop");
            }


            // This read is outside any try, so a missing body file throws out of this method.
            buffer = File.ReadAllBytes(str);

            sBodyContent = "<html><body>";

            // Each header field sits in its own try, so a null or failing field is logged and left
            // out while the rest of the page is still built.
            try
            {
                // The MAPI delivery time is preferred, and MailMessage.Date is used only when that
                // text is empty.
                if (mapiMessage.DeliveryTime.ToString().Length > 0)
                    sBodyContent = sBodyContent + "<p>" + "Delivery Time: " + mapiMessage.DeliveryTime.ToString() + "</p>";
                else if (mailMessage.Date.ToString().Length > 0)
                    sBodyContent = sBodyContent + "<p>" + "Delivery Time: " + mailMessage.Date.ToString() + "</p>";
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in Delivery time");
            }

            try
            {
                if (mailMessage.From.ToString().Length > 0)
                {
                    string sFromAdd1 = mailMessage.From.ToString();
                    // Double and single quotes are removed from the rendered address list; the
                    // same is done for To, CC and BCC.
                    sFromAdd1 = sFromAdd1.Replace("\"", "");
                    sFromAdd1 = sFromAdd1.Replace("\'", "");
                    sBodyContent = sBodyContent + "<p>" + "From: " + sFromAdd1 + "</p>";
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in from address");
            }


            try
            {
                if (mailMessage.To.ToString().Length > 0)
                {
                    string sToAdd1 = mailMessage.To.ToString();
                    sToAdd1 = sToAdd1.Replace("\"", "");
                    sToAdd1 = sToAdd1.Replace("\'", "");
                    sBodyContent = sBodyContent + "<p>" + "To: " + sToAdd1 + "</p>";
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in to address");
            }

            try
            {
                // CC and BCC are tested by count instead of text length, so empty collections add
                // no paragraph.
                if (mailMessage.CC.Count > 0)
                {
                    string sCCAdd1 = mailMessage.CC.ToString();
                    sCCAdd1 = sCCAdd1.Replace("\"", "");
                    sCCAdd1 = sCCAdd1.Replace("\'", "");
                    sBodyContent = sBodyContent + "<p>" + "CC: " + sCCAdd1 + "</p>";
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in CC address");
            }

            try
            {
                if (mailMessage.Bcc.Count > 0)
                {
                    string sBCCAdd1 = mailMessage.Bcc.ToString();
                    sBCCAdd1 = sBCCAdd1.Replace("\"", "");
                    sBCCAdd1 = sBCCAdd1.Replace("\'", "");
                    sBodyContent = sBodyContent + "<p>" + "BCC: " + sBCCAdd1 + "</p>";
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in BCC address");
            }

            try
            {
                if (mailMessage.Subject.ToString().Length > 0)
                {
                    sBodyContent = sBodyContent + "<p>" + "Subject: " + mailMessage.Subject.ToString() + "</p>";
                }
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in subject");
            }

            if (attachmentNames.Length > 0)
            {
                sBodyContent = sBodyContent + "<p>" + "attachmentNames: " + attachmentNames.ToString() + "</p>";
            }

            sBodyContent = sBodyContent + "<p>" + "Body: ";
            // The body file's bytes are decoded as UTF-8 and inserted as they are, so any HTML
            // markup in them becomes part of the page rather than escaped text.
            sBodyContent = sBodyContent + System.Text.Encoding.UTF8.GetString(buffer);
            sBodyContent = sBodyContent + "</p></body></html>"; 

           

            // The page is held in memory as UTF-8 bytes and passed to Aspose.Words as a stream
            // rather than written to disk.
            ms = new MemoryStream(Encoding.UTF8.GetBytes(sBodyContent));

            try
            {
                string fname = "";
                // Drops the last four characters, e.g. "out/msg.doc" gives "out/msg". If the
                // output already exists, the name becomes "out/msg" + NINE + "1.doc", then 2, and
                // so on, so earlier exports are not overwritten. A path shorter than four
                // characters throws here and returns eCONVFAILURE.
                fname = strDOCFileName.Substring(0, (strDOCFileName.Length) - 4);
                int jk1 = 1;
                while (File.Exists(strDOCFileName) == true)
                {
                    strDOCFileName = fname + ConstantsDll.NINE + jk1 + ".doc";
                    jk1 = jk1 + 1;
                }

                StreamWriter sw = new StreamWriter(ms);
                sw.Write(sBodyContent);
                sw.Flush();
                // Resetting the position makes the document load start at the first byte of the
                // HTML.
                ms.Position = 0;
            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in body");
                return (int)EnumDll.enumMbox.eCONVFAILURE;
            }


            try
            {
                Aspose.Words.Loading.HtmlLoadOptions htmllo = new Aspose.Words.Loading.HtmlLoadOptions();
                // The resource callback is set both on the load options and on the loaded
                // document, so resources referenced by the HTML go through HTMLCallBack.
                htmllo.ResourceLoadingCallback = new HTMLCallBack();

                Aspose.Words.Document doc2 = new Aspose.Words.Document(ms, htmllo);
                doc2.ResourceLoadingCallback = new HTMLCallBack();

                // The file gets a .doc name but is saved in Aspose.Words' plain-text format, so it
                // holds the header lines and body text without formatting.
                Aspose.Words.Saving.SaveOutputParameters saveOutputParams = doc2.Save(strDOCFileName, Aspose.Words.SaveFormat.Text);


            }
            catch (Exception ex)
            {
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, ex);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in body 2");
                return (int)EnumDll.enumMbox.ePARTIALCONV;
            }
            

            return (int)EnumDll.enumMbox.eSUCCESS;


        }

        /// <summary>
        /// Builds the .doc path by replacing the last four characters of the source path, e.g.
        /// "in/msg.eml" gives "in/msg.doc". If that is longer than 250 characters, the source is
        /// cut to its first 240 characters before ".doc" is added, and NINE plus a counter is
        /// appended while that name exists. For example, a 300-character source gives a
        /// 244-character path. Whenever the method returns, the value is eSUCCESS.
        /// </summary>
        public int MakeDocPath(ref string strDOCFileName, string strActualName)
        {
            int i8 = strActualName.Length;
            try
            {
                strDOCFileName = strActualName.Substring(0, (i8) - 4);
                strDOCFileName = strDOCFileName + ".doc";
                if (strDOCFileName.Length > 250)
                {
                    int ji1 = 250;
                    int ji2 = ji1 - 10;
                    string ji3 = "";
                    ji3 = strActualName.Remove(ji2, strActualName.Length - ji2);
                    strDOCFileName = ji3;
                    strDOCFileName = strDOCFileName + ".doc";
                    int k9 = 1;
                    while (File.Exists(strDOCFileName) == true)
                    {
                        strDOCFileName = ji3 + ConstantsDll.NINE + k9.ToString() + ".doc";
                        k9 = k9 + 1;
                    }
                }
            }
            catch (Exception exee)
            {
                // After logging, the plain four-character replacement is done again, without the
                // length limit.
                string lstrErrorLog = string.Format(ConstantsDll.TWELVE, exee);
                bool lblstatus = LogDll.WriteErrorLog("2.8 error: " + lstrErrorLog + "in body 2");
                strDOCFileName = strActualName.Substring(0, (i8) - 4);
                strDOCFileName = strDOCFileName + ".doc";
            }
            return (int)EnumDll.enumMbox.eSUCCESS;


        }


    }

}

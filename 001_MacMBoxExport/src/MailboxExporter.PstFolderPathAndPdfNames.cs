/*
 * Builds PST folder chains and picks unused output file names for HTML and PDF export.
 * OpenOrCreatePstContactFolderPath walks a slash-separated path one segment at a time, reusing or
 * adding each subfolder, and hands the deepest folder back through its ref parameter.
 * PreparePdfExportPaths readies an emptied temp folder, then finds free .html and .pdf names under
 * DFP and str by adding numeric suffixes, cutting names over 255 characters and test-creating each
 * file. The PDF naming reads the shared ConvertedEMailsPerFolderCountList, which must already hold
 * an entry at index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Email.Storage.Pst;

using Path = System.IO.Path;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Create subfolder in Outlook Data file
        /// </summary>
        public void OpenOrCreatePstContactFolderPath(string str, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write, bool blContactEntry)
        {
            // Each pass takes the text before the first '/'. For "A/B/C", pass one handles "A" and
            // leaves "B/C", pass two handles "B", and pass three finds no slash, handles "C" and
            // breaks. folderInfo_Write moves down at each step, so every segment is created
            // beneath the one before it.
            string oldstr = str;
            int separatorIndex = 0;
            while (separatorIndex != -1)
            {
                separatorIndex = oldstr.IndexOf('/');
                if (separatorIndex != -1)
                {
                    string strSubStr = oldstr.Substring(0, separatorIndex);
                    string strContactItem = strSubStr;

                    Aspose.Email.Storage.Pst.FolderInfo FolderInfo11111111 = folderInfo_Write.GetSubFolder(strSubStr);
                    if (FolderInfo11111111 == null)
                    {
                        // The check ignores case, so a segment such as "Work Contact" becomes a
                        // Contacts folder even without blContactEntry. When blContactEntry is
                        // true, every newly added segment is treated as a contact segment.
                        if ((strContactItem.ToLower().EndsWith("contact")) | (blContactEntry))
                        {
                            // This exception covers only non-final segments; the final segment at
                            // the end of the path has no such check.
                            if (strSubStr != "AB Default Contact Folder")
                            {
                                folderInfo_Write = folderInfo_Write.AddSubFolder(strSubStr, FolderType.Contacts);
                            }
                            else
                            {
                                folderInfo_Write = folderInfo_Write.AddSubFolder(strSubStr);
                            }
                        }
                        else
                        {
                            folderInfo_Write = folderInfo_Write.AddSubFolder(strSubStr);
                        }
                    }
                    else
                    {
                        // An existing folder is reused as it is, whatever its type.
                        folderInfo_Write = FolderInfo11111111;
                    }
                    // Drops the handled segment along with its '/' so that the next IndexOf finds
                    // the following separator.
                    oldstr = oldstr.Remove(0, separatorIndex + 1);
                }
                else
                {
                    // The final segment is the whole remainder. An empty str or a trailing '/'
                    // leaves an empty name, which is then looked up or added.
                    string strSubStr = oldstr;
                    string strContactItem = strSubStr;

                    Aspose.Email.Storage.Pst.FolderInfo FolderInfo11111111 = folderInfo_Write.GetSubFolder(oldstr);
                    if (FolderInfo11111111 == null)
                    {
                        if ((strContactItem.ToLower().EndsWith("contact")) | (blContactEntry))
                        {
                            folderInfo_Write = folderInfo_Write.AddSubFolder(oldstr, FolderType.Contacts);
                        }
                        else
                        {
                            folderInfo_Write = folderInfo_Write.AddSubFolder(oldstr);
                        }
                    }
                    else
                    {
                        folderInfo_Write = FolderInfo11111111;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// To Prepare PDF NAMES
        /// </summary>
        public int PreparePdfExportPaths(ref string strAttPath ,ref string strActualName, string strFileSavingName, string DFP, string str, ref string strActualPDFName ,int index)
        {
            // Makes sure the temp path ends with ConstantsDll.TEN before the product folder is
            // appended. The finished temp path is returned through strAttPath.
            strAttPath = Path.GetTempPath();
            if (strAttPath.Substring(strAttPath.Length - 1, 1) != ConstantsDll.TEN)
            {
                strAttPath = strAttPath + ConstantsDll.TEN;
            }
            try
            {
                strAttPath = strAttPath + ConstantsDll.PRODUCTROOTDIR + "\\TEMP_FILES";
                if (!Directory.Exists(strAttPath))
                {
                    DirectoryInfo Dir_Info = Directory.CreateDirectory(strAttPath);
                }
                else
                {
                    // Deletes every file in the folder and its subfolders but keeps the
                    // directories. Any failure here is only logged and naming still goes ahead.
                    foreach (var fileToDelete in Directory.EnumerateFiles(strAttPath, "*.*", SearchOption.AllDirectories))
                        File.Delete(fileToDelete);
                }
            }
            catch (Exception Ex)
            {
                string strEx = string.Format(ConstantsDll.TWELVE, Ex);
                bool Bl = LogDll.WriteErrorLog("ABS_Exectables." + ".Class1()..." + strEx + "...Temp folder is not created or if already exists not clean up.");
            }

            // If the name is taken, the loop tries suffixes 1, 2, 3 and so on, joined with
            // ConstantsDll.NINE, until it finds a path that does not exist.
            strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".html";
            int suffix = 1;
            while (File.Exists(strActualName) == true)
            {
                strActualName = string.Empty;
                strActualName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + suffix.ToString() + ".html";
                suffix++;
            }

            try
            {

                // A long path is cut to its first 255 characters and ".html" is added, giving 260
                // characters. Clashes then try suffixes 5, 10, 15.
                if (strActualName.Length > 255)
                {
                    string strTempName = "";
                    strTempName = strActualName.Remove(255, strActualName.Length - 255);
                    strActualName = strTempName;
                    strActualName = strActualName + ".html";

                    int i = 5;
                    while (File.Exists(strActualName) == true)
                    {
                        strActualName = strTempName + ConstantsDll.NINE + i.ToString() + ".html";
                        i = i + 5;
                    }
                    
                }
                // Creating and closing the file tests whether the path is writable.
                File.Create(strActualName).Close();
            }
            catch (Exception Ex)
            {
                string strError = string.Format(ConstantsDll.TWELVE, Ex);
                bool bln = LogDll.WriteErrorLog("ABS_Exectables." + ".Class1()..." + strError + "...Module..Read_PST().());");
            }
            // The test file is removed so that only the name is handed back. If creation failed,
            // the name falls back to DFP plus the file name, without the str folder.
            if (File.Exists(strActualName) == true)
            {
                File.Delete(strActualName);
            }
            else
            {
                strActualName = DFP + ConstantsDll.TEN + strFileSavingName + ".html";
            }

            // On a clash, the first retry appends the folder's converted count from
            // ConvertedEMailsPerFolderCountList[index]. Any further clashes add another
            // ConstantsDll.NINE and a suffix starting at 1.
            strActualPDFName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ".pdf";
            if (File.Exists(strActualPDFName) == true)
            {
                strActualPDFName = string.Empty;
                strActualPDFName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName +ConstantsDll.NINE + ConvertedEMailsPerFolderCountList[index].ToString() + ".pdf";
            }
            suffix = 1;
            while (File.Exists(strActualPDFName) == true)
            {
                strActualPDFName = DFP + ConstantsDll.TEN + str + ConstantsDll.TEN + strFileSavingName + ConstantsDll.NINE + ConvertedEMailsPerFolderCountList[index].ToString() + ConstantsDll.NINE + suffix.ToString() + ".pdf";
                suffix++;
            }
            try
            {

                if (strActualPDFName.Length > 255)
                {
                    string strTempName = "";
                    strTempName = strActualPDFName.Remove(255, strActualPDFName.Length - 255);
                    strActualPDFName = strTempName;
                    strActualPDFName = strActualPDFName + ".pdf";

                    int i = 5;
                    while (File.Exists(strActualPDFName) == true)
                    {
                        strActualPDFName = strTempName + ConstantsDll.NINE + i.ToString() + ".pdf";
                        i = i + 5;
                    }
                }

                File.Create(strActualPDFName).Close();
            }
            catch (Exception Ex)
            {
                string strError = string.Format(ConstantsDll.TWELVE, Ex);
                bool bln = LogDll.WriteErrorLog("ABS_Exectables." + ".Class1()..." + strError + "...Module..Read_PST().());");
            }

            if (File.Exists(strActualPDFName) == true)
            {
                File.Delete(strActualPDFName);
            }
            else
            {
                // If the test file could not be created, the fallback name uses only the count,
                // placed directly under DFP.
                strActualPDFName = DFP + ConstantsDll.TEN + ConvertedEMailsPerFolderCountList[index].ToString() + ".pdf";
            }

            // Always returns 0; the results come back only through the ref parameters.
            return 0;
        }
    }
}

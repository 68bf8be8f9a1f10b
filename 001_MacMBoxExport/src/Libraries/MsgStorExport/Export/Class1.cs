using Aspose.Email.Storage.Pst;
using System;
using System.Collections.Generic;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// To get the IMAP folder name corresponding to user DropDown Selection.
        /// </summary>
        public string GetFolder(MailBee.ImapMail.Imap imapClientDest, int no)
        {
            try
            {
                MailBee.ImapMail.FolderCollection Icol = imapClientDest.DownloadFolders();
                MailBee.ImapMail.Folder F = null;
                if (no == 0)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Inbox);

                }
                if (no == 1)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Sent);
                }
                if (no == 2)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Trash);
                }
                if (no == 3)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Drafts);
                }
                if (no == 4)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Archive);
                }
                if (no == 5)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Spam);
                }
                if (no == 6)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Custom1);
                }
                if (no == 7)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Custom2);
                }
                if (no == 8)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Custom3);
                }
                if (no == 9)
                {
                    F = imapClientDest.GetSpecialFolder(Icol, MailBee.ImapMail.FolderFlags.Custom4);
                }

                if (F.RawName != null)
                {
                    if (F.RawName.Length > 0)
                    {
                        return F.RawName;
                    }
                }
                return string.Empty;
            }

            catch (Exception ex)
            {
                string strException = string.Format(ConstantsDll.TWELVE, ex);
                bool success = LogDll.WriteErrorLog("MacMBoxExport.cs : " + strException + "_StackTrace: ");
                return string.Empty;
            }
        }
        /// <summary>
        /// To Create the Folders on Destination Server.
        /// </summary>
        public int CreateIMAPFolder(ref string dir, Aspose.Email.Clients.Imap.ImapClient imapClient)
        {
            int index;
            string folder;
            string allfolder;
            if (ConstantsDll.bGmailOAuthDest)
            {
                try
                {
                    var created = GmailOAuthHelper.CreateFolderAsync(dir, System.Threading.CancellationToken.None)
                                                  .GetAwaiter().GetResult();
                    if (created == null)
                        return 0;
                    dir = created.Name; // canonical Gmail label name
                    return 1;
                }
                catch (Exception ex)
                {
                    string strException = string.Format("{0}", ex);
                    LogDll.WriteErrorLog("MacMBoxExport.cs (OAuth folder create): " + strException + "_StackTrace: ");
                    return -1;
                }
            }

            index = 1;
            folder = dir;
            allfolder = "";

            try
            {
                while (index != -1)
                {
                    index = folder.IndexOf(imapClient.Delimiter);
                    if (index != -1)
                    {
                        string subfolder = folder.Substring(0, index);
                        if (allfolder.Length > 0)
                            allfolder = allfolder + imapClient.Delimiter + subfolder;
                        else
                            allfolder = subfolder;

                        var currFolder = imapClient.CurrentFolder;


                        if (imapClient.ExistFolder(allfolder) == false)
                        {
                            try
                            {
                                imapClient.CreateFolder(allfolder);
                            }
                            catch (Exception ex)
                            {
                                string strException = string.Format("{0}", ex);
                                bool success = LogDll.WriteErrorLog("MacMBoxExport.cs (Else) Error in CreateFolder AsposeIMAPapi: " + strException + "_StackTrace: ");
                                if (strException.ToUpper().Contains("Name already in use".ToUpper()))
                                {
                                    try
                                    {
                                        allfolder += " ";
                                        imapClient.CreateFolder(allfolder);
                                    }
                                    catch (Exception ex2)
                                    {
                                        string strException2 = string.Format("{0}", ex2);
                                        bool success2 = LogDll.WriteErrorLog("MacMBoxExport.cs (Else) Error in 473 AsposeIMAPapi: " + strException2 + "_StackTrace: ");

                                        return -1;
                                    }
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                        folder = folder.Remove(0, index + 1);
                    }
                    else
                    {
                        if (allfolder.Length > 0)
                            allfolder = allfolder + imapClient.Delimiter + folder;
                        else
                            allfolder = folder;

                        if (imapClient.ExistFolder(allfolder) == true)
                            break;

                        try
                        {
                            imapClient.CreateFolder(allfolder);
                            break;
                        }
                        catch (Exception ex)
                        {
                            string strException = string.Format("{0}", ex);
                            bool success = LogDll.WriteErrorLog("MacMBoxExport.cs (Last) Error in CreateFolder AsposeIMAPapi: " + strException + "_StackTrace: ");
                            if (strException.ToUpper().Contains("Name already in use".ToUpper()))
                            {
                                try
                                {
                                    allfolder += " ";
                                    imapClient.CreateFolder(allfolder);
                                    break;
                                }
                                catch (Exception ex2)
                                {
                                    string strException2 = string.Format("{0}", ex2);
                                    bool success2 = LogDll.WriteErrorLog("MacMBoxExport.cs (Last) Error in 496 AsposeIMAPapi: " + strException2 + "_StackTrace: ");
                                    return -1;
                                }
                            }

                            return 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                string strException = string.Format("{0}", ex);
                bool success = LogDll.WriteErrorLog("MacMBoxExport.cs (outermost catch)Error in Folder Exist AsposeImapApi: " + strException + "_StackTrace: ");
                return -2;
            }
            dir = allfolder;

            return 1;
        }
        /// <summary>
        /// Get Exported Items as a string.
        /// </summary>
        public string GetExportTypeString(int ExportType)
        {
            string szExportType = string.Empty;
            switch (ExportType)
            {
                case 0:
                    szExportType = "Emails";
                    break;
                case 1:
                    szExportType = "Notes";
                    break;
                case 2:
                    szExportType = "Drafts";
                    break;
                case 3:
                    szExportType = "Contacts";
                    break;
                case 4:
                    szExportType = "Journals";
                    break;
                case 5:
                    szExportType = "Calendars";
                    break;
                case 6:
                    szExportType = "Tasks";
                    break;
                case 7:
                    szExportType = "Reminders";
                    break;
                case 8:
                    szExportType = "Must BE RECONNECT";
                    break;
                case 9:
                    szExportType = "Inbox";
                    break;
                case 10:
                    szExportType = "Sent";
                    break;
                case 11:
                    szExportType = "Trash";
                    break;
                case 12:
                    szExportType = "Draft";
                    break;
                case 13:
                    szExportType = "Archive";
                    break;
                case 14:
                    szExportType = "Spam";
                    break;
                case 15:
                    szExportType = "Custom1";
                    break;
                case 16:
                    szExportType = "Custom2";
                    break;
                case 17:
                    szExportType = "Custom3";
                    break;
                case 18:
                    szExportType = "Custom4";
                    break;
                case 19:
                    szExportType = "Custom5";
                    break;
                case 20:
                    szExportType = "Password_UTF8";
                    break;
                case 21:
                    szExportType = "wrong password_UTF8";
                    break;
                case 22:
                    szExportType = "Corrupted Mailbox";
                    break;
                case 23:
                    szExportType = "User Does Not Exists or Login Failed with wrong password.";
                    break;
                case 24:
                    szExportType = "Forgot to include some folders.";
                    break;
                case 25:
                    szExportType = "Internal Aspose Error (Items sent to Must Be Reconnect)";
                    break;
                case 26:
                    szExportType = "Failed to SetEmail on Aspose IMAPClient";
                    break;
                case 27:
                    szExportType = "Troubleshooting programs";
                    break;
                case 28:
                    szExportType = "User Does Not Exists";
                    break;
            }
            return szExportType;
        }

    }
}

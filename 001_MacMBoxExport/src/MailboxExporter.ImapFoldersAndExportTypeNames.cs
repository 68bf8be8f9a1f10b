/*
 * Maps numeric choices to IMAP special folders and export type labels, and creates folder paths on
 * a destination IMAP server. GetFolder downloads the destination account's folder list through a
 * MailBee client and returns the raw name of the special folder picked by an index from 0 to 9, or
 * an empty string on failure. CreateIMAPFolder hands the path to a Gmail OAuth helper when
 * ConstantsDll.bGmailOAuthDest is set. Otherwise it walks the path one segment at a time with an
 * Aspose ImapClient, creating each missing level, and writes the final path back through its ref
 * parameter. GetExportTypeString turns an export type index into a constant string. The two IMAP
 * methods use different client libraries, so each needs its own client object.
 */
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
                // The whole folder list is fetched once, and GetSpecialFolder then searches this
                // collection by flag rather than querying the server per choice.
                MailBee.ImapMail.FolderCollection Icol = imapClientDest.DownloadFolders();
                MailBee.ImapMail.Folder F = null;
                // Index mapping: 0 Inbox, 1 Sent, 2 Trash, 3 Drafts, 4 Archive, 5 Spam, 6 to 9
                // Custom1 to Custom4; the tests are independent and at most one matches.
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

                // For an index outside 0 to 9, F is still null here, so reading RawName throws and
                // the catch below logs it and returns string.Empty.
                if (F.RawName != null)
                {
                    // A null or empty raw name gives the same string.Empty result as an exception,
                    // so callers cannot tell the two cases apart.
                    if (F.RawName.Length > 0)
                    {
                        return F.RawName;
                    }
                }
                return string.Empty;
            }

            catch (Exception ex)
            {
                // The exception is formatted through the ConstantsDll.TWELVE template before
                // logging; the log call's result is not used.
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
            // index holds the delimiter position, folder holds the part of the path not yet
            // consumed, and allfolder holds the full path built so far.
            int index;
            string folder;
            string allfolder;
            // A Gmail OAuth destination skips the IMAP client entirely: 1 means created, 0 means
            // the helper returned null, -1 means it threw.
            if (ConstantsDll.bGmailOAuthDest)
            {
                try
                {
                    // The async helper is awaited synchronously with GetAwaiter().GetResult(), so
                    // its exceptions reach the catch below unwrapped rather than as an
                    // AggregateException.
                    var created = GmailOAuthHelper.CreateFolderAsync(dir, System.Threading.CancellationToken.None)
                                                  .GetAwaiter().GetResult();
                    if (created == null)
                        return 0;
                    // dir is replaced with the name the helper reports, so the caller continues
                    // with that name instead of the requested one.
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

            // index starts at 1 only so the while loop runs at least once; any value other than -1
            // would do.
            index = 1;
            folder = dir;
            allfolder = "";

            try
            {
                // Example with delimiter "/" and dir "A/B/C": pass one finds index 1 and checks or
                // creates "A", leaving folder "B/C"; pass two handles "A/B", leaving "C"; pass
                // three finds no delimiter, handles "A/B/C" and breaks.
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


                        // Only missing levels are created, so levels that already exist are left
                        // as they are and the walk continues.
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
                                // A "Name already in use" error, matched case-insensitively
                                // anywhere in the exception text, triggers one retry with a space
                                // appended; the space stays in allfolder, so deeper levels are
                                // built under the padded name.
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

                                        // A failed retry returns -1, while any other creation
                                        // error returns 0 at once without creating deeper levels.
                                        return -1;
                                    }
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                        // Removing index + 1 characters drops the segment plus exactly one
                        // character, so this splitting expects a one-character delimiter.
                        folder = folder.Remove(0, index + 1);
                    }
                    else
                    {
                        // With no delimiter left, the remainder is the last level; if the full
                        // path already exists, the loop ends with success.
                        if (allfolder.Length > 0)
                            allfolder = allfolder + imapClient.Delimiter + folder;
                        else
                            allfolder = folder;

                        if (imapClient.ExistFolder(allfolder) == true)
                            break;

                        // Each successful path out of this branch uses break, which ends the loop
                        // and falls through to the write-back of dir.
                        try
                        {
                            imapClient.CreateFolder(allfolder);
                            break;
                        }
                        catch (Exception ex)
                        {
                            string strException = string.Format("{0}", ex);
                            bool success = LogDll.WriteErrorLog("MacMBoxExport.cs (Last) Error in CreateFolder AsposeIMAPapi: " + strException + "_StackTrace: ");
                            // The last level gets the same single retry with a trailing space as
                            // intermediate levels.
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
                // Errors not caught inside, such as a failing ExistFolder call, return -2, so
                // callers can tell them apart from 0 and -1.
                string strException = string.Format("{0}", ex);
                bool success = LogDll.WriteErrorLog("MacMBoxExport.cs (outermost catch)Error in Folder Exist AsposeImapApi: " + strException + "_StackTrace: ");
                return -2;
            }
            // dir receives the path that was actually created or found, including any padding
            // spaces, so the caller must use this value for later operations.
            dir = allfolder;

            return 1;
        }
        /// <summary>
        /// Get Exported Items as a string.
        /// </summary>
        public string GetExportTypeString(int ExportType)
        {
            // An ExportType with no matching case falls through the switch and returns
            // string.Empty.
            string szExportType = string.Empty;
            // Cases map to TAN constants out of sequence, for example 12 to TAN41 and 14 to TAN25,
            // so check the index when adding or changing a case rather than following the order of
            // the constant names.
            switch (ExportType)
            {
                case 0:
                    szExportType = ConstantsDll.TAN01;
                    break;
                case 1:
                    szExportType = ConstantsDll.TAN03;
                    break;
                case 2:
                    szExportType = ConstantsDll.TAN05;
                    break;
                case 3:
                    szExportType = ConstantsDll.TAN07;
                    break;
                case 4:
                    szExportType = ConstantsDll.TAN09;
                    break;
                case 5:
                    szExportType = ConstantsDll.TAN11;
                    break;
                case 6:
                    szExportType = ConstantsDll.TAN13;
                    break;
                case 7:
                    szExportType = ConstantsDll.TAN15;
                    break;
                case 8:
                    szExportType = ConstantsDll.TAN17;
                    break;
                case 9:
                    szExportType = ConstantsDll.TAN19;
                    break;
                case 10:
                    szExportType = ConstantsDll.TAN21;
                    break;
                case 11:
                    szExportType = ConstantsDll.TAN23;
                    break;
                case 12:
                    szExportType = ConstantsDll.TAN41;
                    break;
                case 13:
                    szExportType = ConstantsDll.TAN43;
                    break;
                case 14:
                    szExportType = ConstantsDll.TAN25;
                    break;
                case 15:
                    szExportType = ConstantsDll.TAN45;
                    break;
                case 16:
                    szExportType = ConstantsDll.TAN47;
                    break;
                case 17:
                    szExportType = ConstantsDll.TAN27;
                    break;
                case 18:
                    szExportType = ConstantsDll.TAN31;
                    break;
                case 19:
                    szExportType = ConstantsDll.TAN33;
                    break;
                case 20:
                    szExportType = ConstantsDll.TAN53;
                    break;
                case 21:
                    szExportType = ConstantsDll.TAN55;
                    break;
                case 22:
                    szExportType = ConstantsDll.TAN49;
                    break;
                case 23:
                    szExportType = ConstantsDll.TAN29;
                    break;
                case 24:
                    szExportType = ConstantsDll.TAN35;
                    break;
                case 25:
                    szExportType = ConstantsDll.TAN39;
                    break;
                case 26:
                    szExportType = ConstantsDll.TAN51;
                    break;
                case 27:
                    szExportType = ConstantsDll.TAN37;
                    break;
                case 28:
                    szExportType = ConstantsDll.TAN57;
                    break;
            }
            return szExportType;
        }

    }
}

/*
 * Logs in to a destination IMAP server through MailBee and prepares PST folder trees in
 * Aspose.Email storage. Both login routines follow the same steps: connect, log in, download the
 * folder list, set ind to 2 when not every folder name contains a configured literal, and return
 * 0. On an exception they log it and may retry with a login name cut from the address. The PST
 * helpers walk or create subfolders below a FolderInfo passed by ref, so the caller ends up
 * holding the folder that was reached.
 */
using System;
using System.Collections.Generic;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Tries each host in ConstantsDll.ZHost in order on the given port and returns 0 at the
        /// first successful login. It returns 1 when every host fails, or when a CONVERT_IMAP
        /// export hits an exception whose text contains a configured literal. ind starts at ONE
        /// here and becomes 2 only when the folder check finds a mismatch. Each attempt assigns a
        /// new client to objMailBeeDest, so the caller receives the last client created.
        /// </summary>
        public int Tab2MailBeeLoginZReDLL(ref MailBee.ImapMail.Imap objMailBeeDest, string IMAPEmailDest, string IMAPPassDest, string IMAPHostDest, string IMAPPortDest, ref int ind)
        {
            ind = ConstantsDll.ONE;

            int iIMAPPortNDest = ConstantsDll.DEFAULT_IMAPPORT;

            // int.Parse runs outside any try, so a non-numeric or out-of-range port throws to the
            // caller. The DEFAULT_IMAPPORT value assigned above is replaced here in every case.
            iIMAPPortNDest = int.Parse(IMAPPortDest);

            // If ZHost is empty, the loop body never runs and the method returns 1 without
            // connecting.
            for (int s = 0; s < ConstantsDll.ZHost.Count; s++)
            {
                try
                {
                    objMailBeeDest = new MailBee.ImapMail.Imap();
                    if (objMailBeeDest.Connect(ConstantsDll.ZHost[s], iIMAPPortNDest))
                    {
                        if (objMailBeeDest.Login(IMAPEmailDest, IMAPPassDest))
                        {
                            // Timeout is set only after login, so connect and login run with
                            // whatever timeout the new client starts with.
                            objMailBeeDest.Timeout = ConstantsDll.S10000;

                            // i counts folders whose name contains the configured literal, and j
                            // counts all folders. For example, 10 folders with 7 matches gives i=7
                            // and j=10, so ind becomes 2. With no folders, both stay 0 and ind
                            // keeps its starting value.
                            Int32 i = ConstantsDll.ZERO, j = ConstantsDll.ZERO;
                            foreach (MailBee.ImapMail.Folder x in objMailBeeDest.DownloadFolders())
                            {
                                if (x.Name.IndexOf(ConstantsDll.LIT["800D0000E2B5E340BAAF101BCAA4000B9CF38DAAB0DCCE00"], ConstantsDll.ZERO) != ConstantsDll.MINUS_ONE)
                                {
                                    i = i + ConstantsDll.ONE;
                                }
                                // After the loop, MailBeeDelimeterDest holds the delimiter of the
                                // last folder listed. An empty folder list leaves the field
                                // unchanged.
                                MailBeeDelimeterDest = x.Delimiter;
                                j = j + ConstantsDll.ONE;
                            }

                            if (i != j)
                            {
                                ind = 2;
                            }
                            return 0;
                        }
                        else
                        {
                            // A rejected login disconnects and the loop moves on to the next host.
                            // A failed Connect moves on without disconnecting.
                            objMailBeeDest.Disconnect();
                        }
                    }

                }
                catch (Exception ex)
                {
                    string exss = string.Format("{0}", ex).ToString();
                    LogDll.WriteErrorLog("Error 7: " + exss + "IMAP Exception 7 Error: Login failed. at ");

                    int iMonths2 = ConstantsDll.ZERO;
                    // When the exception text contains this literal, the fallback is skipped
                    // entirely and the loop continues with the next host.
                    iMonths2 = exss.IndexOf(ConstantsDll.LIT["800D00005E595BDE7470D7481D5E0E88B0566AFFA852C600"]);
                    if (iMonths2 == ConstantsDll.MINUS_ONE)
                    {
                        // For a CONVERT_IMAP export, an exception text containing this literal
                        // returns 1 at once, so the remaining hosts are not tried.
                        if (ConstantsDll.iExportTypeG == ConstantsDll.CONVERT_IMAP)
                        {
                            if (exss.IndexOf(ConstantsDll.LIT["800D0000A10E1341C8BC5C467AF9DEBE811ECC0D7F1D8A39"]) != ConstantsDll.MINUS_ONE)
                            {
                                return 1;
                            }
                        }

                        string strHost = "";

                        try
                        {
                            iMonths2 = ConstantsDll.ZERO;
                            // The retry needs the address to contain the separator literal. The
                            // text before its first occurrence becomes the login name; for
                            // example, a separator at index 5 keeps the first five characters.
                            // Without the separator, no retry is made.
                            iMonths2 = IMAPEmailDest.IndexOf(ConstantsDll.LIT["800D00000E3D64C940D525C4FA9E5D824D4994E6CB0B456B"]);
                            if (iMonths2 != ConstantsDll.MINUS_ONE)
                            {


                                strHost = IMAPEmailDest.Substring(ConstantsDll.ZERO, iMonths2);

                                try
                                {
                                    // The client may be in any state after the exception, so
                                    // errors from Disconnect are swallowed before reconnecting.
                                    objMailBeeDest.Disconnect();
                                }
                                catch
                                {

                                }

                                // The retry connects to IMAPHostDest rather than ZHost[s], reusing
                                // the same client object.
                                if (objMailBeeDest.Connect(IMAPHostDest, iIMAPPortNDest))
                                {
                                    if (objMailBeeDest.Login(strHost, IMAPPassDest))
                                    {
                                        // Same folder count and delimiter capture as the first
                                        // attempt, with the same 0 return on success.
                                        Int32 i = ConstantsDll.ZERO, j = ConstantsDll.ZERO;
                                        foreach (MailBee.ImapMail.Folder x in objMailBeeDest.DownloadFolders())
                                        {
                                            if (x.Name.IndexOf(ConstantsDll.LIT["800D0000E2B5E340BAAF101BCAA4000B9CF38DAAB0DCCE00"], ConstantsDll.ZERO) != ConstantsDll.MINUS_ONE)
                                            {
                                                i = i + ConstantsDll.ONE;
                                            }
                                            MailBeeDelimeterDest = x.Delimiter;
                                            j = j + ConstantsDll.ONE;
                                        }

                                        if (i != j)
                                        {
                                            ind = 2;
                                        }
                                        return 0;
                                    }
                                    else
                                    {
                                        objMailBeeDest.Disconnect();
                                    }
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            // A failure during the retry is logged. Unless the CONVERT_IMAP test
                            // below returns 1, the loop goes on to the next host.
                            string exss1 = string.Format("{0}", ex1).ToString();
                            bool bx = LogDll.WriteErrorLog("Error 7: " + exss1 + "IMAP Exception 7 Error: Login failed. at ");

                            if (ConstantsDll.iExportTypeG == ConstantsDll.CONVERT_IMAP)
                            {

                                if (exss.IndexOf(ConstantsDll.LIT["800D0000A10E1341C8BC5C467AF9DEBE811ECC0D7F1D8A39"]) != ConstantsDll.MINUS_ONE)
                                {
                                    return 1;
                                }
                            }
                        }
                    }
                }


            }
            // Reached only when no host produced a successful login.
            return 1;
        }

        /// <summary>
        /// Single-host variant that connects only to IMAPHostDest, with ind starting at ZERO
        /// instead of ONE. It returns 0 after a successful login and the same folder check,
        /// otherwise 1. Unlike the loop version, the CONVERT_IMAP test runs first and there is no
        /// literal that skips the fallback. Every other exception therefore leads to a retry with
        /// the shortened login name.
        /// </summary>
        public int Tab2MailBeeLoginReDLL(ref MailBee.ImapMail.Imap objMailBeeDest, string IMAPEmailDest, string IMAPPassDest, string IMAPHostDest, string IMAPPortDest, ref int ind)
        {
            ind = ConstantsDll.ZERO;

            int iIMAPPortNDest = ConstantsDll.DEFAULT_IMAPPORT;

            iIMAPPortNDest = int.Parse(IMAPPortDest);

            try
            {
                // A new client replaces whatever objMailBeeDest held, so the caller's reference
                // ends up pointing at this instance.
                objMailBeeDest = new MailBee.ImapMail.Imap();
                if (objMailBeeDest.Connect(IMAPHostDest, iIMAPPortNDest))
                {
                    if (objMailBeeDest.Login(IMAPEmailDest, IMAPPassDest))
                    {
                        objMailBeeDest.Timeout = ConstantsDll.S10000;

                        Int32 i = ConstantsDll.ZERO, j = ConstantsDll.ZERO;
                        foreach (MailBee.ImapMail.Folder x in objMailBeeDest.DownloadFolders())
                        {
                            if (x.Name.IndexOf(ConstantsDll.LIT["800D0000E2B5E340BAAF101BCAA4000B9CF38DAAB0DCCE00"], ConstantsDll.ZERO) != ConstantsDll.MINUS_ONE)
                            {
                                i = i + ConstantsDll.ONE;
                            }
                            MailBeeDelimeterDest = x.Delimiter;
                            j = j + ConstantsDll.ONE;
                        }

                        if (i != j)
                        {
                            ind = 2;
                        }
                        return 0;
                    }
                    else
                    {
                        objMailBeeDest.Disconnect();
                    }
                }

            }
            catch (Exception ex)
            {
                string exss = string.Format("{0}", ex).ToString();
                bool b = LogDll.WriteErrorLog("Error 7: " + exss + "IMAP Exception 7 Error: Login failed. at ");

                if (ConstantsDll.iExportTypeG == ConstantsDll.CONVERT_IMAP)
                {

                    if (exss.IndexOf(ConstantsDll.LIT["800D0000A10E1341C8BC5C467AF9DEBE811ECC0D7F1D8A39"]) != ConstantsDll.MINUS_ONE)
                    {
                        return 1;
                    }
                }

                string strHost = "";

                try
                {
                    // As in the loop version, the retry login name is the address text before the
                    // first separator literal. No separator means no retry and a final return of
                    // 1.
                    int iMonths1 = IMAPEmailDest.IndexOf(ConstantsDll.LIT["800D00000E3D64C940D525C4FA9E5D824D4994E6CB0B456B"]);
                    if (iMonths1 != ConstantsDll.MINUS_ONE)
                    {


                        strHost = IMAPEmailDest.Substring(ConstantsDll.ZERO, iMonths1);

                        try
                        {
                            // Disconnect errors are ignored so that the reconnect below is still
                            // attempted on the same client.
                            objMailBeeDest.Disconnect();
                        }
                        catch
                        {

                        }


                        if (objMailBeeDest.Connect(IMAPHostDest, iIMAPPortNDest))
                        {
                            if (objMailBeeDest.Login(strHost, IMAPPassDest))
                            {
                                Int32 i = ConstantsDll.ZERO, j = ConstantsDll.ZERO;
                                foreach (MailBee.ImapMail.Folder x in objMailBeeDest.DownloadFolders())
                                {
                                    if (x.Name.IndexOf(ConstantsDll.LIT["800D0000E2B5E340BAAF101BCAA4000B9CF38DAAB0DCCE00"], ConstantsDll.ZERO) != ConstantsDll.MINUS_ONE)
                                    {
                                        i = i + ConstantsDll.ONE;
                                    }
                                    MailBeeDelimeterDest = x.Delimiter;
                                    j = j + ConstantsDll.ONE;
                                }

                                if (i != j)
                                {
                                    ind = 2;
                                }
                                return 0;
                            }
                            else
                            {
                                objMailBeeDest.Disconnect();
                            }
                        }
                    }
                }
                catch (Exception ex1)
                {
                    string exss1 = string.Format("{0}", ex1).ToString();
                    LogDll.WriteErrorLog("Error 7: " + exss1 + "IMAP Exception 7 Error: Login failed. at ");

                    if (ConstantsDll.iExportTypeG == ConstantsDll.CONVERT_IMAP)
                    {
                        if (exss.IndexOf(ConstantsDll.LIT["800D0000A10E1341C8BC5C467AF9DEBE811ECC0D7F1D8A39"]) != ConstantsDll.MINUS_ONE)
                        {
                            return 1;
                        }
                    }
                }
            }

            // Returned when neither the direct login nor the retry succeeded and no early return
            // of 1 happened.
            return 1;
        }

        /// <summary>
        /// Refills strMailbox with six configured literals in a fixed order and returns 4. Clearing
        /// first keeps repeated calls from duplicating entries.
        /// </summary>
        public int makeL()
        {
            strMailbox.Clear();

            strMailbox.Add(ConstantsDll.LIT["800D0000E2441CB8C68AB14EAD927C0C4307BFE55F57CC03"]);
            strMailbox.Add(ConstantsDll.LIT["800D0000D2CC0855C6D2B8488A7836748A7E2242618C41A0"]);
            strMailbox.Add(ConstantsDll.LIT["800D0000673DC6D139F6EA4388D14A80A4CCDC71253B54C7"]);
            strMailbox.Add(ConstantsDll.LIT["800D00003A54626BEFF9294288C3E38A831A75EE998B39F5"]);
            strMailbox.Add(ConstantsDll.LIT["800D00008F4C49B789CDF94AA3EAF2482F4D2CB1CBAC8C16"]);
            strMailbox.Add(ConstantsDll.LIT["800D0000E51E39272D018747A132AD5F51136F19ABF6D3C3"]);

            return 4;
        }

        /// <summary>
        /// Inserts a fresh slot at iForIndex into each per-folder list, so index i refers to the
        /// same folder in all of them. Counters start at ZERO, failed names at empty, and status at
        /// FIFTEEN. Only the target list matching iExportType gets an entry, with 0 selecting the
        /// PST list. iForIndex must lie between 0 and each list's Count, or List.Insert throws
        /// ArgumentOutOfRangeException. The method returns 3 unless an insert throws.
        /// </summary>
        public int InsertFolderExportSlot(int iForIndex, int iExportType)
        {
            ConvertedEMailsPerFolderCountList.Insert(iForIndex, ConstantsDll.ZERO);
            FailedEMailsPerFolderCountList.Insert(iForIndex, ConstantsDll.ZERO);
            ExportedStatusList.Insert(iForIndex, ConstantsDll.FIFTEEN);
            DeletedAttPerFolderCountList.Insert(iForIndex, ConstantsDll.ZERO);
            FailedFilesNamesPerFolderList.Insert(iForIndex, "");
            if (iExportType == 0)
            {
                inputListFinPSTFolderInfo.Insert(iForIndex, null);
            }
            if (iExportType == ConstantsDll.CONVERT_OLM)
            {
                inputListFinOLMFolderInfo.Insert(iForIndex, "");
            }
            if (iExportType == ConstantsDll.CONVERT_MBOX)
            {
                inputListFinMBOXFileInfo.Insert(iForIndex, null);
            }
            if (iExportType == ConstantsDll.CONVERT_CSV)
            {
                inputListFinCSVFolderInfo.Insert(iForIndex, "");
                inputListFinCSVAttFolderInfo.Insert(iForIndex, "");
            }
            if (iExportType == ConstantsDll.CONVERT_THUNDERBIRD)
            {
                inputListFinTBFileInfo.Insert(iForIndex, null);
            }
            return 3;

        }

        /// <summary>
        /// Walks a path split on ConstantsDll.SLASH_CHAR below folderInfo_Write, opening or
        /// creating each segment, and leaves folderInfo_Write on the last one. For segments A, B
        /// and C, it gets or adds A, trims the text to "B…C", handles B, then C has no separator
        /// and ends the loop. It returns 0 on success and 4 after logging an exception. After an
        /// exception, folderInfo_Write stays on the deepest folder already reached.
        /// </summary>
        public int OpenOrCreatePstFolderPath(string strTempItem, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write)
        {
            try
            {
                string _strSession = strTempItem;
                int iMonths = ConstantsDll.ZERO;
                while (iMonths != ConstantsDll.MINUS_ONE)
                {
                    iMonths = _strSession.IndexOf((char)ConstantsDll.SLASH_CHAR);
                    if (iMonths != ConstantsDll.MINUS_ONE)
                    {
                        // A leading or doubled separator yields an empty segment, which is passed
                        // to GetSubFolder and AddSubFolder as an empty name.
                        string _strTemp = _strSession.Substring(ConstantsDll.ZERO, iMonths);

                        // Reusing an existing subfolder keeps repeated calls with the same path
                        // from creating duplicate folders.
                        Aspose.Email.Storage.Pst.FolderInfo folderInfo_Temp = folderInfo_Write.GetSubFolder(_strTemp);
                        if (folderInfo_Temp == null)
                        {
                            folderInfo_Write = folderInfo_Write.AddSubFolder(_strTemp);
                        }
                        else
                        {
                            folderInfo_Write = folderInfo_Temp;
                        }
                        // Drops the segment plus its separator, iMonths + 1 characters, so the
                        // next IndexOf finds the following separator.
                        _strSession = _strSession.Remove(ConstantsDll.ZERO, iMonths + ConstantsDll.ONE);
                    }
                    else
                    {
                        // Last segment: both branches break, so the loop ends right after opening
                        // or creating it.
                        Aspose.Email.Storage.Pst.FolderInfo folderInfo_Temp = folderInfo_Write.GetSubFolder(_strSession);
                        if (folderInfo_Temp == null)
                        {
                            folderInfo_Write = folderInfo_Write.AddSubFolder(_strSession);
                            break;
                        }
                        else
                        {
                            folderInfo_Write = folderInfo_Temp;
                            break;
                        }
                    }
                }
            }
            catch (Exception eLITrror8)
            {
                string exss = string.Format(ConstantsDll.TWELVE, eLITrror8).ToString();
                bool bx = LogDll.WriteErrorLog("Error: " + exss + "Error: folderInfo_Write.AddSubFolder(trPath); at ");
                return 4;
            }

            return ConstantsDll.ZERO;
        }

        /// <summary>
        /// Opens or creates one subfolder named strTempItem under folderInfo_Write for the
        /// container class given in type. It returns 5 when it created the folder, and 6 when an
        /// existing folder already holds that type. It returns 0 after falling back to a suffixed
        /// name, and 4 after logging an exception. folderInfoParent keeps the original parent
        /// because folderInfo_Write is overwritten.
        /// </summary>
        public int OpenOrCreateTypedPstFolder(string strTempItem, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write, string type)
        {
            try
            {
                Aspose.Email.Storage.Pst.FolderInfo folderInfoParent = folderInfo_Write;
                string folderName = strTempItem;


                Aspose.Email.Storage.Pst.FolderInfo folderInfo_Temp = folderInfoParent.GetSubFolder(folderName);

                if (folderInfo_Temp == null)
                {
                    folderInfo_Write = folderInfoParent.AddSubFolder(folderName, type);
                    return 5;
                }
                else
                {
                    if (PstFolderHolds(folderInfo_Temp, type))
                    {
                        folderInfo_Write = folderInfo_Temp;
                        return 6;
                    }


                    string type1;
                    // Sticky notes and distribution lists get their own suffix, and every other
                    // type gets the appointment suffix.
                    if (type == ConstantsDll.IpfStickyNote)
                    {
                        type1 = ConstantsDll.Note;
                    }
                    else if (type == ConstantsDll.IpfDistributionList)
                    {
                        type1 = ConstantsDll.DL;
                    }
                    else
                    {
                        type1 = ConstantsDll.appointment;
                    }

                    // When the plain name belongs to a folder of another class, the first
                    // candidate is folderName + "_M" + type1 + "_". Each further clash builds
                    // folderName_M, type1, ConstantsDll.UNDERSCORE, the counter, and "_", with the
                    // counter running 0, 1, 2 and so on. For example, if the first two candidates
                    // both exist with other classes, the third try uses counter 1. The loop stops
                    // at the first name that is free or already holds the type.
                    string folderNameMO = folderName + "_M" + type1 + "_";

                    int iCount = 0;
                    while (true)
                    {
                        folderInfo_Temp = folderInfoParent.GetSubFolder(folderNameMO);
                        if (folderInfo_Temp == null)
                        {
                            folderInfo_Write = folderInfoParent.AddSubFolder(folderNameMO, type);

                            break;
                        }
                        else
                        {
                            if (PstFolderHolds(folderInfo_Temp, type))
                            {
                                folderInfo_Write = folderInfo_Temp;
                                break;
                            }
                            else
                            {
                                folderNameMO = folderName + "_M" + type1 + ConstantsDll.UNDERSCORE + iCount + "_";
                                iCount = iCount + ConstantsDll.ONE;
                            }
                        }
                    }

                }
            }
            catch (Exception eLITrror8)
            {
                string exss = string.Format(ConstantsDll.TWELVE, eLITrror8).ToString();
                bool bx = LogDll.WriteErrorLog("Error: " + exss + "Error: folderInfo_Write.AddSubFolder(trPath); at ");
                return 4;
            }

            return ConstantsDll.ZERO;
        }

        /// <summary>
        /// Compares the folder's ContainerClass to type ignoring case, either exactly or as a
        /// dotted subclass. For example, type IPF.Note matches ipf.note and IPF.Note.Sub but not
        /// IPF.NoteX. A null ContainerClass is treated as empty, which matches only an empty type.
        /// </summary>
        static bool PstFolderHolds(Aspose.Email.Storage.Pst.FolderInfo folder, string type)
        {
            string containerClass = folder.ContainerClass ?? string.Empty;
            return containerClass.Equals(type, StringComparison.OrdinalIgnoreCase)
                || containerClass.StartsWith(type + ".", StringComparison.OrdinalIgnoreCase);
        }
    }
}

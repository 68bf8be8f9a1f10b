/*
 * Makes sure a destination mail folder exists before export, picking one of three back ends from
 * flags: a Gmail label through an OAuth helper, an Exchange folder path, or an IMAP walk that
 * selects or creates each level of a delimited path through MailBee. CreateIMAPFolderMailBee
 * returns 0 on success and 1 on failure, and on success may rewrite the ref path to the name the
 * destination used. GetMailBeeFolderName holds the INBOX prefix rule that the walk repeats inline.
 * CreateIMAPFolderMailBee1 handles one folder name through select and create helpers that retry
 * with growing waits when the error text reports too many requests.
 */
using System;

using System.Threading;

using MailBee.ImapMail;

using GmailLabel = Google.Apis.Gmail.v1.Data.Label;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
      #region Create Nested Folder in IMAP and Creat folder by mailbee api
        /// <summary>
        /// Returns 0 when the folder exists or was made, and 1 otherwise; dir is updated only by
        /// the Gmail branch and the IMAP walk.
        /// </summary>
        public int CreateIMAPFolderMailBee(ref string dir, Imap imapClient, int ind)
        {
            // The Gmail flag is tested first, so if the Exchange flag is also set, the Gmail
            // branch is the one taken.
            if (ConstantsDll.bGmailOAuthDest)
            {
                try
                {
                    // Blocks the calling thread on the async call with no cancellation, so the
                    // result or its exception surfaces right here.
                    GmailLabel label = GmailOAuthHelper.CreateFolderAsync(dir, CancellationToken.None).GetAwaiter().GetResult();
                    if (label == null) return 1;
                    // The caller continues with the label name returned by Gmail rather than the
                    // requested path.
                    dir = label.Name;
                    return 0;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Unable to create folder : {0}", ex);
                    bool b3 = LogDll.WriteErrorLog("error" + message + " , did not update folder name");
                    return 1;
                }
            }
            else if (ConstantsDll.bExchangeDest)
            {
                try
                {
                    // Only an empty or null returned path counts as failure; dir is left as passed
                    // in.
                    string ensuredPath = ExchangeSrv.EnsureFolderPath(dir, null);
                    if (string.IsNullOrEmpty(ensuredPath)) return 1;
                    return 0;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Unable to create folder : {0}", ex);
                    bool b6 = LogDll.WriteErrorLog("error" + message + " , did not update folder name");
                    return 1;
                }
            }
            else
            {
                // Walks the path one level at a time, growing sPathNew, so for "A/B/C" with a "/"
                // delimiter it handles "A", then "A/B", then "A/B/C", selecting each and creating
                // it when selection fails.
                int i;
                string sPath = dir;
                string sPathNew = "";
                try
                {
                    while (true)
                    {

                        // Each pass looks for the next delimiter in the part of the path not yet
                        // consumed; when none is left, the final level is handled and the loop
                        // ends.
                        i = sPath.IndexOf(MailBeeDelimeterDest);
                        if (i != -1)
                        {

                            //means delimeter found
                            string sFolder = sPath.Substring(0, i);

                            // The first level is taken as is; later levels are joined with the
                            // destination delimiter.
                            if (sPathNew.Length <= 0)
                            {
                                sPathNew = sFolder;

                            }
                            else
                            {
                                sPathNew = sPathNew + MailBeeDelimeterDest + sFolder;

                            }

                            bool bSelected = false;

                            try
                            {
                                // With ind 0 the path is placed under INBOX unless its first five
                                // characters equal "inbox" ignoring case, so "Work" becomes
                                // "INBOX/Work" while "Inbox/Sub" is left alone.
                                if (ind == 0)
                                {
                                    string sf1 = sPathNew;
                                    if (sf1.Length >= 5)
                                        sf1 = sPathNew.Substring(0, 5);

                                    if (sf1.ToLower() == "inbox")
                                    {
                                        bSelected = imapClient.SelectFolder(sPathNew);
                                    }
                                    else
                                    {
                                        bSelected = imapClient.SelectFolder("INBOX/" + sPathNew);
                                    }

                                }
                                else
                                {
                                    bSelected = imapClient.SelectFolder(sPathNew);
                                }
                            }
                            catch (Exception ex0)
                            {
                                string err1 = string.Format("Unable to create folder : {0}", ex0);
                                bool b4 = LogDll.WriteErrorLog("error" + err1 + ", unable to select folder");
                                // When iExportTypeG is 4 and the error text contains "empty
                                // mailbox", a tilde variant is tried; if it selects, the tilde
                                // stays in sPathNew, so deeper levels nest under that variant.
                                if (ConstantsDll.iExportTypeG == 4)
                                {
                                    if (err1.IndexOf("empty mailbox") != -1)
                                    {
                                        try
                                        {
                                            bSelected = imapClient.SelectFolder(sPathNew + "~");
                                            if (bSelected)
                                                sPathNew += "~";
                                        }
                                        catch { }
                                    }
                                }
                            }

                            // An intermediate level that could not be selected is created; a
                            // create that returns false without throwing does not stop the walk.
                            if (bSelected == false)
                            {

                                try
                                {

                                    if (ind == 0)
                                    {
                                        string sf1 = sPathNew;
                                        if (sf1.Length >= 5)
                                            sf1 = sPathNew.Substring(0, 5);

                                        if (sf1.ToLower() == "inbox")
                                        {
                                            bSelected = imapClient.CreateFolder(sPathNew);
                                        }
                                        else
                                        {
                                            bSelected = imapClient.CreateFolder("INBOX/" + sPathNew);
                                        }

                                    }
                                    else
                                    {
                                        bSelected = imapClient.CreateFolder(sPathNew);
                                    }
                                }
                                catch (Exception ex0)
                                {
                                    string err1 = string.Format("Unable to create folder : {0}", ex0);
                                    bool b5 = LogDll.WriteErrorLog("error" + err1 + ", unable to select folder");
                                    if (ConstantsDll.iExportTypeG == 4)
                                    {
                                        // When iExportTypeG is 4 and the error mentions "backup",
                                        // a tilde variant is created with the same INBOX rule; an
                                        // exception here reaches the outer catch and yields 1.
                                        if (err1.IndexOf("backup") != -1)
                                        {
                                            sPathNew += "~";
                                            bSelected = imapClient.CreateFolder(GetMailBeeFolderName(sPathNew, ind));

                                        }
                                    }
                                    // Fails the whole call unless the tilde fallback ran and
                                    // reported success.
                                    if (bSelected == false)
                                        return 1;
                                }

                            }//end of if bselected

                            // Drops the handled segment plus the one character after it, which the
                            // code treats as the delimiter.
                            sPath = sPath.Remove(0, i + 1);

                        }
                        else
                        {
                            // No delimiter remains, so the rest of sPath is the last level.
                            if (sPathNew.Length <= 0)
                            {
                                sPathNew = sPath;

                            }
                            else
                            {
                                sPathNew = sPathNew + MailBeeDelimeterDest + sPath;
                            }


                            // The final level goes through the same select, tilde fallback, then
                            // create sequence as the intermediate levels.
                            bool bSelected = false;

                            try
                            {
                                if (ind == 0)
                                {
                                    string sf1 = sPathNew;
                                    if (sf1.Length >= 5)
                                        sf1 = sPathNew.Substring(0, 5);

                                    if (sf1.ToLower() == "inbox")
                                    {
                                        bSelected = imapClient.SelectFolder(sPathNew);
                                    }
                                    else
                                    {
                                        bSelected = imapClient.SelectFolder("INBOX/" + sPathNew);
                                    }
                                }
                                else
                                {
                                    bSelected = imapClient.SelectFolder(sPathNew);
                                }
                            }
                            catch (Exception ex0)
                            {
                                string err1 = string.Format("Unable to create folder : {0}", ex0);
                                bool b6 = LogDll.WriteErrorLog("error" + err1 + ", unable to select folder");
                                if (ConstantsDll.iExportTypeG == 4)
                                {
                                    if (err1.IndexOf("empty mailbox") != -1)
                                    {
                                        try
                                        {
                                            bSelected = imapClient.SelectFolder(sPathNew + "~");
                                            if (bSelected)
                                                sPathNew += "~";
                                        }
                                        catch { }
                                    }
                                }
                            }
                            // An existing final folder ends the walk with success.
                            if (bSelected == true)
                                break;
                            try
                            {
                                if (ind == 0)
                                {
                                    string sf1 = sPathNew;
                                    if (sf1.Length >= 5)
                                        sf1 = sPathNew.Substring(0, 5);

                                    if (sf1.ToLower() == "inbox")
                                    {
                                        bSelected = imapClient.CreateFolder(sPathNew);
                                    }
                                    else
                                    {
                                        bSelected = imapClient.CreateFolder("INBOX/" + sPathNew);
                                    }

                                }
                                else
                                {
                                    bSelected = imapClient.CreateFolder(sPathNew);
                                }


                                // The walk ends after any create that did not throw, whatever
                                // value the create returned.
                                break;
                            }
                            catch (Exception ex0)
                            {
                                string err1 = string.Format("Unable to create folder : {0}", ex0);
                                bool b7 = LogDll.WriteErrorLog("error" + err1 + ", Unable to create folder");
                                if (ConstantsDll.iExportTypeG == 4)
                                {
                                    if (err1.IndexOf("backup") != -1)
                                    {
                                        sPathNew += "~";
                                        bSelected = imapClient.CreateFolder(GetMailBeeFolderName(sPathNew, ind));

                                    }
                                }
                                // Reached only after a create exception; the call fails unless the
                                // "backup" tilde fallback returned true.
                                if (bSelected == false)
                                    return 1;
                                break;
                            }

                        }
                    }
                }
                catch (Exception ex0)
                {
                    string err1 = string.Format("Unable to create folder : {0}", ex0);
                    bool b8 = LogDll.WriteErrorLog("error" + err1 + ", did not update folder name");
                    return 1;
                }
                // dir receives the full name used on the server, including the INBOX prefix for
                // ind 0 and any tildes added during the walk.
                dir = GetMailBeeFolderName(sPathNew, ind);
                return 0;
            }
        }
        #endregion
        /// <summary>
        /// Matches on the exception's full text, which also contains inner exceptions and stack
        /// lines, ignoring case.
        /// </summary>
        public bool IsThrottledException(Exception ex)
        {
            if (ex == null) return false;
            return ex.ToString().IndexOf("too many requests", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same rule as the inline checks: with ind 0, "Sent" becomes "INBOX/Sent" and "inbox.x" is
        /// kept; any other ind returns the name unchanged.
        /// </summary>
        public string GetMailBeeFolderName(string folderName, int ind)
        {
            if (ind == 0)
            {
                string sf1 = folderName;
                if (sf1.Length >= 5)
                    sf1 = sf1.Substring(0, 5);
                if (sf1.ToLower() != "inbox")
                    return "INBOX/" + folderName;
            }
            return folderName;
        }

        /// <summary>
        /// Makes at most four attempts (0 through 3) and retries only when the exception text
        /// reports rate limiting.
        /// </summary>
        public bool SelectFolderWithRetry(Imap imapClient, string folderName, int ind)

        {

            int maxRetries = 3;

            string finalName = GetMailBeeFolderName(folderName, ind);



            for (int attempt = 0; attempt <= maxRetries; attempt++)

            {

                try

                {
                    bool b0 = LogDll.WriteErrorLog("Try select folder " + finalName + ", attampt " + attempt.ToString() + " (select)");
                    // The INBOX rule is applied once before the loop, so every attempt selects the
                    // same finalName.
                    if (imapClient.SelectFolder(finalName))

                    {
                        bool b1 = LogDll.WriteErrorLog("aaaaa " + finalName);
                        return true;

                    }

                    // A false result from SelectFolder is returned at once with no retry; only
                    // exceptions can lead to another attempt.
                    return false; // genuinely doesn't exist, no point retrying

                }

                catch (Exception ex)

                {
                    string errStr = ex.ToString();
                    LogDll.WriteErrorLog("eXCEPTION LINE 463 :" + finalName + ", attampt " + attempt.ToString() + ", " + errStr + " (select)");
                    // Backoff grows with the attempt number: attempt 0 waits 0 ms, 1 waits 15000
                    // ms, 2 waits 30000 ms; a throttled failure on attempt 3 returns false.
                    if (IsThrottledException(ex) && attempt < maxRetries)

                    {

                        int waitMs = attempt * 15000;

                        LogDll.WriteErrorLog("Rate-limited on SelectFolder, waiting " + waitMs.ToString() + "ms " + finalName);

                        Thread.Sleep(waitMs);

                        continue;

                    }

                    // Any exception that is not rate limiting ends the attempts with false.
                    return false; // real failure, genuine audit signal

                }

            }

            return false;

        }


        /// <summary>
        /// Mirrors SelectFolderWithRetry: four attempts at most, a retry only on rate-limit text,
        /// and false for a create that returns false.
        /// </summary>
        public bool CreateFolderWithRetry(Imap imapClient, string folderName, int ind)

        {

            int maxRetries = 3;

            string finalName = GetMailBeeFolderName(folderName, ind);



            for (int attempt = 0; attempt <= maxRetries; attempt++)

            {

                try

                {

                    bool b0 = LogDll.WriteErrorLog("Try create folder " + finalName + ", attampt " + attempt.ToString() + " (create)");
                    if (imapClient.CreateFolder(finalName))

                    {
                     
                        bool b1 = LogDll.WriteErrorLog("Folder created " + finalName);
                        // Every successful create holds the calling thread for ten seconds before
                        // returning true.
                        Thread.Sleep(10000);

                        return true;

                    }

                    return false;

                }

                catch (Exception ex)

                {

                    string errStr = ex.ToString();
                    LogDll.WriteErrorLog("eXCEPTION on create folder :" + finalName + ", attampt " + attempt.ToString() + ", " + errStr + " (create)");
                    if (IsThrottledException(ex)&& attempt < maxRetries)

                    {

                        // attempt 0 waits 0 ms, 1 waits 15000 ms, 2 waits 30000 ms, the same
                        // schedule as the select helper.
                        int waitMs = attempt * 15000;
                        bool b3 = LogDll.WriteErrorLog("Rate-limited on CreateFolder, waiting " + waitMs.ToString() + "ms");

                        Thread.Sleep(waitMs);

                        continue;

                    }

                    return false; // real failure, genuine audit signal

                }

            }

            return false;

        }
        /// <summary>
        /// Tries in order: select the name, select its tilde variant (iExportTypeG 4 only), create
        /// and select the name, then create and select the tilde variant (iExportTypeG 4 only).
        /// Returns true at the first success and rewrites folderName only when a tilde variant is
        /// used.
        /// </summary>
        public bool CreateIMAPFolderMailBee1(ref string folderName, Imap imapClient, int ind)
        {
            if (SelectFolderWithRetry(imapClient, folderName, ind)) return true;

            // The tilde variant is tried before any create, so an existing variant is reused
            // instead of a new folder being made.
            if (ConstantsDll.iExportTypeG == 4)
            {
                string folderTil = folderName + "~";
                if (SelectFolderWithRetry(imapClient, folderTil, ind))
                {
                    folderName = folderTil;
                    return true;
                }
            }

            // A create is trusted only when a following select also succeeds; the select again
            // goes through its own retries.
            if (CreateFolderWithRetry(imapClient, folderName, ind))
            {
                if (SelectFolderWithRetry(imapClient, folderName, ind)) return true;
            }

            // Reached when the plain name could not be both created and selected, including when
            // the create succeeded but the select did not.
            if (ConstantsDll.iExportTypeG == 4)
            {
                string folderNameTill = folderName + "~";
                bool b1 = LogDll.WriteErrorLog("ffffffffffffff createfoder " + folderNameTill);
                // The && stops before the select if the create fails, so the variant is selected
                // only after it was created here.
                if (CreateFolderWithRetry(imapClient, folderNameTill, ind) && SelectFolderWithRetry(imapClient, folderNameTill, ind))
                {
                    folderName = folderNameTill;
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Works through one folder of the IMAP source message by message. ImapMessages gathers the UIDs
 * and either hands them to the shared saving routine in two passes or walks them through
 * ImapMessage. ImapMessage downloads each message over the MailBee connection, converts it to
 * Aspose and MAPI form, applies the message filters and dispatches it to the Graph upload, address
 * extraction or attachment helpers. FailedList, FailedListR and NewFailedList carry UIDs between
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Aspose.Email.Mapi;
using MailBee.ImapMail;

namespace MacMBoxExport
{
    // The messages of one folder of the IMAP source (ViewController.ImapWorker.cs), by UID.
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Filled by ImapAtt24List for type 24 and searched by UniqueId in ImapAttachments.
        /// </summary>
        List<Aspose.Email.Clients.Imap.ImapMessageInfo> _imapAtt24Infos;
        string _imapSourceFlags = string.Empty;

        // The flags a copied message is uploaded with: the read state the saving routine chose, and the source
        // message's answered, flagged and draft flags (_imapSourceFlags, read with its envelope)
        string ImapKeptFlags(string readFlags)
        {
            // Each flag found in the source text is appended once, and Trim drops the leading
            // space when readFlags is empty: readFlags \Seen with source flags \Answered \Flagged
            // gives \Seen \Answered \Flagged.
            foreach (string flag in new[] { "\\Answered", "\\Flagged", "\\Draft" })
            {
                if ((_imapSourceFlags ?? string.Empty).IndexOf(flag, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    readFlags = (readFlags + " " + flag).Trim();
                }
            }
            return readFlags;
        }

        // The saving types go through bkThreadTab4Next_DoWork_retry, for all the messages and once more for the ones
        // that failed; Graph uploads (16, 17, 23), attachment removal (24), address (25) and attachment (27)
        // extraction, which that routine has no branch for, go one by one through ImapMessage.
        void ImapMessages(int index, string item, string name, int first, int count)
        {
            // When first is greater than count nothing is fetched; otherwise the UID of each
            // message in first:count is added to FailedList.
            if (first <= count)
            {
                foreach (Envelope envelope in objMailBee.DownloadEnvelopes(first + ":" + count, false))
                {
                    FailedList.Add((int)envelope.Uid);
                }
            }
            // These types bypass the saving routine and get no second pass: each UID goes through
            // ImapMessage once.
            if (iExportType == 16 || iExportType == 17 || iExportType == 23 || IsCheckCountType())
            {
                // With separate CSVs per folder the seen-address lists are cleared here; with the
                // single CSV they are not, so addresses already written stay skipped.
                if (iExportType == 25 && iSingleCsv != 1)
                {
                    ImapForgetAddresses();
                }
                if (iExportType == 24)
                {
                    // Runs before the loop because ImapAttachments needs this listing to replace
                    // each message.
                    ImapAtt24List(item, count);
                }
                foreach (int n in FailedList)
                {
                    // False means a stop request, a trial limit or a lost connection, so the rest
                    // of the folder is skipped.
                    if (!ImapMessage(index, item, name, n))
                    {
                        break;
                    }
                }
                NewFailedList.AddRange(FailedListR);
                return;
            }
            bkThreadTab4Next_DoWork_retry(ref objMailBee, item, first);
            if (FailedListR.Count > 0 && !StopFlag)
            {
                // The first pass's failures become the only UIDs of a second pass, which is
                // skipped after a stop.
                _mainFailCounted = new HashSet<int>(FailedListR);
                FailedList = new List<int>(FailedListR);
                bkThreadTab4Next_DoWork_retry(ref objMailBee, item, count + 1);
            }
            NewFailedList.AddRange(FailedListR);
            if (_mbCsvRoot == null)
            {
                return;
            }
            foreach (int n in NewFailedList)
            {
                // per-mailbox CSV: the messages that failed twice
                try
                {
                    // One row per message that failed twice: with its envelope when it can still
                    // be fetched by UID, otherwise with empty fields.
                    MailboxCsvMessageMailBee(n, objMailBee.DownloadEnvelopes(n.ToString(), true));
                }
                catch
                {
                    MailboxCsvMessage(n, string.Empty, string.Empty, string.Empty);
                }
                MailboxCsvMessageFailed(index);
            }
        }

        // One message for the types without a branch in the saving routine; false to stop the folder
        bool ImapMessage(int index, string item, string name, int n)
        {
            // Checks run in order: stop request, trial item limit, demo folder limit (skipped for
            // the counting types), then the connection; any of them ends the folder.
            if (StopFlag || ImapItemLimitReached() || (!IsCheckCountType() && DemoFolderLimitReached(0, index)) || !EnsureImapConnected(ref objMailBee, item))
            {
                return false;
            }
            if (IsCheckCountType())
            {
                CountCheckedMessage(index);
            }
            Aspose.Email.MailMessage am = null;
            MapiMessage mapi = null;
            // Stays true if the envelope download throws, but mapi is then null and the message
            // counts as failed.
            bool read = true;
            try
            {
                EnvelopeCollection envelopes = objMailBee.DownloadEnvelopes(n.ToString(), true);
                read = envelopes[0].Flags.ToString().IndexOf(ConstantsDll.FOURTHREE) != -1;
                MailboxCsvMessageMailBee(n, envelopes);
                MailBee.Mime.MailMessage cm = objMailBee.DownloadEntireMessage(n, true);
                MemoryStream content = new MemoryStream();
                Constants.class1Obj.LoadMailBeeMessageAsAspose(ref cm, ref am, ref content);
                mapi = MapiMessage.FromMailMessage(am, MapiConversionOptions.UnicodeFormat);
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IM.001");
            }
            // Any exception in the downloads or conversions leaves mapi null, and the UID goes to
            // FailedListR.
            if (mapi == null)
            {
                ImapMessageFailed(index, n);
            }
            else if (!T3C1 || Constants.class1Obj.CheckMessageSave(ConstantsDll.iDateType == 2 ? mapi.ClientSubmitTime : mapi.DeliveryTime, am, T3C11, nsDate1, nsDate2,
                T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType))
            {
                // Reached when filters are off or CheckMessageSave accepts the message, dated by
                // ClientSubmitTime when iDateType is 2 and by DeliveryTime otherwise; a
                // filtered-out message counts neither as saved nor as failed.
                if (iExportType == 25)
                {
                    ImapExtractAddresses(am, index, name);
                }
                else if (iExportType == 24 || iExportType == 27)
                {
                    ImapAttachments(am, mapi, index, item, name, n);
                }
                else
                {
                    ImapToGraph(am, read, index, item, n);
                }
            }
            // Progress moves on for every UID, filtered or failed; the UI calls are queued to the
            // main thread, where AppKit views must be updated.
            IntermediateProgress = ComputeIntermediateProgress(index, n);
            BeginInvokeOnMainThread(() =>
            {
                UpdateExportStatus();
                UpdateIntermediateProgressBar();
            });
            return true;
        }

        void ImapMessageFailed(int index, int n)
        {
            // Keeps the per-folder failure count, the total and FailedListR in step; index selects
            // the folder's slot in the count lists.
            Constants.class1Obj.FailedEMailsPerFolderCountList[index]++;
            iTotFailedEmailsCount++;
            FailedListR.Add(n);
            MailboxCsvMessageFailed(index);
        }

        // Trial edition: 20 attachments or addresses for 24, 25 and 27
        bool ImapItemLimitReached()
        {
            // Only the edition whose product type equals ConstantsDll.TWOFIVE is limited, and one
            // counter covers both addresses and attachments, so 20 of either together reach it.
            return IsCheckCountType() && ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20;
        }

        // 16, 17, 23: into the Graph folder of the source folder (drafts as drafts); a message Graph refuses is kept
        // as an .eml file (SaveMessage)
        void ImapToGraph(Aspose.Email.MailMessage am, bool read, int index, string item, int n)
        {
            if (T3C2 && T3C22)
            {
                // With T3C2 and T3C22 both set, the message is uploaded without body, HTML body or
                // attachments.
                am.Body = string.Empty;
                am.HtmlBody = string.Empty;
                am.Attachments.Clear();
            }
            bool draft = item.EndsWith(ConstantsDll.DF, StringComparison.OrdinalIgnoreCase) || item.EndsWith(ConstantsDll.DFS, StringComparison.OrdinalIgnoreCase);
            Microsoft.Graph.Models.Message created = null;
            try
            {
                // Blocks the worker until the Graph call finishes; GetAwaiter rethrows the
                // original exception, which the catch logs, leaving created null.
                created = Task.Run(() => draft ? Constants.class1Obj.CreateMessageMSGraphInDraft(am, read, parentFol)
                    : Constants.class1Obj.CreateMessageMSGraph(am, read, parentFol)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IM.002");
            }
            if (created == null)
            {
                ImapMessageFailed(index, n);
                try
                {
                    // The fallback file is best effort: its exceptions are swallowed so the
                    // failure already counted stands.
                    SaveMessage(am);
                }
                catch
                {
                }
                return;
            }
            Constants.class1Obj.ConvertedEMailsPerFolderCountList[index]++;
            iTotConvertedEmailsCount++;
        }

        // 25: the From, To, Cc, Bcc and body addresses, each once, into From.csv, To.csv, Cc.csv, Bcc.csv and
        // Body.csv of the folder, or all into the one EmailAddress.csv (iSingleCsv); with iExtractAttFlag only
        // the messages with attachments
        void ImapExtractAddresses(Aspose.Email.MailMessage am, int index, string name)
        {
            var c = Constants.class1Obj;
            if (iExtractAttFlag == 1 && am.Attachments.Count == 0)
            {
                return;
            }
            var found = new List<KeyValuePair<string, Aspose.Email.MailAddress>>();
            if (am.From != null && !string.IsNullOrEmpty(am.From.Address))
            {
                found.Add(new KeyValuePair<string, Aspose.Email.MailAddress>("From", am.From));
            }
            found.AddRange(am.To.Select(a => new KeyValuePair<string, Aspose.Email.MailAddress>("To", a)));
            found.AddRange(am.CC.Select(a => new KeyValuePair<string, Aspose.Email.MailAddress>("Cc", a)));
            found.AddRange(am.Bcc.Select(a => new KeyValuePair<string, Aspose.Email.MailAddress>("Bcc", a)));
            c.GetEmailFromMessageBody(am.Body);
            found.AddRange(c.BodyList.Select(a => new KeyValuePair<string, Aspose.Email.MailAddress>("Body", a)));
            // Maps each category to its persistent seen list, so duplicates are judged across
            // messages until ImapForgetAddresses clears the lists.
            var seen = new Dictionary<string, List<string>> { { "From", c.FromListF }, { "To", c.ToListF }, { "Cc", c.CcListF }, { "Bcc", c.BccListF }, { "Body", c.BodyListF } };
            foreach (var address in found)
            {
                string key = address.Value.Address;
                // With the single CSV an address already seen in any category is skipped, so one
                // met in From and then in To is written once; with separate CSVs only its own
                // category counts, so it lands in both From.csv and To.csv. Matching on Address is
                // case-sensitive.
                if (ImapItemLimitReached() || (iSingleCsv == 1 ? seen.Values.Any(l => l.Contains(key)) : seen[address.Key].Contains(key)))
                {
                    continue;
                }
                if (iSingleCsv == 1)
                {
                    c.writeEmailAddr(filePathExportEmail, fileNameExportEmail, address.Value);
                }
                else
                {
                    c.writeEmailAddr(DFP + ConstantsDll.TEN + name, address.Key + ".csv", address.Value);
                }
                seen[address.Key].Add(key);
                c.DeletedAttPerFolderCountList[index]++;
                iTotAttDeletedCount++;
            }
        }

        void ImapForgetAddresses()
        {
            foreach (List<string> seen in new[] { Constants.class1Obj.FromListF, Constants.class1Obj.ToListF, Constants.class1Obj.CcListF, Constants.class1Obj.BccListF, Constants.class1Obj.BodyListF })
            {
                seen.Clear();
            }
        }

        // 27: the attachments that pass the attachment filters into <destination>/<folder>, named by iattNameIndex.
        // 24: the same attachments taken off the message in the source mailbox (saved first with bFilter8): the
        // stripped copy is appended now and the original removed at the folder's end (AspAtt24Commit)
        void ImapAttachments(Aspose.Email.MailMessage am, MapiMessage mapi, int index, string item, string name, int n)
        {
            var c = Constants.class1Obj;
            var taken = new List<string>();
            int before = iTotAttDeletedCount;
            foreach (MapiAttachment att in mapi.Attachments)
            {
                string file = att.LongFileName ?? string.Empty;
                // A MIME tag equal to ConstantsDll.SIXONE maps to ConstantsDll.SIXTWO; other
                // extensions are lower-cased for the FilterExt check.
                string ext = att.MimeTag == ConstantsDll.SIXONE ? ConstantsDll.SIXTWO : (att.Extension ?? string.Empty).ToLower();
                if (ImapItemLimitReached())
                {
                    break;
                }
                // Inline and empty attachments are always skipped; with bFilter5 on, bFilter6
                // keeps only extensions in FilterExt and bFilter7 only those IsAttachmentTooLarge
                // returns true for.
                if (c.IsInlineAttachment(att, mapi) || att.BinaryData == null || att.BinaryData.Length == 0
                    || (bFilter5 && ((bFilter6 && !FilterExt.Contains(ext)) || (bFilter7 && !c.IsAttachmentTooLarge(att, dTab3AttSizeCheckDouble1)))))
                {
                    continue;
                }
                // A file is written only for 27 or when bFilter8 is set; 27 names it through
                // GetAttName with iattNameIndex, while 24 keeps the long file name.
                bool saved = (iExportType == 27 || bFilter8) && c.SaveMapiAttachmentToFolder(DFP, name, iExportType == 27 ? c.GetAttName(mapi, am, file, 0, iattNameIndex) : file, att);
                // For 24 with bFilter8, two attachments where one save fails leave one taken and
                // counted; without bFilter8 both are taken and counted, and none is saved.
                if (iExportType == 24 && (!bFilter8 || saved))
                {
                    taken.Add(file);
                }
                if ((iExportType == 24 && !bFilter8) || saved)
                {
                    c.DeletedAttPerFolderCountList[index]++;
                    iTotAttDeletedCount++;
                }
            }
            // Nothing to remove, as always for 27: the message counts once if any of its
            // attachments was counted.
            if (taken.Count == 0)
            {
                iTotAttDeletedEmailsCount += iTotAttDeletedCount > before ? 1 : 0;
                return;
            }
            // Runs backwards so RemoveAt does not shift indexes still to visit; every attachment
            // whose Name matches a taken long file name is removed.
            for (int k = am.Attachments.Count - 1; k >= 0; k--)
            {
                if (taken.Contains(am.Attachments[k].Name))
                {
                    am.Attachments.RemoveAt(k);
                }
            }
            try
            {
                // If the listing failed, _imapAtt24Infos is null and Find throws, so the message
                // is logged and counted as failed.
                AspAtt24ReplaceMessage(imapClient, item, _imapAtt24Infos.Find(info => info.UniqueId == n.ToString()), am);
                iTotAttDeletedEmailsCount++;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IM.003");
                ImapMessageFailed(index, n);
            }
        }

        // 24: the folder's messages in the other IMAP library's connection, found by UID, for the
        // replacement of the originals (AspAtt24ReplaceMessage, AspAtt24Commit)
        void ImapAtt24List(string item, int count)
        {
            _imapAtt24Infos = null;
            AspAtt24Reset();
            try
            {
                if (imapClient == null)
                {
                    Tab1NextThread_Login(ref imapClient);
                }
                imapClient.SelectFolder(item);
                // One page of max(count, 1) messages in ascending order, so a count of 0 still
                // asks for a page of one.
                _imapAtt24Infos = imapClient.ListMessagesByPage(Math.Max(count, 1), new Aspose.Email.Clients.Imap.PageSettings { AscendingSorting = true }).Items;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.IM.004");
            }
        }
    }
}

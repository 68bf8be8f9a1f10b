/*
 * Pauses a save run when the internet drops, converts Microsoft Graph messages to Aspose
 * MailMessage objects, writes them to disk under unique names, and settles failure counts after a
 * retry. On the main thread the pause is a modal alert that a background task closes once a probe
 * succeeds. Off the main thread, WaitForInternet runs on the thread pool instead. Either way the
 * outcome lands in NetNotAvlRes, and StopFlag is set when the user chooses Exit.
 */
using AppKit;
using System;
using System.IO;
using System.IO.Pipes;
using NReco.Csv;
using System.Text.Encodings.Web;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using MailBee.ImapMail;
using Aspose.Email;
using Microsoft.Identity.Client;
using Microsoft.Graph.Models;
using System.Threading.Tasks;
using Microsoft.Graph;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Requests;
using System.Net.Http;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
		/// <summary>
		/// Always returns true, so callers learn the outcome from NetNotAvlRes: 0 while waiting, 1
		/// once the connection is back, 2 when it is not (for example after Exit).
		/// </summary>
		private async Task<bool> RetryUntilNetworkRestoredAsync()
		{
			NetNotAvlRes = 0;

			bool restored;
			// RunModal needs the UI thread, so the dialog loop runs here only when already on the
			// main thread.
			if (NSThread.IsMain)
			{
				// Already on the main thread - call the dialog method directly
				restored = ShowInternetDownDialogUntilBack();
			}
			else
			{
				// On a background thread - let the background thread wait
				restored = await Task.Run(() =>
				{
					return WaitForInternet();
				});
			}            

			NetNotAvlRes = restored ? 1 : 2;

			return true;
		}
		/// <summary>
		/// Loops until a probe succeeds or the user clicks Exit. Each Continue, or a dismissal
		/// because the connection came back, probes again before showing the dialog.
		/// </summary>
		private bool ShowInternetDownDialogUntilBack()
		{
			bool stillDown = false; // False for the first dialog, true once Continue was clicked while the connection was still down
			while (true) 
			{
				// Check the connection before showing the dialog
				if (IsInternetAvailable())
				{
					// The shared not-available flag is cleared only on this success path; the Exit
					// path leaves it as it is.
					ConstantsDll.NetNotAvl = false;
					return true;
				}
                
				// The dialog returns true for Continue and false for Exit
				if (!ShowInternetDownDialog(stillDown)) 
				{ // Exit
					StopFlag = true;
					LogDll.WriteLog("Saving stopped by the user after the internet connection was lost.");
					return false;
				}
				stillDown = true; // Continue - show the dialog again with the still-down text
            }
		}
        /// <summary>
        /// Returns true for Continue, for the automatic dismissal when the connection returns, and
        /// when an exception is caught. Returns false for any other response, which here is Exit.
        /// </summary>
        public bool ShowInternetDownDialog(bool stillDown)
        {
            // Cancelled in finally, so the watcher task stops however the dialog ends.
            using var cts = new CancellationTokenSource();

            try
            {
                var alert = new NSAlert
                {
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "Internet connection lost",
                    InformativeText = InternetDownText(stillDown, null)
                };
                alert.AddButton("Continue");
                alert.AddButton("Exit");

                // RunModal blocks the UI thread. A background thread keeps on probing the
                // connection and, once it comes back, dismisses the dialog on the main thread.
                bool dialogOpen = true;
                // The watcher closes the dialog with the same code as the Continue button, so the
                // caller cannot tell the two apart and simply probes again.
                var continueCode = new nint((int)NSAlertButtonReturn.First);
                var token = cts.Token;

                // Watch for the connection coming back while the dialog is open and close it
                // with StopModalWithCode when it does. The connection is checked every 60 seconds.
                Task.Run(() =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // WaitOne returns true as soon as the token is cancelled, so the watcher
                        // quits right after the dialog closes instead of sleeping out the full
                        // minute.
                        if (token.WaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
                        {
                            // The dialog was dismissed already
                            return;
                        }

                        var back = IsInternetAvailable();
                        // Taken on the background thread at probe time, then shown in the
                        // still-down text.
                        var checkedAt = DateTime.Now.ToString("HH:mm:ss");
                        BeginInvokeOnMainThread(() =>
                        {
                            // A queued block can run after RunModal has returned; this guard keeps
                            // it from stopping or editing a modal session that has already ended.
                            if (!dialogOpen || token.IsCancellationRequested)
                            {
                                return;
                            }

                            if (back)
                            {
                                LogDll.WriteErrorLog(" Internet connection back, closing the internet-down dialog in VC.SIDD.002");
                                dialogOpen = false;
                                NSApplication.SharedApplication.StopModalWithCode(continueCode);
                            }
                            else
                            {
                                alert.InformativeText = InternetDownText(true, checkedAt);
                                alert.Layout();
                            }
                        });

                        // One successful probe ends the watcher; the main-thread block queued
                        // above closes the dialog.
                        if (back)
                        {
                            return;
                        }
                    }
                });

                var response = alert.RunModal();
                // Makes any main-thread block still in the queue do nothing.
                dialogOpen = false;

                // RunModal returns the code StopModalWithCode used when the connection came
                // back, and NSAlertFirstButtonReturn for the Continue button. Everything else
                // is treated as Exit.
                return response == continueCode;
            }
            catch (Exception ex)
            {
                // Treating a failure as Continue sends the caller's loop back to probing rather
                // than stopping the save.
                string errMsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + errMsg + " in VC.SIDD.001");
                return true;
            }
            finally
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// With stillDown false, gives the first "paused" text. With true, gives the
        /// still-not-available text and adds " (checked at HH:mm:ss)" only when lastCheck is
        /// non-null, as the watcher passes it.
        /// </summary>
        private static string InternetDownText(bool stillDown, string lastCheck)
        {
            return (stillDown
                ? "The internet connection is still not available" +
                  (lastCheck != null ? " (checked at " + lastCheck + ")" : string.Empty) + ".\n\n"
                : "Saving is paused because this Mac is not connected to the internet.\n\n") +
                "Saving will resume automatically as soon as the connection is back. The " +
                "connection is checked every minute.\n\n" +
                "Click Continue to check now, or Exit to stop saving. Everything saved so far " +
                "is kept.";
        }
        /// <summary>
        /// Any non-success status, exception or 5-second timeout counts as no network. A new
        /// HttpClient is made for each call.
        /// </summary>
        private static async Task<bool> IsNetworkAvailableAsync()
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                var response = await client.GetAsync(ConstantsDll.MSNURL);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
        public void SaveMessage(Aspose.Email.MailMessage mailMessage)
        {
            // The destination is the Desktop folder plus the product folders and IMAPDestPath,
            // with ConstantsDll.TEN placed between the parts. It is created if missing.
            string DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DestinationPath = DestinationPath + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + IMAPDestPath;
            if (!System.IO.Directory.Exists(DestinationPath))
            {
                System.IO.Directory.CreateDirectory(DestinationPath);
            }
            string subjectName = SubjectFileName(mailMessage.Subject);
            string sLocalFilePath = DestinationPath + ConstantsDll.TEN + subjectName + ConstantsDll.FIVETHREE;
            // The first candidate is subject + FIVETHREE. While that name is taken, the code tries
            // subject + NINE + 1, then + 2, and so on, taking the first free name.
            int counter = 1;
            while (System.IO.File.Exists(sLocalFilePath))
            {
                sLocalFilePath = DestinationPath + ConstantsDll.TEN + subjectName + ConstantsDll.NINE + counter.ToString() + ConstantsDll.FIVETHREE;
                counter++;
            }
            mailMessage.Save(sLocalFilePath, Aspose.Email.SaveOptions.DefaultEml);
        }
        /// <summary>
        /// Replaces '/', '\\' and every character the platform rejects in file names with '_', so
        /// "Q1/Q2" becomes "Q1_Q2". A null or empty subject comes back unchanged.
        /// </summary>
        private static string SubjectFileName(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return subject;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = subject.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '/' || chars[i] == '\\' || Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
        /// <summary>
        /// Copies body, recipients, sender, reply-to list, date and file attachments into the
        /// MailMessage passed in, adding to whatever it already holds. Always returns true. Body,
        /// From and each recipient and attachment collection must be non-null, or the loops throw.
        /// </summary>
        public bool MessageToMessage(Microsoft.Graph.Models.Message message, ref Aspose.Email.MailMessage mailMessage)
        {
            if (message.Body.ContentType == Microsoft.Graph.Models.BodyType.Html)
            {
                mailMessage.SetHtmlBody(message.Body.Content, true);
            }

            if (message.Body.ContentType == Microsoft.Graph.Models.BodyType.Text)
            {
                mailMessage.Body = message.Body.Content;
            }

            // Populate To, Cc, and Bcc recipients
            foreach (var toRecipient in message.ToRecipients)
            {
                var mc = new Aspose.Email.MailAddress(toRecipient.EmailAddress.Address, toRecipient.EmailAddress.Name);
                mailMessage.To.Add(mc);
            }

            foreach (var toRecipient in message.CcRecipients)
            {
                var mc = new Aspose.Email.MailAddress(toRecipient.EmailAddress.Address, toRecipient.EmailAddress.Name);
                mailMessage.CC.Add(mc);
            }
            foreach (var toRecipient in message.BccRecipients)
            {
                var mc = new Aspose.Email.MailAddress(toRecipient.EmailAddress.Address, toRecipient.EmailAddress.Name);
                mailMessage.Bcc.Add(mc);
            }

            // Convert and set the sender's address
            var mailAddress = new Aspose.Email.MailAddress(message.From.EmailAddress.Address, message.From.EmailAddress.Name);
            mailMessage.From = mailAddress;

            foreach (var toRecipient in message.ReplyTo)
            {
                var mc = new Aspose.Email.MailAddress(toRecipient.EmailAddress.Address, toRecipient.EmailAddress.Name);
                mailMessage.ReplyToList.Add(mc);
            }           


            // Convert and set the received date and time
            var receivedDateTime = message.ReceivedDateTime ?? DateTimeOffset.MinValue; // Handle null values
            // A missing received time becomes DateTimeOffset.MinValue, and .DateTime drops the
            // offset.
            mailMessage.Date = receivedDateTime.DateTime;

            // Only FileAttachment items with content bytes are copied; any other attachment kind
            // is skipped. The content type carries Graph's media type and file name.
            foreach (var microsoft in message.Attachments)
            {
                Aspose.Email.Mime.ContentType type = new Aspose.Email.Mime.ContentType();
                type.MediaType = microsoft.ContentType;
                type.Name = microsoft.Name;
                if (microsoft is Microsoft.Graph.Models.FileAttachment fileAttachment && fileAttachment.ContentBytes != null)
                {
                    Aspose.Email.Attachment asposeAttachment = new Aspose.Email.Attachment(new MemoryStream(fileAttachment.ContentBytes), type);
                    mailMessage.AddAttachment(asposeAttachment);
                }
            }
            return true;
        }

        public void ChangeColumnName(string name1, string name2)
        {
            // Renames the third and fourth columns, so Tab4Table must have at least four.
            var cols = this.Tab4Table.TableColumns();
            ((NSTableColumn)cols.GetValue(2)).Title = name1;
            ((NSTableColumn)cols.GetValue(3)).Title = name2;
        }
        public void BringWindowFront()
        {
            // Activates the app even when another app is frontmost.
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        }
        /// <summary>A fail key that was retried once and is still failing is counted on that bulk
        /// fail now, rather than one at a time. Called after the retry, with the fail counts taken
        /// before it - a key that still fails has its count back, beyond what the retry put there,
        /// and the rest of the wave is already settled.</summary>
        private void RetryFailCountSettle(int ii, int failBefore, bool reached)
        {
            try
            {
                // The folder index comes from the iForIndex field, not from a parameter.
                int i = iForIndex;
                // delta is the number of failures the retry added to this folder's count.
                int delta = Constants.class1Obj.FailedEMailsPerFolderCountList[i] - failBefore;
                int remove = 0;
                // Case where the main pass already counted this key as failed. If the retry added
                // failures, they are all removed, leaving the one original count. Example:
                // failBefore 3, count now 4, so delta is 1 and the count goes back to 3. If the
                // retry added none and reached is true, the message succeeded, so its old failure
                // is removed.
                if (_mainFailCounted.Contains(ii))
                {
                    if (delta > 0)
                    {
                        remove = delta;
                    }
                    else if (reached)
                    {
                        remove = 1;
                        _mainFailCounted.Remove(ii);
                        if (IsCheckCountType())
                        {
                            // Moves the recovered message into the converted counts only for the
                            // count types that IsCheckCountType accepts.
                            Constants.class1Obj.ConvertedEMailsPerFolderCountList[i]++;
                            iTotConvertedEmailsCount++;
                        }
                    }
                }
                else
                {
                    // Case where the key was not yet counted: one failure is kept for it and any
                    // extras are dropped. Example: delta 3 gives remove 2.
                    if (delta > 1)
                    {
                        remove = delta - 1;
                    }
                    if (delta > 0 && IsCheckCountType())
                    {
                        UncountProcessed(i);
                    }
                }
                if (remove > 0)
                {
                    // Clamped at zero so the folder and total counts never go negative.
                    Constants.class1Obj.FailedEMailsPerFolderCountList[i] = System.Math.Max(0, Constants.class1Obj.FailedEMailsPerFolderCountList[i] - remove);
                    iTotFailedEmailsCount = System.Math.Max(0, iTotFailedEmailsCount - remove);
                    // The status refresh is queued on the main thread and runs only when a count
                    // actually changed.
                    BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                }
            }
            catch { }
        }
    }
}

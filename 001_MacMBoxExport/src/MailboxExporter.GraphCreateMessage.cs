/*
 * Creates a message in a Microsoft Graph mail folder from an Aspose MailMessage. The public method
 * forwards to a core routine that maps the body, recipients, date and sender into a Graph Message.
 * Each mapping step is guarded, so a failure is logged and that field keeps its default. File
 * attachments up to a combined 3 MiB travel in the POST body, while the rest and all linked
 * resources are added one by one once the message exists. Failures return null, and a POST failure
 * judged network-related sets the shared ConstantsDll.NetNotAvl flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Aspose.Email;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the created message or null, with flag becoming IsRead. Draft is passed as
        /// false, so this path always gets the Integer 0xE07 property and Normal importance.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Message> CreateMessageMSGraph(MailMessage mailMessage, bool flag, string folderID)
        {
            return await this.CreateMessageMSGraphCore(mailMessage, false, folderID, flag, "Mac_CreateMessageMSGraph:"); // a copied message, read or not as flag says
        }
        /// <summary>
        /// The tag is appended to every log line to tell callers apart; draft controls whether the
        /// Integer 0xE07 property and importance are set.
        /// </summary>
        private async Task<Microsoft.Graph.Models.Message> CreateMessageMSGraphCore(MailMessage mailMessage, bool draft, string folderID, bool flag, string tag)
        {
            // Rejects a missing folder before any Graph call, since the folder id is part of the
            // POST path.
            if (string.IsNullOrEmpty(folderID))
            {
                LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: folderID in null OR empty for " + tag);
                return null;
            }
            try
            {
                // Despite its name, this holds the body content; if reading the body throws, it
                // stays empty and the type stays Text.
                string startDateTimeUtc = string.Empty;
                Microsoft.Graph.Models.BodyType type = Microsoft.Graph.Models.BodyType.Text;
                try
                {
                    if (mailMessage.BodyType == MailMessageBodyType.Html)
                    {
                        startDateTimeUtc = mailMessage.HtmlBody;
                        type = Microsoft.Graph.Models.BodyType.Html;
                    }
                    else
                    {
                        startDateTimeUtc = mailMessage.Body;
                        type = Microsoft.Graph.Models.BodyType.Text;
                    }
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: build content failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag);
                }
                // Each list starts empty, so a failed conversion still sends an empty list rather
                // than null.
                List<Microsoft.Graph.Models.Recipient> toRecipients = new List<Microsoft.Graph.Models.Recipient>();
                List<Microsoft.Graph.Models.Recipient> ccRecipients = new List<Microsoft.Graph.Models.Recipient>();
                List<Microsoft.Graph.Models.Recipient> bccRecipients = new List<Microsoft.Graph.Models.Recipient>();
                List<Microsoft.Graph.Models.Recipient> replyToRecipients = new List<Microsoft.Graph.Models.Recipient>();
                try { toRecipients = ToGraphRecipients(mailMessage.To); } catch (Exception ex) { LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: To recipients failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag); }
                try { ccRecipients = ToGraphRecipients(mailMessage.CC); } catch (Exception ex) { LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: Cc recipients failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag); }
                try { bccRecipients = ToGraphRecipients(mailMessage.Bcc); } catch (Exception ex) { LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: Bcc recipients failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag); }
                try { replyToRecipients = ToGraphRecipients(mailMessage.ReplyToList); } catch (Exception ex) { LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: ReplyTo recipients failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag); }
                // Stays null when the date cannot be converted, which leaves out both SystemTime
                // properties below.
                string startDateTimeUtcString = null;
                try
                {
                    startDateTimeUtcString = ToGraphSystemTime(mailMessage.Date);
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: Date parse failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag);
                }

                var allFileAttachments = BuildFileAttachments(mailMessage, tag);
                var linkedAttachments = BuildLinkedResourceAttachments(mailMessage, tag);

                List<Microsoft.Graph.Models.Attachment> inlineAttachments = new List<Microsoft.Graph.Models.Attachment>();
                List<Microsoft.Graph.Models.FileAttachment> postCreateAttachments = new List<Microsoft.Graph.Models.FileAttachment>();
                long accumulatedSize = 0;
                // Greedy split in attachment order, not stop-at-first: with 2 MB, 2 MB and 0.5 MB
                // files against 3,145,728 bytes, the first goes inline, the second overflows to
                // post-create, and the third still fits at 2.5 MB total.
                long inlineThreshold = 3 * 1024 * 1024;
                foreach (var att in allFileAttachments)
                {
                    if (accumulatedSize + att.ContentBytes.Length <= inlineThreshold)
                    {
                        inlineAttachments.Add(att);
                        accumulatedSize += att.ContentBytes.Length;
                    }
                    else
                    {
                        postCreateAttachments.Add(att);
                    }
                }
                // Linked resources are always added after creation, whatever their size.
                postCreateAttachments.AddRange(linkedAttachments);

                string senderEmail = null;
                string senderDisplayName = null;
                try
                {
                    // The null-conditional leaves both values null when there is no From address,
                    // which skips setting Sender and From.
                    senderEmail = mailMessage.From?.Address;
                    senderDisplayName = mailMessage.From?.DisplayName;
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: From parse failed: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag);
                }

                var extendedProps = new List<SingleValueLegacyExtendedProperty>();
                // The Integer 0xE07 property is set to 1 only for non-draft messages.
                if (!draft)
                {
                    extendedProps.Add(new SingleValueLegacyExtendedProperty { Id = "Integer 0xE07", Value = "1" });
                }
                // The same converted date string is written to both SystemTime properties.
                if (startDateTimeUtcString != null)
                {
                    extendedProps.Add(new SingleValueLegacyExtendedProperty { Id = "SystemTime 0x39", Value = startDateTimeUtcString });
                    extendedProps.Add(new SingleValueLegacyExtendedProperty { Id = "SystemTime 0xE06", Value = startDateTimeUtcString });
                }

                // HasAttachments counts only file attachments, so a message with only linked
                // resources starts as false; Attachments carries just the inline share.
                var requestBody = new Microsoft.Graph.Models.Message
                {
                    Subject = mailMessage.Subject,
                    Body = new ItemBody
                    {
                        ContentType = type,
                        Content = startDateTimeUtc ?? string.Empty
                    },
                    IsRead = flag,
                    ToRecipients = toRecipients,
                    CcRecipients = ccRecipients,
                    BccRecipients = bccRecipients,
                    ReplyTo = replyToRecipients,
                    HasAttachments = allFileAttachments.Count > 0,
                    Attachments = inlineAttachments,
                    SingleValueExtendedProperties = extendedProps
                };
                if (!draft)
                {
                    requestBody.Importance = Microsoft.Graph.Models.Importance.Normal;
                }
                // A blank address sets neither field; otherwise the trimmed address goes to Sender
                // alone and to From together with the display name.
                if (!string.IsNullOrWhiteSpace(senderEmail))
                {
                    requestBody.Sender = new Microsoft.Graph.Models.Recipient
                    {
                        EmailAddress = new Microsoft.Graph.Models.EmailAddress { Address = senderEmail.Trim() }
                    };
                    requestBody.From = new Microsoft.Graph.Models.Recipient
                    {
                        EmailAddress = new Microsoft.Graph.Models.EmailAddress { Address = senderEmail.Trim(), Name = senderDisplayName }
                    };
                }

                Microsoft.Graph.Models.Message message;
                try
                {
                    // Posts to the "me" user of the target client; the call is wrapped in a lambda
                    // so the helper, not this method, invokes it.
                    message = await this.ExecuteGraphWithRetryAsync(
                        () => ConstantsDll.graphClientTar.Users["me"].MailFolders[folderID].Messages.PostAsync(requestBody),
                        "Mac_API: CreateMessageMSGraph POST | tag: " + tag);
                }
                catch (Exception exMsg)
                {
                    string captionPost = string.Format(ConstantsDll.TWELVE, exMsg);
                    LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph POST error: " + captionPost + "| tag: " + tag);
                    // Only network-type failures set the shared flag; any POST failure returns
                    // null either way.
                    if (IsGraphNetworkFailure(exMsg, captionPost))
                    {
                        ConstantsDll.NetNotAvl = true;
                    }
                    return null;
                }

                // Post-create attachments need the new message id, so they are skipped when the
                // POST returns no id; the message is returned whatever each add reports.
                if (message != null && !string.IsNullOrEmpty(message.Id))
                {
                    foreach (var att in postCreateAttachments)
                    {
                        bool ok = await AddAttachmentToMessageAsync(message.Id, att, tag);
                    }
                }

                return message;
            }
            catch (Exception ex)
            {
                // Anything outside the per-field guards, such as an exception from the attachment
                // builders or the split loop, is logged here and yields null.
                LogDll.WriteErrorLog("Mac_API: CreateMessageMSGraph: " + string.Format(ConstantsDll.TWELVE, ex) + "| tag: " + tag);
                return null;
            }
        }
    }
}

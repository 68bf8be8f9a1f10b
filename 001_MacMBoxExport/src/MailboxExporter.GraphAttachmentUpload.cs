/*
 * Attaches one file to a message in the target Microsoft Graph mailbox and reports success as a
 * boolean instead of throwing. Attachments below a size threshold are posted in a single call;
 * larger ones open an upload session and stream the bytes in slices. Both Graph calls go through
 * ExecuteGraphWithRetryAsync with a label built from the tag. Every failure path writes to the
 * error log before returning false.
 */
using System;
using Aspose.Email;
using Aspose.Words;
using Aspose.Email.Storage.Pst;
using System.IO;
using System.Threading.Tasks;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using NReco.Csv;
using iText.Html2pdf;
using iText.Kernel.Pdf;
using iText.Layout;
using Microsoft.Graph;
using Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Directory = System.IO.Directory;
using Environment = System.Environment;
using Aspose.Email.Storage.Mbox;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Download;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Azure.Core;
using System.Net.WebSockets;
using MacMBoxExport;
using MailBee.Mime;
using Microsoft.Identity.Client;


namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns true once the attachment is stored on the message. The tag only labels log lines
        /// and retry operations.
        /// </summary>
        private async Task<bool> AddAttachmentToMessageAsync(string messageId, FileAttachment att, string tag)
        {
            try
            {
                // The comparison is inclusive, so an attachment of exactly 3,960,320 bytes takes
                // the upload-session route.
                if (att.ContentBytes.Length >= 3960320)
                {
                    // The session request carries only metadata, and the content is streamed
                    // afterwards. Size is taken from the byte array so it matches what the stream
                    // will send.
                    var sessionBody = new CreateUploadSessionPostRequestBody
                    {
                        AttachmentItem = new AttachmentItem
                        {
                            AttachmentType = AttachmentType.File,
                            Name = att.Name,
                            Size = att.ContentBytes.Length,
                            ContentType = att.ContentType,
                            IsInline = att.IsInline,
                            ContentId = att.ContentId
                        },
                    };

                    var uploadSession = await ExecuteGraphWithRetryAsync(
                        () => ConstantsDll.graphClientTar.Me.Messages[messageId].Attachments.CreateUploadSession.PostAsync(sessionBody),
                        $"Attachment::{tag}::CreateUploadSession");

                    using (var stream = new MemoryStream(att.ContentBytes))
                    {
                        // The slice size equals the threshold. An 8,000,000-byte attachment is
                        // sent as slices of 3,960,320, 3,960,320 and 79,360 bytes.
                        var largeFileUploadTask = new LargeFileUploadTask<FileAttachment>(uploadSession, stream, 3960320, ConstantsDll.graphClientTar.RequestAdapter);

                        UploadResult<FileAttachment>? uploadResult = null;

                        // The first attempt uploads from the start, and later attempts resume the
                        // same session so slices already accepted are not sent again.
                        for (int attempt = 0; attempt < 5; attempt++)
                        {
                            try
                            {
                                if (attempt == 0)
                                {
                                    uploadResult = await largeFileUploadTask.UploadAsync();
                                }
                                else
                                {
                                    uploadResult = await largeFileUploadTask.ResumeAsync();
                                }

                                // A result without success but also without an exception moves
                                // straight to the next attempt, with no delay.
                                if (uploadResult != null && uploadResult.UploadSucceeded)
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogDll.WriteErrorLog("\n" + string.Format(ConstantsDll.TWELVE, ex) + "\n---- Attachment: " + att.Name + " ---- Attempt " + (attempt + 1) + " attachment upload failed " + tag + "\n");
                                // The delay grows linearly, waiting 1, 2, 3, 4 and then 5 seconds
                                // after the successive failed attempts.
                                await Task.Delay(TimeSpan.FromSeconds(1 * (attempt + 1)));
                            }
                        }

                        // Reached after five attempts without a successful result.
                        if (uploadResult == null || !uploadResult.UploadSucceeded)
                        {
                            LogDll.WriteErrorLog("---- Attachment upload failed **** " + att.Name + " ---- " + tag + "\n");
                            return false;
                        }
                    }
                }
                else
                {
                    await ExecuteGraphWithRetryAsync(
                        () => ConstantsDll.graphClientTar.Me.Messages[messageId].Attachments.PostAsync(att),
                        $"Attachment::{tag}::PostAttachment");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Catches failures from session creation and from the single post that
                // ExecuteGraphWithRetryAsync lets escape. It logs the size to show which branch
                // was taken.
                LogDll.WriteErrorLog("\n" + string.Format(ConstantsDll.TWELVE, ex) + "\n---- Attachment: " + att.Name + " ---- Size " + att.ContentBytes.Length + " ---- " + tag + "\n");
            }
            return false;
        }
    }
}

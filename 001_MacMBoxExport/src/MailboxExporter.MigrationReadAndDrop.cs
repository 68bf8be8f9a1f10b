using System.IO;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    // Members only the unused folder-migration code (movedropMails, ProcessMailItems, SubFolderRecursion) calls.
    public partial class MailboxExporter
    {
        // Reads the messages of the source folder fid (of the mailbox user, or of the signed-in user when user is
        // empty), at most total of them when total > 0, as MIME streams with their read state. source and target
        // name the run's accounts; the read does not need them.
        public void GetItemsRequest(string fid, string source, string target, string user, int total, out Constants.MailEnumerator MailEnumerator)
        {
            // The out value is assigned first, so a folder with no messages yields an empty
            // enumerator.
            MailEnumerator = new Constants.MailEnumerator();
            // A non-empty user selects the admin calls for the folder, every next page and every
            // message body, for the whole read.
            bool admin = !string.IsNullOrEmpty(user);
            MessageCollectionResponse page = admin ? GetMailFromFoldersAdmin(fid, user).GetAwaiter().GetResult() : GetMailFromFolders(fid).GetAwaiter().GetResult();
            while (page != null && page.Value != null)
            {
                foreach (Message message in page.Value)
                {
                    // The limit is checked before each download, so with total 3 exactly three
                    // bodies are fetched and no later page is requested; total 0 or below reads
                    // the whole folder.
                    if (total > 0 && MailEnumerator.Items.Count >= total)
                    {
                        return;
                    }
                    Stream content = admin ? GetMessageContentAdmin(message.Id, user).GetAwaiter().GetResult() : GetMessageContent(message.Id).GetAwaiter().GetResult();
                    // Each body is copied into its own MemoryStream, so the item holds the full
                    // MIME content.
                    MemoryStream copy = new MemoryStream();
                    content.CopyTo(copy);
                    // IsRead is nullable; a missing value is stored as unread.
                    MailEnumerator.Items.Add(new Constants.MailItem { isRead = message.IsRead == true, fileEntity = copy });
                }
                // A page without a next link is the last one.
                if (page.OdataNextLink == null)
                {
                    break;
                }
                page = admin ? GetMailFromFoldersNextPageAdmin(page, fid, user).GetAwaiter().GetResult() : GetMailFromFoldersNextPage(page, fid).GetAwaiter().GetResult();
            }
        }

        // Drops one migrated message (a MIME stream) into the destination folder as a new .eml file, marked
        // read ("Status: RO") or unread ("Status: O"); an empty destination means the message is not kept.
        public void SaveMigratedMessageAsEml(Stream fileEntity, bool isRead, string destinationFolder)
        {
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            Directory.CreateDirectory(destinationFolder);
            MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(fileEntity);
            // Setting the header replaces any Status value the message already carries.
            message.Headers[MimeKit.HeaderId.Status] = isRead ? "RO" : "O";
            // Numbering starts after the count of existing .eml files and steps up until a free
            // name is found, e.g. with 1.eml and 3.eml present the count is 2 and the file becomes
            // 4.eml.
            int n = Directory.GetFiles(destinationFolder, "*.eml").Length;
            string path;
            do
            {
                n++;
                path = Path.Combine(destinationFolder, n + ".eml");
            }
            while (File.Exists(path));
            message.WriteTo(path);
        }
    }
}

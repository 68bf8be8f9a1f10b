using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        // Folders of the Zoho account last listed (folder path -> folder id).
        private readonly ZohoFolderPoll accountsPoll = new ZohoFolderPoll();

        // Zoho mailbox types that the folder listing asks for.
        private static List<string> BuildAlgorithmicMailboxTypes(bool? hasCustomMailBoxes)
        {
            // Custom folders are listed separately, and only when the caller's flag allows them.
            var types = new List<string> { "Inbox", "Drafts", "Templates", "Snoozed", "Sent", "Spam", "Trash", "Outbox" };
            // A null flag counts as yes: "Custom" is left out only when the caller passes false
            // explicitly.
            if (hasCustomMailBoxes != false)
                types.Add("Custom");
            return types;
        }

        // Zoho's folder facet names are the lower-case mailbox types; other ids are used as they are.
        private static string MapMailboxTypeToFolderId(string folderId)
        {
            // Built with false, so "Custom" never maps and passes through unchanged. A match is
            // case-insensitive: "INBOX" returns "inbox".
            foreach (string type in BuildAlgorithmicMailboxTypes(false))
            {
                if (string.Equals(type, folderId, StringComparison.OrdinalIgnoreCase))
                    return type.ToLowerInvariant();
            }
            return folderId;
        }

        private static string GetFilenameFromContentDisposition(ContentDispositionHeaderValue disposition)
        {
            if (disposition == null)
                return null;
            // The RFC 5987 FileNameStar form wins over the plain FileName. Surrounding quotes are
            // removed, and a blank name yields null.
            string name = disposition.FileNameStar ?? disposition.FileName;
            return string.IsNullOrWhiteSpace(name) ? null : name.Trim('"');
        }

        // The Zoho mail API client of the signed-in data centre.
        private static void CreateZohoHttpClient()
        {
            // Trimming and then appending one slash leaves BaseAddress ending in exactly one '/',
            // so relative request paths are appended to it rather than replacing its last segment.
            ConstantsDll.httpZ = new HttpClient { BaseAddress = new Uri(ConstantsDll.ZS.TrimEnd('/') + "/") };
        }
    }

    public class ZohoFolderPoll
    {
        private readonly Dictionary<string, string> folders = new Dictionary<string, string>();

        /// <summary>
        /// Merges into the map: paths already present are overwritten and paths missing from polled
        /// are kept.
        /// </summary>
        public void SetPollFolder(Dictionary<string, string> polled, string accountId)
        {
            lock (folders)
            {
                foreach (var kv in polled)
                    folders[kv.Key] = kv.Value;
            }
        }

        public Dictionary<string, string> GetMapZZ()
        {
            lock (folders)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while another
                // thread merges.
                return new Dictionary<string, string>(folders);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using MacMBoxExport;

namespace MacMBoxExport
{
    // Mapping rules for Apple Mail (.mbox) and Outlook folder structure to Gmail and local
	// storage.

    public static class MboxFolderMapping
    {
        // Gmail system-label path prefix.  Folders with this prefix are used verbatim as
        // Gmail labels (stripping any .mbox extension).
        public const string GmailSystemLabelPrefix = "#label:";

        /// <summary>
        /// The folder name for a mailbox (.mbox container) from its file path: the file
        /// name without extension, or — for Outlook's '*.mbox/mbox' layout, where every
        /// file is literally named 'mbox' — the container's folder name.
        /// </summary>
        public static string MboxFolderName(string mboxFilePath)
        {
            // A null or empty path gives an empty name.
            if (string.IsNullOrEmpty(mboxFilePath)) return string.Empty;

            // Trailing separators are trimmed so "Inbox.mbox/" names "Inbox" rather than an empty
            // string.
            string path = mboxFilePath.TrimEnd('/', '\\');
            string name = Path.GetFileName(path);
            // Example: "Archive/Work.mbox/mbox" gives "Work". With no parent folder the name stays
            // "mbox".
            if (string.Equals(name, "mbox", StringComparison.OrdinalIgnoreCase))
            {
                string parent = Path.GetFileName(Path.GetDirectoryName(path) ?? string.Empty);
                if (!string.IsNullOrEmpty(parent)) name = parent;
            }
            return StripMboxExtension(name);
        }

        /// <summary>Strips a trailing '.mbox' or '.mailbox' extension.</summary>
        public static string StripMboxExtension(string name)
        {
            // ".mbx" is stripped as well. Only the first matching extension is removed
            // ("a.mbox.mbox" gives "a.mbox"), and the length check keeps a bare ".mbox" as it is.
            name = (name ?? string.Empty).Trim();
            foreach (string ext in new[] { ".mbox", ".mailbox", ".mbx" })
            {
                if (name.Length > ext.Length && name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    return name.Substring(0, name.Length - ext.Length).Trim();
                }
            }
            return name;
        }

        // Splits an Apple Mail folder path into its name components ('/' and '\'
        // are both treated as separators) and peels off a recognised default
        // folder at the TOP of the chain.  Only the top component can be a
        // default ('Trash/Badge Entry' is an ordinary folder under Trash), hence
        // the result:
        //   kind = the default folder the top component names
        //          (None when the top component is an ordinary folder)
        //   relativePath = the remaining components joined with '/'
        //
        // Each component has its mbox extension stripped FIRST, so
        // '/Sent.mbox/Old' classifies exactly like '/Sent/Old'; empty
        // components are dropped.
        public static DefaultMailFolder MapToDefault(string folderPath, out string relativePath)
        {
            // Example: "/Sent.mbox/Old" gives the components "Sent" and "Old".
            List<string> components = (folderPath ?? string.Empty).Split(new[] { '/', '\\' },
                StringSplitOptions.None).Select(
                    s => MboxFolderMapping.StripMboxExtension(s)).Where(
                      s => s.Length > 0).ToList();
            // Gmail system-label folders: the recognised '#label:' path components
            // are removed and the rest is kept.
            int removed = components.RemoveAll(s => s.Equals("#label:Inbox", StringComparison.OrdinalIgnoreCase)
                || s.Equals("#label:[Imap]", StringComparison.OrdinalIgnoreCase));
            // Set before classification, so for an ordinary folder it keeps every remaining
            // component. For example "#label:Inbox/Work" gives None with "Work".
            relativePath = string.Join("/", components);

            // An empty path, or one made only of removed labels, gives None with relativePath "".
            if (components.Count == 0) return DefaultMailFolder.None;

            DefaultMailFolder kind = ClassifyDefaultFolder(components[0]);

            if (kind != DefaultMailFolder.None)
            {
                relativePath = string.Join("/", components.Skip(1));
            }
            return kind;
        }

        // Classifies a single folder name as a default folder, using a
        // case-insensitive comparison.
        public static DefaultMailFolder ClassifyDefaultFolder(string name)
        {
            // Only whole names match: "Sent Items 2" or "Inbox-old" are ordinary folders.
            string n = (name ?? string.Empty).Trim().ToLowerInvariant();
            switch (n)
            {
                case "inbox":
                    return DefaultMailFolder.Inbox;
                case "sent":
                case "sent items":
                case "sent email":
                case "sentitems":
                case "sent mail":
                case "sent messages":
                    return DefaultMailFolder.Sent;
                case "trash":
                case "deleted items":
                case "deleted messages":
                case "deleted":
                case "bin":
                    return DefaultMailFolder.Trash;
                case "drafts":
                case "draft":
                    return DefaultMailFolder.Drafts;
                case "junk":
                case "junk e-mail":
                case "junk email":
                case "junkemail":
                case "junk mail":
                case "spam":
                    return DefaultMailFolder.Junk;
                case "outbox":
                    return DefaultMailFolder.Outbox;
                case "archive":
                case "archives":
                case "archived":
                    return DefaultMailFolder.Archive;
                default:
                    return DefaultMailFolder.None;
            }
        }

        // Cloud top-level folder name for a kind; null for an ordinary folder.
        public static string WellKnownName(DefaultMailFolder kind)
        {
            // Casing differs per kind and is returned exactly as written. None gives null.
            switch (kind)
            {
                case DefaultMailFolder.Inbox:  return "inbox";
                case DefaultMailFolder.Sent:   return "Sent";
                case DefaultMailFolder.Trash:  return "Trash";
                case DefaultMailFolder.Drafts: return "drafts";
                case DefaultMailFolder.Junk:   return "Junk";
                case DefaultMailFolder.Outbox: return "outbox";
                case DefaultMailFolder.Archive: return "archive";
                default:           return null;
            }
        }

        // Display name for incorporating a default folder into a local export path:
        // fixed names (the variant is not important).
        public static string DisplayName(DefaultMailFolder kind)
        {
            // The same fixed name is used whatever variant was found: "sent mail" and "Sent Items"
            // both give "Sent Messages".
            switch (kind)
            {
                case DefaultMailFolder.Inbox:  return "Inbox";
                case DefaultMailFolder.Sent:   return "Sent Messages";
                case DefaultMailFolder.Trash:  return "Deleted Messages";
                case DefaultMailFolder.Drafts: return "Drafts";
                case DefaultMailFolder.Junk:   return "Junk E-Mail";
                case DefaultMailFolder.Outbox: return "Outbox";
                case DefaultMailFolder.Archive: return "Archive";
                default:           return null;
            }
        }

        // Joins a top-level folder name and a relative path with '/'.
        public static string JoinFolderPath(string first, string rest)
        {
            // With both parts empty or null the result is "".
            if (string.IsNullOrEmpty(first)) return rest ?? string.Empty;
            if (string.IsNullOrEmpty(rest)) return first;
            return first + "/" + rest;
        }

        // True when the Apple Mail folder is a top-level 'Drafts' folder with an
        // empty relative path.
        public static bool IsDraftsFolder(string folderPath)
        {
            string rest;
            // "Drafts/Old" classifies as Drafts with rest "Old", so it returns false.
            return MapToDefault(folderPath, out rest) == DefaultMailFolder.Drafts
                && string.IsNullOrEmpty(rest);
        }

        // The Gmail label a message uploads with.  For an ordinary folder a few
        // known Gmail system paths map to their label; any other non-empty
        // relative path is used as the label itself.  Otherwise a recognised
        // default maps to its system label, or to its display name.
        public static string GmailDefaultLabel(string folderPath)
        {
            string rest;
            DefaultMailFolder kind = MapToDefault(folderPath, out rest);
            if (kind == DefaultMailFolder.None)
            {
                // Reached only when the top component is not a default. "[Gmail]" is not one, so
                // "[Gmail]/Sent" arrives here whole and maps to "[Gmail]/Sent Mail".
                string n = (rest ?? string.Empty).Trim().ToLowerInvariant();
                switch (n)
                {
                    case "[gmail]/sent mail": return "[Gmail]/Sent Mail";
                    case "[gmail]/trash":     return "[Gmail]/Trash";
                    case "[gmail]/spam":      return "[Gmail]/Spam";
                    case "[gmail]/drafts":    return "[Gmail]/Drafts";
                    case "[gmail]/sent":      return "[Gmail]/Sent Mail";
                }
            }

            // A sub-folder of a default uploads under its relative path alone: "Sent/Old" gets the
            // label "Old".
            if (!string.IsNullOrEmpty(rest)) return rest;
            switch (kind)
            {
                case DefaultMailFolder.Inbox:  return "INBOX";
                case DefaultMailFolder.Sent:   return "SENT";
                case DefaultMailFolder.Trash:  return "TRASH";
                case DefaultMailFolder.Junk:   return "SPAM";
                case DefaultMailFolder.Drafts: return "DRAFTS";
            }
            // Outbox and Archive fall through to their display names. An empty path (None) yields
            // null.
            return DisplayName(kind);
        }
    }
}

// Stand-in for Aspose.Email.Storage.Pst (PersonalStorage, FolderInfo): no served package writes PST, so this
// plain stand-in writes a ZIP archive instead (System.IO.Compression), readable with any unzip tool: one
// directory per folder, one entry per item (n.eml for messages, n.vcf for contacts, n.ics for calendar items,
// n.msg for tasks) and index.txt listing the store name and every folder with its container class. The archive
// is complete on disk after every call, since the code never closes the store. Not Aspose's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Ansi,
        Unicode
    }

    public enum FolderType
    {
        IPNote,
        Contacts,
        Appointments,
        Tasks,
        Notes,
        Journal
    }

    public class PersonalStorage : IDisposable
    {
        internal readonly string FilePath;
        internal string DisplayName = "Personal Folders";
        internal readonly List<FolderInfo> Folders = new List<FolderInfo>();

        PersonalStorage(string filePath)
        {
            FilePath = filePath;
            RootFolder = new FolderInfo(this, null, string.Empty, "IPF.Note");
            Store = new MessageStore(this);
        }

        public FolderInfo RootFolder { get; }
        public MessageStore Store { get; }

        /// <summary>
        /// The version argument is ignored here because no PST is written; in Aspose it chooses
        /// between a Unicode and an ANSI PST file.
        /// </summary>
        public static PersonalStorage Create(string filePath, FileFormatVersion version)
        {
            var pst = new PersonalStorage(filePath);
            using (var zip = ZipFile.Open(filePath, ZipArchiveMode.Create))
            {
            }
            pst.Write(null, null);
            return pst;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Aspose, where it releases the opened PST file;
        /// here each Write call opens and closes the archive itself.
        /// </summary>
        public void Dispose()
        {
        }

        // Adds one entry (or none) and rewrites index.txt, leaving a complete archive.
        internal void Write(string entryName, byte[] data)
        {
            using var zip = ZipFile.Open(FilePath, ZipArchiveMode.Update);
            if (entryName != null)
            {
                var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
                if (data != null)
                {
                    using var s = entry.Open();
                    s.Write(data, 0, data.Length);
                }
            }
            zip.GetEntry("index.txt")?.Delete();
            var sb = new StringBuilder("Store: " + DisplayName + "\n");
            foreach (var f in Folders)
            {
                sb.Append("Folder: ").Append(f.Path).Append('\t').Append(f.ContainerClass).Append('\t').Append(f.Count).Append('\n');
            }
            using var index = zip.CreateEntry("index.txt").Open();
            var bytes = Encoding.UTF8.GetBytes(sb.ToString());
            index.Write(bytes, 0, bytes.Length);
        }
    }

    public class MessageStore
    {
        readonly PersonalStorage pst;

        internal MessageStore(PersonalStorage pst)
        {
            this.pst = pst;
        }

        public void ChangeDisplayName(string displayName)
        {
            pst.DisplayName = displayName;
            pst.Write(null, null);
        }
    }

    public class FolderInfo
    {
        readonly PersonalStorage pst;
        readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        internal int Count;

        internal FolderInfo(PersonalStorage pst, FolderInfo parent, string name, string containerClass)
        {
            this.pst = pst;
            DisplayName = name;
            ContainerClass = containerClass;
            Path = parent == null ? string.Empty : (parent.Path.Length == 0 ? string.Empty : parent.Path + "/") + name.Replace('/', '_').Replace('\\', '_');
        }

        public string DisplayName { get; }
        public string ContainerClass { get; }
        internal string Path { get; }

        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, "IPF.Note");
        }

        public FolderInfo AddSubFolder(string name, FolderType type)
        {
            return AddSubFolder(name, ClassOf(type));
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            if (GetSubFolder(name) != null)
            {
                throw new InvalidOperationException("The folder '" + name + "' already exists.");
            }
            var folder = new FolderInfo(pst, this, name, containerClass);
            subFolders.Add(folder);
            pst.Folders.Add(folder);
            pst.Write(folder.Path + "/", null);
            return folder;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return subFolders.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the archive entry name, such as Inbox/3.eml for the third item in a folder named
        /// Inbox, whereas Aspose returns the entry ID of the added message.
        /// </summary>
        public string AddMessage(MapiMessage message)
        {
            using var ms = new MemoryStream();
            var mail = message.ToMailMessage(new MailConversionOptions());
            // The read flag goes into the mbox-style Status header (RO = read, O = unread).
            mail.ExtraHeaders.Add("Status", (message.Flags & MapiMessageFlags.MSGFLAG_READ) != 0 ? "RO" : "O");
            mail.Save(ms, SaveOptions.DefaultEml);
            return AddEntry(".eml", ms.ToArray());
        }

        public string AddMapiMessageItem(IMapiMessageItem item)
        {
            using var ms = new MemoryStream();
            string extension;
            if (item is MapiContact contact)
            {
                var vcard = Encoding.UTF8.GetBytes(contact.ToVCard());
                ms.Write(vcard, 0, vcard.Length);
                extension = ".vcf";
            }
            else if (item is MapiCalendar calendar)
            {
                calendar.Save(ms, AppointmentSaveFormat.Ics);
                extension = ".ics";
            }
            else if (item is MapiTask task)
            {
                task.Save(ms, TaskSaveFormat.Msg);
                extension = ".msg";
            }
            else
            {
                return AddMessage((MapiMessage)item);
            }
            return AddEntry(extension, ms.ToArray());
        }

        string AddEntry(string extension, byte[] data)
        {
            Count++;
            var name = (Path.Length == 0 ? string.Empty : Path + "/") + Count + extension;
            pst.Write(name, data);
            return name;
        }

        static string ClassOf(FolderType type)
        {
            switch (type)
            {
                case FolderType.Contacts: return "IPF.Contact";
                case FolderType.Appointments: return "IPF.Appointment";
                case FolderType.Tasks: return "IPF.Task";
                case FolderType.Notes: return "IPF.StickyNote";
                case FolderType.Journal: return "IPF.Journal";
                default: return "IPF.Note";
            }
        }
    }
}

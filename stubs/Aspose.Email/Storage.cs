// Stand-in for Aspose.Email (storage part): PersonalStorage with its folders and message store
// (Aspose.Email.Storage.Pst), and the mboxrd reader and writer (Aspose.Email.Storage.Mbox).
// No package here writes a real PST, so PersonalStorage keeps its folder tree and items in memory
// and writes them as plain readable text to its file when disposed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode,
    }

    public enum StandardIpmFolder
    {
        Inbox,
        DeletedItems,
        Drafts,
        SentItems,
        Outbox,
    }

    /// <summary>The store of a personal storage file.</summary>
    public class MessageStore
    {
        internal MessageStore() { }

        internal string DisplayName { get; private set; }

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName;
        }
    }

    /// <summary>A folder of a personal storage.</summary>
    public class FolderInfo
    {
        private readonly FolderInfo parent;
        private readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        private readonly List<KeyValuePair<string, MapiMessageItemBase>> items = new List<KeyValuePair<string, MapiMessageItemBase>>();

        internal FolderInfo(FolderInfo parent, string name, string containerClass)
        {
            this.parent = parent;
            Name = name;
            ContainerClass = containerClass;
        }

        internal string Name { get; private set; }
        internal StandardIpmFolder? Predefined { get; set; }
        internal IEnumerable<FolderInfo> SubFolders { get { return subFolders; } }
        internal IEnumerable<KeyValuePair<string, MapiMessageItemBase>> Items { get { return items; } }

        /// <summary>The kind of items the folder holds, e.g. IPF.Note, IPF.Appointment, IPF.Contact.</summary>
        public string ContainerClass { get; private set; }

        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, "IPF.Note");
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A folder name is required.", "name");
            if (GetSubFolder(name, false) != null)
                throw new InvalidOperationException("A folder named '" + name + "' already exists in '" + RetrieveFullPath() + "'.");
            var folder = new FolderInfo(this, name, containerClass ?? "IPF.Note");
            subFolders.Add(folder);
            return folder;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return GetSubFolder(name, false);
        }

        public FolderInfo GetSubFolder(string name, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return subFolders.FirstOrDefault(f => string.Equals(f.Name, name, comparison));
        }

        /// <summary>Adds a message, calendar item or contact; returns its entry id.</summary>
        public string AddMapiMessageItem(IMapiMessageItem item)
        {
            var mapiItem = item as MapiMessageItemBase;
            if (mapiItem == null) throw new ArgumentNullException("item");
            string entryId = Guid.NewGuid().ToString("N").ToUpperInvariant();
            items.Add(new KeyValuePair<string, MapiMessageItemBase>(entryId, mapiItem));
            return entryId;
        }

        /// <summary>The folder's path from the root, e.g. \Inbox\Work.</summary>
        public string RetrieveFullPath()
        {
            if (parent == null) return "\\";
            string parentPath = parent.RetrieveFullPath();
            return (parentPath == "\\" ? string.Empty : parentPath) + "\\" + Name;
        }
    }

    /// <summary>
    /// A personal storage file. Create makes the file at once; the folders and items are kept in
    /// memory and Dispose writes them to the file as text: a header (format, display name), then
    /// each folder in tree order with its path and container class, each item of the folder
    /// after it (a calendar item as iCalendar text, a message as its header lines and body, a
    /// contact as name lines). A new storage already has its Deleted Items folder.
    /// </summary>
    public class PersonalStorage : IDisposable
    {
        private readonly string fileName;
        private readonly FileFormatVersion version;
        private bool disposed;

        private PersonalStorage(string fileName, FileFormatVersion version)
        {
            this.fileName = fileName;
            this.version = version;
            Store = new MessageStore();
            RootFolder = new FolderInfo(null, string.Empty, string.Empty);
            RootFolder.AddSubFolder("Deleted Items", "IPF.Note").Predefined = StandardIpmFolder.DeletedItems;
        }

        public MessageStore Store { get; private set; }

        public FolderInfo RootFolder { get; private set; }

        public static PersonalStorage Create(string fileName, FileFormatVersion version)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("A file name is required.", "fileName");
            var storage = new PersonalStorage(fileName, version);
            File.WriteAllText(fileName, storage.Header(), new UTF8Encoding(false));
            return storage;
        }

        /// <summary>Creates a well-known folder under the root; fails if the storage already has that folder.</summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder type)
        {
            if (GetPredefinedFolder(type) != null)
                throw new InvalidOperationException("The storage already has a predefined " + type + " folder.");
            FolderInfo folder = RootFolder.AddSubFolder(name, "IPF.Note");
            folder.Predefined = type;
            return folder;
        }

        /// <summary>The well-known folder of that type, or null if the storage has none.</summary>
        public FolderInfo GetPredefinedFolder(StandardIpmFolder type)
        {
            return RootFolder.SubFolders.FirstOrDefault(f => f.Predefined == type);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var text = new StringBuilder(Header());
            WriteFolder(RootFolder, text);
            File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(false));
        }

        private string Header()
        {
            return "Personal storage written by the Aspose.Email stand-in (plain text, not a PST file)\r\n"
                + "Format: " + version + "\r\n"
                + "Display name: " + Store.DisplayName + "\r\n";
        }

        private static void WriteFolder(FolderInfo folder, StringBuilder text)
        {
            text.Append("\r\n=== Folder ").Append(folder.RetrieveFullPath());
            if (!string.IsNullOrEmpty(folder.ContainerClass)) text.Append(" [").Append(folder.ContainerClass).Append(']');
            if (folder.Predefined.HasValue) text.Append(" (").Append(folder.Predefined.Value).Append(')');
            text.Append("\r\n");
            int number = 0;
            foreach (var item in folder.Items)
            {
                text.Append("--- Item ").Append(++number).Append(' ').Append(item.Value.MessageClass).Append(" (entry id ").Append(item.Key).Append(")\r\n");
                string body = item.Value.ToText();
                text.Append(body);
                if (!body.EndsWith("\n")) text.Append("\r\n");
            }
            foreach (FolderInfo sub in folder.SubFolders) WriteFolder(sub, text);
        }
    }
}

namespace Aspose.Email.Storage.Mbox
{
    /// <summary>
    /// Reads an mboxrd file message by message. Each message starts with a "From " line; in
    /// its lines, ">From " (with one or more '>') loses one '>'. The stream (a file) must be
    /// seekable: each ReadNextMessage goes on from the end of the message it returned before,
    /// even if the caller moved the stream in between.
    /// </summary>
    public class MboxrdStorageReader : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private long next;
        private bool disposed;

        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (!stream.CanRead) throw new ArgumentException("The stream cannot be read.", "stream");
            this.stream = stream;
            this.leaveOpen = leaveOpen;
            next = stream.Position;
        }

        /// <summary>The next message, or null at the end of the file.</summary>
        public MailMessage ReadNextMessage()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            stream.Position = next;
            long offset = next;
            byte[] line = null;
            while (line == null || !IsFromLine(line))
            {
                line = ReadLine();
                if (line == null) return null;
                offset += line.Length;
            }

            var content = new MemoryStream();
            byte[] previous = null;
            while (true)
            {
                long lineStart = offset;
                line = ReadLine();
                if (line == null) break;
                if (IsFromLine(line))
                {
                    offset = lineStart;
                    break;
                }
                offset += line.Length;
                if (previous != null) content.Write(previous, 0, previous.Length);
                previous = Unquote(line);
            }
            // The blank line before the next "From " line (or the end) separates messages.
            if (previous != null && !IsBlank(previous)) content.Write(previous, 0, previous.Length);
            next = offset;

            content.Position = 0;
            return MailMessage.FromMime(MimeKit.MimeMessage.Load(content));
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (!leaveOpen) stream.Dispose();
        }

        private byte[] ReadLine()
        {
            var line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                line.WriteByte((byte)b);
                if (b == '\n') break;
            }
            return line.Length == 0 ? null : line.ToArray();
        }

        private static bool IsFromLine(byte[] line)
        {
            return line.Length >= 5 && line[0] == 'F' && line[1] == 'r' && line[2] == 'o' && line[3] == 'm' && line[4] == ' ';
        }

        private static bool IsBlank(byte[] line)
        {
            return line.All(b => b == '\r' || b == '\n');
        }

        private static byte[] Unquote(byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == '>') i++;
            if (i == 0 || line.Length - i < 5) return line;
            byte[] rest = new byte[line.Length - i];
            Array.Copy(line, i, rest, 0, rest.Length);
            return IsFromLine(rest) ? line.Skip(1).ToArray() : line;
        }
    }

    /// <summary>
    /// The mboxrd writer. The program only opens and disposes it (it writes no message through
    /// it), so it has no write method; Dispose flushes and, unless leaveOpen, closes the stream.
    /// </summary>
    public class MboxrdStorageWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private bool disposed;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (!stream.CanWrite) throw new ArgumentException("The stream cannot be written.", "stream");
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (stream.CanWrite) stream.Flush();
            if (!leaveOpen) stream.Dispose();
        }
    }
}

namespace Aspose.Email.Storage.Mbox.Options
{
    // Placeholder: the program imports this namespace but uses nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

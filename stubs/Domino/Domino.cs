// Stand-in for Interop.Domino, the COM interop of the Lotus Notes / HCL Domino objects.
// The Notes client is not on these machines, so a database here is a plain text file:
//
//   [Document]
//   [Folder] <folder name>          one line per folder the document was put in
//   <item name> = <value>           one line per item, in the order first set
//   (blank line between documents)
//
// Values: strings as they are, DateTime as yyyy-MM-ddTHH:mm:ss, other values with the
// invariant culture, arrays joined with "; ", null as empty. Backslash, CR and LF in a
// value are written as \\, \r and \n. The whole file is rewritten on each Save/PutInFolder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Domino
{
    public class NotesSession
    {
        private bool _initialized;

        /// <summary>Starts the session. No Notes ID exists here, so any password is accepted.</summary>
        public void Initialize(string password)
        {
            _initialized = true;
        }

        /// <summary>Opens the database file dbFile (server is ignored: everything is local).
        /// A missing file is created when createOnFail is true; otherwise FileNotFoundException.</summary>
        public NotesDatabase GetDatabase(string server, string dbFile, bool createOnFail)
        {
            if (!_initialized)
                throw new InvalidOperationException("NotesSession.Initialize has not been called.");
            if (string.IsNullOrEmpty(dbFile))
                throw new ArgumentException("No database file given.", "dbFile");
            if (!File.Exists(dbFile))
            {
                if (!createOnFail)
                    throw new FileNotFoundException("Notes database not found.", dbFile);
                string dir = Path.GetDirectoryName(Path.GetFullPath(dbFile));
                Directory.CreateDirectory(dir);
                File.WriteAllText(dbFile, "");
            }
            return new NotesDatabase(dbFile);
        }
    }

    public class NotesDatabase
    {
        private readonly List<NotesDocument> _saved = new List<NotesDocument>();

        internal NotesDatabase(string filePath)
        {
            FilePath = filePath;
            Load();
        }

        public string FilePath { get; private set; }

        /// <summary>A new, unsaved document of this database.</summary>
        public NotesDocument CreateDocument()
        {
            return new NotesDocument(this);
        }

        internal void Store(NotesDocument doc)
        {
            if (!_saved.Contains(doc))
                _saved.Add(doc);
            var sb = new StringBuilder();
            foreach (NotesDocument d in _saved)
            {
                if (sb.Length > 0)
                    sb.Append("\r\n");
                sb.Append("[Document]\r\n");
                foreach (string folder in d.Folders)
                    sb.Append("[Folder] ").Append(Escape(folder)).Append("\r\n");
                foreach (KeyValuePair<string, string> item in d.Items)
                    sb.Append(item.Key).Append(" = ").Append(Escape(item.Value)).Append("\r\n");
            }
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        private void Load()
        {
            NotesDocument doc = null;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                if (line == "[Document]")
                {
                    doc = new NotesDocument(this);
                    _saved.Add(doc);
                }
                else if (doc != null && line.StartsWith("[Folder] ", StringComparison.Ordinal))
                {
                    doc.Folders.Add(Unescape(line.Substring(9)));
                }
                else if (doc != null && line.Length > 0)
                {
                    int eq = line.IndexOf(" =", StringComparison.Ordinal);
                    if (eq > 0)
                    {
                        string value = line.Substring(eq + 2);
                        if (value.StartsWith(" ", StringComparison.Ordinal))
                            value = value.Substring(1);
                        doc.SetItem(line.Substring(0, eq), Unescape(value));
                    }
                }
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }

    public class NotesDocument
    {
        private readonly NotesDatabase _db;
        internal readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();
        internal readonly List<string> Folders = new List<string>();

        internal NotesDocument(NotesDatabase db)
        {
            _db = db;
        }

        /// <summary>Sets the item (item names are case-insensitive), replacing any value it had.</summary>
        public NotesItem ReplaceItemValue(string itemName, object value)
        {
            SetItem(itemName, Format(value));
            return new NotesItem();
        }

        /// <summary>No forms exist here, so there is nothing to compute: always true.</summary>
        public bool ComputeWithForm(bool doDataTypes, bool raiseError)
        {
            return true;
        }

        /// <summary>Writes the document to the database file.</summary>
        public bool Save(bool force, bool createResponse, object markRead)
        {
            _db.Store(this);
            return true;
        }

        /// <summary>Files the document in the named folder and writes it to the database file
        /// (also when it was not saved before). Folders need no creating here, so createOnFail is ignored.</summary>
        public void PutInFolder(string folderName, object createOnFail)
        {
            if (!string.IsNullOrEmpty(folderName) && !Folders.Contains(folderName))
                Folders.Add(folderName);
            _db.Store(this);
        }

        internal void SetItem(string name, string value)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (string.Equals(Items[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    Items[i] = new KeyValuePair<string, string>(Items[i].Key, value);
                    return;
                }
            }
            Items.Add(new KeyValuePair<string, string>(name, value));
        }

        private static string Format(object value)
        {
            if (value == null)
                return "";
            if (value is string)
                return (string)value;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (value is IEnumerable)
            {
                var parts = new List<string>();
                foreach (object v in (IEnumerable)value)
                    parts.Add(Format(v));
                return string.Join("; ", parts);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The item ReplaceItemValue returns. The program does not use it further.</summary>
    public class NotesItem
    {
        internal NotesItem()
        {
        }
    }
}

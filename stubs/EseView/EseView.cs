// Stand-in for EseView (MainViewModel and DBRow), the ESE database browser.
// The ESE engine is part of Windows and absent here, so a "database" is a plain text file
// (UTF-8), one section per table, sections separated by one or more empty lines:
//
//   <table name>
//   <column>\t<column>\t...          tab-separated column names
//   <value>\t<value>\t...            one line per row, values in column order
//
// Values are raw text: they cannot hold a tab or a line break. A row with fewer values
// than columns leaves the rest empty (""); a row with more values is a FormatException.
// Every value is returned as a string; a column the table lacks gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EseView
{
    public class MainViewModel
    {
        private Dictionary<string, List<DBRow>> _rows;

        public MainViewModel()
        {
            Tables = new List<string>();
        }

        /// <summary>Names of the tables of the open database, in file order.</summary>
        public List<string> Tables { get; private set; }

        /// <summary>Reads the database file. There are no log files, so recoveryEnabled is ignored.</summary>
        public Task OpenDatabaseAsync(string filename, bool recoveryEnabled)
        {
            return Task.Run(() => Load(filename));
        }

        /// <summary>The rows of a table, named either plainly or as "Select * From &lt;table&gt;"
        /// (the last word after "From" is taken). indexName is ignored.</summary>
        public IEnumerable<DBRow> Rows(string tableName, string indexName)
        {
            if (_rows == null)
                throw new InvalidOperationException("No database is open.");
            string name = ResolveTable(tableName);
            List<DBRow> rows;
            if (!_rows.TryGetValue(name, out rows))
                throw new ArgumentException("No table named '" + name + "' in the database.", "tableName");
            return rows.AsReadOnly();
        }

        private string ResolveTable(string text)
        {
            if (text == null)
                throw new ArgumentNullException("tableName");
            string name = text.Trim();
            if (_rows.ContainsKey(name))
                return name;
            string[] words = name.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int from = Array.FindLastIndex(words, w => w.Equals("from", StringComparison.OrdinalIgnoreCase));
            if (from >= 0 && from < words.Length - 1)
                return words[words.Length - 1].Trim(';', '[', ']', '"', '`');
            return name;
        }

        private void Load(string filename)
        {
            string[] lines = File.ReadAllLines(filename);
            var rows = new Dictionary<string, List<DBRow>>(StringComparer.OrdinalIgnoreCase);
            var tables = new List<string>();
            int i = 0;
            while (i < lines.Length)
            {
                if (lines[i].Length == 0) { i++; continue; }
                string table = lines[i].Trim();
                if (rows.ContainsKey(table))
                    throw new FormatException(Where(filename, i) + "table '" + table + "' appears twice.");
                if (i + 1 >= lines.Length || lines[i + 1].Length == 0)
                    throw new FormatException(Where(filename, i) + "table '" + table + "' has no line of column names.");
                string[] columns = lines[i + 1].Split('\t');
                for (int c = 0; c < columns.Length; c++)
                    columns[c] = columns[c].Trim();
                var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int c = 0; c < columns.Length; c++)
                    index[columns[c]] = c;
                var list = new List<DBRow>();
                for (i += 2; i < lines.Length && lines[i].Length > 0; i++)
                {
                    string[] values = lines[i].Split('\t');
                    if (values.Length > columns.Length)
                        throw new FormatException(Where(filename, i) + "more values than columns in table '" + table + "'.");
                    list.Add(new DBRow(index, values));
                }
                rows.Add(table, list);
                tables.Add(table);
            }
            _rows = rows;
            Tables = tables;
        }

        private static string Where(string filename, int line)
        {
            return filename + ", line " + (line + 1) + ": ";
        }
    }

    public class DBRow
    {
        private readonly Dictionary<string, int> _columns;
        private readonly string[] _values;

        internal DBRow(Dictionary<string, int> columns, string[] values)
        {
            _columns = columns;
            _values = values;
        }

        /// <summary>The column's value as a string ("" when the row leaves it out), or null
        /// when the table has no such column. Column names are case-insensitive.</summary>
        public object GetValue(string columnName)
        {
            int c;
            if (columnName == null || !_columns.TryGetValue(columnName, out c))
                return null;
            return c < _values.Length ? _values[c] : "";
        }
    }
}

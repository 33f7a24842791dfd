// Stand-in for the management server's database: tables of rows seeded from stubs/data/*.xml and kept in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DM2WebDB
{
    public static class WebDbStore
    {
        private static readonly object dbLock = new object();
        private static DataSet db;

        /// <summary>Loads every XML file of the folder: each child of a root is a row of the table named after it.</summary>
        public static void Load(string folder)
        {
            DataSet data = new DataSet("WebDB");
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                foreach (XElement e in XDocument.Load(file).Root.Elements())
                {
                    DataTable table = data.Tables.Contains(e.Name.LocalName) ? data.Tables[e.Name.LocalName] : data.Tables.Add(e.Name.LocalName);
                    DataRow row = table.NewRow();
                    foreach (XAttribute a in e.Attributes())
                    {
                        if (!table.Columns.Contains(a.Name.LocalName))
                            table.Columns.Add(a.Name.LocalName, typeof(string));
                        row[a.Name.LocalName] = a.Value.Replace("{IndexServerPort}", DM2WebLib.dmConf.GetSetting("IndexServerPort", "20000"))
                            .Replace("{WebServicePort}", DM2WebLib.dmConf.GetSetting("WebServicePort", "8405"));
                    }
                    table.Rows.Add(row);
                }
            }
            lock (dbLock)
                db = data;
        }

        private static DataSet Db
        {
            get
            {
                if (db == null)
                    Load(Path.Combine(AppContext.BaseDirectory, "stubs", "data"));
                return db;
            }
        }

        private static DataTable Table(string name)
        {
            return Db.Tables.Contains(name) ? Db.Tables[name] : Db.Tables.Add(name);
        }

        /// <summary>Copies of the rows of a table whose columns equal the given values (all rows when none).</summary>
        public static List<Dictionary<string, string>> Select(string table, params object[] columnValuePairs)
        {
            lock (dbLock)
            {
                return Where(Table(table), columnValuePairs).Select(ToDict).ToList();
            }
        }

        /// <summary>The first matching row, or null.</summary>
        public static Dictionary<string, string> Find(string table, params object[] columnValuePairs)
        {
            return Select(table, columnValuePairs).FirstOrDefault();
        }

        /// <summary>One column of the first matching row, or null.</summary>
        public static string Value(string table, string column, params object[] columnValuePairs)
        {
            Dictionary<string, string> row = Find(table, columnValuePairs);
            string value;
            return row != null && row.TryGetValue(column, out value) ? value : null;
        }

        public static int IntValue(string table, string column, params object[] columnValuePairs)
        {
            int value;
            return int.TryParse(Value(table, column, columnValuePairs), out value) ? value : 0;
        }

        /// <summary>Adds a row; when the table keys rows by "id" and none is given, the next id is handed out.</summary>
        public static int Insert(string table, params object[] columnValuePairs)
        {
            lock (dbLock)
            {
                DataTable t = Table(table);
                int id = 0;
                Dictionary<string, string> values = Pairs(columnValuePairs);
                if (!values.ContainsKey("id"))
                {
                    id = NextId(t);
                    values["id"] = id.ToString();
                }
                else
                    int.TryParse(values["id"], out id);
                DataRow row = t.NewRow();
                SetValues(t, row, values);
                t.Rows.Add(row);
                return id;
            }
        }

        /// <summary>Sets columns of the rows that match; adds such a row when none does. Returns how many rows it touched.</summary>
        public static int Upsert(string table, object[] match, params object[] columnValuePairs)
        {
            lock (dbLock)
            {
                int n = Update(table, match, columnValuePairs);
                if (n == 0)
                    Insert(table, match.Concat(columnValuePairs).ToArray());
                return Math.Max(n, 1);
            }
        }

        /// <summary>Sets columns of the rows that match; returns how many.</summary>
        public static int Update(string table, object[] match, params object[] columnValuePairs)
        {
            lock (dbLock)
            {
                DataTable t = Table(table);
                List<DataRow> rows = Where(t, match).ToList();
                foreach (DataRow row in rows)
                    SetValues(t, row, Pairs(columnValuePairs));
                return rows.Count;
            }
        }

        public static int Delete(string table, params object[] columnValuePairs)
        {
            lock (dbLock)
            {
                DataTable t = Table(table);
                List<DataRow> rows = Where(t, columnValuePairs).ToList();
                foreach (DataRow row in rows)
                    t.Rows.Remove(row);
                return rows.Count;
            }
        }

        /// <summary>A table of the given columns holding the given rows, for results whose callers read columns by name.</summary>
        public static DataTable ToTable(string name, IEnumerable<Dictionary<string, string>> rows, params string[] columns)
        {
            DataTable t = new DataTable(name);
            foreach (string c in columns)
                t.Columns.Add(c, typeof(string));
            foreach (Dictionary<string, string> r in rows)
            {
                DataRow row = t.NewRow();
                foreach (string c in columns)
                {
                    string v;
                    row[c] = r.TryGetValue(c, out v) ? (object)v : DBNull.Value;
                }
                t.Rows.Add(row);
            }
            return t;
        }

        public static DataSet ToDataSet(DataTable table)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>An empty table with the given (name, type) columns.</summary>
        public static DataTable NewTable(params object[] columnTypePairs)
        {
            DataTable t = new DataTable();
            for (int i = 0; i + 1 < columnTypePairs.Length; i += 2)
                t.Columns.Add((string)columnTypePairs[i], (Type)columnTypePairs[i + 1]);
            return t;
        }

        public static int Int(Dictionary<string, string> row, string column)
        {
            string s;
            int value;
            return row != null && row.TryGetValue(column, out s) && int.TryParse(s, out value) ? value : 0;
        }

        public static string Str(Dictionary<string, string> row, string column)
        {
            string s;
            return row != null && row.TryGetValue(column, out s) ? s : null;
        }

        /// <summary>The items of a list column (values separated by ';').</summary>
        public static List<string> List(Dictionary<string, string> row, string column)
        {
            return (Str(row, column) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
        }

        private static readonly System.Text.RegularExpressions.Regex IntColumn = new System.Text.RegularExpressions.Regex(
            "((?<![Gg][Uu])(id|Id|ID)|_code|Code|CODE|type|Type|TYPE|attribute|Attribute|ATTRIBUTE|status|Status|STATUS|flags|Flags|Time|TIME|time|port|Port|Count|NUM_\\w+)$");

        /// <summary>A table whose columns are the names of an enum (ids, types, states and times typed int unless given), filled from the rows' attributes of the same names.</summary>
        public static DataTable EnumTable(Type columnsEnum, IEnumerable<Dictionary<string, string>> rows, params object[] columnTypes)
        {
            return Typed(columnsEnum.Name, Enum.GetNames(columnsEnum), rows, true, columnTypes);
        }

        /// <summary>A table of the given columns (text unless a type is given), filled from the rows' attributes of the same names.</summary>
        public static DataTable Typed(string name, IEnumerable<string> columns, IEnumerable<Dictionary<string, string>> rows, bool intByName, params object[] columnTypes)
        {
            DataTable t = new DataTable(name);
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            for (int i = 0; i + 1 < columnTypes.Length; i += 2)
                types[columnTypes[i].ToString()] = (Type)columnTypes[i + 1];
            foreach (string c in columns)
                t.Columns.Add(c, types.ContainsKey(c) ? types[c] : intByName && IntColumn.IsMatch(c) && !c.EndsWith("Ids") ? typeof(int) : typeof(string));
            foreach (Dictionary<string, string> r in rows)
            {
                DataRow row = t.NewRow();
                foreach (DataColumn c in t.Columns)
                {
                    string v;
                    long n;
                    if (r.TryGetValue(c.ColumnName, out v) && v != null)
                        row[c] = c.DataType == typeof(string) ? v
                            : c.DataType == typeof(DateTime) ? (object)DateTimeOffset.FromUnixTimeSeconds(long.TryParse(v, out n) ? n : 0).UtcDateTime
                            : Convert.ChangeType(long.TryParse(v, out n) ? n : 0, c.DataType);
                }
                t.Rows.Add(row);
            }
            return t;
        }

        /// <summary>A message as XML, to store what a job was given.</summary>
        public static string ToXml(object message)
        {
            if (message == null)
                return null;
            using (StringWriter w = new StringWriter())
            {
                new System.Xml.Serialization.XmlSerializer(message.GetType()).Serialize(w, message);
                return w.ToString();
            }
        }

        private static readonly Dictionary<string, int> handedOut = new Dictionary<string, int>();

        /// <summary>The next id of a table's id column (one more than the largest, or than the last handed out, so that two callers inserting at once never get one id).</summary>
        public static int NewId(string table, string column)
        {
            lock (dbLock)
            {
                int id = Math.Max(NextId(Table(table), column), handedOut.TryGetValue(table + "." + column, out int last) ? last + 1 : 0);
                return handedOut[table + "." + column] = id;
            }
        }

        private static int NextId(DataTable t, string column = "id")
        {
            int max = 0, id;
            if (t.Columns.Contains(column))
                foreach (DataRow r in t.Rows)
                    if (int.TryParse(r[column] as string, out id) && id > max)
                        max = id;
            return max + 1;
        }

        private static IEnumerable<DataRow> Where(DataTable t, object[] columnValuePairs)
        {
            Dictionary<string, string> match = Pairs(columnValuePairs);
            return t.Rows.Cast<DataRow>().Where(r => match.All(m => t.Columns.Contains(m.Key)
                ? string.Equals(r[m.Key] as string, m.Value, StringComparison.OrdinalIgnoreCase)
                : m.Value == null)).ToList();
        }

        private static void SetValues(DataTable t, DataRow row, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> v in values)
            {
                if (!t.Columns.Contains(v.Key))
                    t.Columns.Add(v.Key, typeof(string));
                row[v.Key] = (object)v.Value ?? DBNull.Value;
            }
        }

        private static Dictionary<string, string> Pairs(object[] columnValuePairs)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < columnValuePairs.Length; i += 2)
                d[(string)columnValuePairs[i]] = columnValuePairs[i + 1] == null ? null : Convert.ToString(columnValuePairs[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            return d;
        }

        private static Dictionary<string, string> ToDict(DataRow r)
        {
            return r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] as string, StringComparer.OrdinalIgnoreCase);
        }
    }
}

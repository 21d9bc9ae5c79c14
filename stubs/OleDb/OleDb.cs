// Stand-in for the OLE DB provider and SQL Server: the System.Data.OleDb members the server
// console calls, handed on to MariaDB through MySqlConnector. Only what SQL Server accepts and
// MariaDB does not is translated: the connection string, TOP n, DELETE without FROM, and the
// US date-times that DateTime.ToString() writes into the SQL.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OleDb
{
    public enum OleDbType { VarChar, Date, Integer }

    public class OleDbConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        public OleDbConnection(string connectionString)
        {
            Inner = new MySqlConnection(Translate(connectionString));
        }

        // SERVER, DATABASE, UID, PWD and Persist Security Info map to MySqlConnector's keys;
        // Provider and DRIVER have no meaning there.
        internal static string Translate(string connectionString)
        {
            var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SERVER", "Server" }, { "DATABASE", "Database" }, { "UID", "User ID" },
                { "PWD", "Password" }, { "Persist Security Info", "Persist Security Info" }
            };
            var parts = new List<string>();
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim();
                if (keys.TryGetValue(key, out string name)) parts.Add(name + "=" + part.Substring(eq + 1));
            }
            return string.Join(";", parts);
        }

        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
    }

    public class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var p = new OleDbParameter { ParameterName = parameterName, Value = value };
            Items.Add(p);
            return p;
        }

        /// <summary>
        /// The OleDbType argument is ignored and the value starts as null, which is sent as DBNull.
        /// The real collection creates a parameter of the given type.
        /// </summary>
        public OleDbParameter Add(string parameterName, OleDbType type) => AddWithValue(parameterName, null);

        /// <summary>
        /// A name that is not in the collection gives null in this stub; System.Data.OleDb throws
        /// IndexOutOfRangeException instead.
        /// </summary>
        public OleDbParameter this[string parameterName] => Items.Find(p => p.ParameterName == parameterName);

        public void Clear() => Items.Clear();
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        static readonly Regex Top = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
        static readonly Regex Delete = new Regex(@"^(\s*DELETE\s+)(?!FROM\b)", RegexOptions.IgnoreCase);
        static readonly Regex UsDate = new Regex(@"'(\d{1,2}/\d{1,2}/\d{4}(?: \d{1,2}:\d{2}:\d{2}(?: ?[AP]M)?)?)'", RegexOptions.IgnoreCase);

        /// <summary>
        /// The OLE DB provider passes command text to the server unchanged, but this stub rewrites
        /// it. SELECT TOP 5 a FROM t; becomes SELECT a FROM t LIMIT 5, DELETE t WHERE becomes
        /// DELETE FROM t WHERE, and '3/4/2024 1:05:00 PM' becomes '2024-03-04 13:05:00'.
        /// </summary>
        internal static string Translate(string sql)
        {
            Match top = Top.Match(sql);
            if (top.Success)
                sql = top.Groups[1].Value + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            sql = Delete.Replace(sql, "$1FROM ");
            return UsDate.Replace(sql, m =>
            {
                string[] formats = { "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:sstt", "M/d/yyyy" };
                return DateTime.TryParseExact(m.Groups[1].Value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                    ? "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : m.Value;
            });
        }

        MySqlCommand Build()
        {
            var cmd = new MySqlCommand(Translate(CommandText), Connection.Inner);
            // '?' placeholders take the parameters by position, so their names are left off.
            bool positional = !CommandText.Contains("@") || CommandText.Contains("?");
            foreach (OleDbParameter p in Parameters.Items)
                cmd.Parameters.Add(new MySqlParameter(positional ? null : p.ParameterName, p.Value ?? DBNull.Value));
            return cmd;
        }

        public OleDbDataReader ExecuteReader()
        {
            using (MySqlCommand cmd = Build())
            using (MySqlDataReader reader = cmd.ExecuteReader())
                return new OleDbDataReader(reader);
        }

        public int ExecuteNonQuery()
        {
            using (MySqlCommand cmd = Build())
                return cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (MySqlCommand cmd = Build())
                return cmd.ExecuteScalar();
        }

        public void Dispose() { }
    }

    // The rows are read at once, so that the connection can run other commands while the
    // reader is open, as SQL Server's provider allows.
    public class OleDbDataReader : IDisposable
    {
        readonly List<string> names = new List<string>();
        readonly List<object[]> rows = new List<object[]>();
        int current = -1;

        internal OleDbDataReader(MySqlDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
        }

        public bool HasRows => rows.Count > 0;

        public bool Read() => ++current < rows.Count;

        public object GetValue(int ordinal) => rows[current][ordinal];

        public object this[string name]
        {
            get
            {
                int i = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw new IndexOutOfRangeException(name);
                return rows[current][i];
            }
        }

        public void Close() { }
        public void Dispose() { }
    }
}

// Stand-in for the ERP's database connection (Fennotor.Interop.UniV3.UserConnections). The ERP
// runs T-SQL on SQL Server; this one runs the same text on one PostgreSQL database whose schemas
// t, c and y stand for the databases t, c and y, bridging only the T-SQL forms the plug-in uses.
// "us" is the PostgreSQL connection string.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Fennotor.Interop.UniV3.UserConnections
{
    public interface IUniClientConnection
    {
        object US { get; }
        int Execute(string sql, params object[] args);
        T GetSQL<T>(string sql, params object[] args);
        T GetSQLDefault<T>(string sql, T defaultValue, params object[] args);
        DataTable ExecuteDataTable(string sql, params object[] args);
        IDictionary<string, object> GetDict(string sql, params object[] args);
        IList<T> GetList<T>(string sql, params object[] args);
    }

    public static class ConnectionHelper
    {
        public static IUniClientConnection CreateUniClientConnectionFromUS(object us)
        {
            return new PostgresClientConnection((string)us);
        }
    }

    internal class PostgresClientConnection : IUniClientConnection
    {
        private readonly string connectionString;

        public PostgresClientConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public object US { get { return connectionString; } }

        public int Execute(string sql, params object[] args)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args))
                return cmd.ExecuteNonQuery();
        }

        public T GetSQL<T>(string sql, params object[] args)
        {
            return GetSQLDefault(sql, default(T), args);
        }

        public T GetSQLDefault<T>(string sql, T defaultValue, params object[] args)
        {
            DataTable table = ExecuteDataTable(sql, args);
            if (table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value)
                return defaultValue;
            return To<T>(table.Rows[0][0]);
        }

        public DataTable ExecuteDataTable(string sql, params object[] args)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        public IDictionary<string, object> GetDict(string sql, params object[] args)
        {
            DataTable table = ExecuteDataTable(sql, args);
            if (table.Rows.Count == 0)
                return null;
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn column in table.Columns)
                dict[column.ColumnName] = table.Rows[0][column];
            return dict;
        }

        public IList<T> GetList<T>(string sql, params object[] args)
        {
            return ExecuteDataTable(sql, args).Rows.Cast<DataRow>().Select(r => To<T>(r[0])).ToList();
        }

        private static T To<T>(object value)
        {
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        private NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(connectionString);
            conn.Open();
            return conn;
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] args)
        {
            var cmd = new NpgsqlCommand(null, conn);
            var used = new List<int>();
            // @1, @2... become $1, $2... in the order the text uses them; unused arguments are left out.
            string text = Regex.Replace(Translate(sql), @"@(\d+)", m =>
            {
                int n = int.Parse(m.Groups[1].Value);
                if (!used.Contains(n))
                    used.Add(n);
                return "$" + (used.IndexOf(n) + 1);
            });
            foreach (int n in used)
            {
                object value = args[n - 1] ?? DBNull.Value;
                var p = new NpgsqlParameter { Value = value };
                // Strings go untyped, so PostgreSQL takes the column's type as SQL Server converts.
                if (value is string)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
                cmd.Parameters.Add(p);
            }
            cmd.CommandText = text;
            return cmd;
        }

        /// <summary>The T-SQL forms the plug-in uses, turned into PostgreSQL.</summary>
        internal static string Translate(string sql)
        {
            // DECLARE @T table; UPDATE TOP (1) X SET .. OUTPUT inserted.C INTO @T WHERE ..; SELECT C FROM @T;
            // SQL Server takes the row with the lowest key (clustered order), so the subquery orders by C.
            sql = Regex.Replace(sql,
                @"DECLARE\s+@\w+\s+table\s*\([^)]*\)\s*;\s*UPDATE\s+TOP\s*\(\s*1\s*\)\s+(\S+)\s+SET\s+(.*?)\s+OUTPUT\s+inserted\.(\w+)\s+INTO\s+@\w+\s+WHERE\s+(.*?);\s*SELECT\s+\w+\s+FROM\s+@\w+\s*;",
                m => string.Format("UPDATE {0} SET {1} WHERE ctid IN (SELECT ctid FROM {0} WHERE {3} ORDER BY {2} LIMIT 1) RETURNING {2}",
                    m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value),
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"\b(\w+)\.\.(\w)", "$1.$2");
            sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,", "dateadd('$1',", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bCAST\s*\(\s*(-?\d+)\s+as\s+DATETIME\s*\)",
                "(timestamp '1900-01-01' + ($1) * interval '1 day')", RegexOptions.IgnoreCase);

            Match top;
            while ((top = Regex.Match(sql, @"\bTOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase)).Success)
            {
                string n = top.Groups[1].Success ? top.Groups[1].Value : top.Groups[2].Value;
                var rest = new StringBuilder(sql.Substring(top.Index + top.Length));
                int depth = 0, end = 0;
                for (; end < rest.Length; end++)
                {
                    char c = rest[end];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ';' && depth == 0) break;
                }
                rest.Insert(end, " LIMIT " + n);
                sql = sql.Substring(0, top.Index) + rest;
            }
            return sql;
        }
    }
}

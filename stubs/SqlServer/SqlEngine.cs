// 替身：代替 Microsoft SQL Server 执行 T-SQL。把本项目发出的 T-SQL 改写成 SQLite 的语句，在 SQLite 文件中执行，
// 结果列的类型按 SQL Server 的列声明类型给出（int -> Int32、bit -> Boolean、datetime -> DateTime 等）。
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    class Column
    {
        public string Name;
        public string Declared;
        public TdsType Type;
    }

    class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// 一个连接的 SQLite 会话
    /// </summary>
    partial class SqlEngine : IDisposable
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly SQLiteConnection db;
        private bool inTransaction;
        private long transactionId;

        public SqlEngine(string file)
        {
            db = new SQLiteConnection("Data Source=" + file + ";Default Timeout=30");
            db.Open();
            Exec("PRAGMA journal_mode=WAL");
            //CheckTable、CheckColumn 查询的 sysobjects、syscolumns，取自 SQLite 自己的表结构
            Exec("CREATE TEMP VIEW sysobjects AS SELECT name AS id, name, CASE type WHEN 'table' THEN 'u' ELSE type END AS type FROM sqlite_master");
            // Here id is the table name as text, whereas SQL Server's sysobjects and syscolumns
            // use a numeric object id. Both views use the name, so joining them on id still
            // matches.
            Exec("CREATE TEMP VIEW syscolumns AS SELECT m.name AS id, c.name AS name FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type='table'");
        }

        public void Dispose()
        {
            Reset();
            db.Dispose();
        }

        public void Reset()
        {
            if (inTransaction) End(false);
        }

        public byte[] Begin()
        {
            // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so another
            // connection's write transaction waits here. SQL Server locks only the rows or pages
            // it touches.
            Exec("BEGIN IMMEDIATE");
            inTransaction = true;
            return BitConverter.GetBytes(++transactionId);
        }

        public byte[] End(bool commit)
        {
            if (inTransaction) Exec(commit ? "COMMIT" : "ROLLBACK");
            inTransaction = false;
            return BitConverter.GetBytes(transactionId);
        }

        private void Exec(string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行一个 SQL 批处理（prms 不为 null 时是 sp_executesql）
        /// </summary>
        public void Batch(string sql, Dictionary<string, object> prms, TdsWriter w)
        {
            byte token = (byte)(prms == null ? 0xFD : 0xFF);
            int status = 0;
            try
            {
                if (prms == null && BulkQuery(sql, w)) return;
                if (Regex.IsMatch(sql, @"^\s*DECLARE\s", Opt))
                {
                    Script(sql, w, token);
                }
                else
                {
                    foreach (string stmt in Split(sql))
                    {
                        Statement(Translate(stmt), prms ?? new Dictionary<string, object>(), w, token);
                    }
                }
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                status = 2;
            }
            if (prms == null)
            {
                w.Done(0xFD, status, 0, 0);
            }
            else
            {
                w.Byte(0x79);
                w.Int(status == 0 ? 0 : -6);
                w.Done(0xFE, status, 0xE0, 0);
            }
        }

        /// <summary>
        /// 执行一条语句，写出结果集或受影响的行数
        /// </summary>
        private void Statement(string sql, Dictionary<string, object> prms, TdsWriter w, byte token)
        {
            if (sql.Trim() == "") return;
            Match into = Regex.Match(sql, @"^\s*SELECT\s+(.*?)\s+INTO\s+(\[[^\]]+\]|\S+)\s+(FROM\s.*)$", Opt);
            if (into.Success)
            {
                w.Done(token, 0x11, 0xC3, SelectInto("SELECT " + into.Groups[1].Value + " " + into.Groups[3].Value, into.Groups[2].Value, prms));
                return;
            }
            ResultSet rs = SysColumns(sql);
            if (rs == null)
            {
                using (SQLiteCommand cmd = Command(sql, prms))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        bool counted = Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\s", Opt);
                        w.Done(token, counted ? 0x11 : 0x01, 0xC3, counted ? reader.RecordsAffected : 0);
                        return;
                    }
                    rs = Read(reader);
                }
            }
            w.Result(rs);
            w.Done(token, 0x11, 0xC1, rs.Rows.Count);
        }

        private SQLiteCommand Command(string sql, Dictionary<string, object> prms)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, db);
            foreach (KeyValuePair<string, object> p in prms)
            {
                if (Regex.IsMatch(sql, Regex.Escape(p.Key) + @"(?![\w@#$])", RegexOptions.IgnoreCase))
                {
                    cmd.Parameters.AddWithValue(p.Key, Bind(p.Value));
                }
            }
            return cmd;
        }

        /// <summary>
        /// 绑定到 SQLite 的值：decimal 以浮点数绑定，与 NUMERIC 列比较时按数值比较
        /// </summary>
        private static object Bind(object v)
        {
            // Decimal parameters become doubles, so values needing more than about 15 significant
            // digits compare approximately here, while SQL Server compares decimals exactly.
            return v is decimal ? (object)Convert.ToDouble(v) : v;
        }

        /// <summary>
        /// SELECT … INTO 表：按源列的声明类型建表，再插入查询结果
        /// </summary>
        private long SelectInto(string select, string table, Dictionary<string, object> prms)
        {
            ResultSet rs;
            using (SQLiteCommand cmd = Command(select, prms))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                rs = Read(reader);
            }
            if (!table.StartsWith("[")) table = "[" + table + "]";
            StringBuilder create = new StringBuilder("CREATE TABLE " + table + " (");
            StringBuilder insert = new StringBuilder("INSERT INTO " + table + " VALUES (");
            for (int i = 0; i < rs.Columns.Count; i++)
            {
                create.Append((i > 0 ? "," : "") + "[" + rs.Columns[i].Name + "] " + rs.Columns[i].Declared);
                insert.Append((i > 0 ? "," : "") + "@p" + i);
            }
            Exec(create.Append(")").ToString());
            foreach (object[] row in rs.Rows)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(insert.ToString() + ")", db))
                {
                    for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("@p" + i, Bind(row[i]));
                    cmd.ExecuteNonQuery();
                }
            }
            return rs.Rows.Count;
        }

        /// <summary>
        /// 读取结果集，列类型取自列的声明类型（表达式列按值推断）
        /// </summary>
        private static ResultSet Read(SQLiteDataReader reader)
        {
            ResultSet rs = new ResultSet();
            List<object[]> raw = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    object v;
                    try
                    {
                        v = reader.GetValue(i);
                    }
                    catch (Exception)
                    {
                        v = reader.GetString(i);
                    }
                    row[i] = v is DBNull ? null : v;
                }
                raw.Add(row);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = reader.GetDataTypeName(i) ?? "";
                Column c = new Column { Name = reader.GetName(i), Declared = declared };
                c.Type = MapType(declared, raw, i);
                if (c.Declared == "") c.Declared = SqlName(c.Type);
                rs.Columns.Add(c);
            }
            foreach (object[] row in raw)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = ToTds(rs.Columns[i].Type, row[i]);
                }
                rs.Rows.Add(row);
            }
            return rs;
        }

        /// <summary>
        /// SQL Server 类型名 -> TDS 类型
        /// </summary>
        public static TdsType MapType(string declared, List<object[]> rows, int col)
        {
            string name = Regex.Replace(declared.ToLowerInvariant(), @"\s*\(.*$", "").Trim();
            Match args = Regex.Match(declared, @"\(\s*(\d+)\s*(?:,\s*(\d+))?\s*\)");
            switch (name)
            {
                case "int": case "integer": case "smallint": case "tinyint":
                    foreach (object[] r in rows)
                        if (r[col] != null && (Convert.ToInt64(r[col]) > int.MaxValue || Convert.ToInt64(r[col]) < int.MinValue)) return new TdsType { Code = 0x26, Length = 8 };
                    return new TdsType { Code = 0x26, Length = 4 };
                case "bigint": return new TdsType { Code = 0x26, Length = 8 };
                case "bit": case "boolean": return new TdsType { Code = 0x68, Length = 1 };
                case "datetime": case "smalldatetime": case "date": case "datetime2": return new TdsType { Code = 0x6F, Length = 8 };
                case "float": case "real": case "double": return new TdsType { Code = 0x6D, Length = 8 };
                case "decimal": case "numeric": case "money": case "smallmoney":
                    int scale = args.Success && args.Groups[2].Success ? int.Parse(args.Groups[2].Value) : name.Contains("money") ? 4 : -1;
                    if (scale < 0)
                    {
                        scale = 0;
                        foreach (object[] r in rows)
                            if (r[col] != null) scale = Math.Max(scale, (decimal.GetBits(Convert.ToDecimal(r[col], CultureInfo.InvariantCulture))[3] >> 16) & 0xFF);
                    }
                    return new TdsType { Code = 0x6A, Length = 17, Precision = 38, Scale = (byte)scale };
                case "image": case "varbinary": case "binary": case "blob":
                    return new TdsType { Code = 0xA5, Length = Longest(rows, col) > 8000 ? 0xFFFF : 8000 };
                case "":
                    foreach (object[] r in rows)
                    {
                        if (r[col] is long || r[col] is int) return MapType("int", rows, col);
                        if (r[col] is double) return MapType("float", rows, col);
                        if (r[col] is byte[]) return MapType("varbinary", rows, col);
                        if (r[col] != null) break;
                    }
                    break;
            }
            return new TdsType { Code = 0xE7, Length = Longest(rows, col) > 4000 ? 0xFFFF : 8000 };
        }

        private static int Longest(List<object[]> rows, int col)
        {
            int max = 0;
            foreach (object[] r in rows)
            {
                if (r[col] is byte[]) max = Math.Max(max, ((byte[])r[col]).Length);
                else if (r[col] != null) max = Math.Max(max, Convert.ToString(r[col], CultureInfo.InvariantCulture).Length);
            }
            return max;
        }

        private static string SqlName(TdsType t)
        {
            switch (t.Code)
            {
                case 0x26: return t.Length == 4 ? "int" : "bigint";
                case 0x68: return "bit";
                case 0x6F: return "datetime";
                case 0x6D: return "float";
                case 0x6A: return "decimal(38," + t.Scale + ")";
                case 0xA5: return "varbinary";
                default: return "nvarchar";
            }
        }

        /// <summary>
        /// 把 SQLite 的值转换成 TDS 类型对应的 .NET 类型
        /// </summary>
        public static object ToTds(TdsType t, object v)
        {
            if (v == null || v is DBNull) return null;
            IFormatProvider inv = CultureInfo.InvariantCulture;
            switch (t.Code)
            {
                case 0x26: return t.Length == 4 ? (object)Convert.ToInt32(v, inv) : Convert.ToInt64(v, inv);
                case 0x68: return v is string ? ((string)v == "1" || ((string)v).ToLower() == "true") : Convert.ToBoolean(v, inv);
                case 0x6F: return Convert.ToDateTime(v, inv);
                case 0x6D: return Convert.ToDouble(v, inv);
                case 0x6A: return Convert.ToDecimal(v, inv);
                case 0xA5: return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default: return v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv) : Convert.ToString(v, inv);
            }
        }

        /// <summary>
        /// 按不在引号和方括号中的分号拆分语句
        /// </summary>
        private static List<string> Split(string sql)
        {
            List<string> list = new List<string>();
            StringBuilder sb = new StringBuilder();
            char quote = '\0';
            foreach (char ch in sql)
            {
                if (quote != '\0')
                {
                    if (ch == quote) quote = '\0';
                }
                else if (ch == '\'') quote = '\'';
                else if (ch == '[') quote = ']';
                else if (ch == ';')
                {
                    list.Add(sb.ToString());
                    sb.Length = 0;
                    continue;
                }
                sb.Append(ch);
            }
            list.Add(sb.ToString());
            return list;
        }

        /// <summary>
        /// 把本项目写的 T-SQL 改写成 SQLite 语句
        /// </summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", Opt);
            sql = Regex.Replace(sql, @"(?<![\[\w#.])##(\w+)", "[##$1]");
            // last_insert_rowid() gives the rowid of the connection's latest insert into any
            // table, with no scope limit, and comes back as an integer column. SQL Server's
            // SCOPE_IDENTITY returns numeric(38,0).
            sql = Regex.Replace(sql, @"SCOPE_IDENTITY\(\)", "last_insert_rowid()", Opt);
            // The seed and increment are dropped: AUTOINCREMENT keys start at 1 and step by 1,
            // whatever IDENTITY(seed, step) asked for.
            sql = Regex.Replace(sql, @"\b(big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?(\s+(NON)?CLUSTERED)?", "INTEGER PRIMARY KEY AUTOINCREMENT", Opt);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", Opt);
            // Only a leading SELECT TOP n, with or without parentheses, becomes LIMIT n. TOP
            // inside a subquery or with PERCENT reaches SQLite unchanged, and SQLite has no TOP.
            Match top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s+\(?\s*(\d+)\s*\)?\s+(.*?)\s*$", Opt);
            if (top.Success) sql = top.Groups[1].Value + top.Groups[3].Value + " LIMIT " + top.Groups[2].Value;
            return sql;
        }
    }
}

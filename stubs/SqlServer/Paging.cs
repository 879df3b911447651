// 替身：代替 Microsoft SQL Server。PageHelper 的分页批处理（DECLARE、SET、IF、Set Rowcount、变量赋值的 Select）、
// getColumnType 对 sys.columns 的查询，以及 SqlBulkCopy（DataTableToTmpTable）的批量导入。
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    partial class SqlEngine
    {
        private string bulkTable;

        /// <summary>
        /// 逐行解释 PageHelper 的分页批处理，变量作为参数交给 SQLite
        /// </summary>
        private void Script(string sql, TdsWriter w, byte token)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            long rowcount = 0;
            bool skip = false;
            foreach (string raw in sql.Split('\n'))
            {
                string line = raw.Trim();
                if (line == "") continue;
                // A false IF skips only the next non-empty line, whereas in SQL Server IF governs
                // the next statement, which may be a BEGIN…END block spanning many lines;
                // statements are likewise told apart only by line breaks here.
                if (skip)
                {
                    skip = false;
                    continue;
                }
                Match m;
                if ((m = Regex.Match(line, @"^DECLARE\s+(@\w+)", Opt)).Success)
                {
                    vars[m.Groups[1].Value] = DBNull.Value;
                }
                else if ((m = Regex.Match(line, @"^SET\s+(@\w+)\s*=\s*(.+)$", Opt)).Success)
                {
                    vars[m.Groups[1].Value] = Scalar("SELECT " + m.Groups[2].Value, vars);
                }
                else if ((m = Regex.Match(line, @"^IF\s*\((.+)\)$", Opt)).Success)
                {
                    skip = Convert.ToInt64(Scalar("SELECT CASE WHEN " + m.Groups[1].Value + " THEN 1 ELSE 0 END", vars)) == 0;
                }
                else if ((m = Regex.Match(line, @"^SET\s+ROWCOUNT\s+(\S+)$", Opt)).Success)
                {
                    rowcount = Convert.ToInt64(Scalar("SELECT " + m.Groups[1].Value, vars));
                }
                else if ((m = Regex.Match(line, @"^SELECT\s+((?:@\w+\s*=\s*[^,]+?\s*,\s*)*@\w+\s*=\s*.+?)\s+(FROM\s.*)$", Opt)).Success)
                {
                    Assign(m.Groups[1].Value, m.Groups[2].Value, rowcount, vars);
                }
                else
                {
                    Statement(Translate(line) + (rowcount > 0 ? " LIMIT " + rowcount : ""), vars, w, token);
                }
            }
        }

        private object Scalar(string sql, Dictionary<string, object> vars)
        {
            using (SQLiteCommand cmd = Command(sql, vars))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Select @a=列1,@b=列2 from …：取行数限制内的最后一行给变量赋值
        /// </summary>
        private void Assign(string assignments, string from, long rowcount, Dictionary<string, object> vars)
        {
            List<string> names = new List<string>();
            List<string> exprs = new List<string>();
            foreach (Match a in Regex.Matches(assignments, @"(@\w+)\s*=\s*([^,]+)"))
            {
                names.Add(a.Groups[1].Value);
                exprs.Add(a.Groups[2].Value.Trim());
            }
            string sql = Translate("SELECT " + string.Join(",", exprs.ToArray()) + " " + from) + (rowcount > 0 ? " LIMIT " + rowcount : "");
            using (SQLiteCommand cmd = Command(sql, vars))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    for (int i = 0; i < names.Count; i++) vars[names[i]] = reader.GetValue(i);
                }
            }
        }

        /// <summary>
        /// getColumnType：sys.columns / sys.types 按 OBJECT_ID('表') 与列名查询，取自 SQLite 的列声明类型
        /// </summary>
        private ResultSet SysColumns(string sql)
        {
            Match m = Regex.Match(sql, @"\bsys\.columns\b.*OBJECT_ID\('(?:[^']*\.)?\[?([^'.\]]+)\]?'\).*\.name\s*=\s*'([^']*)'", Opt);
            if (!m.Success) return null;
            ResultSet rs = new ResultSet();
            foreach (string name in new[] { "xtype", "max_length", "precision", "scale" })
            {
                rs.Columns.Add(new Column { Name = name, Type = name == "xtype" ? new TdsType { Code = 0xE7, Length = 8000 } : new TdsType { Code = 0x26, Length = 4 } });
            }
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT type FROM pragma_table_info(@t) WHERE name=@c", db))
            {
                cmd.Parameters.AddWithValue("@t", m.Groups[1].Value);
                cmd.Parameters.AddWithValue("@c", m.Groups[2].Value);
                object type = cmd.ExecuteScalar();
                if (type == null) return rs;
                Match t = Regex.Match(type.ToString(), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
                string xtype = t.Groups[1].Value.ToLowerInvariant() == "integer" ? "int" : t.Groups[1].Value.ToLowerInvariant();
                int size = t.Groups[2].Success ? int.Parse(t.Groups[2].Value) : 0;
                int scale = t.Groups[3].Success ? int.Parse(t.Groups[3].Value) : 0;
                bool number = xtype == "decimal" || xtype == "numeric";
                // max_length is the declared length as written, so nvarchar(50) gives 50 where SQL
                // Server reports 100 bytes, and decimal or numeric always gives 17 where SQL
                // Server gives 5, 9, 13 or 17 depending on precision.
                rs.Rows.Add(new object[] { xtype, number ? 17 : size, number ? size : 0, scale });
            }
            return rs;
        }

        /// <summary>
        /// SqlBulkCopy 的第一个批处理：@@trancount、目标表的列（无行）、各列的排序规则
        /// </summary>
        private bool BulkQuery(string sql, TdsWriter w)
        {
            Match m = Regex.Match(sql, @"SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(.+?)\s+SET\s+FMTONLY\s+OFF", Opt);
            Match insert = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+)", Opt);
            if (insert.Success)
            {
                bulkTable = insert.Groups[1].Value.Trim('[', ']');
                w.Done(0xFD, 0, 0, 0);
                return true;
            }
            if (!m.Success) return false;
            ResultSet count = new ResultSet();
            count.Columns.Add(new Column { Name = "", Type = new TdsType { Code = 0x26, Length = 4 } });
            // @@trancount is only ever 0 or 1 here, while SQL Server reports the nesting depth of
            // open transactions.
            count.Rows.Add(new object[] { inTransaction ? 1 : 0 });
            w.Result(count);
            w.Done(0xFD, 0x11, 0xC1, 1);
            ResultSet meta;
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM [" + m.Groups[1].Value.Trim('[', ']') + "] LIMIT 0", db))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                meta = Read(reader);
            }
            w.Result(meta);
            w.Done(0xFD, 0x11, 0xC1, 0);
            ResultSet collations = new ResultSet();
            collations.Columns.Add(new Column { Name = "colid", Type = new TdsType { Code = 0x26, Length = 4 } });
            collations.Columns.Add(new Column { Name = "name", Type = new TdsType { Code = 0xE7, Length = 8000 } });
            collations.Columns.Add(new Column { Name = "tds_collation", Type = new TdsType { Code = 0xA5, Length = 8000 } });
            collations.Columns.Add(new Column { Name = "collation_name", Type = new TdsType { Code = 0xE7, Length = 8000 } });
            for (int i = 0; i < meta.Columns.Count; i++)
            {
                // tds_collation and collation_name are always null, while SQL Server fills them in
                // for character columns.
                collations.Rows.Add(new object[] { i + 1, meta.Columns[i].Name, null, null });
            }
            w.Result(collations);
            w.Done(0xFD, 0, 0xC1, meta.Columns.Count);
            return true;
        }

        /// <summary>
        /// 批量导入消息：COLMETADATA 与各 ROW，插入 insert bulk 所指的表
        /// </summary>
        public void BulkLoad(TdsReader r, TdsWriter w)
        {
            long rows = 0;
            try
            {
                r.Byte();
                int count = r.UShort();
                List<TdsType> types = new List<TdsType>();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    r.Int();
                    r.UShort();
                    types.Add(r.TypeInfo());
                    names.Append((i > 0 ? "," : "") + "[" + r.Unicode(r.Byte()) + "]");
                    values.Append((i > 0 ? "," : "") + "@p" + i);
                }
                string insert = "INSERT INTO [" + bulkTable + "] (" + names + ") VALUES (" + values + ")";
                while (!r.End && r.Byte() == 0xD1)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(insert, db))
                    {
                        for (int i = 0; i < count; i++)
                        {
                            cmd.Parameters.AddWithValue("@p" + i, Bind(r.Value(types[i])));
                        }
                        cmd.ExecuteNonQuery();
                    }
                    rows++;
                }
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                w.Done(0xFD, 2, 0, 0);
                return;
            }
            w.Done(0xFD, 0x10, 0xC3, rows);
        }
    }
}

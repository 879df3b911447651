/*
 * Runs SQL text or caller-built SqlCommand objects against SQL Server through one lazily created
 * SqlConnection and an optional SqlTransaction, with parameters from SqlParameterList. Each
 * Execute overload opens the connection on demand, enlists its command in the pending transaction
 * if there is one, runs it, and calls Dispose in a finally block. Dispose releases the connection
 * only when no transaction is pending and IsAutoClose is true. Setting IsAutoClose to false or
 * opening a transaction therefore lets several calls share one open connection, and Close releases
 * it unconditionally. Helper queries built on these methods check for tables, columns and matching
 * rows through the system catalog and parameterized SQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvnoLin.SqlClient
{
    public class SQLHelper
    {
        /// <summary>
        /// Shared by every method; GetConnection and Open create it on demand, and Dispose and
        /// Close set it back to null.
        /// </summary>
        private SqlConnection connection;
        /// <summary>
        /// Non-null only between BeginTransaction and its commit or rollback; while it is set,
        /// Dispose leaves the connection open.
        /// </summary>
        private SqlTransaction transaction;
        /// <summary>
        /// Read only when a new SqlConnection is built, so a change made while a connection object
        /// exists applies after that object is released.
        /// </summary>
        public string connectionString = string.Empty;
        /// <summary>
        /// 执行操作后 是否自动关闭连接
        /// </summary>
        public bool IsAutoClose = true;

        public SQLHelper()
        {
            // Copies Config.ConnectionString once; later changes to it don't affect this instance.
            connectionString = Config.ConnectionString;
        }
        public SQLHelper(string ConnectionString)
        {
            connectionString = ConnectionString;
        }
        
        /// <summary>
        /// 打开连接
        /// </summary>
        public void Open()
        {
            if (connection == null)
            {
                connection = new SqlConnection(connectionString);
            }
            // Opening only when not already open lets Open run at the start of every Execute call
            // without failing on a connection left open by a transaction or by IsAutoClose being
            // false.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// 获取连接对象
        /// </summary>
        public SqlConnection GetConnection()
        {
            // Creates the connection but does not open it. After Dispose or Close nulls the field,
            // the next call builds a new object, so a reference obtained earlier is no longer the
            // one this helper uses.
            if (connection == null)
            {
                connection = new SqlConnection(connectionString);
            }
            return connection;
        }

        /// <summary>
        /// 开始一个事务。
        /// </summary>
        public void BeginTransaction()
        {
            Open();
            // A second call while a transaction is pending keeps the existing one; transactions
            // are not nested.
            if (transaction == null)
            {
                transaction = connection.BeginTransaction();
            }
        }

        /// <summary>
        /// 事务提交命令
        /// </summary>
        public void CommitTransaction()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                // Clearing the field first is required for the following Dispose to close the
                // connection; that close still depends on IsAutoClose.
                transaction = null;
                Dispose();
            }
        }

        /// <summary>
        /// 事务回滚
        /// </summary>
        public void RollbackTransaction()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction.Dispose();
                transaction = null;
                Dispose();
            }
        }
        /// <summary>
        /// 释放连接
        /// </summary>
        public void Dispose()
        {
            // All three conditions must hold: a pending transaction, or IsAutoClose set to false,
            // keeps the connection open for later calls, and a null connection has nothing to
            // release.
            if (transaction == null && IsAutoClose && connection != null)
            {
                connection.Close();
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// 释放连接
        /// </summary>
        public void Close()
        {
            // Unlike Dispose, ignores IsAutoClose and the transaction field and closes whenever a
            // connection exists, which is how a caller ends a session kept open with IsAutoClose
            // false.
            if (connection != null)
            {
                connection.Close();
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// 非查询方法，不返回结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// 非查询方法，不返回结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="list">SQL参数集合</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuery(string sql, SqlParameterList list)
        {
            try
            {
                Open();
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            cmd.Parameters.Add(list.GetParameter(i));
                        }
                    }
                    // Enlisting is required here: SqlClient refuses to run a command on a
                    // connection with a pending local transaction unless the command carries that
                    // transaction.
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }
                    // The row count is taken before the finally block runs Dispose, so the
                    // connection is still open while the statement executes.
                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// 非查询方法，不返回结果集
        /// </summary>
        /// <param name="cmd">命令对象</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuery(SqlCommand cmd)
        {
            try
            {
                Open();               
                // The caller's command is pointed at this helper's connection, replacing whatever
                // connection it had; the command itself isn't disposed here, so the caller keeps
                // ownership of it.
                cmd.Connection = connection;
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>object</returns>
        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null);
        }

        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="list">SQL参数集合</param>
        /// <returns>单个值</returns>
        public object ExecuteScalar(string sql, SqlParameterList list)
        {
            object res = null;
            try
            {
                Open();
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            cmd.Parameters.Add(list.GetParameter(i));
                        }
                    }
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }
                    // Returns the first column of the first row, null for an empty result, or
                    // DBNull for a database NULL.
                    res = cmd.ExecuteScalar();
                }
            }
            finally
            {
                Dispose();
            }
            return res;
        }

        /// <summary>
        /// 返回一个简单的结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataSet</returns>
        public DataSet ExecuteDataset(string sql)
        {
            return ExecuteDataset(sql, null);
        }

        /// <summary>
        /// 返回一个简单的结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="list">SQL参数集合</param>
        /// <returns>DataSet</returns>
        public DataSet ExecuteDataset(string sql, SqlParameterList list)
        {
            DataSet ds = new DataSet();
            try
            {
                Open();
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            cmd.Parameters.Add(list.GetParameter(i));
                        }
                    }
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Fill adds one DataTable per result set; the connection is already open,
                        // so Fill leaves it open for Dispose to handle.
                        da.Fill(ds);
                    }
                }
            }
            finally
            {
                Dispose();
            }
            return ds;
        }

        /// <summary>
        /// 返回表对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteDataTable(string sql)
        {
            return ExecuteDataTable(sql, null);
        }

        /// <summary>
        /// 返回表对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="list">SQL参数集合</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteDataTable(string sql, SqlParameterList list)
        {
            DataTable dt = new DataTable();
            try
            {
                Open();
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            cmd.Parameters.Add(list.GetParameter(i));
                        }
                    }
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Only the first result set is loaded into the table.
                        da.Fill(dt);
                    }
                }
            }
            finally
            {
                Dispose();
            }
            return dt;
        }

        /// <summary>
        /// 返回表对象
        /// </summary>
        /// <param name="cmd">命令对象</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteDataTable(SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            try
            {
                Open();
                // As with the command overload of ExecuteNonQuery, the caller's command is rebound
                // to this connection and left undisposed.
                cmd.Connection = connection;
                if (transaction != null)
                {
                    cmd.Transaction = transaction;
                }
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            finally
            {
                Dispose();
            }
            return dt;
        }

        /// <summary>
        /// 返回一个自定义的Temp表名
        /// </summary>
        /// <returns>临时表名</returns>
        public string GetTempTable()
        {
            string tempTbName = "##";
            // Appends the GUID's 32 hex digits, with hyphens removed, to the ## prefix that SQL
            // Server uses for global temporary tables, giving a 34-character name that is fresh on
            // each call.
            tempTbName += Guid.NewGuid().ToString().Replace("-", "");
            return tempTbName;
        }

        /// <summary>
        /// 删除临时表
        /// </summary>
        /// <param name="TbName">表名称</param>
        public void DropTempTable(string TbName)
        {
            // A null name becomes empty, and each ']' is doubled so the whole name stays one
            // bracketed identifier; for example, a]b becomes [a]]b].
            this.ExecuteNonQuery("Drop Table [" + (TbName ?? string.Empty).Replace("]", "]]") + "]");
        }

        /// <summary>
        /// 判断类表中是否存在当前列名
        /// </summary>
        /// <param name="colName">列名称</param>
        /// <param name="tabName">表名称</param>
        /// <returns>是否存在</returns>
        public bool CheckColumn(string colName, string tabName)
        {
            // Joins sysobjects to syscolumns on object id and counts the columns named colName on
            // an object named tabName; both names are passed as parameters.
            string sql = "SELECT COUNT(B.[id]) FROM [sysobjects] A INNER JOIN [syscolumns] B ON A.[id]  = B.[id] \r\n";
            sql += "WHERE A.name = @tabName AND B.name = @colName";
            SqlParameterList list = new SqlParameterList();
            list.Add("@tabName", tabName);
            list.Add("@colName", colName);
            // Convert.ToInt32 turns the scalar COUNT result into an int; any count above zero
            // means the column exists.
            int n = Convert.ToInt32(this.ExecuteScalar(sql, list));
            return (n > 0);
        }

        /// <summary>
        /// 检查是否存在指定的记录信息
        /// </summary>
        /// <param name="TabName">表名称</param>
        /// <param name="ColName">列名称</param>
        /// <param name="Data">条件</param>
        /// <returns>返回是否存在</returns>
        public bool CheckHasData(string TabName, string ColName, string Data)
        {
            // Table and column names can't be parameters, so they are bracketed with each ']'
            // doubled; both must be non-null because Replace is called on them directly.
            string sql = "SELECT COUNT(*) FROM [" + TabName.Replace("]", "]]") + "] ";
            sql += "WHERE [" + ColName.Replace("]", "]]") + "] = @Data";
            SqlParameterList list = new SqlParameterList();
            // A null Data is replaced by an empty string, so the comparison is against '' rather
            // than NULL.
            list.Add("@Data", Data ?? string.Empty);
            int n = Convert.ToInt32(this.ExecuteScalar(sql, list));
            return (n > 0);
        }
        /// <summary>
        /// 检查表是否存在
        /// </summary>
        /// <param name="TbName">表名称</param>
        /// <returns>是否存在</returns>
        public bool CheckTable(string TbName)
        {
            SqlParameterList list = new SqlParameterList();
            list.Add("@TbName", TbName ?? string.Empty);
            // type='u' limits the lookup in sysobjects to user tables; the name is bound as a
            // parameter, with null turned into an empty string.
            DataTable dt = this.ExecuteDataTable("select name from sysobjects where name=@TbName and type='u'", list);
            // Exactly one row is required: no match returns false, and so does more than one.
            if (dt.Rows.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

/*
 * Runs SQL text against SQLite through one lazily created SQLiteConnection and an optional
 * SQLiteTransaction, with parameters from SqLiteParameterList. Each Execute overload opens the
 * connection when it is closed, copies the list's parameters into a new command, enlists that
 * command in the pending transaction if there is one, runs it, and calls Dispose in a finally
 * block. Dispose closes the connection only when no transaction is pending. Statements issued
 * between BeginTransaction and CommitTransaction or RollbackTransaction therefore share one open
 * connection, while each call outside a transaction opens and closes its own.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace EvnoLin.SqlClient
{
    public class SQLiteHelper
    {
        /// <summary>
        /// Built by Open from connectionString and nulled by Dispose, so each release forces a new
        /// connection object on the next Open.
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Set only between BeginTransaction and its commit or rollback; its presence keeps Dispose
        /// from closing the connection.
        /// </summary>
        private SQLiteTransaction transaction;
        public string connectionString = string.Empty;

        /// <summary>
        /// 创建默认连接SQLiteHelper对象
        /// </summary>
        public SQLiteHelper()
        {
            // Copies Config.ConnectionString once; later changes to it don't reach this instance.
            connectionString = Config.ConnectionString;
        }
        /// <summary>
        /// 创建一个SQliteHelper对象
        /// </summary>
        /// <param name="ConnectionString">自定义连接字符串</param>
        public SQLiteHelper(string ConnectionString)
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
                connection = new SQLiteConnection(connectionString);
            }
            // Open is called only from the Closed state, so repeated calls from BeginTransaction
            // and the Execute overloads reuse a connection that is already open.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// 开始一个事务。
        /// </summary>
        public void BeginTransaction()
        {
            Open();
            // While a transaction is pending, another call keeps the existing one instead of
            // starting a second.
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
                // Clearing the field before Dispose is what allows Dispose to close the connection
                // afterward.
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
            // Leaves the connection open while a transaction is pending, so later statements can
            // still join it; with no connection there is nothing to do.
            if (transaction == null && connection != null)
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
        public void ExecuteNonQuery(string sql)
        {
            ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// 非查询方法，不返回结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="list">SQL参数集合</param>
        public void ExecuteNonQuery(string sql, SqLiteParameterList list)
        {
            try
            {
                Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                {
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            cmd.Parameters.Add(list.GetParameter(i));
                        }
                    }
                    // The pending transaction is assigned so the statement becomes part of it and
                    // commits or rolls back with the rest.
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }
                    // The affected-row count is discarded, since this overload returns nothing.
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs on success and on failure, releasing the connection unless a transaction is
                // pending.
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
        public object ExecuteScalar(string sql, SqLiteParameterList list)
        {
            object res = null;
            try
            {
                Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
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
                    // Yields the first column of the first row, null when no rows come back, or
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
        public DataSet ExecuteDataset(string sql, SqLiteParameterList list)
        {
            DataSet ds = new DataSet();
            try
            {
                Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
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
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                    {
                        // One DataTable is added per result set; the connection stays open through
                        // Fill and is closed by Dispose.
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
        public DataTable ExecuteDataTable(string sql, SqLiteParameterList list)
        {
            DataTable dt = new DataTable();
            try
            {
                Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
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
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                    {
                        // Only the first result set goes into the table.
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
        /// Returns ## followed by the 32 hex digits of a new GUID with hyphens removed, 34
        /// characters in total, giving a fresh name on every call.
        /// </summary>
        public string GetTempTable()
        {
            string tempTbName = "##";
            tempTbName += Guid.NewGuid().ToString().Replace("-", "");
            return tempTbName;
        }

        /// <summary>
        /// 删除临时表
        /// </summary>
        /// <param name="TbName">表名称</param>
        public void DropTempTable(string TbName)
        {
            // The name is placed between square brackets as given, and a null name concatenates as
            // an empty string; the statement runs through ExecuteNonQuery, so it joins a pending
            // transaction.
            this.ExecuteNonQuery("Drop Table [" + TbName + "]");
        }
    }
}

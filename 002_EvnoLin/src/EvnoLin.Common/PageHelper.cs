/*
 * Builds and runs SQL Server paging queries from caller-supplied table, column, filter and
 * ordering fragments. The page comes back as a DataTable, as a list of T, or as the name of a temp
 * table filled with that page. Every overload funnels into GetPageListDB or the string-returning
 * GetPageList. Each of those first counts the matching rows (or groups) into TotalRecords and then
 * fetches the page. Page 0 or 1 is read with a plain TOP query; later pages use SET ROWCOUNT to
 * walk past the earlier rows, capture the last sort key and id, and select the next PageSize rows
 * after that key. The Mini_ overloads take a zero-based page index and shift it to the one-based
 * index the other methods expect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;
using EvnoLin.SqlClient;

namespace EvnoLin.Common
{
    /// <summary>
    /// Holds no state; every method is static and works only through the SQLHelper it is given or
    /// creates.
    /// </summary>
    public class PageHelper
    {


        /// <summary>
        /// 迷你分页（不返回总记录数）
        /// </summary>
        /// <returns>返回表的一部分数据</returns>
        public static List<T> Mini_GetPageList<T>(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy)
        {
            // Converts the zero-based index to one-based: 0 becomes 1 and takes the TOP branch,
            // while 2 becomes 3 and skips 40 rows when PageSize is 20.
            PageIndex++;
            BaseDAL dal = new BaseDAL();
            // The page is fetched as a DataTable over a freshly created SQLHelper and then handed
            // to BaseDAL for conversion into a list of T.
            DataTable dt = GetPageList(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy);
            return dal.GetListByDataTable<T>(dt);
        }
        /// <summary>
        /// 迷你分页（不返回总记录数）
        /// </summary>
        /// <returns>返回表的一部分数据</returns>
        public static DataTable Mini_GetPageList(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy)
        {
            // Same zero-to-one-based shift as the generic overload, but the raw DataTable is
            // returned.
            PageIndex++;
            return GetPageList(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy);
        }
        /// <summary>
        /// 迷你分页（不返回总记录数）
        /// </summary>
        /// <returns>返回表的一部分数据</returns>
        public static List<T> Mini_GetPageListDB<T>(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy,SQLHelper sqlHelper)
        {
            // Shift to a one-based index; the caller's sqlHelper is passed through, and
            // GetPageListDB substitutes a new one if it is null.
            PageIndex++;
            BaseDAL dal = new BaseDAL();
            DataTable dt = GetPageListDB(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy,sqlHelper);
            return dal.GetListByDataTable<T>(dt);
        }
        /// <summary>
        /// 迷你分页（不返回总记录数）
        /// </summary>
        /// <returns>返回表的一部分数据</returns>
        public static DataTable Mini_GetPageListDB(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy,SQLHelper sqlHelper)
        {
            PageIndex++;
            return GetPageListDB(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy,sqlHelper);
        }
        /// <summary>
        /// 迷你分页（不返回总记录数）
        /// </summary> 
        /// <returns>返回表的一部分数据</returns>
        public static string Mini_GetPageList(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy,SQLHelper sqlhelper)
        {
            // Shift to a one-based index before the temp-table variant, which writes the page into
            // a table and returns that table's name rather than rows.
            PageIndex++;
            return GetPageList(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy,sqlhelper);
        }


        /// <summary>
        /// (如果分页功能失效，尝试删除 master_pagelist 存储过程 )
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="IdField">标识列</param>
        /// <param name="OrderFiled">排序列－搜索效率会逐次降低，可以考虑和主键合在一起作为排序列，如:ClassId+Id</param>
        /// <param name="OrderType">asc或desc[必需小写]</param>
        /// <param name="Filter">Sql语句中的where条件部分(不包含where)</param>
        /// <param name="PageSize">页面大小</param>
        /// <param name="PageIndex">页面序号</param>
        /// <param name="TotalRecords">共多少记录</param>
        /// <returns>返回表的一部分数据</returns>
        public static List<T> GetPageList<T>(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy)
        {
            BaseDAL dal = new BaseDAL();
            // Unlike the Mini_ overloads, PageIndex here is already one-based, and 0 is treated
            // the same as 1.
            DataTable dt = GetPageList(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy);
            return dal.GetListByDataTable<T>(dt);
        }

        /// <summary>
        /// (如果分页功能失效，尝试删除 master_pagelist 存储过程 )
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="IdField">标识列</param>
        /// <param name="OrderFiled">排序列－搜索效率会逐次降低，可以考虑和主键合在一起作为排序列，如:ClassId+Id</param>
        /// <param name="OrderType">asc或desc[必需小写]</param>
        /// <param name="Filter">Sql语句中的where条件部分(不包含where)</param>
        /// <param name="PageSize">页面大小</param>
        /// <param name="PageIndex">页面序号</param>
        /// <param name="TotalRecords">共多少记录</param>
        /// <returns>返回表的一部分数据</returns>
        public static DataTable GetPageList(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy)
        {
            // A newly created SQLHelper serves both the count query and the page query.
            SQLHelper sqlHelper = new SQLHelper();
            return GetPageListDB(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy,sqlHelper);
        }
        /// <summary>
        /// (如果分页功能失效，尝试删除 master_pagelist 存储过程 )
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="IdField">标识列</param>
        /// <param name="OrderFiled">排序列－搜索效率会逐次降低，可以考虑和主键合在一起作为排序列，如:ClassId+Id</param>
        /// <param name="OrderType">asc或desc[必需小写]</param>
        /// <param name="Filter">Sql语句中的where条件部分(不包含where)</param>
        /// <param name="PageSize">页面大小</param>
        /// <param name="PageIndex">页面序号</param>
        /// <param name="TotalRecords">共多少记录</param>
        /// <returns>返回表的一部分数据</returns>
        public static List<T> GetPageListDB<T>(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy, SQLHelper sqlHelper)
        {
            BaseDAL dal = new BaseDAL();
            // Same as the DataTable overload but runs on the caller's SQLHelper, with the result
            // converted to a list of T.
            DataTable dt = GetPageListDB(TableName, IdField, Fields, OrderFiled, OrderType, Filter, PageSize, PageIndex, ref TotalRecords, GroupBy, sqlHelper);
            return dal.GetListByDataTable<T>(dt);
        }
        /// <summary>
        /// (如果分页功能失效，尝试删除 master_pagelist 存储过程 )
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="IdField">标识列</param>
        /// <param name="OrderFiled">排序列－搜索效率会逐次降低，可以考虑和主键合在一起作为排序列，如:ClassId+Id</param>
        /// <param name="OrderType">asc或desc[必需小写]</param>
        /// <param name="Filter">Sql语句中的where条件部分(不包含where)</param>
        /// <param name="PageSize">页面大小</param>
        /// <param name="PageIndex">页面序号</param>
        /// <param name="TotalRecords">共多少记录</param>
        /// <returns>返回表的一部分数据</returns>
        public static DataTable GetPageListDB(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy, SQLHelper sqlHelper)
        {
            // A null helper is replaced, so callers may pass null to run on a fresh default one.
            if (sqlHelper == null)
            {
                sqlHelper = new SQLHelper();
            }
            StringBuilder sbSql = new StringBuilder();
            sbSql.Length = 0;
            string GroupByStr = "";
            // With grouping, TotalRecords counts groups through a derived table, so 500 matching
            // rows in 12 groups gives 12.
            if (GroupBy != "")
            {
                GroupByStr = " GROUP BY " + GroupBy;
                //分组时共多少记录为分组数
                TotalRecords = DataConverter.ToInt(sqlHelper.ExecuteScalar("SELECT COUNT(*) FROM (SELECT 1 AS C FROM " + TableName + " WHERE 1=1 " + Filter + GroupByStr + ") T"));
            }
            else
            {
                // Filter is appended straight after WHERE 1=1, so a non-empty Filter must begin
                // with a connective such as AND; COUNT(IdField) does not count rows whose IdField
                // is NULL.
                TotalRecords = DataConverter.ToInt(sqlHelper.ExecuteScalar("SELECT COUNT(" + IdField + ") FROM " + TableName + " WHERE 1=1 " + Filter));
            }
            // An empty OrderFiled falls back to the id column, so both the ORDER BY and the key
            // comparison then use IdField alone.
            if (OrderFiled == "")
            {
                OrderFiled = IdField;
            }
            string OrderByFiled = "";
            // When sorting on another column, IdField is added as an ascending tie-breaker so rows
            // with equal sort values keep a fixed order; the page query's id comparison depends on
            // this same tie-break.
            if (IdField != OrderFiled)
            {
                OrderByFiled = "[" + OrderFiled + "] " + OrderType + "," + IdField;
            }
            else
            {
                OrderByFiled = "[" + OrderFiled + "] " + OrderType;
            }
            // The first page needs no skipping, so a single TOP query with the same filter,
            // grouping and order is enough.
            if (PageIndex == 1 || PageIndex == 0)
            {
                return sqlHelper.ExecuteDataTable("SELECT TOP " + PageSize + " " + Fields + " FROM "
                  + TableName + " WHERE 1=1 " + Filter + " " + GroupByStr + " Order by " + OrderByFiled);
            }

            // @ID is declared with the sort column's own SQL type so that comparing the column
            // against it behaves like comparing two column values.
            string colType = getColumnType(TableName, OrderFiled, sqlHelper);
            sbSql.AppendLine("DECLARE @CurrentPage INT");
            sbSql.AppendLine("DECLARE @PageSize INT");
            sbSql.AppendLine("Declare @ID " + colType + " ");
            sbSql.AppendLine("Declare @MoveRecords int ");
            sbSql.AppendLine("DECLARE @TotalRecords int");
            sbSql.AppendLine("DECLARE @IdValue VARCHAR(100)");
            sbSql.AppendLine("SET @CurrentPage=" + PageIndex);
            sbSql.AppendLine("SET @PageSize=" + PageSize);
            sbSql.AppendLine("SET @TotalRecords = " + TotalRecords);
            // Rows to skip before the page: page 3 with PageSize 20 gives (3-1)*20 = 40.
            sbSql.AppendLine("SET @MoveRecords = (@CurrentPage-1)*@PageSize");
            // A skip beyond the total is capped at the total, so the capture query reads every row
            // and the page query starts after the final one.
            sbSql.AppendLine("IF(@MoveRecords>@TotalRecords)");
            sbSql.AppendLine(" SET @MoveRecords = @TotalRecords");
            // SET ROWCOUNT limits the next SELECT to @MoveRecords rows; because that SELECT
            // assigns variables, each row overwrites @ID and @IdValue, leaving the sort value and
            // id of the last skipped row.
            sbSql.AppendLine("Set Rowcount @MoveRecords ");
            if (Filter != "")
            {
                // The ORDER BY here must match the one in the page query, or the captured row
                // would not be the true boundary.
                sbSql.AppendLine("Select @ID=[" + OrderFiled + "],@IdValue=[" + IdField + "] from " + TableName + " WHERE 1=1 " + Filter + GroupByStr + " Order by " + OrderByFiled);
            }
            else
            {
                sbSql.AppendLine("Select @ID=[" + OrderFiled + "],@IdValue=[" + IdField + "] from " + TableName + " " + GroupByStr + " Order by " + OrderByFiled);
            }
            // From here on, the page query is capped at PageSize rows.
            sbSql.AppendLine("Set Rowcount @PageSize");
            // OrderType is compared case-insensitively here, but it is inserted verbatim into the
            // ORDER BY text.
            if (OrderType.ToLower() == "desc")
            {
                // Descending: take smaller sort values, or rows tied with @ID or NULL whose id is
                // greater than @IdValue; Filter follows the closing bracket directly, so it again
                // needs a leading AND.
                sbSql.AppendLine("Select " + Fields + " From " + TableName + " Where ([" + OrderFiled + "] < @ID OR (([" + OrderFiled + "] = @ID OR [" + OrderFiled + "] IS NULL) AND [" + IdField + "] > @IdValue )) " + Filter + GroupByStr + " Order By " + OrderByFiled);
            }
            else
            {
                // Ascending: if the last skipped row had Price 9.5 and Id 41, this selects Price
                // above 9.5, or Price 9.5 or NULL with Id above 41.
                sbSql.AppendLine("Select " + Fields + " From " + TableName + " Where ([" + OrderFiled + "] > @ID OR (([" + OrderFiled + "] = @ID OR [" + OrderFiled + "] IS NULL) AND [" + IdField + "] > @IdValue )) " + Filter + GroupByStr + " Order By " + OrderByFiled);
            }
            // Clears the row limit so later statements in the same session return all their rows.
            sbSql.AppendLine("Set Rowcount 0");
            DataTable dt = sqlHelper.ExecuteDataTable(sbSql.ToString());
            return dt;
        }

        /// <summary>
        /// (如果分页功能失效，尝试删除 master_pagelist 存储过程 )
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="IdField">标识列</param>
        /// <param name="OrderFiled">排序列－搜索效率会逐次降低，可以考虑和主键合在一起作为排序列，如:ClassId+Id</param>
        /// <param name="OrderType">asc或desc[必需小写]</param>
        /// <param name="Filter">Sql语句中的where条件部分(不包含where)</param>
        /// <param name="PageSize">页面大小</param>
        /// <param name="PageIndex">页面序号</param>
        /// <param name="TotalRecords">共多少记录</param>
        /// <returns>返回表的一部分数据</returns>
        public static string GetPageList(string TableName, string IdField, string Fields, string OrderFiled, string OrderType, string Filter, int PageSize, int PageIndex, ref int TotalRecords, string GroupBy, SQLHelper sqlhelper)
        {
            // GetTempTable is called on sqlhelper straight away, so sqlhelper must not be null;
            // the page is written into this table and its name is returned.
            string tempTable = sqlhelper.GetTempTable();
            StringBuilder sbSql = new StringBuilder();
            sbSql.Length = 0;
            string GroupByStr = "";
            // Counting, the default sort column and the ORDER BY text follow the same rules as
            // GetPageListDB.
            if (GroupBy != "")
            {
                GroupByStr = " GROUP BY " + GroupBy;
                //分组时共多少记录为分组数
                TotalRecords = DataConverter.ToInt(sqlhelper.ExecuteScalar("SELECT COUNT(*) FROM (SELECT 1 AS C FROM " + TableName + " WHERE 1=1 " + Filter + GroupByStr + ") T"));
            }
            else
            {
                TotalRecords = DataConverter.ToInt(sqlhelper.ExecuteScalar("SELECT COUNT(" + IdField + ") FROM " + TableName + " WHERE 1=1 " + Filter));
            }
            if (OrderFiled == "")
            {
                OrderFiled = IdField;
            }
            string OrderByFiled = "";
            if (IdField != OrderFiled)
            {
                OrderByFiled = "[" + OrderFiled + "] " + OrderType + "," + IdField;
            }
            else
            {
                OrderByFiled = "[" + OrderFiled + "] " + OrderType;
            }
            // First page: the TOP query is written into the temp table, and since SELECT INTO
            // creates the table, no table of that name may exist yet.
            if (PageIndex == 1 || PageIndex == 0)
            {
                sqlhelper.ExecuteNonQuery("SELECT TOP " + PageSize + " " + Fields + " INTO " +
                    tempTable + " FROM "
                  + TableName + " WHERE 1=1 " + Filter + " " + GroupByStr + " Order by " + OrderByFiled);
                return tempTable;
            }
            // Later pages build the same ROWCOUNT batch as GetPageListDB; only the final SELECT
            // differs, writing INTO the temp table.
            string colType = getColumnType(TableName, OrderFiled, sqlhelper);
            sbSql.AppendLine("DECLARE @CurrentPage INT");
            sbSql.AppendLine("DECLARE @PageSize INT");
            sbSql.AppendLine("Declare @ID " + colType + " ");
            sbSql.AppendLine("Declare @MoveRecords int ");
            sbSql.AppendLine("DECLARE @TotalRecords int");
            sbSql.AppendLine("DECLARE @IdValue VARCHAR(100)");
            sbSql.AppendLine("SET @CurrentPage=" + PageIndex);
            sbSql.AppendLine("SET @PageSize=" + PageSize);
            sbSql.AppendLine("SET @TotalRecords = " + TotalRecords);
            sbSql.AppendLine("SET @MoveRecords = (@CurrentPage-1)*@PageSize");
            sbSql.AppendLine("IF(@MoveRecords>@TotalRecords)");
            sbSql.AppendLine(" SET @MoveRecords = @TotalRecords");
            sbSql.AppendLine("Set Rowcount @MoveRecords ");
            if (Filter != "")
            {
                sbSql.AppendLine("Select @ID=[" + OrderFiled + "],@IdValue=[" + IdField + "] from " + TableName + " WHERE 1=1 " + Filter + GroupByStr + " Order by " + OrderByFiled);
            }
            else
            {
                sbSql.AppendLine("Select @ID=[" + OrderFiled + "],@IdValue=[" + IdField + "] from " + TableName + " " + GroupByStr + " Order by " + OrderByFiled);
            }
            sbSql.AppendLine("Set Rowcount @PageSize");
            if (OrderType.ToLower() == "desc")
            {
                sbSql.AppendLine("Select " + Fields + " INTO ["+ tempTable+"] From " + TableName + " Where ([" + OrderFiled + "] < @ID OR (([" + OrderFiled + "] = @ID OR [" + OrderFiled + "] IS NULL) AND [" + IdField + "] > @IdValue )) " + Filter + GroupByStr + " Order By " + OrderByFiled);
            }
            else
            {
                sbSql.AppendLine("Select " + Fields + " INTO ["+ tempTable+"] From " + TableName + " Where ([" + OrderFiled + "] > @ID OR (([" + OrderFiled + "] = @ID OR [" + OrderFiled + "] IS NULL) AND [" + IdField + "] > @IdValue )) " + Filter + GroupByStr + " Order By " + OrderByFiled);
            }
            sbSql.AppendLine("Set Rowcount 0");
            // Run as a non-query; the rows stay in the temp table whose name is returned.
            sqlhelper.ExecuteNonQuery(sbSql.ToString());
            return tempTable;
        }


        private static string getColumnType(string TableName, string OrderFiled, SQLHelper sqlhelper)
        {
            string dbo = "";
            string dbo2 = "";
            // Names starting with ## are global temp tables in tempdb, so both the catalog views
            // and OBJECT_ID are pointed at tempdb.
            if (TableName.StartsWith("##"))
            {
                dbo = "tempdb.";
                dbo2 = "tempdb..";
            }
            // A dotted name uses its first segment as the database for sys.columns and sys.types,
            // and OBJECT_ID gets the name as given; for example, Shop.dbo.Orders reads
            // Shop.sys.columns with OBJECT_ID('Shop.dbo.Orders').
            if (TableName.Contains("."))
            {
                dbo = TableName.Split('.')[0] + ".";
                dbo2 = "";
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT B.[name] as xtype,A.max_length,A.precision,A.scale ");
            sb.AppendLine("FROM "+dbo+"sys.columns A");
            // Matching user_type_id as well as system_type_id yields the column's declared type
            // name, including alias types.
            sb.AppendLine("INNER JOIN "+dbo+"sys.types B ON A.system_type_id=B.system_type_id AND A.user_type_id=B.user_type_id");
            // Single quotes in the table and column names are doubled so they stay inside the
            // string literals.
            sb.AppendLine("Where A.object_id=OBJECT_ID('" + (dbo2 + TableName).Replace("'", "''") + "') AND A.name='" + (OrderFiled ?? "").Replace("'", "''") + "'");
            DataTable dt = sqlhelper.ExecuteDataTable(sb.ToString());
            if (dt.Rows.Count > 0)
            {
                string xtype = dt.Rows[0]["xtype"].ToString();
                // Sized types get their size appended, so max_length 50 gives varchar(50) and
                // precision 18 with scale 2 gives decimal(18,2); other types such as int or
                // datetime are used by name.
                switch (xtype.ToLower())
                {
                    case "varchar":
                        return "varchar(" + dt.Rows[0]["max_length"].ToString() + ")";
                    case "nvarchar":
                        return "nvarchar(" + dt.Rows[0]["max_length"].ToString() + ")";
                    case "char":
                        return "char(" + dt.Rows[0]["max_length"].ToString() + ")";
                    case "decimal":
                        return xtype + "(" + dt.Rows[0]["precision"].ToString() + "," + dt.Rows[0]["scale"].ToString() + ")";
                    case "numeric":
                        return xtype + "(" + dt.Rows[0]["precision"].ToString() + "," + dt.Rows[0]["scale"].ToString() + ")";
                    default:
                        return dt.Rows[0]["xtype"].ToString();
                }

            }
            // With no matching column in the catalog, the result falls back to plain varchar.
            return "varchar";
        }
    }
}

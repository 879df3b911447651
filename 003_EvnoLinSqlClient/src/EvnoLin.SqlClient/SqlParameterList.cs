using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace EvnoLin.SqlClient
{
    /// <summary>
    /// Ordered list. The helpers copy parameters onto a command in index order, and each parameter
    /// can sit in only one command's collection at a time.
    /// </summary>
    public class SqlParameterList
    {
        //参数集合
        private List<SqlParameter> List;

        /// <summary>
        /// 初始化SQL参数集合
        /// </summary>
        public SqlParameterList()
        {
            List = new List<SqlParameter>();
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        public void Add(string parameterName, object value)
        {
            // Because value is typed object, a literal 0 reaches this value constructor, not the
            // SqlDbType one.
            SqlParameter sqlParam = new SqlParameter(parameterName, value);
            List.Add(sqlParam);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        public void Add(string parameterName, object value, SqlDbType sqlDbType)
        {
            // The type is fixed first; assigning Value afterwards does not change it.
            SqlParameter sqlParam = new SqlParameter(parameterName, sqlDbType);
            sqlParam.Value = value;
            List.Add(sqlParam);
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        /// <param name="size">参数大小</param>
        public void Add(string parameterName, object value, SqlDbType sqlDbType, int size)
        {
            // Size limits the length sent for string and binary values.
            SqlParameter sqlParam = new SqlParameter(parameterName, sqlDbType, size);
            sqlParam.Value = value;
            List.Add(sqlParam);
        }

        /// <summary>
        /// 获取参数数量
        /// </summary>
        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        /// <summary>
        /// 获取指定序号的参数
        /// </summary>
        public SqlParameter GetParameter(int index)
        {
            // Throws ArgumentOutOfRangeException outside 0 to Count-1.
            return List[index];
        }

        /// <summary>
        /// 清空参数列表
        /// </summary>
        public void Clear()
        {
            List.Clear();
        }
    }
}

/*
 * Collects SQLiteParameter objects in insertion order for SQLiteHelper, which reads them back
 * through Count and GetParameter and adds each one to a new command.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace EvnoLin.SqlClient
{
    public class SqLiteParameterList
    {
        //参数集合
        private List<SQLiteParameter> List;

        /// <summary>
        /// 初始化SQL参数集合
        /// </summary>
        public SqLiteParameterList()
        {
            List = new List<SQLiteParameter>();
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        public void Add(string parameterName, object value)
        {
            // Stores the name and value with no explicit DbType.
            SQLiteParameter sqliteParam = new SQLiteParameter(parameterName, value);
            List.Add(sqliteParam);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        public void Add(string parameterName, object value, DbType sqlDbType)
        {
            // The DbType is set by the constructor and the value is assigned separately.
            SQLiteParameter sqliteParam = new SQLiteParameter(parameterName, sqlDbType);
            sqliteParam.Value = value;
            List.Add(sqliteParam);
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        /// <param name="size">参数大小</param>
        public void Add(string parameterName, object value, DbType sqlDbType, int size)
        {
            // The size is passed to the constructor along with the DbType; the value is assigned
            // afterward.
            SQLiteParameter sqliteParam = new SQLiteParameter(parameterName, sqlDbType, size);
            sqliteParam.Value = value;
            List.Add(sqliteParam);
        }

        /// <summary>
        /// 获取参数数量
        /// </summary>
        public int Count
        {
            get
            {
                // SQLiteHelper loops from 0 to Count - 1, so an empty list adds no parameters.
                return List.Count;
            }
        }

        /// <summary>
        /// 获取指定序号的参数
        /// </summary>
        public SQLiteParameter GetParameter(int index)
        {
            // index must lie in 0..Count-1; List throws ArgumentOutOfRangeException otherwise.
            return List[index];
        }

        /// <summary>
        /// 清空参数列表
        /// </summary>
        public void Clear()
        {
            // Empties the list so the instance can be refilled; parameters already added to a
            // command stay there.
            List.Clear();
        }
    }
}

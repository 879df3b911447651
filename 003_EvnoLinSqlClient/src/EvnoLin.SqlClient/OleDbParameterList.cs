using System.Collections.Generic;
using System.Data.OleDb;

namespace EvnoLin.SqlClient
{
    /// <summary>
    /// Ordered list. The helpers copy parameters onto a command in index order, which is the order
    /// OleDb binds them to ? placeholders.
    /// </summary>
    public class OleDbParameterList
    {
        //参数集合
        private List<OleDbParameter> List;

        /// <summary>
        /// 初始化SQL参数集合
        /// </summary>
        public OleDbParameterList()
        {
            List = new List<OleDbParameter>();
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        public void Add(string parameterName, object value)
        {
            // Because value is typed object, a literal 0 reaches this value constructor, not the
            // OleDbType one.
            OleDbParameter oledbParam = new OleDbParameter(parameterName, value);
            List.Add(oledbParam);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        public void Add(string parameterName, object value, OleDbType sqlDbType)
        {
            // The type is fixed first; assigning Value afterwards does not change it.
            OleDbParameter oledbParam = new OleDbParameter(parameterName, sqlDbType);
            oledbParam.Value = value;
            List.Add(oledbParam);
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="sqlDbType">参数类型</param>
        /// <param name="size">参数大小</param>
        public void Add(string parameterName, object value, OleDbType sqlDbType, int size)
        {
            // Size limits the length sent for string and binary values.
            OleDbParameter oledbParam = new OleDbParameter(parameterName, sqlDbType,size);
            oledbParam.Value = value;
            List.Add(oledbParam);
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
        public OleDbParameter GetParameter(int index)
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

// 替身：代替 Microsoft SQL Server。PageHelper 的分页批处理、sys.columns 查询与 SqlBulkCopy 的批量导入。
using System;
using System.Collections.Generic;

namespace SqlServerStub
{
    partial class SqlEngine
    {
        private void Script(string sql, TdsWriter w, byte token)
        {
            throw new NotSupportedException(sql);
        }

        private ResultSet SysColumns(string sql)
        {
            return null;
        }

        public void BulkLoad(TdsReader r, TdsWriter w)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Provides the database connection string: a non-empty value assigned to the public static
 * _ConectionString wins, otherwise the DBConnectionString entry of the application configuration
 * is read on each access.
 */
using System.Configuration;

namespace EvnoLin.SqlClient
{
    public class Config
    {
        public static string _ConectionString;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                if (_ConectionString != null
                    && _ConectionString != "")
                {
                    return _ConectionString;
                }
                else
                {
                    return ConfigurationManager.ConnectionStrings["DBConnectionString"].ConnectionString;
                }
            }
        }

    }
}

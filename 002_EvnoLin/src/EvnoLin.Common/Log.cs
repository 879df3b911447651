/*
 * Appends timestamped entries to a daily log file in the web application's SystemLog folder.
 * Callers reach the single instance through Instance, which creates it on first use. One lock
 * object guards both that creation and every file write, so entries from concurrent requests do
 * not interleave. Any failure while logging is swallowed, so writing a log never throws to the
 * caller.
 */
using System;
using System.Web;

namespace EvnoLin.Common
{  /// <summary>
   /// Log 的摘要说明。
   /// </summary>
    public sealed class Log
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        Log()
        {
        }

        #region 单例模式

        /// <summary>
        /// Shared by Instance and WriteLog, so creating the instance and writing entries both wait
        /// on the same lock.
        /// </summary>
        private static readonly object padlock = new object();

        public void WriteLog(string Title, Exception ex)
        {
            // Logs the exception's full ToString text, which includes the type, message and stack
            // trace.
            WriteLog(Title, ex.ToString());
        }
        /// <summary>
        /// 写Log文件
        /// </summary>
        /// <param name="strMsg">日志信息</param>
        public void WriteLog(string Title, string strMsg)
        {
            try
            {
                // Month and day are not zero-padded, and a new file starts each calendar day.
                string strFileName = "EvnoLin_" + DateTime.Now.Year + "-"
                    + DateTime.Now.Month + "-" + DateTime.Now.Day + ".log";

                // MapPath needs a current HTTP request; outside one this throws, the catch
                // swallows it, and nothing is written.
                string strDirectory = HttpContext.Current.Server.MapPath("~/SystemLog");
                string strPath = strDirectory + "\\" + strFileName;
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(strDirectory + "\\");
                if (!dir.Exists)
                {
                    dir.Create();
                }

                lock (padlock)
                {
                    // Opening, writing and closing all happen inside the lock, so each entry's
                    // title, message and two blank lines stay together.
                    System.IO.StreamWriter streamWriter = System.IO.File.Exists(strPath) ? System.IO.File.AppendText(strPath) : System.IO.File.CreateText(strPath);
                    streamWriter.WriteLine(Title + "-----------------------------------------------------[ " + DateTime.Now.ToString() + " ] ");
                    streamWriter.WriteLine(strMsg);
                    streamWriter.WriteLine(" ");
                    streamWriter.WriteLine(" ");
                    streamWriter.Flush();
                    streamWriter.Close();
                }

            }
            catch
            {//页面不能调用
            }
        }

        /// <summary>
        /// 封装一个静态的实例，让它成为单例 , 这样做你不需要知道任何关于线程安全的知识，你只需要确定你的对象被正确的构造，就可以使用它。
        /// 这种实现模式相当些线程安全的单例，这种模式真正强大的一个地方是它是懒惰的（lazy）， 实例在第一次访问时才被构造。
        /// </summary>
        public static Log Instance
        {
            get
            {
                lock (padlock)
                {
                    if (uniInstance == null)
                    {
                        uniInstance = new Log();
                    }
                    return uniInstance;
                }

            }
        }

        private static Log uniInstance;

        #endregion
    }
}

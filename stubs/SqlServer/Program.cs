// 替身：代替 Microsoft SQL Server。用法：mono SqlServer.exe <端口> <SQLite 数据库文件>
// 在 127.0.0.1 上讲 TDS 协议，把收到的 T-SQL 转成 SQLite 执行。
using System;
using System.Threading;

namespace SqlServerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string file = args.Length > 1 ? args[1] : "EvnoLin.db";
            TdsServer server = new TdsServer(port, file);
            server.Start();
            Console.WriteLine("SQL Server 替身已在 127.0.0.1," + server.Port + " 上运行，数据库文件：" + file);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// 替身：代替服务端的 handler/ClientApi.ashx 和 Update/ 目录。用法：mono ClientApi.exe [端口，默认 8071]
using System;
using System.Threading;

namespace ClientApi
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8071;
            new ClientApiServer(port, AppDomain.CurrentDomain.BaseDirectory).Start();
            Console.WriteLine("ClientApi 替身已在 http://127.0.0.1:" + port + "/ 上运行");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

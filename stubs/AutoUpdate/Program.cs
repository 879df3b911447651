// 替身：代替厂家单独发布的自动更新程序 AutoUpdate.exe（真实的更新器不在此代码中）。
// 它不下载任何更新，只从自己所在的目录带一个参数重新启动 FactoryClient.exe，然后退出。
// 文件版本（AutoUpdate.csproj 的 FileVersion）供 Constants.Update 比较。
using System;
using System.Diagnostics;
using System.IO;

namespace AutoUpdate
{
    static class Program
    {
        static void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(dir, "FactoryClient.exe"), "update");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            Process.Start(info);
        }
    }
}

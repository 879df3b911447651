/*
 * Enforces a single running copy, swaps in a staged updater executable, then either hands control
 * to AutoUpdate.exe and quits or opens the login form. The updater hand-off happens only when the
 * program is not deployed via ClickOnce and was started without arguments.
 */
using System;
using System.Windows.Forms;
using System.Deployment.Application;
using System.Diagnostics;

namespace FactoryClient
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string module = System.Diagnostics.Process.GetCurrentProcess().ProcessName; //获取程序名称
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(module);//获取当前所有指定名称的进程列表
            // When exactly one other process shares this process name (two in total), the user is
            // told it is already running and Main returns before any update work.
            if (proc.Length == 2)
            {
                MessageBox.Show("程序已经运行！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);//提示信息
                Application.Exit();//退出程序
                return; //不再继续执行
            }
            if (System.IO.File.Exists(Application.StartupPath + @"\AutoUpdate1.exe"))
            {
                // AutoUpdate.exe is deleted first because File.Move throws when the destination
                // file already exists.
                System.IO.File.Delete(Application.StartupPath + @"\AutoUpdate.exe");
                System.IO.File.Move(Application.StartupPath + @"\AutoUpdate1.exe", Application.StartupPath + @"\AutoUpdate.exe");
                System.IO.File.Delete(Application.StartupPath + @"\AutoUpdate1.exe");
            }

            // A launch with any argument skips the hand-off and reaches the login form.
            if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed && args.Length == 0)
            {
                Process.Start("AutoUpdate.exe");
                Application.Exit();
            }
            else
            {
                if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    // Runs only for launches that are not network-deployed and carry arguments.
                    Constants.Update();
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmLogin());
            }
        }
    }
}

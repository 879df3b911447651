// 替身：代替 .NET Framework 的 System.Deployment.Application.ApplicationDeployment（ClickOnce 部署信息）。
// Mono 的 System.Deployment.dll 是空的，不含此类型，Program.Main 在 Mono 上无法编译运行。
// 这里只提供 Program 用到的 IsNetworkDeployed：在此运行的程序不是通过 ClickOnce 部署的。
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        /// <summary>
        /// 是否通过 ClickOnce 网络部署
        /// </summary>
        public static bool IsNetworkDeployed
        {
            // Always false, unlike .NET Framework, where a ClickOnce-deployed app gets true.
            get { return false; }
        }
    }
}

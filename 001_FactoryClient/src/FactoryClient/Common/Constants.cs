/*
 * Keeps the external updater program current. Update reads the local AutoUpdate.exe file version
 * as "major.minor.build.private" and fetches the version text published on the server. It
 * downloads the updater over the local file when the two differ. Server paths come from the ApiUrl
 * setting.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace FactoryClient
{
    public class Constants
    {
        /// <summary>
        /// Example: an ApiUrl ending in "/handler/ClientApi.ashx" becomes the same base ending in
        /// "/Update/".
        /// </summary>
        public static string UPDATE_URL = ConfigurationManager.AppSettings["ApiUrl"].Replace("handler/ClientApi.ashx", "Update/");
        public const string UPDATER_EXE_NAME = "AutoUpdate.exe";
        public const string ReleaseConfigFileName = "ReleaseList.xml";//版本更新包列表文件
        public const string REMOTE_UPDATER_VERSION_FILE = "UpdaterVerson.txt";//自动更新程序的版本
        

        public static void Update()
        {
            //检测更新器是否存在，如果不存在，下载更新器
            string fileName = string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, UPDATER_EXE_NAME);
            string currVerson = string.Empty;

            if (File.Exists(fileName))
            {
                System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName);
                currVerson = string.Format("{0}.{1}.{2}.{3}", fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart, fileInfo.FilePrivatePart);
            }

            string latestVerson = getLatestVersion();
            // A missing local file leaves currVerson empty, so any non-empty remote version starts
            // a download; an empty remote answer skips the update.
            if (currVerson == latestVerson || string.IsNullOrEmpty(latestVerson)) return;


            // Download errors are caught and ignored, so they are never reported to the caller.
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadFile(new Uri(string.Format("{0}/{1}", UPDATE_URL, UPDATER_EXE_NAME)), fileName);
            }
            catch
            {
            }
        }

        //获得最新版本
        private static string getLatestVersion()
        {
            string url = string.Format("{0}/{1}", UPDATE_URL, REMOTE_UPDATER_VERSION_FILE);
            return WebDown.DownHtml(url, Encoding.UTF8);
        }
    }
}

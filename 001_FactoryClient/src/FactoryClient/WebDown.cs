/*
 * Downloads a URL's raw bytes through one lazily created, shared WebClient and decodes them with
 * the caller's encoding.
 */
using System;
using System.Net;
using System.Text;

namespace FactoryClient
{
    public class WebDown
    {
        static System.Net.WebClient wc;

        /// <summary>
        /// Creates the client on first use; later calls reuse it and its last Encoding setting.
        /// </summary>
        private static WebClient Getwc()
        {
            if (wc == null)
                wc = new WebClient();
            return wc;
        }

        #region HTTP
        /// <summary>
        /// 获得指定URL的网页内容
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="encoding">编码方式</param>
        /// <returns></returns>
        public static string DownHtml(string url, Encoding encoding)
        {
            try
            {
                Getwc().Encoding = encoding;
                byte[] bHtml = Getwc().DownloadData(url);
                string sHtml = encoding.GetString(bHtml);
                return sHtml;
            }
            catch (System.Exception)
            {
                // Any exception yields an empty string, so callers cannot tell a failure from an
                // empty page.
                return string.Empty;
            }
        }
        #endregion
    }
}

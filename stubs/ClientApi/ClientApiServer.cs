// 替身：代替服务端的 handler/ClientApi.ashx 和 Update/ 目录（真实的服务器在此不可得）。
// 在 127.0.0.1 上用 HttpListener 提供：
//   POST handler/ClientApi.ashx  act=Login：按本目录的 users.json 核对用户编号和密码，返回新令牌、用户与模块列表
//   GET  Update/UpdaterVerson.txt：所提供的 AutoUpdate.exe 的文件版本
//   GET  Update/AutoUpdate.exe：该文件本身
using EvnoLin.Web.Platform.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ClientApi
{
    public class ClientApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        /// <summary>
        /// 在指定端口上提供接口，users.json 与 AutoUpdate.exe 取自 folder
        /// </summary>
        public ClientApiServer(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/");
            string updater = Path.Combine(folder, "AutoUpdate.exe");
            if (ctx.Request.HttpMethod == "POST" && path == "/handler/ClientApi.ashx")
            {
                string body;
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = sr.ReadToEnd();
                }
                Write(ctx, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(JObject.Parse(body)))));
            }
            else if (path == "/Update/UpdaterVerson.txt" && File.Exists(updater))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(updater);
                string version = string.Format("{0}.{1}.{2}.{3}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                Write(ctx, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(version));
            }
            else if (path == "/Update/AutoUpdate.exe" && File.Exists(updater))
            {
                Write(ctx, "application/octet-stream", File.ReadAllBytes(updater));
            }
            else
            {
                ctx.Response.StatusCode = 404;
            }
        }

        private object Answer(JObject req)
        {
            if ((string)req["act"] != "Login")
            {
                return new { result = false, msg = "不支持的操作：" + req["act"] };
            }
            JObject data = req["data"] as JObject;
            string userNo = data == null ? null : (string)data["UserNo"];
            string password = data == null ? null : (string)data["Password"];
            foreach (JObject user in JArray.Parse(File.ReadAllText(Path.Combine(folder, "users.json"), Encoding.UTF8)))
            {
                if ((string)user["UserNo"] == userNo)
                {
                    if ((string)user["Password"] != password)
                    {
                        break;
                    }
                    SysUser sysUser = new SysUser { UserNo = userNo, Token = Guid.NewGuid().ToString("N") };
                    return new { result = true, msg = "登录成功", data = new { User = sysUser, Modules = user["Modules"] } };
                }
            }
            return new { result = false, msg = "用户编号或密码错误" };
        }

        private static void Write(HttpListenerContext ctx, string contentType, byte[] bytes)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

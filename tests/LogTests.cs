/*
 * Runs the example ASP.NET application end to end. The test copies the example's bin folder and
 * ProductCoding.ashx into a temp directory and starts a TdsServer backed by a new SQLite file. It
 * rewrites the ports in Web.config and nginx.conf to free ones, then launches fastcgi-mono-server4
 * and nginx as child processes. It then calls the handler over HTTP and checks both the JSON reply
 * and the daily log file it writes. The finally block stops nginx, kills the FastCGI host and
 * stops the SQL server whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SqlServerStub;
using Xunit;

namespace EvnoLin.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; the listener is stopped again so a child process
        /// can bind that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static Process Run(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        }

        [Fact]
        public void WriteLog_InTheExampleAspNetApplication()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "example", "Web.config"))) root = Path.GetDirectoryName(root);
            string example = Path.Combine(root, "example");
            string app = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            foreach (string f in Directory.GetFiles(Path.Combine(example, "bin"))) File.Copy(f, Path.Combine(app, "bin", Path.GetFileName(f)));
            File.Copy(Path.Combine(example, "ProductCoding.ashx"), Path.Combine(app, "ProductCoding.ashx"));

            // Port 0 makes the server choose its own port, which is read back through sql.Port.
            TdsServer sql = new TdsServer(0, Path.Combine(app, "EvnoLin.db"));
            sql.Start();
            int fcgi = FreePort(), http = FreePort();
            // Only the exact literal addresses are replaced, so they must match the text in the
            // example config files.
            File.WriteAllText(Path.Combine(app, "Web.config"), File.ReadAllText(Path.Combine(example, "Web.config")).Replace("127.0.0.1,14330", "127.0.0.1," + sql.Port));
            File.WriteAllText(Path.Combine(app, "nginx.conf"), File.ReadAllText(Path.Combine(example, "nginx.conf")).Replace("127.0.0.1:8080", "127.0.0.1:" + http).Replace("127.0.0.1:9000", "127.0.0.1:" + fcgi));
            Process host = Run("fastcgi-mono-server4", "/applications=/:" + app + " /socket=tcp:127.0.0.1:" + fcgi);
            // With -p and a trailing slash, nginx resolves its paths under the temp app folder,
            // and -e stderr keeps the error log away from its default location.
            Process nginx = Run("nginx", "-p " + app + "/ -c nginx.conf -e stderr");
            try
            {
                string body = null;
                // The loop makes up to 60 tries 500 ms apart, about 30 seconds, for nginx and the
                // FastCGI host to start; a WebException means they are not ready yet.
                for (int i = 0; i < 60 && body == null; i++)
                {
                    try
                    {
                        // The percent-encoded UserName has to decode to the name asserted in the
                        // JSON below.
                        body = new WebClient { Encoding = Encoding.UTF8 }.DownloadString("http://127.0.0.1:" + http + "/ProductCoding.ashx?ProductId=860009&UserName=%E5%BC%A0%E4%B8%89");
                    }
                    catch (WebException)
                    {
                        Thread.Sleep(500);
                    }
                }
                // If every try failed, body is still null and this assertion fails.
                Assert.Contains("\"ProductId\":\"860009\",\"IMEI\":null,\"ICCID\":null,\"UserName\":\"张三\"", body);
                DateTime now = DateTime.Now;
                // Month and day are not zero-padded here, so the name must match the format of the
                // log writer exactly.
                string log = File.ReadAllText(Path.Combine(app, "SystemLog\\EvnoLin_" + now.Year + "-" + now.Month + "-" + now.Day + ".log"));
                Assert.Contains("保存已用码-----", log);
                // Id=1 is expected because the SQLite database behind the server is new.
                Assert.Contains("Id=1，ProductId=860009", log);
            }
            finally
            {
                // nginx -s stop uses the same prefix and config to find the running master; the
                // wait is capped at 10 seconds so teardown cannot hang.
                Run("nginx", "-p " + app + "/ -c nginx.conf -e stderr -s stop").WaitForExit(10000);
                host.Kill();
                sql.Stop();
            }
        }
    }
}

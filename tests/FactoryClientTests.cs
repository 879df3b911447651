/*
 * Exercises the factory client's login form, self-update and grid binding against a local
 * ClientApiServer. ClientApiFixture copies users.json and AutoUpdate.exe into a fresh temp folder
 * and serves that folder on the port of the ApiUrl app setting, so the client reaches it through
 * its normal configuration. xUnit builds the fixture once and shares it across the class's tests.
 * Each test constructor clears the static ApiClient login state first. The tests drive the forms
 * by finding controls by name and clicking buttons in code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClientApi;
using EvnoLin.Web.Platform.Entity;
using FactoryClient;
using Xunit;

namespace EvnoLin.Tests
{
    /// <summary>
    /// 在 App.config 的 ApiUrl 端口上启动 ClientApi 替身，所提供的文件放在临时目录
    /// </summary>
    public class ClientApiFixture : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each fixture gets its own folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ClientApiServer server;

        public ClientApiFixture()
        {
            Directory.CreateDirectory(Folder);
            // File.Copy throws if either file is missing from the test output directory, so both
            // must be deployed alongside the tests.
            foreach (string name in new[] { "users.json", "AutoUpdate.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Folder, name));
            }
            // Only the port is taken from ApiUrl, so the client's configured address lands on this
            // server without changing App.config.
            server = new ClientApiServer(new Uri(System.Configuration.ConfigurationManager.AppSettings["ApiUrl"]).Port, Folder);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    public class FactoryClientTests : IClassFixture<ClientApiFixture>
    {
        private readonly ClientApiFixture api;

        public FactoryClientTests(ClientApiFixture api)
        {
            this.api = api;
            // LoginUser and moduleList are static and outlive a test, and the login test asserts
            // LoginUser is null after refused attempts.
            ApiClient.LoginUser = null;
            ApiClient.moduleList = null;
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Find searches nested controls too; if no control has the name, indexing [0] throws,
            // and the cast throws if the control is of another type.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// PerformClick runs the login handler synchronously, so the message label already holds
        /// the outcome when it is read back.
        /// </summary>
        static string TryLogin(frmLogin form, string userNo, string password)
        {
            Find<TextBox>(form, "txtUserNo").Text = userNo;
            Find<TextBox>(form, "txtPassword").Text = password;
            Find<Button>(form, "btnLogin").PerformClick();
            return Find<Label>(form, "lblMessage").Text;
        }

        [Fact]
        public void Login_AcceptedOpensMainWindow_RefusedShowsMessage()
        {
            using (frmLogin form = new frmLogin())
            {
                // Button.PerformClick only raises Click when the button can be selected, which
                // needs a visible form; Show also makes the later Visible checks meaningful.
                form.Show();
                // The three refusals cover an empty password, a wrong password and an unknown
                // user; none of them may set LoginUser or hide the form.
                Assert.Equal("请输入用户名和密码！", TryLogin(form, "admin", ""));
                Assert.Equal("用户编号或密码错误", TryLogin(form, "admin", "wrong"));
                Assert.Equal("用户编号或密码错误", TryLogin(form, "nobody", "123456"));
                Assert.Null(ApiClient.LoginUser);
                Assert.True(form.Visible);

                // A successful login clears the message, stores a 32-character token and three
                // modules, hides the login form and opens frmMain.
                Assert.Equal("", TryLogin(form, "admin", "123456"));
                Assert.Equal("admin", ApiClient.LoginUser.UserNo);
                Assert.Equal(32, ApiClient.LoginUser.Token.Length);
                Assert.Equal(3, ApiClient.moduleList.Count);
                Assert.False(form.Visible);
                frmMain main = Application.OpenForms.OfType<frmMain>().Single();
                Assert.Contains("admin", main.Text);
                // The list box shows two entries even though moduleList holds three.
                Assert.Equal(new object[] { "产品赋码", "装箱" }, Find<ListBox>(main, "lstModule").Items.Cast<object>().ToArray());
                // frmMain is not covered by the using block on the login form, so it is disposed
                // here.
                main.Dispose();
            }
        }

        [Fact]
        public void Update_DownloadsUpdaterOnlyWhenVersionDiffers()
        {
            //与 Constants.Update 相同的拼接方式（测试宿主的 BaseDirectory 不带末尾的 /）
            string local = AppDomain.CurrentDomain.BaseDirectory + Constants.UPDATER_EXE_NAME;
            // The bytes in the fixture folder are what a download must reproduce locally.
            byte[] served = File.ReadAllBytes(Path.Combine(api.Folder, Constants.UPDATER_EXE_NAME));
            // Content that differs from the served file makes the first Update visibly replace it.
            File.WriteAllText(local, "旧版本");
            Constants.Update();
            Assert.Equal(served, File.ReadAllBytes(local));

            // A last-write time far in the past that is still there after the second Update shows
            // that the file was not rewritten.
            DateTime old = new DateTime(2000, 1, 1);
            File.SetLastWriteTime(local, old);
            Constants.Update();
            Assert.Equal(old, File.GetLastWriteTime(local));

            File.Delete(local);
            // Nothing listens on loopback port 1, so this checks that DownHtml returns an empty
            // string on a failed connection instead of throwing.
            Assert.Equal("", WebDown.DownHtml("http://127.0.0.1:1/Update/UpdaterVerson.txt", Encoding.UTF8));
        }

        [Fact]
        public void Bangding_ShowsProductCodingsInGrid()
        {
            using (Form form = new Form())
            {
                DataGridView view = new DataGridView();
                // Without this the grid's blank new-row placeholder would count as a third row.
                view.AllowUserToAddRows = false;
                form.Controls.Add(view);
                // The grid sits on a shown form so data binding produces real rows to inspect.
                form.Show();
                List<ProductCoding> list = new List<ProductCoding>
                {
                    new ProductCoding { Id = 1, ProductId = "860000000000001", IsPrint = true },
                    new ProductCoding { Id = 2, ProductId = "860000000000002" }
                };
                SetDataSource.Instance.Bangding(view, list);
                Assert.Equal(2, view.Rows.Count);
                // Ten columns matches the ten ProductCoding fields that the ProductCoding table in
                // SqlServerTests declares.
                Assert.Equal(10, view.Columns.Count);
                Assert.Equal("860000000000002", view.Rows[1].Cells["ProductId"].Value);
                // The first item sets IsPrint to true; the second leaves it at its default.
                Assert.Equal(true, view.Rows[0].Cells["IsPrint"].Value);
            }
        }
    }
}

/*
 * Checks that a user number and password were entered, sends a Login request through ApiClient
 * and, on success, stores the returned user and module list in ApiClient's static members. It then
 * hides this form and opens frmMain, whose constructor reads those members. Any failure keeps this
 * form open with a red message.
 */
using EvnoLin.Web.Platform.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FactoryClient
{
    /// <summary>
    /// 登录窗口
    /// </summary>
    public partial class frmLogin : Form
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            string userNo = txtUserNo.Text.Trim();
            // The password is used exactly as typed, while the user number is trimmed, so spaces
            // count as part of a password.
            string password = txtPassword.Text;
            if (userNo == "" || password == "")
            {
                lblMessage.Text = "请输入用户名和密码！";
                return;
            }
            try
            {
                ApiResponse rsp = ApiClient.DoPost(new ApiRequest { act = "Login", data = new { UserNo = userNo, Password = password } });
                if (!rsp.result)
                {
                    lblMessage.Text = rsp.msg;
                    return;
                }
                // The response data must be a JObject holding User and Modules. A failed cast or a
                // missing key throws into the catch below, so frmMain is not opened.
                JObject data = (JObject)rsp.data;
                ApiClient.LoginUser = data["User"].ToObject<SysUser>();
                ApiClient.moduleList = data["Modules"].ToObject<List<SysModule>>();
            }
            catch (Exception ex)
            {
                lblMessage.Text = "登录失败：" + ex.Message;
                return;
            }
            lblMessage.Text = "";
            this.Hide();
            new frmMain().Show();
        }
    }
}

/*
 * Puts the logged-in user number in the title and lists the names of enabled modules, ordered by
 * ViewOrder, using what frmLogin stored in ApiClient. Closing this window exits the application.
 */
using EvnoLin.Web.Platform.Entity;
using System.Linq;
using System.Windows.Forms;

namespace FactoryClient
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
            this.Text = "FactoryClient - 当前用户：" + ApiClient.LoginUser.UserNo;
            //按ViewOrder列出已启用的模块
            if (ApiClient.moduleList != null)
            {
                // Modules with equal ViewOrder keep their received order, because OrderBy is a
                // stable sort.
                foreach (SysModule module in ApiClient.moduleList.FindAll(m => m.IsEnabled).OrderBy(m => m.ViewOrder))
                {
                    lstModule.Items.Add(module.ModuleName);
                }
            }
        }

        /// <summary>
        /// 关闭主窗口即退出程序
        /// </summary>
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }
    }
}

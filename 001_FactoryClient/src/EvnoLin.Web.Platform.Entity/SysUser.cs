using EvnoLin.SqlClient;

namespace EvnoLin.Web.Platform.Entity
{
    /// <summary>
    /// 系统用户
    /// </summary>
    [PK("UserNo")]
    public class SysUser
    {
        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserNo { get; set; }
        /// <summary>
        /// 登录令牌
        /// </summary>
        public string Token { get; set; }
    }
}

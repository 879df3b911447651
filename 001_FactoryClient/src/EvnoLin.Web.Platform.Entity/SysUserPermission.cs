using EvnoLin.SqlClient;

namespace EvnoLin.Web.Platform.Entity
{
    /// <summary>
    /// 系统自定义权限
    /// </summary>
    [PK("PermissionId", true)]
    public class SysUserPermission
    {
        /// <summary>
        /// 主键,自动创建
        /// </summary>
        public int PermissionId { get; set; }
        /// <summary>
        /// 用户UserNo
        /// </summary>
        public string UserNo { get; set; }
        /// <summary>
        /// 权限组[对应SysUser.PermissionRange]
        /// </summary>
        public int GroupId { get; set; }
    }
}

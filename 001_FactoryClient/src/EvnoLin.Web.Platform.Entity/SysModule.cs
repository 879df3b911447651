using System;
using EvnoLin.SqlClient;

namespace EvnoLin.Web.Platform.Entity
{
    /// <summary>
    /// 系统菜单
    /// </summary>
    [PK("ModuleId")]
    public class SysModule
    {
        /// <summary>
        /// ModuleId
        /// </summary>
        public string ModuleId { get; set; }
        /// <summary>
        /// ModuleName
        /// </summary>
        public string ModuleName { get; set; }
        /// <summary>
        /// 父模块标识
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 等级[0.系统菜单,1.业务菜单,2.按钮]
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// IconCls
        /// </summary>
        public string IconCls { get; set; }
        /// <summary>
        /// ViewOrder
        /// </summary>
        public int ViewOrder { get; set; }
        /// <summary>
        /// IsEnabled
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 是目录
        /// </summary>
        public bool IsDir { get; set; }
        /// <summary>
        /// 菜单路径
        /// </summary>
        public string PagePath { get; set; }
        /// <summary>
        /// Remark
        /// </summary>
        public string Remark { get; set; }
    }
}

using System;
using EvnoLin.SqlClient;

namespace EvnoLin.Web.Platform.Entity
{
    /// <summary>
    /// 已用码
    /// </summary>
    [PK("Id", true)]
    public class ProductCoding
    {
        /// <summary>
        /// ID 自增长
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 产品型号码
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 产品型号名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 机型
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// IMEI
        /// </summary>
        public string ProductId { get; set; }
        /// <summary>
        /// IMEI2
        /// </summary>
        public string IMEI { get; set; }
        /// <summary>
        /// ICCID
        /// </summary>
        public string ICCID { get; set; }
        /// <summary>
        /// 操作用户
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 是否已打印
        /// </summary>
        public bool IsPrint { get; set; }
    }
}

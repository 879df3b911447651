using EvnoLin.SqlClient;

namespace EvnoLin.Web.Platform.Entity
{
    /// <summary>
    /// 箱内明细
    /// </summary>
    [PK("Id", true)]
    public class CartonDetail
    {
        /// <summary>
        /// ID自增长
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 箱码
        /// </summary>
        public string CartonId { get; set; }
        /// <summary>
        /// IMEI
        /// </summary>
        public string ProductId { get; set; }
    }
}

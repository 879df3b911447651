/*
 * Serves one HTTP request against a ProductCoding table. It first creates the table from
 * CreateTable if CheckTable reports it absent. When the request carries a ProductId, it inserts a
 * row with that id, the request's UserName and the current time, and logs the id the insert
 * returned. In every case it ends by writing all rows, ordered by Id ascending, as a JSON array.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using EvnoLin.Common;
using EvnoLin.SqlClient;
using EvnoLin.Web.Platform.Entity;

namespace Example
{
    /// <summary>
    /// 示例：保存一条已用码，返回全部已用码，并写一行日志
    /// </summary>
    public class ProductCodingHandler : IHttpHandler
    {
        /// <summary>
        /// 已用码表
        /// </summary>
        private const string CreateTable = "CREATE TABLE [ProductCoding] ([Id] int IDENTITY(1,1) PRIMARY KEY, [ProductCode] nvarchar(50), [ProductName] nvarchar(50), [Model] nvarchar(50), [ProductId] varchar(50), [IMEI] varchar(50), [ICCID] varchar(50), [UserName] nvarchar(50), [CreateTime] datetime, [IsPrint] bit)";

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            SQLHelper helper = new SQLHelper();
            if (!helper.CheckTable("ProductCoding"))
            {
                helper.ExecuteNonQuery(CreateTable);
            }
            BaseBLL bll = new BaseBLL();
            string productId = context.Request["ProductId"];
            // A missing or empty ProductId skips the insert and the log line, but the full list is
            // still returned.
            if (!string.IsNullOrEmpty(productId))
            {
                ProductCoding coding = new ProductCoding { ProductId = productId, UserName = context.Request["UserName"], CreateTime = DateTime.Now };
                object id = bll.InsertByEntity(coding);
                Log.Instance.WriteLog("保存已用码", "Id=" + id + "，ProductId=" + productId);
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(new JavaScriptSerializer().Serialize(bll.GetAllList<ProductCoding>("Id", "asc")));
        }
    }
}

/*
 * Runs SQLHelper and BaseBLL against the shared SQL server from the SqlServer collection, and each
 * test creates the tables it uses. The SQLHelper test covers typed parameters, null values,
 * SqlCommand overloads, existence checks, error cases and transactions. The BaseBLL tests cover
 * entity insert, lookup, update and delete, master rows with child lists, TryTran rollback, and
 * DataTable conversion. TestMaster and TestDetail carry PK attributes that name their key columns
 * and serve only the master/child test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EvnoLin.SqlClient;
using EvnoLin.Web.Platform.Entity;
using Xunit;

namespace EvnoLin.Tests
{
    /// <summary>
    /// The TestMaster table is created with MasterId as an IDENTITY primary key.
    /// </summary>
    [PK("MasterId", true)]
    public class TestMaster
    {
        public int MasterId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When BaseBLL is called with the flag set to true, this list is written as TestDetail
        /// rows linked by MasterId.
        /// </summary>
        public List<TestDetail> Details { get; set; }
    }

    [PK("DetailId", true)]
    public class TestDetail
    {
        public int DetailId { get; set; }
        public int MasterId { get; set; }
        public string Text { get; set; }
    }

    [Collection("SqlServer")]
    public class SqlServerTests
    {
        /// <summary>
        /// Whole seconds survive SQL datetime's limited precision, so comparisons after a round
        /// trip are exact.
        /// </summary>
        static readonly DateTime Made = new DateTime(2024, 5, 6, 7, 8, 9);

        [Fact]
        public void SQLHelper_CommandsParametersChecksAndTransactions()
        {
            SQLHelper helper = new SQLHelper();
            helper.ExecuteNonQuery("CREATE TABLE [Goods] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50), [Code] varchar(20), [Price] decimal(18,2), [Qty] int, [Made] datetime, [Ok] bit, [Rate] float, [Big] bigint, [Data] varbinary(max))");
            SqlParameterList list = new SqlParameterList();
            list.Add("@Name", "螺丝");
            // This overload fixes the type as VarChar with size 20 instead of inferring it from
            // the value.
            list.Add("@Code", "甲-1", SqlDbType.VarChar, 20);
            list.Add("@Price", 12.5m);
            list.Add("@Qty", 3);
            list.Add("@Made", Made);
            list.Add("@Ok", true);
            // 0.25 is exact as a double, so the float column compares equal later.
            list.Add("@Rate", 0.25);
            list.Add("@Big", 5000000000L);
            list.Add("@Data", new byte[] { 1, 2, 3 });
            string insert = "INSERT INTO [Goods] ([Name],[Code],[Price],[Qty],[Made],[Ok],[Rate],[Big],[Data]) VALUES (@Name,@Code,@Price,@Qty,@Made,@Ok,@Rate,@Big,@Data)";
            Assert.Equal(1, helper.ExecuteNonQuery(insert, list));
            SqlParameterList nulls = new SqlParameterList();
            // Inserting every column as DBNull gives row Id 2 for the null checks below.
            foreach (string p in new[] { "@Name", "@Code", "@Price", "@Qty", "@Made", "@Ok", "@Rate", "@Big", "@Data" }) nulls.Add(p, DBNull.Value);
            Assert.Equal(1, helper.ExecuteNonQuery(insert, nulls));
            // The UPDATE has no WHERE, so it touches both rows and returns 2.
            Assert.Equal(2, helper.ExecuteNonQuery("UPDATE [Goods] SET [Qty]=1"));

            SqlParameterList byName = new SqlParameterList();
            byName.Add("@Name", "螺丝");
            Assert.Equal(1, Convert.ToInt32(helper.ExecuteScalar("SELECT COUNT(*) FROM [Goods] WHERE [Name]=@Name", byName)));
            byName = new SqlParameterList();
            byName.Add("@Name", "螺丝");
            DataRow row = helper.ExecuteDataTable("SELECT * FROM [Goods] WHERE [Name]=@Name", byName).Rows[0];
            Assert.Equal(1, row["Id"]);
            Assert.Equal("甲-1", row["Code"]);
            Assert.Equal(12.5m, row["Price"]);
            Assert.Equal(Made, row["Made"]);
            Assert.Equal(true, row["Ok"]);
            Assert.Equal(0.25, row["Rate"]);
            Assert.Equal(5000000000L, row["Big"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, row["Data"]);
            // A null parameter list is accepted.
            DataRow empty = helper.ExecuteDataset("SELECT * FROM [Goods] WHERE [Id]=2", null).Tables[0].Rows[0];
            Assert.Equal(DBNull.Value, empty["Name"]);
            Assert.Equal(DBNull.Value, empty["Made"]);

            // The command is built without a connection, and the helper runs it on its own.
            SqlCommand cmd = new SqlCommand("DELETE [Goods] WHERE [Id]=@Id");
            cmd.Parameters.AddWithValue("@Id", 2);
            Assert.Equal(1, helper.ExecuteNonQuery(cmd));
            Assert.Single(helper.ExecuteDataTable(new SqlCommand("SELECT [Id] FROM [Goods]")).Rows);

            Assert.True(helper.CheckTable("Goods"));
            Assert.False(helper.CheckTable("NoSuchTable"));
            Assert.True(helper.CheckColumn("Price", "Goods"));
            Assert.False(helper.CheckColumn("Nope", "Goods"));
            Assert.True(helper.CheckHasData("Goods", "Name", "螺丝"));
            Assert.False(helper.CheckHasData("Goods", "Name", "螺母"));
            // A failing query surfaces as SqlException rather than a false result.
            Assert.Throws<SqlException>(() => helper.ExecuteNonQuery("SELECT * FROM [NoSuchTable]"));
            Assert.Throws<SqlException>(() => helper.CheckHasData("NoSuchTable", "Name", "螺丝"));
            // Nothing listens on port 1, and Connect Timeout=1 keeps the failure quick; the check
            // methods throw rather than return false.
            SQLHelper down = new SQLHelper("Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=1");
            Assert.Throws<SqlException>(() => down.CheckTable("Goods"));
            Assert.Throws<SqlException>(() => down.CheckColumn("Price", "Goods"));

            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO [Goods] ([Name]) VALUES ('提交')");
            helper.CommitTransaction();
            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO [Goods] ([Name]) VALUES ('回滚')");
            helper.RollbackTransaction();
            // Row 2 was deleted earlier, the committed insert stays and the rolled-back one is
            // gone.
            Assert.Equal(new object[] { "螺丝", "提交" }, Array.ConvertAll(helper.ExecuteDataTable("SELECT [Name] FROM [Goods] ORDER BY [Id]").Select(), r => r[0]));
        }

        /// <summary>
        /// IMEI is derived from the given value, so "860001" gives "860001-2".
        /// </summary>
        static ProductCoding Coding(string imei, string user, bool printed)
        {
            return new ProductCoding { ProductCode = "P01", ProductName = "手机", Model = "M1", ProductId = imei, IMEI = imei + "-2", ICCID = "8986", UserName = user, CreateTime = Made, IsPrint = printed };
        }

        [Fact]
        public void BaseBLL_InsertGetUpdateDeleteEntities()
        {
            SQLHelper helper = new SQLHelper();
            helper.ExecuteNonQuery("CREATE TABLE [ProductCoding] ([Id] int IDENTITY(1,1) PRIMARY KEY, [ProductCode] nvarchar(50), [ProductName] nvarchar(50), [Model] nvarchar(50), [ProductId] varchar(50), [IMEI] varchar(50), [ICCID] varchar(50), [UserName] nvarchar(50), [CreateTime] datetime, [IsPrint] bit)");
            helper.ExecuteNonQuery("CREATE TABLE [CartonDetail] ([Id] int IDENTITY(1,1) PRIMARY KEY, [CartonId] varchar(50), [ProductId] varchar(50))");
            BaseBLL bll = new BaseBLL();
            // InsertByEntity returns the new identity; the fresh table makes these 1, 2 and 3.
            Assert.Equal(1, Convert.ToInt32(bll.InsertByEntity(Coding("860001", "张三", true))));
            Assert.Equal(2, Convert.ToInt32(bll.InsertByEntity(Coding("860002", "张三", false), true)));
            Assert.Equal(3, Convert.ToInt32(bll.InsertByEntity(Coding("860003", "李四", false))));

            ProductCoding first = bll.GetEntityById<ProductCoding>("1");
            Assert.Equal(1, first.Id);
            Assert.Equal("P01", first.ProductCode);
            Assert.Equal("手机", first.ProductName);
            Assert.Equal("M1", first.Model);
            Assert.Equal("860001", first.ProductId);
            Assert.Equal("860001-2", first.IMEI);
            Assert.Equal("8986", first.ICCID);
            Assert.Equal("张三", first.UserName);
            Assert.Equal(Made, first.CreateTime);
            Assert.True(first.IsPrint);
            Assert.Equal(2, bll.GetEntityByField<ProductCoding>("ProductId", "860002").Id);
            Assert.Null(bll.GetEntityByField<ProductCoding>("ProductId", "none"));
            // List filters are appended starting with AND.
            Assert.Equal(new[] { 2, 3 }, bll.GetListByFilter<ProductCoding>("AND [IsPrint]=0").ConvertAll(p => p.Id).ToArray());
            Assert.Equal(2, bll.GetListByField<ProductCoding>("UserName", "张三").Count);
            Assert.Equal(new[] { 3, 2, 1 }, bll.GetAllList<ProductCoding>("Id", "desc").ConvertAll(p => p.Id).ToArray());
            Assert.Equal(3, bll.GetEntityFirst<ProductCoding>("Id", "desc").Id);
            // Only row 2 belongs to 张三 and is not printed.
            Assert.Equal(2, bll.GetEntityFirst<ProductCoding>("Id", "asc", "AND [UserName]='张三' AND [IsPrint]=0").Id);

            first.UserName = "王五";
            // With no field given, the update matches on the entity's key Id.
            bll.UpdateByEntity(first);
            Assert.Equal("王五", bll.GetEntityById<ProductCoding>("1").UserName);
            ProductCoding byField = Coding("860003", "赵六", true);
            // The update matches on ProductId 860003, so row 3 receives 赵六 and IsPrint true.
            bll.UpdateByEntity(byField, false, "ProductId", "860003", new SQLHelper());
            Assert.Equal("赵六", bll.GetEntityById<ProductCoding>("3").UserName);
            ProductCoding second = bll.GetEntityById<ProductCoding>("2");
            second.UserName = "孙七";
            bll.UpdateByEntity(second, false, "Id", "2", new SQLHelper());
            Assert.Equal(new[] { "王五", "孙七", "赵六" }, bll.GetAllList<ProductCoding>("Id", "asc").ConvertAll(p => p.UserName).ToArray());

            bll.DeleteByEntity(first);
            // A missing row comes back as an empty entity with Id 0, unlike GetEntityByField,
            // which returned null above.
            Assert.Equal(0, bll.GetEntityById<ProductCoding>("1").Id);
            // This filter carries its own WHERE. It removes row 3, which is printed after the
            // update above, and row 1 is already gone, which leaves only 2.
            bll.DeleteByFilter("ProductCoding", "WHERE [IsPrint]=1");
            Assert.Equal(new[] { 2 }, bll.GetAllList<ProductCoding>("Id", "asc").ConvertAll(p => p.Id).ToArray());

            bll.InsertByEntity(new CartonDetail { CartonId = "C1", ProductId = "860002" });
            bll.InsertByEntity(new CartonDetail { CartonId = "C1", ProductId = "860004" });
            // Every row whose CartonId equals C1 is deleted, both of them here.
            bll.DeleteById("CartonDetail", "CartonId", "C1");
            Assert.Empty(bll.GetAllList<CartonDetail>("Id", "asc"));
        }

        [Fact]
        public void BaseBLL_MasterWithChildList()
        {
            SQLHelper helper = new SQLHelper();
            helper.ExecuteNonQuery("CREATE TABLE [TestMaster] ([MasterId] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50))");
            helper.ExecuteNonQuery("CREATE TABLE [TestDetail] ([DetailId] int IDENTITY(1,1) PRIMARY KEY, [MasterId] int, [Text] nvarchar(50))");
            BaseBLL bll = new BaseBLL();
            TestMaster master = new TestMaster { Name = "箱1", Details = new List<TestDetail> { new TestDetail { Text = "甲" }, new TestDetail { Text = "乙" } } };
            // With the flag set, each detail is inserted with MasterId set to the new master id.
            int id = Convert.ToInt32(bll.InsertByEntity(master, true));
            Assert.Equal(new[] { "甲", "乙" }, bll.GetListByField<TestDetail>("MasterId", id.ToString()).ConvertAll(d => d.Text).ToArray());

            master.MasterId = id;
            master.Name = "箱2";
            master.Details = new List<TestDetail> { new TestDetail { Text = "丙" } };
            // The update replaces the child rows: 甲 and 乙 are removed and 丙 is inserted.
            bll.UpdateByEntity(master, true);
            Assert.Equal("箱2", bll.GetEntityById<TestMaster>(id.ToString()).Name);
            Assert.Equal(new[] { "丙" }, bll.GetListByField<TestDetail>("MasterId", id.ToString()).ConvertAll(d => d.Text).ToArray());
            master.Details = new List<TestDetail>();
            // An empty list removes every child row.
            bll.UpdateByEntity(master, true);
            Assert.Empty(bll.GetListByField<TestDetail>("MasterId", id.ToString()));
        }

        [Fact]
        public void BaseBLL_TryTranNullEntityAndDataTableRoundTrip()
        {
            new SQLHelper().ExecuteNonQuery("CREATE TABLE [TestTran] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50))");
            BaseBLL bll = new BaseBLL();
            // TryTran rethrows the exception after rolling back, so the 回滚 insert is discarded.
            Assert.Throws<InvalidOperationException>(() => bll.TryTran((h, dal) =>
            {
                h.ExecuteNonQuery("INSERT INTO [TestTran] ([Name]) VALUES ('回滚')");
                throw new InvalidOperationException("失败");
            }));
            bll.TryTran((h, dal) => h.ExecuteNonQuery("INSERT INTO [TestTran] ([Name]) VALUES ('提交')"));
            Assert.Equal("提交", new SQLHelper().ExecuteScalar("SELECT [Name] FROM [TestTran]"));
            Assert.Equal(1, Convert.ToInt32(new SQLHelper().ExecuteScalar("SELECT COUNT(*) FROM [TestTran]")));

            // A null entity raises a plain Exception with this message.
            Assert.Equal("保存的数据不能为Null", Assert.Throws<Exception>(() => bll.InsertByEntity(null)).Message);

            List<ProductCoding> list = new List<ProductCoding> { Coding("1", "甲", true), Coding("2", null, false) };
            // CreateTime becomes a DateTime column and a null string becomes DBNull.
            DataTable dt = bll.ConvertToDataTable(list);
            Assert.Equal(typeof(DateTime), dt.Columns["CreateTime"].DataType);
            Assert.Equal(DBNull.Value, dt.Rows[1]["UserName"]);
            // Converting back turns DBNull into null.
            List<ProductCoding> back = bll.GetListByDataTable<ProductCoding>(dt);
            Assert.Equal("2", back[1].ProductId);
            Assert.Null(back[1].UserName);
            Assert.True(back[0].IsPrint);
            Assert.Equal(Made, back[0].CreateTime);
            // A long Id column is converted to int, and ProductCoding fields with no matching
            // column are left at their defaults.
            DataTable wide = new DataTable();
            wide.Columns.Add("Id", typeof(long));
            wide.Rows.Add(7L);
            Assert.Equal(7, bll.GetListByDataTable<ProductCoding>(wide)[0].Id);
        }
    }
}

/*
 * Covers SQLiteHelper against a throwaway database file, and the rule for choosing Config's
 * connection string. Membership in the SqlServer collection keeps this class from running in
 * parallel with the other classes that read or set Config._ConectionString.
 */
using System;
using System.Data;
using System.IO;
using EvnoLin.SqlClient;
using Xunit;

namespace EvnoLin.Tests
{
    [Collection("SqlServer")]
    public class SqlClientTests
    {
        [Fact]
        public void SQLiteHelper_CommandsTransactionsAndTempTables()
        {
            // A GUID-named file gives each run an empty database.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            SQLiteHelper helper = new SQLiteHelper("Data Source=" + file);
            helper.ExecuteNonQuery("CREATE TABLE [Item] ([Id] INTEGER PRIMARY KEY, [Name] varchar(20))");
            SqLiteParameterList list = new SqLiteParameterList();
            list.Add("@Name", "甲");
            helper.ExecuteNonQuery("INSERT INTO [Item] ([Name]) VALUES (@Name)", list);
            // The same parameter list serves a second command, and SQLite's COUNT comes back as a
            // long.
            Assert.Equal(1L, helper.ExecuteScalar("SELECT COUNT(*) FROM [Item] WHERE [Name]=@Name", list));
            Assert.Equal("甲", helper.ExecuteDataTable("SELECT [Name] FROM [Item]").Rows[0]["Name"]);
            Assert.Single(helper.ExecuteDataset("SELECT * FROM [Item]", null).Tables[0].Rows);

            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO [Item] ([Name]) VALUES ('乙')");
            // The committed 乙 stays and the rolled-back 丙 does not, which leaves 2 rows.
            helper.CommitTransaction();
            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO [Item] ([Name]) VALUES ('丙')");
            helper.RollbackTransaction();
            Assert.Equal(2L, helper.ExecuteScalar("SELECT COUNT(*) FROM [Item]"));

            // The temp name carries the same "##" prefix as SQL Server, and sqlite_master is
            // queried below to confirm that it was dropped.
            string tmp = helper.GetTempTable();
            Assert.StartsWith("##", tmp);
            helper.ExecuteNonQuery("CREATE TABLE [" + tmp + "] ([A] int)");
            helper.DropTempTable(tmp);
            Assert.Equal(0L, helper.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE name='" + tmp + "'"));
        }

        [Fact]
        public void Config_ConnectionString_OverrideElseAppConfig()
        {
            // The collection fixture has set this field for the other tests, so it is saved here
            // and restored in finally.
            string before = Config._ConectionString;
            try
            {
                // An empty override falls back to the App.config value, which names the EvnoLin
                // catalog.
                Config._ConectionString = "";
                Assert.Contains("Initial Catalog=EvnoLin", Config.ConnectionString);
                // A non-empty override is returned unchanged.
                Config._ConectionString = "Data Source=override";
                Assert.Equal("Data Source=override", Config.ConnectionString);
            }
            finally
            {
                Config._ConectionString = before;
            }
        }
    }
}

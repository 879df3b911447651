/*
 * Checks PageHelper paging against a LINQ model of the same 25 rows. The constructor seeds
 * [PageItem] only once, because xUnit builds a new class instance for every test while the
 * SqlServer collection shares one database. Expected pages come from sorting Items the way the SQL
 * should sort them, with a page size of 10. The tests cover the DataTable, generic list and "Mini"
 * variants, grouped queries, and overloads that write the page into a temp table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvnoLin.Common;
using EvnoLin.SqlClient;
using Xunit;

namespace EvnoLin.Tests
{
    public class PageItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Score { get; set; }
        public DateTime Made { get; set; }
    }

    [Collection("SqlServer")]
    public class PagingTests
    {
        /// <summary>
        /// Score is i*7%10, so i=1..3 give 7, 4, 1 and every digit repeats; Made cycles through
        /// five days. The repeated values create ties in the sort.
        /// </summary>
        static readonly List<PageItem> Items = Enumerable.Range(1, 25).Select(i => new PageItem { Id = i, Name = "项" + i, Score = i * 7 % 10, Made = new DateTime(2024, 1, 1).AddDays(i % 5) }).ToList();
        /// <summary>
        /// The IDENTITY values match Items index + 1 only if the 25 rows are inserted once and in
        /// order, which this static flag ensures.
        /// </summary>
        static bool created;

        public PagingTests()
        {
            if (created) return;
            created = true;
            SQLHelper helper = new SQLHelper();
            helper.ExecuteNonQuery("CREATE TABLE [PageItem] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50), [Score] int, [Made] datetime)");
            foreach (PageItem item in Items)
            {
                SqlParameterList list = new SqlParameterList();
                list.Add("@Name", item.Name);
                list.Add("@Score", item.Score);
                list.Add("@Made", item.Made);
                helper.ExecuteNonQuery("INSERT INTO [PageItem] ([Name],[Score],[Made]) VALUES (@Name,@Score,@Made)", list);
            }
        }

        static int[] Ids(DataTable dt)
        {
            // The cast assumes the Id column comes back as int.
            return dt.Rows.Cast<DataRow>().Select(r => (int)r["Id"]).ToArray();
        }

        static int[] Expected(IEnumerable<PageItem> ordered, int page)
        {
            // Pages are 1-based here: page 3 skips 20 rows and takes 10, which gives ids 21..25.
            return ordered.Skip((page - 1) * 10).Take(10).Select(p => p.Id).ToArray();
        }

        [Theory]
        [InlineData("Id", "asc", "")]
        [InlineData("Id", "desc", "")]
        [InlineData("Score", "asc", "")]
        [InlineData("Made", "desc", "")]
        [InlineData("Score", "desc", " AND [Score]>3")]
        public void GetPageList_FirstMiddleAndLastPages(string order, string type, string filter)
        {
            // This is the LINQ form of the " AND [Score]>3" filter passed to PageHelper.
            IEnumerable<PageItem> rows = Items.Where(p => filter == "" || p.Score > 3);
            Func<PageItem, object> key = p => order == "Id" ? p.Id : order == "Score" ? p.Score : (object)p.Made;
            // Every ordering that can tie breaks ties by ascending Id, including descending ones,
            // so the assertions also require PageHelper to break ties that way; Id desc has no
            // ties.
            IEnumerable<PageItem> ordered = order == "Id" && type == "desc" ? rows.OrderByDescending(p => p.Id)
                : type == "asc" ? rows.OrderBy(key).ThenBy(p => p.Id) : rows.OrderByDescending(key).ThenBy(p => p.Id);
            // Rounds the page count up: 25 rows give 34/10 = 3 pages. With Score>3, 6 rows in each
            // ten plus 4 of ids 21..25 give 16 rows, so 2 pages.
            int pages = (rows.Count() + 9) / 10;
            for (int page = 1; page <= pages; page++)
            {
                int total = 0;
                // total comes back through ref as the count of all matching rows, not just this
                // page's rows; the last argument is left empty.
                DataTable dt = PageHelper.GetPageList("[PageItem]", "Id", "*", order, type, filter, 10, page, ref total, "");
                Assert.Equal(rows.Count(), total);
                Assert.Equal(Expected(ordered, page), Ids(dt));
            }
        }

        [Fact]
        public void GetPageList_AsListsAndMiniForms()
        {
            int total = 0;
            // The generic form maps each row onto PageItem and accepts the table name without
            // brackets.
            List<PageItem> list = PageHelper.GetPageList<PageItem>("PageItem", "Id", "*", "Id", "asc", "", 10, 2, ref total, "");
            Assert.Equal(Enumerable.Range(11, 10), list.Select(p => p.Id));
            Assert.Equal("项11", list[0].Name);
            Assert.Equal(Items[10].Made, list[0].Made);
            Assert.Equal(Enumerable.Range(21, 5), PageHelper.GetPageListDB<PageItem>("PageItem", "Id", "*", "Id", "asc", "", 10, 3, ref total, "", new SQLHelper()).Select(p => p.Id));
            // The Mini variants take a zero-based page: 0 returns ids 1..10 and 1 returns ids
            // 11..20.
            Assert.Equal(Enumerable.Range(1, 10), PageHelper.Mini_GetPageList<PageItem>("PageItem", "Id", "*", "Id", "asc", "", 10, 0, ref total, "").Select(p => p.Id));
            // A null helper argument is accepted here.
            Assert.Equal(Enumerable.Range(11, 10), Ids(PageHelper.Mini_GetPageListDB("PageItem", "Id", "*", "Id", "asc", "", 10, 1, ref total, "", null)));
            Assert.Equal(25, total);
            // Grouped by Score, total counts the 10 groups rather than the 25 rows, and page 2 of
            // size 3 holds the scores 3, 4 and 5.
            DataTable groups = PageHelper.GetPageList("PageItem", "Score", "Score, COUNT(*) AS N", "Score", "asc", "", 3, 2, ref total, "Score");
            Assert.Equal(10, total);
            Assert.Equal(new[] { 3, 4, 5 }, groups.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Score"])).ToArray());
        }

        [Fact]
        public void GetPageList_IntoTempTable()
        {
            SQLHelper helper = new SQLHelper();
            int total = 0;
            // When given a helper, this overload returns the name of a table that holds the page,
            // and the test reads it back through that same helper.
            string first = PageHelper.GetPageList("PageItem", "Id", "*", "Id", "asc", "", 10, 1, ref total, "", helper);
            Assert.Equal(Enumerable.Range(1, 10), Ids(helper.ExecuteDataTable("SELECT * FROM [" + first + "] ORDER BY [Id]")));
            string second = PageHelper.Mini_GetPageList("PageItem", "Id", "*", "Score", "desc", "", 10, 1, ref total, "", helper);
            DataTable dt = helper.ExecuteDataTable("SELECT * FROM [" + second + "]");
            // The temp table is read with no ORDER BY, so rows are re-sorted by Score*-100 + Id:
            // for example id 7 (score 9) gives -893, which comes before id 17 at -883. That
            // reproduces the order Score desc, then Id asc, for the second page.
            Assert.Equal(Expected(Items.OrderByDescending(p => p.Score).ThenBy(p => p.Id), 2), Ids(dt).OrderBy(i => Items[i - 1].Score * -100 + i).ToArray());
            Assert.Equal(typeof(DateTime), dt.Columns["Made"].DataType);
            helper.DropTempTable(first);
            helper.DropTempTable(second);
            // After DropTempTable the table no longer exists, and CheckTable reports false.
            Assert.False(helper.CheckTable(second));
        }

        [Fact]
        public void DataTableToTmpTable_CopiesRowsIntoTempTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Qty", typeof(int));
            dt.Columns.Add("Price", typeof(decimal));
            dt.Columns.Add("Made", typeof(DateTime));
            dt.Columns.Add("Rate", typeof(float));
            dt.Columns.Add("Big", typeof(long));
            // 5000000000 is beyond the int range, so the Big column must keep 64-bit values.
            dt.Rows.Add("螺丝", 3, 1.25m, new DateTime(2024, 2, 3, 4, 5, 6), 0.5f, 5000000000L);
            dt.Rows.Add("螺母", 10, 20.5m, new DateTime(2024, 3, 4), 1.25f, 1L);
            // The third row is entirely null, so every column has to round-trip as DBNull.
            dt.Rows.Add(null, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            SQLHelper helper = new SQLHelper();
            string table = new BaseBLL().DataTableToTmpTable(dt, helper);
            // The "##" prefix is SQL Server's marker for a global temporary table.
            Assert.StartsWith("##", table);
            DataTable back = helper.ExecuteDataTable("SELECT * FROM [" + table + "]");
            helper.Close();
            Assert.Equal(3, back.Rows.Count);
            // Only the first four columns are compared by value; Rate and Big are checked
            // separately below.
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++)
                    Assert.Equal(dt.Rows[r][c], back.Rows[r][c]);
            // The float column comes back as decimal; 0.5 and 1.25 are exact in binary, so the
            // decimal values match exactly.
            Assert.Equal(new object[] { 0.5m, 1.25m, DBNull.Value }, back.Rows.Cast<DataRow>().Select(r => r["Rate"]).ToArray());
            Assert.Equal(new object[] { 5000000000L, 1L, DBNull.Value }, back.Rows.Cast<DataRow>().Select(r => r["Big"]).ToArray());
        }
    }
}

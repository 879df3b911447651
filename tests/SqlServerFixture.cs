/*
 * Starts one TdsServer per test collection on a port it chooses itself, backed by a new SQLite
 * file. It points Config._ConectionString at that server so that a SQLHelper built with no
 * arguments reaches it. Dispose clears the override and then stops the server.
 */
using System;
using System.IO;
using EvnoLin.SqlClient;
using SqlServerStub;
using Xunit;

namespace EvnoLin.Tests
{
    /// <summary>
    /// 在空闲端口上启动 SQL Server 替身（新的 SQLite 文件），并让 Config.ConnectionString 指向它
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        private readonly TdsServer server;

        public SqlServerFixture()
        {
            server = new TdsServer(0, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db"));
            server.Start();
            // The actual port is only known after Start, so the connection string is built here.
            Config._ConectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=EvnoLin;User ID=sa;Password=sa";
        }

        public void Dispose()
        {
            // The override is cleared so it cannot outlive the server it points at.
            Config._ConectionString = null;
            server.Stop();
        }
    }

    /// <summary>
    /// Every class marked [Collection("SqlServer")] shares this one fixture instance, and xUnit
    /// runs those classes one after another.
    /// </summary>
    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}

using System;
using System.IO;
using Mirara.DataAccess;
using Mirara.Utilities;
using SqlServerReplacement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirara.Tests
{
    /// <summary>
    /// Each test starts on fresh Track and Base databases made from src/Database, with a user signed in.
    /// </summary>
    public abstract class DbTest
    {
        protected DbTest()
        {
            Create("ConnectionString_Base", "Base");
            Create("ConnectionString_Track", "Track");
            ManageProvider.Provider.AddCurrent(new IManageUser { UserId = "u1", Account = "admin", UserName = "管理员", ObjectId = "d1" });
        }

        private static void Create(string connectionName, string database)
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", database + ".sql"));
            ReplacementConnection.CreateDatabase(DbFactory.GetSettings(connectionName).ConnectionString, script);
        }

        /// <summary>
        /// Runs SQL on the database of connectionName, as a row setup for a test.
        /// </summary>
        protected static void Sql(string sql, string connectionName = "ConnectionString_Track")
        {
            new ProviderDatabase(connectionName).ExecuteBySql(new System.Text.StringBuilder(sql));
        }
    }
}

using System;
using System.Data.Common;
using System.IO;
using Mirara.DataAccess;
using Mirara.Utilities;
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
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, database + ".db*"))
            {
                File.Delete(file);
            }
            using (DbConnection connection = DbFactory.GetFactory(connectionName).CreateConnection())
            {
                connection.ConnectionString = DbFactory.GetSettings(connectionName).ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(folder, "Database", database + ".sql"));
                command.ExecuteNonQuery();
            }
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

using System.Data;
using System.Data.SqlClient;
using Mirara.DataAccess;

namespace ZENLENIA.OP
{
    /// <summary>
    /// SQL on the database of one connection string, for the report engine.
    /// </summary>
    public class DataProvider
    {
        private readonly IDatabase database;

        private DataProvider(string connectionStringName)
        {
            database = new ProviderDatabase(connectionStringName);
        }

        public static DataProvider GetProvider(string connectionStringName)
        {
            return new DataProvider(connectionStringName);
        }

        public DataSet ExecuteDataSet(string sql, SqlParameter[] parameters)
        {
            return database.FindDataSetBySql(sql, parameters);
        }
    }
}

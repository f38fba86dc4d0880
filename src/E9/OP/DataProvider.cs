using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Mirara.DataAccess;

namespace E9.OP
{
    /// <summary>
    /// SQL on the database of one connection string, for the code that works with plain SQL and files.
    /// </summary>
    public class DataProvider
    {
        private readonly IDatabase database;

        private DataProvider(string connectionStringName)
        {
            database = new ProviderDatabase(connectionStringName);
        }

        public static DataProvider GetNewProvider(string connectionStringName)
        {
            return new DataProvider(connectionStringName);
        }

        public int ExecuteNonQuery(string sql, SqlParameter[] parameters)
        {
            return database.ExecuteBySql(new StringBuilder(sql), parameters);
        }

        public T ExecuteScalar<T>(string sql, SqlParameter[] parameters)
        {
            object value = database.FindMaxBySql(sql, parameters);
            return (T)EntityMapping.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Loads a text file into a table: a line a row, its comma-separated values going to the columns in order,
        /// all in one transaction. False when a row fails; then no row is loaded.
        /// </summary>
        public bool BatchImport(string filePath, string tableName, string[] columns)
        {
            string sql = "INSERT INTO [" + tableName + "] (" + string.Join(",", columns.Select(c => "[" + c + "]")) + ") VALUES ("
                + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            DbTransaction transaction = database.BeginTrans();
            try
            {
                foreach (string line in File.ReadAllLines(filePath).Where(l => l.Length > 0))
                {
                    string[] values = line.Split(',');
                    database.ExecuteBySql(new StringBuilder(sql), columns.Select((c, i) => DbFactory.CreateDbParameter("@p" + i, i < values.Length ? values[i] : null)).ToArray(), transaction);
                }
                database.Commit();
                return true;
            }
            catch (Exception)
            {
                database.Rollback();
                return false;
            }
        }

        /// <summary>
        /// The rows of a table as objects, each column set on the property of its name.
        /// </summary>
        public static List<T> LoadData<T>(DataTable dt) where T : new()
        {
            return EntityMapping.ToList<T>(dt);
        }
    }
}

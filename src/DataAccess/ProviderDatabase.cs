/*
 * Runs SQL text and stored procedures through the ADO.NET provider factory chosen by the
 * connection name. It also builds INSERT, UPDATE, DELETE, SELECT and COUNT statements for entity
 * types from the names EntityMapping gives. Every command goes through Run, which either borrows
 * the connection of a transaction passed in or opens a fresh connection and disposes it after the
 * command. One transaction at a time is kept in a field: BeginTrans opens it on its own
 * connection, Commit or Rollback end it and dispose both, and Dispose rolls back whatever is still
 * open. Reads fill a DataSet, the table methods take its first table, and paging wraps the
 * caller's SQL in a count query and a ROW_NUMBER query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Mirara.DataAccess
{
    /// <summary>
    /// IDatabase over the ADO.NET provider that the connection string's providerName names.
    /// </summary>
    public class ProviderDatabase : IDatabase
    {
        /// <summary>
        /// Set once in the constructor; it decides which provider's connection, command and
        /// parameter objects are created.
        /// </summary>
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        /// <summary>
        /// The one open transaction of this instance, or null; BeginTrans, Commit, Rollback and
        /// Dispose share it, and its connection is owned here until End disposes it.
        /// </summary>
        private DbTransaction transaction;

        public ProviderDatabase(string connectionName)
        {
            factory = DbFactory.GetFactory(connectionName);
            connectionString = DbFactory.GetSettings(connectionName).ConnectionString;
        }

        #region 事务
        public DbTransaction BeginTrans()
        {
            // ADO.NET clears Connection once a transaction is committed or rolled back, so a spent
            // transaction also leads to a new one on a new connection; otherwise the same open
            // transaction is returned, and repeated calls share it.
            if (transaction == null || transaction.Connection == null)
            {
                DbConnection connection = Open();
                transaction = connection.BeginTransaction();
            }
            return transaction;
        }

        public void Commit()
        {
            End(t => t.Commit());
        }

        public void Rollback()
        {
            End(t => t.Rollback());
        }

        private void End(Action<DbTransaction> action)
        {
            // The field is cleared before the action runs, so even when Commit throws the instance
            // no longer holds the finished transaction and the next BeginTrans starts a new one.
            DbTransaction current = transaction;
            transaction = null;
            // With nothing open, Commit and Rollback do nothing; this is what makes Dispose
            // harmless after a Commit.
            if (current == null || current.Connection == null)
            {
                return;
            }
            // The connection is read first because the transaction's Connection property becomes
            // null once the commit or rollback has run.
            DbConnection connection = current.Connection;
            try
            {
                action(current);
            }
            finally
            {
                // Both are disposed whether the action succeeds or throws, which closes the
                // connection BeginTrans opened.
                current.Dispose();
                connection.Dispose();
            }
        }

        public void Dispose()
        {
            // Rolls back a transaction that was begun but never ended; after Commit the field is
            // null and this does nothing.
            Rollback();
        }
        #endregion

        #region 执行
        /// <summary>
        /// Each call opens a new connection that the caller owns and must dispose.
        /// </summary>
        private DbConnection Open()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// With a transaction, the command runs on that transaction's connection, which stays open;
        /// without one, a connection is opened here and disposed once work returns. Results must
        /// therefore be fully read inside work, as Query does with its reader.
        /// </summary>
        private TResult Run<TResult>(string text, CommandType type, DbParameter[] parameters, DbTransaction isOpenTrans, Func<DbCommand, TResult> work)
        {
            DbTransaction current = isOpenTrans;
            DbConnection connection = current != null ? current.Connection : Open();
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = text;
                    command.CommandType = type;
                    command.Transaction = current;
                    if (parameters != null)
                    {
                        // Null entries in the array are skipped rather than added.
                        command.Parameters.AddRange(parameters.Where(p => p != null).ToArray());
                    }
                    try
                    {
                        return work(command);
                    }
                    finally
                    {
                        // A parameter still in one command's collection can't be added to
                        // another's, so clearing lets a caller pass the same array again, as
                        // FindTablePageBySql does for its count and page queries.
                        command.Parameters.Clear();
                    }
                }
            }
            finally
            {
                // Only a connection opened by this call is disposed; a transaction's connection
                // stays open for later commands until Commit or Rollback.
                if (current == null)
                {
                    connection.Dispose();
                }
            }
        }

        private int Execute(string text, CommandType type, DbParameter[] parameters, DbTransaction isOpenTrans)
        {
            return Run(text, type, parameters, isOpenTrans, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// Reads always pass no transaction, so they run on a new connection of their own even
        /// while this instance holds an open transaction.
        /// </summary>
        private DataSet Query(string text, CommandType type, DbParameter[] parameters)
        {
            return Run(text, type, parameters, null, c =>
            {
                using (DbDataReader reader = c.ExecuteReader())
                {
                    // The reader is disposed inside Run, before the connection it reads from.
                    return EntityMapping.ToDataSet(reader);
                }
            });
        }

        /// <summary>
        /// Scalar always sends text SQL and never joins the open transaction.
        /// </summary>
        private object Scalar(string text, DbParameter[] parameters)
        {
            return Run(text, CommandType.Text, parameters, null, c => c.ExecuteScalar());
        }

        /// <summary>
        /// The first result, as a table of its own that a caller may add to a DataSet.
        /// </summary>
        private static DataTable First(DataSet dataSet)
        {
            // A command that returns no result set gives an empty table, not null.
            if (dataSet.Tables.Count == 0)
            {
                return new DataTable();
            }
            DataTable table = dataSet.Tables[0];
            // Any tables after the first are left in the set and dropped with it.
            dataSet.Tables.Remove(table);
            return table;
        }

        /// <summary>
        /// These overloads return the count that ExecuteNonQuery reports; those without isOpenTrans
        /// run outside any transaction of this instance.
        /// </summary>
        public int ExecuteBySql(StringBuilder strSql)
        {
            return Execute(strSql.ToString(), CommandType.Text, null, null);
        }

        public int ExecuteBySql(StringBuilder strSql, DbTransaction isOpenTrans)
        {
            return Execute(strSql.ToString(), CommandType.Text, null, isOpenTrans);
        }

        public int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters)
        {
            return Execute(strSql.ToString(), CommandType.Text, parameters, null);
        }

        public int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters, DbTransaction isOpenTrans)
        {
            return Execute(strSql.ToString(), CommandType.Text, parameters, isOpenTrans);
        }

        public int ExecuteByProc(string procName)
        {
            return Execute(procName, CommandType.StoredProcedure, null, null);
        }

        public int ExecuteByProc(string procName, DbParameter[] parameters)
        {
            return Execute(procName, CommandType.StoredProcedure, parameters, null);
        }

        public int ExecuteByProc(string procName, DbParameter[] parameters, DbTransaction isOpenTrans)
        {
            return Execute(procName, CommandType.StoredProcedure, parameters, isOpenTrans);
        }
        #endregion

        #region 实体
        private DbParameter Parameter(string name, object value)
        {
            // The "@" prefix is added here, so callers pass bare names; a null value becomes
            // DBNull so the provider sends SQL NULL.
            DbParameter parameter = factory.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        public int Insert<T>(T entity)
        {
            return Insert(entity, null);
        }

        public int Insert<T>(T entity, DbTransaction isOpenTrans)
        {
            // Only properties whose value is not null become columns, so unset columns take
            // whatever the table gives them. With Id="1" and Code="A" set, the statement is INSERT
            // INTO [table] ([Id],[Code]) VALUES (@Id,@Code).
            List<PropertyInfo> columns = EntityMapping.Columns(typeof(T)).Where(p => p.GetValue(entity, null) != null).ToList();
            string sql = "INSERT INTO [" + EntityMapping.TableName(typeof(T)) + "] (" + string.Join(",", columns.Select(p => "[" + p.Name + "]"))
                + ") VALUES (" + string.Join(",", columns.Select(p => "@" + p.Name)) + ")";
            return Execute(sql, CommandType.Text, columns.Select(p => Parameter(p.Name, p.GetValue(entity, null))).ToArray(), isOpenTrans);
        }

        public int Insert<T>(List<T> entity)
        {
            return Insert(entity, null);
        }

        public int Insert<T>(List<T> entity, DbTransaction isOpenTrans)
        {
            // Each entity is inserted by a statement of its own, and the counts are summed; an
            // empty list gives 0. Without a transaction, rows inserted before a failing entity
            // stay inserted.
            return entity.Sum(e => Insert(e, isOpenTrans));
        }

        public int Update<T>(T entity)
        {
            return Update(entity, null);
        }

        /// <summary>
        /// Sets every property that is not null, in the row whose key is the entity's key.
        /// </summary>
        public int Update<T>(T entity, DbTransaction isOpenTrans)
        {
            string key = EntityMapping.KeyName(typeof(T));
            List<PropertyInfo> properties = EntityMapping.Columns(typeof(T)).ToList();
            // First throws InvalidOperationException when no property matches the key name,
            // compared case-insensitively.
            PropertyInfo keyProperty = properties.First(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            // The key is left out of SET, and so is every null property, so this method can't set
            // a column to NULL.
            List<PropertyInfo> columns = properties.Where(p => p != keyProperty && p.GetValue(entity, null) != null).ToList();
            // With key Id and only Code="B" set, the statement is UPDATE [table] SET [Code]=@Code
            // WHERE [Id]=@Id.
            string sql = "UPDATE [" + EntityMapping.TableName(typeof(T)) + "] SET " + string.Join(",", columns.Select(p => "[" + p.Name + "]=@" + p.Name))
                + " WHERE [" + key + "]=@" + keyProperty.Name;
            List<DbParameter> parameters = columns.Select(p => Parameter(p.Name, p.GetValue(entity, null))).ToList();
            // The key parameter is added last and named after the key property, matching the
            // placeholder in WHERE.
            parameters.Add(Parameter(keyProperty.Name, keyProperty.GetValue(entity, null)));
            return Execute(sql, CommandType.Text, parameters.ToArray(), isOpenTrans);
        }

        /// <summary>
        /// Runs outside any transaction, and the value is always sent as a string.
        /// </summary>
        public int Delete<T>(string propertyName, string propertyValue)
        {
            return Delete(EntityMapping.TableName(typeof(T)), propertyName, propertyValue, null);
        }

        public int Delete(string tableName, string propertyName, string propertyValue, DbTransaction isOpenTrans)
        {
            return Execute("DELETE FROM [" + tableName + "] WHERE [" + propertyName + "]=@" + propertyName, CommandType.Text,
                new[] { Parameter(propertyName, propertyValue) }, isOpenTrans);
        }

        public T FindEntity<T>(object propertyValue) where T : new()
        {
            return FindEntity<T>(EntityMapping.KeyName(typeof(T)), propertyValue);
        }

        public T FindEntity<T>(string propertyName, object propertyValue) where T : new()
        {
            // The leading " AND " continues the "WHERE 1=1 " that FindEntityByWhere writes.
            return FindEntityByWhere<T>(" AND [" + propertyName + "]=@" + propertyName, new[] { Parameter(propertyName, propertyValue) });
        }

        public T FindEntityByWhere<T>(string WhereSql, DbParameter[] parameters) where T : new()
        {
            // Because of "WHERE 1=1 ", WhereSql must be empty or begin with AND.
            return FindEntityBySql<T>("SELECT * FROM [" + EntityMapping.TableName(typeof(T)) + "] WHERE 1=1 " + WhereSql, parameters);
        }

        public T FindEntityBySql<T>(string strSql) where T : new()
        {
            return FindEntityBySql<T>(strSql, null);
        }

        /// <summary>
        /// The first row; an empty entity when no row matches.
        /// </summary>
        public T FindEntityBySql<T>(string strSql, DbParameter[] parameters) where T : new()
        {
            // Only the first row is used; a new T() is built on every call, even when a row is
            // found.
            return FindListBySql<T>(strSql, parameters).DefaultIfEmpty(new T()).First();
        }

        public List<T> FindList<T>(string propertyName, string propertyValue) where T : new()
        {
            return FindListBySql<T>("SELECT * FROM [" + EntityMapping.TableName(typeof(T)) + "] WHERE [" + propertyName + "]=@" + propertyName,
                new[] { Parameter(propertyName, propertyValue) });
        }

        public List<T> FindListBySql<T>(string strSql) where T : new()
        {
            return FindListBySql<T>(strSql, null);
        }

        public List<T> FindListBySql<T>(string strSql, DbParameter[] parameters) where T : new()
        {
            // Goes through FindTableBySql, so only the first result set is mapped.
            return EntityMapping.ToList<T>(FindTableBySql(strSql, parameters));
        }

        public int FindCount<T>(string propertyName, string propertyValue) where T : new()
        {
            return FindCountBySql("SELECT COUNT(1) FROM [" + EntityMapping.TableName(typeof(T)) + "] WHERE [" + propertyName + "]=@" + propertyName,
                new[] { Parameter(propertyName, propertyValue) });
        }

        public int FindCount<T>(string WhereSql) where T : new()
        {
            // As in FindEntityByWhere, WhereSql must be empty or begin with AND.
            return FindCountBySql("SELECT COUNT(1) FROM [" + EntityMapping.TableName(typeof(T)) + "] WHERE 1=1 " + WhereSql);
        }
        #endregion

        #region 查询
        public int FindCountBySql(string strSql)
        {
            return FindCountBySql(strSql, null);
        }

        /// <summary>
        /// The first column of the first row as a number; 0 when there is no row.
        /// </summary>
        public int FindCountBySql(string strSql, DbParameter[] parameters)
        {
            object value = Scalar(strSql, parameters);
            // Convert.ToInt32 throws when the value is not numeric or does not fit in an int.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public object FindMaxBySql(string strSql, DbParameter[] parameters)
        {
            // Returns the raw value, so null or DBNull reach the caller unchanged.
            return Scalar(strSql, parameters);
        }

        public DataTable FindTableBySql(string strSql)
        {
            return FindTableBySql(strSql, null);
        }

        public DataTable FindTableBySql(string strSql, DbParameter[] parameters)
        {
            return First(Query(strSql, CommandType.Text, parameters));
        }

        public DataTable FindTableByProc(string procName, DbParameter[] parameters)
        {
            return First(Query(procName, CommandType.StoredProcedure, parameters));
        }

        public DataSet FindDataSetBySql(string strSql)
        {
            return FindDataSetBySql(strSql, null);
        }

        public DataSet FindDataSetBySql(string strSql, DbParameter[] parameters)
        {
            return Query(strSql, CommandType.Text, parameters);
        }

        public DataSet FindDataSetByProc(string procName, DbParameter[] parameters)
        {
            return Query(procName, CommandType.StoredProcedure, parameters);
        }

        /// <summary>
        /// One page (pageIndex from 1) of the rows of strSql in the given order, with the count of all its rows.
        /// </summary>
        public DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, string orderField, string orderType, int pageIndex, int pageSize, ref int recordCount)
        {
            // The caller's SQL becomes a derived table and is counted with the same parameters,
            // which is why Run clears them from each command.
            recordCount = FindCountBySql("SELECT COUNT(1) FROM (" + strSql + ") AS t", parameters);
            // Without a sort field, ORDER BY (SELECT 0) gives ROW_NUMBER no real order, so which
            // rows land on which page is not fixed. orderType follows the field, e.g. "Code desc".
            string order = string.IsNullOrEmpty(orderField) ? "(SELECT 0)" : orderField + " " + orderType;
            // A pageIndex of 0 or below counts as 1. For pageIndex 3 and pageSize 20, start is 40
            // and the page holds rows 41 to 60.
            int start = (Math.Max(pageIndex, 1) - 1) * pageSize;
            // The returned table has an extra rowNumber column in front of the caller's columns.
            return FindTableBySql("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY " + order + ") AS rowNumber, t.* FROM (" + strSql + ") AS t) AS n WHERE rowNumber > "
                + start + " AND rowNumber <= " + (start + pageSize) + " ORDER BY rowNumber", parameters);
        }
        #endregion
    }
}

/*
 * Declares the data access every business class uses on one database: raw SQL and stored
 * procedures, entity inserts, updates and deletes, lookups returning entities, counts, tables or
 * data sets, and paged queries. Calls taking a DbTransaction run inside it, and other calls run on
 * a connection of their own and take effect at once. A transaction follows the order BeginTrans,
 * calls passed the returned transaction, then Commit, or Rollback on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Mirara.DataAccess
{
    /// <summary>
    /// One database: SQL text, procedures and entities. A call that takes a DbTransaction runs inside it;
    /// other calls run on a connection of their own and take effect at once.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        /// <summary>
        /// Commit and Rollback take no argument, so they end the transaction that BeginTrans opened
        /// on this database.
        /// </summary>
        DbTransaction BeginTrans();
        void Commit();
        void Rollback();

        int ExecuteBySql(StringBuilder strSql);
        int ExecuteBySql(StringBuilder strSql, DbTransaction isOpenTrans);
        int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters);
        /// <summary>
        /// Values go in as DbParameter objects from DbFactory.CreateDbParameter, where a null value
        /// is sent as DBNull.
        /// </summary>
        int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters, DbTransaction isOpenTrans);
        int ExecuteByProc(string procName);
        int ExecuteByProc(string procName, DbParameter[] parameters);
        int ExecuteByProc(string procName, DbParameter[] parameters, DbTransaction isOpenTrans);

        int Insert<T>(T entity);
        /// <summary>
        /// The import code inserts each generated code through this overload so all rows share the
        /// caller's transaction.
        /// </summary>
        int Insert<T>(T entity, DbTransaction isOpenTrans);
        int Insert<T>(List<T> entity);
        int Insert<T>(List<T> entity, DbTransaction isOpenTrans);
        int Update<T>(T entity);
        int Update<T>(T entity, DbTransaction isOpenTrans);
        int Delete<T>(string propertyName, string propertyValue);
        /// <summary>
        /// Unlike the generic Delete, this one names the table as text and runs inside a
        /// transaction.
        /// </summary>
        int Delete(string tableName, string propertyName, string propertyValue, DbTransaction isOpenTrans);

        T FindEntity<T>(object propertyValue) where T : new();
        T FindEntity<T>(string propertyName, object propertyValue) where T : new();
        T FindEntityByWhere<T>(string WhereSql, DbParameter[] parameters) where T : new();
        T FindEntityBySql<T>(string strSql) where T : new();
        T FindEntityBySql<T>(string strSql, DbParameter[] parameters) where T : new();
        List<T> FindList<T>(string propertyName, string propertyValue) where T : new();
        List<T> FindListBySql<T>(string strSql) where T : new();
        List<T> FindListBySql<T>(string strSql, DbParameter[] parameters) where T : new();
        int FindCount<T>(string propertyName, string propertyValue) where T : new();
        int FindCount<T>(string WhereSql) where T : new();
        int FindCountBySql(string strSql);
        int FindCountBySql(string strSql, DbParameter[] parameters);
        object FindMaxBySql(string strSql, DbParameter[] parameters);

        DataTable FindTableBySql(string strSql);
        DataTable FindTableBySql(string strSql, DbParameter[] parameters);
        DataTable FindTableByProc(string procName, DbParameter[] parameters);
        DataSet FindDataSetBySql(string strSql);
        DataSet FindDataSetBySql(string strSql, DbParameter[] parameters);
        DataSet FindDataSetByProc(string procName, DbParameter[] parameters);
        /// <summary>
        /// Returns one page of rows ordered by orderField and orderType; recordCount is passed by
        /// ref to carry the total count back to the caller.
        /// </summary>
        DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, string orderField, string orderType, int pageIndex, int pageSize, ref int recordCount);
    }
}

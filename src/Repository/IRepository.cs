/*
 * Declares what a repository of entity T offers. It runs plain SQL and stored procedures, inserts
 * and updates by entity, and deletes by key. Lookups return T, lists, counts or tables. Paging
 * takes the page request from a JqGridParam and writes the total row count back into it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Mirara.Utilities;

namespace Mirara.Repository
{
    /// <summary>
    /// The table of entity T, and SQL on its database.
    /// </summary>
    public interface IRepository<T> where T : new()
    {
        int ExecuteBySql(StringBuilder strSql);
        int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters);
        int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters, DbTransaction isOpenTrans);
        int ExecuteByProc(string procName, DbParameter[] parameters);

        int Insert(T entity);
        int Insert(T entity, DbTransaction isOpenTrans);
        int Insert(List<T> entity);
        int Update(T entity);
        int Update(T entity, DbTransaction isOpenTrans);
        int Update(List<T> entity);
        /// <summary>
        /// Deletes the row whose key equals this value.
        /// </summary>
        int Delete(object propertyValue);

        T FindEntity(object propertyValue);
        T FindEntity(string propertyName, object propertyValue);
        T FindEntityByWhere(string WhereSql);
        T FindEntityByWhere(string WhereSql, DbParameter[] parameters);
        T FindEntityBySql(string strSql);
        T FindEntityBySql(string strSql, DbParameter[] parameters);
        List<T> FindList(string propertyName, string propertyValue);
        List<T> FindListBySql(string strSql);
        List<T> FindListBySql(string strSql, DbParameter[] parameters);
        /// <summary>
        /// The page request comes in through jqgridparam, and the total count of rows goes back out
        /// through it.
        /// </summary>
        List<T> FindListPageBySql(string strSql, DbParameter[] parameters, ref JqGridParam jqgridparam);
        int FindCount(string propertyName, string propertyValue);
        int FindCountBySql(string strSql);

        DataTable FindTableBySql(string strSql);
        DataTable FindTableBySql(string strSql, DbParameter[] parameters);
        DataTable FindTableByProc(string procName, DbParameter[] parameters);
        DataSet FindDataSetBySql(string strSql);
        /// <summary>
        /// In Repository, WhereSql is appended to "WHERE 1=1 " over T's table, so it must be empty
        /// or begin with AND.
        /// </summary>
        DataTable FindTablePage(string WhereSql, DbParameter[] parameters, ref JqGridParam jqgridparam);
        DataTable FindTablePageBySql(string strSql, ref JqGridParam jqgridparam);
        DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, ref JqGridParam jqgridparam);
    }
}

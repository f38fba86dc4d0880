/*
 * Implements IRepository<T> by passing each call to one IDatabase with T as the entity type. It
 * has logic of its own only in the list update, in delete by key and in paging. The paging calls
 * all end in FindTablePageBySql, which unpacks the JqGridParam into the database's paging call and
 * writes the total back.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Mirara.DataAccess;
using Mirara.Utilities;

namespace Mirara.Repository
{
    /// <summary>
    /// IRepository of T over one IDatabase.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : new()
    {
        /// <summary>
        /// Set once at construction, for example from RepositoryFactory's Database; a caller
        /// holding the same instance can call BeginTrans and pass that transaction to the overloads
        /// taking isOpenTrans.
        /// </summary>
        private readonly IDatabase database;

        public Repository(IDatabase database)
        {
            this.database = database;
        }

        public int ExecuteBySql(StringBuilder strSql) { return database.ExecuteBySql(strSql); }
        public int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters) { return database.ExecuteBySql(strSql, parameters); }
        public int ExecuteBySql(StringBuilder strSql, DbParameter[] parameters, DbTransaction isOpenTrans) { return database.ExecuteBySql(strSql, parameters, isOpenTrans); }
        public int ExecuteByProc(string procName, DbParameter[] parameters) { return database.ExecuteByProc(procName, parameters); }

        public int Insert(T entity) { return database.Insert(entity); }
        public int Insert(T entity, DbTransaction isOpenTrans) { return database.Insert(entity, isOpenTrans); }
        public int Insert(List<T> entity) { return database.Insert(entity); }
        public int Update(T entity) { return database.Update(entity); }
        public int Update(T entity, DbTransaction isOpenTrans) { return database.Update(entity, isOpenTrans); }
        /// <summary>
        /// Each entity is updated by its own call, outside any transaction, and the counts are
        /// summed; an empty list gives 0.
        /// </summary>
        public int Update(List<T> entity) { return entity.Sum(e => database.Update(e)); }
        /// <summary>
        /// The key value is sent as its string form. A null value becomes a DBNull parameter in
        /// ProviderDatabase, and with standard SQL null rules a comparison with NULL matches no
        /// row.
        /// </summary>
        public int Delete(object propertyValue) { return database.Delete<T>(EntityMapping.KeyName(typeof(T)), propertyValue == null ? null : propertyValue.ToString()); }

        public T FindEntity(object propertyValue) { return database.FindEntity<T>(propertyValue); }
        public T FindEntity(string propertyName, object propertyValue) { return database.FindEntity<T>(propertyName, propertyValue); }
        /// <summary>
        /// Passes no parameters, so WhereSql must carry its values inline.
        /// </summary>
        public T FindEntityByWhere(string WhereSql) { return database.FindEntityByWhere<T>(WhereSql, null); }
        public T FindEntityByWhere(string WhereSql, DbParameter[] parameters) { return database.FindEntityByWhere<T>(WhereSql, parameters); }
        public T FindEntityBySql(string strSql) { return database.FindEntityBySql<T>(strSql); }
        public T FindEntityBySql(string strSql, DbParameter[] parameters) { return database.FindEntityBySql<T>(strSql, parameters); }
        public List<T> FindList(string propertyName, string propertyValue) { return database.FindList<T>(propertyName, propertyValue); }
        public List<T> FindListBySql(string strSql) { return database.FindListBySql<T>(strSql); }
        public List<T> FindListBySql(string strSql, DbParameter[] parameters) { return database.FindListBySql<T>(strSql, parameters); }
        public int FindCount(string propertyName, string propertyValue) { return database.FindCount<T>(propertyName, propertyValue); }
        public int FindCountBySql(string strSql) { return database.FindCountBySql(strSql); }

        public DataTable FindTableBySql(string strSql) { return database.FindTableBySql(strSql); }
        public DataTable FindTableBySql(string strSql, DbParameter[] parameters) { return database.FindTableBySql(strSql, parameters); }
        public DataTable FindTableByProc(string procName, DbParameter[] parameters) { return database.FindTableByProc(procName, parameters); }
        public DataSet FindDataSetBySql(string strSql) { return database.FindDataSetBySql(strSql); }

        public List<T> FindListPageBySql(string strSql, DbParameter[] parameters, ref JqGridParam jqgridparam)
        {
            // The page table is mapped to T through EntityMapping; the count still goes back
            // through jqgridparam.
            return EntityMapping.ToList<T>(FindTablePageBySql(strSql, parameters, ref jqgridparam));
        }

        public DataTable FindTablePage(string WhereSql, DbParameter[] parameters, ref JqGridParam jqgridparam)
        {
            // The query covers T's whole table, narrowed by WhereSql, which must be empty or begin
            // with AND.
            return FindTablePageBySql("SELECT * FROM [" + EntityMapping.TableName(typeof(T)) + "] WHERE 1=1 " + WhereSql, parameters, ref jqgridparam);
        }

        public DataTable FindTablePageBySql(string strSql, ref JqGridParam jqgridparam)
        {
            return FindTablePageBySql(strSql, null, ref jqgridparam);
        }

        /// <summary>
        /// The page of jqgridparam (page, rows, sidx, sord); the count of all rows goes to its records.
        /// </summary>
        public DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, ref JqGridParam jqgridparam)
        {
            int records = 0;
            // sidx is the sort field, sord its direction, page the 1-based page number and rows
            // the page size. For page 2 and rows 10, the database returns rows 11 to 20.
            DataTable table = database.FindTablePageBySql(strSql, parameters, jqgridparam.sidx, jqgridparam.sord, jqgridparam.page, jqgridparam.rows, ref records);
            // Written back through the ref parameter, so the caller sees the total count of rows
            // alongside the page.
            jqgridparam.records = records;
            return table;
        }
    }
}

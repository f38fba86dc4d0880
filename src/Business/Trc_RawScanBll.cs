/*
 * Lists raw scan records in a paged form and in an unpaged form, newest AddOn first. Both forms
 * build the same query, filter it by raw number and AddOn date range, and label each row with the
 * full name from a data dictionary held in another database. That database's name is read from the
 * DB_BaseName app setting.
 */
using Mirara.Entity;
using Mirara.Repository;
using Mirara.DataAccess;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Mirara.Utilities;
using System.Data.Common;
using Mirara.Resource;

namespace Mirara.Business
{
	public class Trc_RawScanBll: RepositoryFactory<Trc_RawScan>
    {
        /// <summary>
        /// 获取查询条件
        /// </summary>
        public DataTable GetPageList(string RawNo, string AddOnStr, string AddOnEnd,string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // TOP 100 PERCENT keeps all rows and lets SQL Server accept the ORDER BY if the
            // statement is used as a derived table.
            strSql.Append("select top 100 percent r.ID,r.RawNo,r.AddOn,r.AddBy,d.FullName as RawNoName from dbo.Trc_RawScan as r ");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionaryDetail as d ");
            // The subquery must return at most one DataDictionaryId for Code 'RawNoType', or SQL
            // Server raises an error. The left join keeps scans with no matching detail entry, and
            // for those RawNoName is null.
            strSql.Append(" on d.DataDictionaryId=(select DataDictionaryId from  " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionary where Code='RawNoType') and d.Code=r.RawNo where 1=1 ");
            if (!string.IsNullOrEmpty(RawNo))
            {
                strSql.Append(" AND r.RawNo=@RawNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@RawNo",  RawNo ));
            }
            if (!string.IsNullOrEmpty(AddOnStr))
            {
                strSql.Append(" and r.AddOn >=@AddOnS");
                // The start bound is midnight of the given date.
                dbParameter.Add(DbFactory.CreateDbParameter("@AddOnS", AddOnStr + " 00:00:00.000" ));
            }
            if (!string.IsNullOrEmpty(AddOnEnd))
            {
                strSql.Append(" and r.AddOn <=@AddOnE");
                // The end bound becomes 23:59:59.997 of that day, the last time a datetime holds.
                dbParameter.Add(DbFactory.CreateDbParameter("@AddOnE", AddOnEnd + " 23:59:59.997" ));
            }
            strSql.Append(" order by addon desc ");
            // The paging parameters in jqgridparam are passed by ref to the paged repository query
            // along with the built SQL.
            return new RepositoryFactory<TRC_Product>().Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        public DataTable GetPageListNoPage(string RawNo, string AddOnStr, string AddOnEnd)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append("select top 100 percent r.ID,r.RawNo,r.AddOn,r.AddBy,d.FullName as RawNoName from dbo.Trc_RawScan as r ");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionaryDetail as d ");
            strSql.Append(" on d.DataDictionaryId=(select DataDictionaryId from  " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionary where Code='RawNoType') and d.Code=r.RawNo where 1=1 ");
            if (!string.IsNullOrEmpty(RawNo))
            {
                strSql.Append(" AND r.RawNo=@RawNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@RawNo", RawNo));
            }
            if (!string.IsNullOrEmpty(AddOnStr))
            {
                strSql.Append(" and r.AddOn >=@AddOnS");
                dbParameter.Add(DbFactory.CreateDbParameter("@AddOnS", AddOnStr + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(AddOnEnd))
            {
                strSql.Append(" and r.AddOn <=@AddOnE");
                // This end bound is 23:59:59.000 of the given day, unlike the .997 bound in the
                // paged version.
                dbParameter.Add(DbFactory.CreateDbParameter("@AddOnE", AddOnEnd + " 23:59:59.000"));
            }
            strSql.Append(" order by r.addon desc ");
            return new RepositoryFactory<TRC_Product>().Repository().FindTableBySql(strSql.ToString(), dbParameter.ToArray());

        }
    }
}

/*
 * Reads seed templates. It offers a paged, filtered list of whole template entities and an unpaged
 * table holding only TemplateNo and Remark for every template.
 */
using Mirara.Entity;
using Mirara.Repository;
using Mirara.DataAccess;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Mirara.Utilities;
using System.Data.Common;
namespace Mirara.Business
{
    public class Trc_SeedTemplateBll : RepositoryFactory<Trc_SeedTemplate>
    {
       #region 获取数据
      public List<Trc_SeedTemplate> GetPageList( string keyword,string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"select *
					      from     Trc_SeedTemplate
								where 1=1 ");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (TemplateNo Like @keyword
                                    )");
                // The keyword is a substring match on TemplateNo. For example, "A1" is sent as
                // "%A1%".
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));

            }
            //分析查询条件
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> parameterList = new List<DbParameter>();

                // The JSON conditions become extra AND clauses through ConditionBuilder, and their
                // parameters are merged into the same array.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameterList));
                dbParameter.AddRange(parameterList);
            }

            return new RepositoryFactory<Trc_SeedTemplate>().Repository().FindListPageBySql(strSql.ToString(),dbParameter.ToArray(),ref jqgridparam);
        }

       public DataTable GetList()
       {
           StringBuilder strSql = new StringBuilder();
           // No filter is applied, so every template is returned.
           strSql.Append(@"SELECT  TemplateNo,Remark
                            FROM    Trc_SeedTemplate ");
           return Repository().FindTableBySql(strSql.ToString());
       }
       #endregion
    }
}

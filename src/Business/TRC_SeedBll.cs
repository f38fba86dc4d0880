/*
 * Reads, advances and stores code-generation seeds in TRC_Seed, kept apart by CodeType, with one
 * pair of methods for '追溯码' seeds and one for '物流码' seeds. The Get methods find a seed by BatchNo
 * and level. The Create methods add a count to the seed's numeric value, then insert or update the
 * row inside the caller's transaction and write a system log entry either way. GetPageList builds
 * a filtered, paged query over seeds joined with product, contact and usage data, and clearSN
 * hands a contact number to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;

namespace Mirara.Business
{
    /// <summary>
    /// 描 述：医药追溯种子业务类
    /// </summary>
    public class TRC_SeedBll : RepositoryFactory<TRC_Seed>
    {

        /// <summary>
        /// 得到生码种子
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public TRC_Seed GetSeedBytypeNo(string typeno, string level)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            dbParameter.Add(DbFactory.CreateDbParameter("@levelno", level));
            // The typeno argument is matched against BatchNo, and only seeds whose CodeType is
            // '追溯码' are found.
            var entity = this.Database.FindEntityByWhere<TRC_Seed>(" and CodeType='追溯码' and BatchNo=@typeno and levelno=@levelno", dbParameter.ToArray());
            return entity;
        }
        /// <summary>
        /// 得到生码种子
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public TRC_Seed GetAppendCodeSeedBytypeNo(string typeno, string level)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            dbParameter.Add(DbFactory.CreateDbParameter("@levelno", level));
            // Same lookup as GetSeedBytypeNo, but limited to seeds whose CodeType is '物流码'.
            var entity = this.Database.FindEntityByWhere<TRC_Seed>(" and CodeType='物流码' and BatchNo=@typeno and levelno=@levelno", dbParameter.ToArray());
            return entity;
        }

        /// <summary>
        /// 创建流水种子
        /// </summary>
        /// <param name="seed"></param>
        /// <param name="count"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public TRC_Seed CreateSeed(TRC_Seed seed, int count, DbTransaction trans)
        {
            //记录受影响的行
            int result = 0;
            // "&nbsp;" is treated as blank, so a leading or trailing part that came in as that
            // text is stored as empty.
            if (seed.Trailing == "&nbsp;")
            {
                seed.Trailing = string.Empty;
            }
            if (seed.Leading == "&nbsp;")
            {
                seed.Leading = string.Empty;
            }
            // The stored value is the seed plus the count, so seed "100" with count 50 becomes
            // "150". A non-numeric seed makes Convert.ToInt32 throw, and a null seed counts as 0.
            int nextSeed = Convert.ToInt32(seed.Seed) + count;
            seed.Seed = nextSeed.ToString();

            // Both null and -1 mark a seed not yet stored, and the ID is reset to null before the
            // insert.
            if (seed.ID == null || seed.ID == -1)
            {
                seed.ID = null;
                // CodeType is set on insert so GetSeedBytypeNo can find the new row.
                seed.CodeType = "追溯码";
                result = this.Database.Insert(seed, trans);
                Base_SysLogBll.Instance.WriteLog<TRC_Seed>(seed, OperationType.Insert, result.ToString(), "产品" + seed.BatchNo + "追溯码种子新增成功", seed.BatchNo);
            }
            else
            {
                // The stored row is read before the update so the log entry can hold both the old
                // and the new values.
                var storedSeed = this.Repository().FindEntity(seed.ID);
                result = this.Database.Update(seed, trans);
                Base_SysLogBll.Instance.WriteLog<TRC_Seed>(storedSeed, seed, OperationType.Update, result.ToString(), "产品" + seed.BatchNo + "追溯码种子更新成功", seed.BatchNo);
            }

            // The same instance that was passed in is returned, now holding the advanced seed and,
            // after an insert, the cleared ID and set CodeType.
            return seed;
        }
        /// <summary>
        /// 创建物流种子
        /// </summary>
        /// <param name="seed"></param>
        /// <param name="count"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public TRC_Seed CreateAppendCodeSeed(TRC_Seed seed, int count, DbTransaction trans)
        {
            //记录受影响的行
            int result = 0;
            if (seed.Trailing == "&nbsp;")
            {
                seed.Trailing = string.Empty;
            }
            if (seed.Leading == "&nbsp;")
            {
                seed.Leading = string.Empty;
            }
            // The value is advanced as in CreateSeed, so seed "0" with count 20 becomes "20".
            int nextSeed = Convert.ToInt32(seed.Seed) + count;
            seed.Seed = nextSeed.ToString();

            if (seed.ID == null || seed.ID == -1)
            {
                seed.ID = null;
                // Setting this CodeType lets GetAppendCodeSeedBytypeNo find the new row.
                seed.CodeType = "物流码";
                result = this.Database.Insert(seed, trans);

                Base_SysLogBll.Instance.WriteLog<TRC_Seed>(seed, OperationType.Insert, result.ToString(), "产品" + seed.BatchNo + "物流码种子新增成功", seed.BatchNo);
            }
            else
            {
                var storedSeed = this.Repository().FindEntity(seed.ID);
                result = this.Database.Update(seed, trans);

                Base_SysLogBll.Instance.WriteLog<TRC_Seed>(storedSeed, seed, OperationType.Update, result.ToString(), "产品" + seed.BatchNo + "物流码种子更新成功", seed.BatchNo);
            }
            return seed;
        }

        /// <summary>
        /// 获取追溯码列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetPageList(string keyword, string TypeNo, string ContactNo, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Seeds are matched to product codes by BatchNo = RCode, and the left joins keep seeds
            // that have no matching product, contact or usage row; only '追溯码' seeds are listed.
            strSql.Append(@"select c.ContactName,c.ContactNo,p.ProductName,s.*,j.Consume,j.Count,j.Abandoned,j.Exampling,p.typeno as typeno1,r.Filter,r.PackingType
                                        from     TRC_Seed as s
                            left join TRC_Product_RCode as r on r.RCode=s.BatchNo                                
                            left join TRC_Product as p on r.TypeNo=p.TypeNo                                        
                            left join Trc_Contact as c on c.ContactNo=p.ContactNo           
                            left join Trc_Sta_JCode as j on s.BatchNo=j.RCode
                            where 1=1 and CodeType ='追溯码' ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND s.BatchNo LIKE @keyword");
                // The keyword is wrapped in % so any BatchNo that contains it matches.
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }

            if (!string.IsNullOrEmpty(TypeNo))
            {
                strSql.Append(" AND r.TypeNo = @TypeNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }

            if (!string.IsNullOrEmpty(ContactNo))
            {
                strSql.Append(" AND c.ContactNo = @ContactNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@ContactNo", ContactNo));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {//存在过滤条件
                List<DbParameter> parameter = new List<DbParameter>();
                // ParameterJson is parsed into conditions that ConditionBuilder turns into extra
                // WHERE text, and their parameters are merged into the same list.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameter, "", ""));
                dbParameter.AddRange(parameter);
            }
            // jqgridparam is passed on by ref to the paging query.
            return new RepositoryFactory<TRC_Seed>().Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 清除种子
        /// </summary>
        /// <param name="KeyValue"></param>
        /// <returns></returns>
        public int clearSN(string KeyValue)
        {
            List<DbParameter> DbParam = new List<DbParameter>();
            DbParam.Add(DbFactory.CreateDbParameter("@ContactNo", KeyValue));
            // KeyValue is passed as @ContactNo to usp_ClearSNByBrand, and the procedure's return
            // value is handed back.
            int i = this.Database.ExecuteByProc("usp_ClearSNByBrand", DbParam.ToArray());
            return i;
        }
    }
}

/*
 * Serves two jobs for SAP materiel records: a paged, searchable grid that shows each materiel with
 * a text summary of its linked products, and a batch operation that replaces the set of products
 * linked to one materiel. The listing builds its SQL from an optional keyword and an optional JSON
 * list of conditions that ConditionBuilder turns into a parameterised WHERE fragment. The batch
 * operation runs in one transaction on this class's Database: it removes the materiel's existing
 * links, inserts one link per product ID, updates each product and writes a log entry for each
 * insert.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using Mirara.Repository;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Text;
using System.Data.Common;
using System;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_Materiel_SAPBll
    /// 属性描述:实体业务类
    /// 创建时间:2016-03-24
    /// </summary>
    public class TRC_Materiel_SAPBll : RepositoryFactory<TRC_Materiel_SAP>
    {

        #region 获取Grid数据
        /// <summary>
        /// 获取Grid数据
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="ParameterJson">参数</param>
        /// <param name="jqgridparam">分页实体</param>
        /// <returns></returns>
        public DataTable GetPageList(string keyword, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // typeno joins six product fields with spaces; because of the left joins a materiel
            // with several linked products appears once per product, and distinct removes only
            // rows that are identical in every column.
            strSql.Append(@"select distinct  s.*,(p.TypeNo+' '+p.ProductName+' '+p.Spec+' '+p.AuthorizedNo+' '+p.ProdType+' '+p.PackageSpec)AS typeno
                                    from     TRC_Materiel_SAP as s
											left join TRC_MaterielProduct as m on m.MaterielID=s.ID                                     
                                            left join trc_product as p on p.ID=m.ProductID
                                            where 1=1 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (s.productno Like @keyword  OR s.productname LIKE @keyword)");

                // The keyword is wrapped in % on both sides, so a keyword AB matches any product
                // number or name containing AB; one parameter serves both LIKE tests.
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> parameterJson = new List<DbParameter>();
                // ConditionBuilder returns the WHERE fragment and fills parameterJson with the
                // parameters its placeholders use; both are appended after the keyword filter.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameterJson));
                parameter.AddRange(parameterJson);
            }
            return new RepositoryFactory<TRC_Materiel_SAP>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 关联产品
        //批量添加
        public int BatchAddMaterielPro(string MaterielID, string[] arrayObjectId)
        {
            int result;
            var database = this.Database;                    
            // BeginTrans returns the transaction that each write below is given, so the delete,
            // inserts and updates commit or roll back together.
            var trans = database.BeginTrans();
            try
            {
                if (arrayObjectId != null && arrayObjectId.Length > 0)
                {
                    // Only the first product ID is checked: if that materiel-product pair already
                    // exists, the whole batch is abandoned and 0 is returned. The values are
                    // concatenated into the condition, so EscapeSql doubles their quotes first.
                    int recordCount = database.FindCount<TRC_MaterielProduct>(" and MaterielID = '" + EscapeSql(MaterielID) + "' and ProductID = '" + EscapeSql(arrayObjectId[0]) + "'");
                    if (recordCount > 0)
                    {
                        database.Rollback();
                        return 0;
                    }
                }

                // All existing links of this materiel are removed before inserting, so the array
                // becomes the complete new set of links rather than an addition to it.
                database.Delete("TRC_MaterielProduct", "MaterielID", MaterielID, trans);//先删除该记录对应的所有记录

                if (arrayObjectId != null && arrayObjectId.Length > 0)
                {
                    foreach (var objectId in arrayObjectId)
                    {
                        // Empty entries are skipped; a non-numeric ID makes Convert.ToInt32 throw,
                        // which reaches the catch, rolls back and rethrows.
                        if (objectId.Length > 0)
                        {
                            TRC_MaterielProduct MaterielProduct = new TRC_MaterielProduct() { MaterielID = Convert.ToInt32(MaterielID), ProductID = Convert.ToInt32(objectId) };
                            int r = database.Insert(MaterielProduct, trans);

                            // Product and materiel are read by key once per ID; the product's
                            // Modify call runs before the product is written back inside the
                            // transaction.
                            var product = database.FindEntity<TRC_Product>(objectId);
                            var materiel = database.FindEntity<TRC_Materiel_SAP>(MaterielID);
                            product.Modify(objectId);
                            database.Update(product, trans);


                            // The log entry records the materiel's ProductNo and the value Insert
                            // returned for the new link.
                            Base_SysLogBll.Instance.WriteLog(materiel.ProductNo, Mirara.DataAccess.OperationType.InsertAndGetID, r.ToString(), "关联ESC产品成功");
                        }

                    }
                }
                // 1 is returned only after the commit; any exception rolls back and propagates to
                // the caller.
                database.Commit();
                result = 1;
            }
            catch
            {
                database.Rollback();
                throw;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }



}

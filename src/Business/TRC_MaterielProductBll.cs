/*
 * Lists the SAP materiel records linked to a product through the materiel-product link table,
 * returning only the materiel columns of the join as a DataTable.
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
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_MaterielProductBll
    /// 属性描述:实体业务类
    /// 创建时间:2016-03-29
    /// </summary>
    public class TRC_MaterielProductBll : RepositoryFactory<TRC_MaterielProduct>
    {

        #region 关联产品

        #region 获取列表数据
        public DataTable GetList(string ProductId)
        {
            StringBuilder strSql = new StringBuilder();           

            // Only s.* is selected from a left join, so a link row whose MaterielID has no
            // matching materiel yields a row of nulls rather than being dropped.
            strSql.Append(@"SELECT  s.*
                            FROM   TRC_MaterielProduct as p 
                                    left join TRC_Materiel_SAP as s on p.MaterielID=s.ID
                            WHERE   1 = 1 ");
            List<DbParameter> parameter = new List<DbParameter>();

          

            // With a null or empty ProductId no filter is added, and the linked materiel of every
            // product is returned.
            if (!string.IsNullOrEmpty(ProductId))
            {
                strSql.Append(" AND p.ProductID = @ProductId");
                parameter.Add(DbFactory.CreateDbParameter("@ProductId", ProductId));
            }

            return this.Repository().FindTableBySql(strSql.ToString(), parameter.ToArray());
        }
        #endregion

        #endregion
    }



}

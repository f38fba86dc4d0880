/*
 * Reads and maintains the per-level product code rows of TRC_Product_RCode for a type number.
 * GetList feeds GetLevelListByTypeNo, which joins the levels into a comma-separated string.
 * GetRCode looks up the row for one type number and level, and when none is stored it builds one
 * from the matching TRC_Product and inserts it. GetRCodesByRCode expands one code into all codes
 * of the same product and package ratio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;

namespace Mirara.Business
{
    /// <summary>
    /// 描 述：医药追溯服务器RCode服务业务类
    /// </summary>
    public class TRC_Product_RCodeBll : RepositoryFactory<TRC_Product_RCode>
    {

        /// <summary>
        /// 得到产品层级
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public List<TRC_Product_RCode> GetList(string typeno)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Rows come back ordered by RCode and then Level, so callers see levels in code order
            // first.
            strSql.Append("select RCode,[Version],[Level],PkgRatio from TRC_Product_RCode where 1=1 and typeno=@typeno ");
            dbParameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            strSql.Append(" ORDER BY RCode,Level ASC");
            return Database.FindListBySql<TRC_Product_RCode>(strSql.ToString(), dbParameter.ToArray());
        }

        /// <summary>
        /// 得到产品层级
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public string GetLevelListByTypeNo(string typeno)
        {
            string LevelList = string.Empty;
            List<TRC_Product_RCode> list = this.GetList(typeno);
            for (int i = 0; i < list.Count; i++)
            {
                // Each level gets a leading comma, so levels 1, 2, 3 give ",1,2,3".
                LevelList = LevelList + "," + list[i].Level.ToString();
            }

            // The leading comma is cut only when something was added, so ",1,2,3" becomes "1,2,3"
            // and an empty list yields an empty string.
            if (LevelList != string.Empty)
            {
                LevelList = LevelList.Substring(1);
            }

            return LevelList;
        }


        /// <summary>
        /// 得到产品码
        /// </summary>
        /// <param name="typeno"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public TRC_Product_RCode GetRCode(string typeno, int level)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            var entity = this.Repository().FindEntityByWhere(" and typeno=@typeno and level=" + level.ToString(), dbParameter.ToArray());
            var product = this.Database.FindEntity<TRC_Product>("typeno", typeno);

            // A result whose ID is null is taken as no stored row for this type number and level,
            // so one is built and inserted.
            if (entity.ID == null)
            {
                entity.ProductID = product.ID;
                entity.Level = level;
                entity.TypeNo = typeno;
                // The code is the product number with the level appended, e.g. product number
                // "P01" at level 2 gives "P012".
                entity.RCode = product.ProductNo + level.ToString();
                // Version holds the last two digits of the current year.
                entity.Version = DateTime.Now.ToString("yy");
                Repository().Insert(entity);
                List<DbParameter> reloadParameter = new List<DbParameter>();
                reloadParameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
                // The row is read again after the insert so the returned entity carries the values
                // the database stored, such as its ID.
                entity = this.Repository().FindEntityByWhere(" and typeno=@typeno and level=" + level.ToString(), reloadParameter.ToArray());
            }

            return entity;
        }

        /// <summary>
        /// 得到产品码实体
        /// </summary>
        /// <param name="rcode"></param>
        /// <returns></returns>
        public TRC_Product_RCode GetRCodeEntyByRCode(string rcode)
        {
            TRC_Product_RCode entity = this.Database.FindEntity<TRC_Product_RCode>("RCode", rcode);
            return entity;
        }

        /// <summary>
        /// 通过RCode获取同组产品码
        /// </summary>
        /// <param name="rcode"></param>
        /// <returns></returns>
        public Dictionary<string, TRC_Product_RCode> GetRCodesByRCode(string rcode)
        {
            // The self-join returns every row that shares ProductID and PkgRatio with the row
            // whose code is @rcode, that row included; a null PkgRatio matches only another null
            // or empty one.
            string strSql = "Select r1.RCode,r1.[Level],r1.ID From TRC_Product_RCode r1 WITH(nolock) JOIN TRC_Product_RCode r2 WITH(nolock) ON r1.ProductID=r2.ProductID AND isnull(r1.PkgRatio,'')=isnull(r2.PkgRatio,'') WHERE r2.RCode=@rcode";
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(DbFactory.CreateDbParameter("@rcode", rcode));
            DataTable dt = this.Database.FindTableBySql(strSql, dbParameter.ToArray());
            Dictionary<string, TRC_Product_RCode> d = new Dictionary<string, TRC_Product_RCode>();
            foreach (DataRow dr in dt.Rows)
            {
                // Rows are keyed by RCode, so a repeated code keeps the last row read; PkgRatio
                // and the other columns are left unset.
                d[dr["RCode"].ToString()] = new TRC_Product_RCode()
                {
                    Level = Convert.ToInt32(dr["Level"]),
                    RCode = dr["RCode"].ToString(),
                    ID = Convert.ToInt32(dr["ID"])
                };
            }

            return d;
        }
    }
}

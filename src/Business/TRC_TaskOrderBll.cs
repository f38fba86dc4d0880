/*
 * Queries and writes task orders and their name/value extension records. The paged search builds
 * its WHERE clause from whichever filters are non-empty and fills product fields from the SAP
 * material table first, then from the product table. Insert resets the key and status before
 * saving. Extension values are saved by deleting and then re-inserting every record for the order
 * in one batch. They are read back into the DBValues list of a new Trc_WorkTaskExtend.
 */
using Mirara.Utilities;
using System.Data;
using System.Text;
using Mirara.Entity;
using Mirara.Repository;
using System.Collections.Generic;
using Mirara.DataAccess;
using System.Data.Common;

namespace Mirara.Business
{
    public class TRC_TaskOrderBll : RepositoryFactory<TRC_TaskOrder>
    {
        public DataTable GetPageList(string BatchNo, string OrderNo, string SKU, string ProductOnS, string ProductOnE, string OverdueDateS, string OverdueDateE, int? OrderType, string CompanyNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // isnull takes the TRC_Materiel_SAP value and falls back to TRC_Product when the SAP
            // column is null, including when no SAP row matched the SKU.
            strSql.Append("select o.*,isnull(m.productname,p.ProductName) productname,isnull(m.ProdType,p.ProdType) ProdType,isnull(m.Spec,p.Spec) Spec,isnull(m.PackageSpec,p.PackageSpec) PackageSpec from  TRC_TaskOrder o WITH(nolock) left join TRC_Materiel_SAP m WITH(nolock) on m.productno=o.sku " +
                " LEFT JOIN TRC_Product p WITH(nolock) ON p.TypeNo=o.SKU where 1=1 ");
            // A null OrderType is sent as -1, which makes "-1=@Status" true and turns off the
            // status filter. Passing OrderType 2, for example, makes that test false, so only rows
            // with Status 2 match.
            strSql.Append(" AND ((-1=@Status) or (o.Status=@Status)) ");
            dbParameter.Add(DbFactory.CreateDbParameter("@Status",OrderType??-1));
            if (!string.IsNullOrEmpty(CompanyNo))
            {
                // The company filter is a substring match. For example, CompanyNo "01" is sent as
                // "%01%".
                strSql.Append(" AND o.CompanyCode like @CompanyNo ");
                dbParameter.Add(DbFactory.CreateDbParameter("@CompanyNo", "%" + CompanyNo + "%"));
            }
            if (!string.IsNullOrEmpty(BatchNo))
            {
                strSql.Append(" AND o.BatchNo = @BatchNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo));
            }
            if (!string.IsNullOrEmpty(OrderNo))
            {
                strSql.Append(" AND o.OrderNo = @OrderNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@OrderNo", OrderNo));
            }
            if (!string.IsNullOrEmpty(SKU))
            {
                strSql.Append(" AND o.SKU = @SKU");
                dbParameter.Add(DbFactory.CreateDbParameter("@SKU", SKU));
            }
            if (!string.IsNullOrEmpty(ProductOnS))
            {
                strSql.Append(" and o.ProductOn >=@ProductOnS");
                // Date filters take a date string and add a time. Start bounds get 00:00:00.000
                // and end bounds get 23:59:59.000, so a date range covers whole days.
                dbParameter.Add(DbFactory.CreateDbParameter("@ProductOnS", ProductOnS + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnE))
            {
                strSql.Append(" and o.ProductOn <=@ProductOnE");
                dbParameter.Add(DbFactory.CreateDbParameter("@ProductOnE", ProductOnE + " 23:59:59.000"));
            }
            if (!string.IsNullOrEmpty(OverdueDateS))
            {
                strSql.Append(" and o.OverdueDate >=@OverdueDateS");
                dbParameter.Add(DbFactory.CreateDbParameter("@OverdueDateS", OverdueDateS + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(OverdueDateE))
            {
                strSql.Append(" and o.OverdueDate <=@OverdueDateE");
                dbParameter.Add(DbFactory.CreateDbParameter("@OverdueDateE", OverdueDateE + " 23:59:59.000"));
            }
            return new RepositoryFactory<TRC_TaskOrder>().Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        public DataTable GetTaskOrderByOrderNo(string OrderNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Unlike the paged search, this lookup joins only the SAP material table, so product
            // fields are null when no SAP row matches. A null OrderNo is sent as an empty string.
            strSql.Append("select o.*,m.productname,m.ProdType,m.Spec,m.PackageSpec from  TRC_TaskOrder as o left join TRC_Materiel_SAP as m on m.productno=o.sku where o.OrderNo=@OrderNo  ");
            dbParameter.Add(DbFactory.CreateDbParameter("@OrderNo", OrderNo ?? ""));
            return new RepositoryFactory<TRC_TaskOrder>().Repository().FindTableBySql(strSql.ToString(), dbParameter.ToArray());
        }

        public int Insert(TRC_TaskOrder entity)
        {
            // The caller's entity is changed in place. ID is cleared and Status is set to 0 before
            // the insert, whatever values it held before.
            entity.ID = null;
            entity.Status = 0;
            return Repository().Insert(entity);
        }

        /// <summary>
        /// 保存订单扩展信息
        /// </summary>
        public void SaveOrderExtendValues(Trc_WorkTaskExtend taskExtend)
        {
            // Keying by Name removes duplicates, and a later entry overwrites an earlier one. For
            // example, values A=x, B=y, A=z are saved as two records, A=z and B=y.
            Dictionary<string, Trc_WorkTaskExtendObj> objDic = new Dictionary<string, Trc_WorkTaskExtendObj>();
            foreach (Trc_WorkTaskExtendObj obj in taskExtend.Values)
            {
                objDic[obj.Name] = obj;
            }
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(DbFactory.CreateDbParameter("@OrderNo", taskExtend.TaskNo ?? ""));
            // Every existing extension record for the order is deleted first. Then one INSERT is
            // written for each unique name, so an empty Values collection leaves the order with no
            // records. TaskNo is used as the OrderNo.
            StringBuilder sbSQL = new StringBuilder("Delete from TRC_TaskOrder_Extend where OrderNo=@OrderNo;");
            int index = 0;
            foreach (Trc_WorkTaskExtendObj item in objDic.Values)
            {
                // index gives each record its own numbered parameters, such as @ExtendName0 and
                // @ExtendValue0, so all the inserts can share one batch. IsDisplay is written into
                // the SQL as the literal 1 or 0, and a null Value is stored as an empty string.
                sbSQL.AppendLine(string.Format("INSERT INTO TRC_TaskOrder_Extend(OrderNo,ExtendName,ExtendValue,IsDisplay)VALUES (@OrderNo,@ExtendName{0},@ExtendValue{0},{1});", index, item.IsDisplay ? "1" : "0"));
                dbParameter.Add(DbFactory.CreateDbParameter("@ExtendName" + index, item.Name));
                dbParameter.Add(DbFactory.CreateDbParameter("@ExtendValue" + index, item.Value ?? ""));
                index++;
            }
            // The DELETE and all INSERTs go to the database as one command.
            base.Database.ExecuteBySql(sbSQL, dbParameter.ToArray());
        }

        /// <summary>
        /// 获取订单扩展信息
        /// </summary>
        public Trc_WorkTaskExtend GetOrderExtendValues(string taskNo)
        {
            Trc_WorkTaskExtend taskExtend = new Trc_WorkTaskExtend();
            taskExtend.TaskNo = taskNo;
            // Rows read here go into DBValues, not Values. The result always has TaskNo set and a
            // non-null DBValues list, which is empty when no rows match.
            taskExtend.DBValues = new List<Trc_WorkTaskExtendObj>();
            StringBuilder sbSQL = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            sbSQL.Append("SELECT ExtendName Name,ExtendValue Value,IsDisplay From TRC_TaskOrder_Extend WHERE OrderNo=@OrderNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@OrderNo", taskNo ?? ""));
            DataTable dtResVal = base.Database.FindTableBySql(sbSQL.ToString(), dbParameter.ToArray());
            if (dtResVal != null && dtResVal.Rows.Count > 0)
            {
                foreach (DataRow row in dtResVal.Rows)
                {
                    // Columns are read by position in the order of the SELECT aliases: Name,
                    // Value, IsDisplay. Convert.ToBoolean turns the stored IsDisplay value into a
                    // bool.
                    taskExtend.DBValues.Add(new Trc_WorkTaskExtendObj { Name = row[0].ToString(), Value = row[1].ToString(), IsDisplay = System.Convert.ToBoolean(row[2]) });
                }
            }
            return taskExtend;
        }
    }
}

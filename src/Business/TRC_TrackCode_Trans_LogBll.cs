/*
 * Queries and updates the TRC_TrackCode_Trans_Log table, which records operations on tracking
 * codes by type, batch and code range. The paging queries build the SQL text and a matching
 * parameter list side by side. They then hand both to the repository's FindTablePageBySql together
 * with the JqGridParam passed by reference. User names come from Base_User in the database named
 * by the DB_BaseName setting. When no user matches, the raw AddBy or ActiveBy value is shown
 * instead. The remaining methods run single lookups, a copy-count increment, an export flag update
 * and the deletion of import records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Mirara.DataAccess;

namespace Mirara.Business
{
    /// <summary>
    /// Business layer for the log entity; Repository() and Database used below come from the
    /// RepositoryFactory base.
    /// </summary>
    public class TRC_TrackCode_Trans_LogBll : RepositoryFactory<TRC_TrackCode_Trans_Log>
    {
        public TRC_TrackCode_Trans_LogBll()
        {
        }

        /// <summary>
        /// Hands the given IDatabase to the RepositoryFactory base instead of letting the base
        /// choose one.
        /// </summary>
        public TRC_TrackCode_Trans_LogBll(IDatabase db) : base(db)
        {
        }

        #region 获取数据
        public DataTable GetPageList(string keyword, string ParameterJson, string TransType, ref JqGridParam jqgridparam)
        {
            var strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            // with (nolock) lets the read go ahead without waiting for locks held by writers. The
            // where 1=1 lets every later filter start with AND.
            strSql.Append(@"SELECT  l.id,
                                    l.Level,
                                    p.ProductName,
                                    p.Spec,
                                    p.PackageSpec,   
                                    l.Count,
                                    l.BatchNo,
                                    l.TypeNo,
                                    l.StartNo,
                                    l.RCode,
                                    l.Version,
                                    l.EndNo,
                                    l.FileName,
                                    l.AddOn,
                                    l.Remark,
                                    isnull(u.Account,l.AddBy) as addby,
                                    isnull(u1.Account, l.ActiveBy) as activebyname,
                                    l.IsActived,
                                    l.ActiveOn,
                                    isnull(u1.Account, l.ActiveBy) ActiveBy,
                                    l.CopyCount,
                                    l.TransType,
                                    l.DownTimes
                            FROM    TRC_TrackCode_Trans_Log as l with (nolock) 
                                    LEFT JOIN TRC_Product AS p ON p.TypeNo=l.TypeNo
                                    LEFT JOIN " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_User AS u ON l.AddBy=u.UserId
                                    LEFT JOIN " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_User AS u1 ON l.ActiveBy=u1.UserId
                                    where 1=1");
            // The keyword is wrapped in % so it matches anywhere in ProductName or BatchNo. Both
            // column names are left unqualified.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (ProductName Like @keyword OR  BatchNo LIKE @keyword)");
                lp.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(TransType))
            {
                // The caller passes a numeric code, but the column stores a text label, so the
                // code is swapped for its label before filtering. Any code outside 0 to 7 becomes
                // the default label and matches only rows saved with that label.
                switch (TransType)
                {
                    case "0":
                        TransType = "导入追溯码";
                        break;
                    case "1":
                        TransType = "导出印刷";
                        break;
                    case "2":
                        TransType = "追溯码生成";
                        break;
                    case "3":
                        TransType = "无效数据清理";
                        break;
                    case "4":
                        TransType = "数据归档";
                        break;
                    case "5":
                        TransType = "取消状态";
                        break;
                    case "6":
                        TransType = "SN申请(导入)";
                        break;
                    case "7":
                        TransType = "物流码生成";
                        break;
                    default:
                        TransType = "其他";
                        break;
                }
                strSql.Append(" AND TransType = @TransType");
                lp.Add(DbFactory.CreateDbParameter("@TransType", TransType));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                string[] strArr = ParameterJson.Split('#');
                foreach (var item in strArr)
                {
                    var itemArr = item.Split(':');
                    // A pair with an empty value adds no condition.
                    if (!string.IsNullOrEmpty(itemArr[1]))
                    {
                        // jcode is not a log column. The code's print batch is looked up in the
                        // code tables and the log is filtered by that BatchNo. When no table knows
                        // the code, 1!=1 makes the page empty rather than dropping the filter.
                        if (itemArr[0] == "jcode")
                        {
                            string printBatchNo = string.Empty;
                            printBatchNo = GetPrintBatchNoByTrackCode(itemArr[1]);
                            if (printBatchNo != string.Empty)
                            {
                                strSql.Append(" and BatchNo =@BatchNo");
                                lp.Add(DbFactory.CreateDbParameter("@BatchNo", printBatchNo));
                            }
                            else
                            {
                                strSql.Append(" and 1!=1");
                            }
                        }
                        else if (itemArr[0] == "typeno")
                        {
                            // typeno is qualified with l. because the joined TRC_Product also has
                            // a TypeNo column.
                            strSql.Append(" and l." + itemArr[0] + "=@" + itemArr[0] + "");
                            lp.Add(DbFactory.CreateDbParameter("@" + itemArr[0] + "", itemArr[1]));
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(itemArr[0], @"^\w+$"))
                        {
                            strSql.Append(" and " + itemArr[0] + " =@" + itemArr[0] + "");
                            lp.Add(DbFactory.CreateDbParameter("@" + itemArr[0] + "", itemArr[1]));
                        }
                    }
                }
            }

            return this.Repository().FindTablePageBySql(strSql.ToString(), lp.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// Lists code operations limited to the fixed set of TransType labels in the base query,
        /// and always to AddOn between req.BeginTime and req.EndTime. The string fields of req are
        /// trimmed before testing, so each must be non-null. A blank value skips its filter.
        /// </summary>
        public DataTable GetLogPageList(E9_CodeLogRequest req, ref JqGridParam jqgridparam)
        {
            var strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            // The product text is reached through TRC_WorkTask by matching the log's BatchNo to a
            // task number. It is built with +, so under SQL Server's default it is NULL when Spec,
            // ProductName or PackageSpec is NULL.
            strSql.Append(@"SELECT l.ID, l.TransType, l.BatchNo, l.TypeNo, l.StartNo, l.EndNo,(p.Spec+' '+p.ProductName+' '+p.PackageSpec) product, l.Remark,isnull(u.Account,l.AddBy) AddBy, l.AddOn,l.ShcemaID,l.EditOn FROM dbo.TRC_TrackCode_Trans_Log l WITH(nolock) LEFT JOIN TRC_WorkTask t WITH(nolock) ON l.BatchNo=t.TaskNo LEFT join TRC_Product p WITH(nolock) ON t.ProductID=p.id  Left JOIN " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_User u WITH(nolock) ON u.UserId=l.AddBy WHERE l.TransType IN ('解除','验证','替换','追加','零箱','散装','取消散装','取消待关联包装','完工后替换','完工后解除','取消包装','取消所有未满包装','导出标刻码') ");
            if (!string.IsNullOrEmpty(req.JCode.Trim()))
            {
                // A code matches whether it is stored as the start or the end of the logged range.
                // Two parameter names carry the same value.
                strSql.Append(" And (l.StartNo=@StartNo or l.EndNo=@EndNo) ");
                lp.Add(DBP("StartNo", req.JCode.Trim()));
                lp.Add(DBP("EndNo", req.JCode.Trim()));
            }
            if (!string.IsNullOrEmpty(req.ParentJCode.Trim()))
            {
                strSql.Append(" And (l.StartNo=@ParentStartNo or l.EndNo=@ParentEndNo) ");
                lp.Add(DBP("ParentStartNo", req.ParentJCode.Trim()));
                lp.Add(DBP("ParentEndNo", req.ParentJCode.Trim()));
            }
            // Both time bounds are inclusive and always applied.
            strSql.Append(" And l.AddOn>=@BeginOn ");
            lp.Add(DBP("BeginOn", req.BeginTime));
            strSql.Append(" And l.AddOn<=@EndOn ");
            lp.Add(DBP("EndOn", req.EndTime));
            if (!string.IsNullOrEmpty(req.TaskNo.Trim()))
            {
                strSql.Append(" And (l.BatchNo=@BatchNo) ");
                lp.Add(DBP("BatchNo", req.TaskNo.Trim()));
            }
            if (!string.IsNullOrEmpty(req.Operator.Trim()))
            {
                // Operator matches either the raw AddBy value or the user's account name.
                strSql.Append(" And (l.addby = @Operator   or u.Account=@Operator) ");
                lp.Add(DBP("Operator", req.Operator.Trim()));
            }
            if (!string.IsNullOrEmpty(req.OperateType.Trim()))
            {
                strSql.Append(" And (l.TransType=@OperateType) ");
                lp.Add(DBP("OperateType", req.OperateType.Trim()));
            }
            // ShcemaID is the flag that UpdateAssociateCodeExportStatus sets to 1, so this filter
            // can tell exported rows apart from the rest.
            if (!string.IsNullOrEmpty(req.ShcemaID.Trim()))
            {
                strSql.Append(" And (l.ShcemaID=@ShcemaID) ");
                lp.Add(DBP("ShcemaID", req.ShcemaID.Trim()));
            }

            return this.Repository().FindTablePageBySql(strSql.ToString(), lp.ToArray(), ref jqgridparam);
        }

        private System.Data.Common.DbParameter DBP(string parName, object objValue)
        {
            return DbFactory.CreateDbParameter("@" + parName, objValue);
        }

        /// <summary>
        /// （标刻码）更新导出关联追溯码的状态
        /// </summary>
        /// <param name="dt"></param>
        public void UpdateAssociateCodeExportStatus(DataTable dt)
        {
            // A null or empty table does nothing and runs no SQL.
            if (dt != null && dt.Rows.Count > 0)
            {
                //所有的ID
                StringBuilder IDStr = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row's ID is written as text followed by a comma. For example, IDs 5 and
                    // 7 give "5,7,", and the trailing comma is then removed to leave "5,7" for the
                    // IN list. The table must have an ID column.
                    IDStr.Append(string.Format("{0},", dr["ID"]));
                }
                if (IDStr.Length > 0)
                {
                    IDStr.Remove(IDStr.Length - 1, 1);
                }

                // Sets ShcemaID=1 and EditOn to the database's current time for every listed log
                // row in one statement.
                string strSql = "Update TRC_TrackCode_Trans_Log set ShcemaID=1,EditOn=getdate() where ID in (" + IDStr.ToString() + ");";

                this.Repository().ExecuteBySql(new StringBuilder(strSql));
            }
        }

        /// <summary>
        /// Probes the four code tables in the fixed order below and returns the PrintBatchNo of the
        /// first row found, stopping at the first hit. An empty string means no table holds the
        /// code. GetPageList's jcode filter relies on this.
        /// </summary>
        private string GetPrintBatchNoByTrackCode(string jcode)
        {
            string printBatchNo = string.Empty;
            string strtableinfo = "TRC_TrackCode#TRC_TrackCode_Import#TRC_TrackCode_Export#TRC_TrackCode_Actived";
            string[] arrtableinfo = strtableinfo.Split('#');
            DataTable dt = new DataTable();
            foreach (var tablename in arrtableinfo)
            {
                string strsql = "select  PrintBatchNo from " + tablename + " where JCode=@JCode";

                // A null code is sent as an empty string.
                dt = this.Database.FindTableBySql(strsql, new DbParameter[] { DbFactory.CreateDbParameter("@JCode", jcode ?? string.Empty) });
                if (dt.Rows.Count > 0)
                {
                    printBatchNo = dt.Rows[0][0].ToString();
                    break;
                }

            }
            return printBatchNo;
        }


        /// <summary>
        /// 获取追溯码
        /// </summary>
        /// <param name="TaskNo"></param>
        public void GetTrackCode(string TaskNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            strSql.Append(@"SELECT Jcode
                            FROM    TRC_TrackCode_Trans_Log with (nolock) as l LEFT JOIN TRC_Product AS p ON p.TypeNo=l.TypeNo
                                    where 1=1");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" and TaskNo = @TaskNo");
                lp.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }

        }
        /// <summary>
        /// Returns Code and Name of every TRC_PackageVendor row, with no filter.
        /// </summary>
        public DataTable GetSupplierCodeList()
        {
            var strSql = new StringBuilder();
            strSql.Append(@"SELECT  Code,Name
                            FROM    TRC_PackageVendor
                            WHERE   1 = 1 ");
            return Database.FindTableBySql(strSql.ToString());

        }
        #endregion

        #region 提交数据

        /// <summary>
        /// Increments CopyCount inside one UPDATE, so this code never reads the value and writes it
        /// back. An id that matches no row changes nothing, and a null id is sent as an empty
        /// string.
        /// </summary>
        public void UpdateCopyCount(string id)
        {
            StringBuilder strSql = new StringBuilder(@" update TRC_TrackCode_Trans_Log set CopyCount=CopyCount+1 where ID=@ID ");
            DbParameter[] parameter = { DbFactory.CreateDbParameter("@ID", id ?? string.Empty) };
            Database.ExecuteBySql(strSql, parameter);
        }

        /// <summary>
        /// 获取RCODE对应的维码类型
        /// </summary>
        /// <param name="RCode">RCODE</param>
        /// <param name="Level">包装级别</param>
        /// <param name="Version">版本</param>
        public DataTable GetPhysicDetailTypeByRCode(string RCode, int? Level, string Version)
        {
            // The WHERE on pr means a product is returned only when a TRC_Product_RCode row
            // matches RCode, Level and Version together. Level is sent in text form, and a null
            // Level becomes an empty string.
            string sql = @"Select p.PhysicDetailType From TRC_Product p left join TRC_Product_RCode pr On p.TypeNo = pr.TypeNo
                                     Where pr.RCode = @RCode And pr.[Level] = @Level And Pr.[Version] = @Version";
            DbParameter[] parameter =
            {
                DbFactory.CreateDbParameter("@RCode", RCode ?? string.Empty),
                DbFactory.CreateDbParameter("@Level", Convert.ToString(Level)),
                DbFactory.CreateDbParameter("@Version", Version ?? string.Empty)
            };
            return Database.FindTableBySql(sql, parameter);
        }

        /// <summary>
        /// 根据导入批次获取导入记录
        /// </summary>
        /// <param name="importBatchNo">导入批次</param>
        /// <returns></returns>
        public TRC_TrackCode_Trans_Log GetImportRecordByBatchNo(string importBatchNo)
        {
            // Only rows with the import label, the same label GetPageList maps code "0" to, are
            // considered. A batch number shared with other operation types is therefore not
            // matched.
            string strSql = "SELECT * FROM TRC_TrackCode_Trans_Log WHERE TransType = '导入追溯码' AND BatchNo = @ImportBatchNo";
            DbParameter[] parameter = { DbFactory.CreateDbParameter("@ImportBatchNo", importBatchNo ?? string.Empty) };
            return Database.FindEntityBySql<TRC_TrackCode_Trans_Log>(strSql, parameter);
        }

        /// <summary>
        /// 删除导入记录
        /// </summary>
        /// <param name="importBatchNo">导入批次</param>
        /// <returns></returns>
        public int DeleteImportRecord(string importBatchNo)
        {
            StringBuilder strSql = new StringBuilder();
            // Deletes only the import-type rows of the batch, the same rows
            // GetImportRecordByBatchNo reads. Returns the row count reported by ExecuteBySql.
            strSql.Append("DELETE FROM TRC_TrackCode_Trans_Log WHERE TransType = '导入追溯码' AND BatchNo = @ImportBatchNo");
            DbParameter[] parameter = { DbFactory.CreateDbParameter("@ImportBatchNo", importBatchNo) };
            return Database.ExecuteBySql(strSql, parameter);
        }
        #endregion
    }
}

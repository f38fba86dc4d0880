/*
 * Manages tracking-code warning settings and builds the list of codes whose stock has fallen below
 * a threshold. GetPageListByOnLineCount gathers low-stock rows from three sources into one table:
 * warn settings checked against their counters, code seeds checked by ratio against their last
 * import, and UDI code counts when the IsHUAXIUDIUpload setting is true. ExeCuteApplySN reads that
 * table and, for each row whose product has a ContactNo, creates a Trc_ApplySN request, a system
 * log entry and an apply log row. It returns how many requests it created.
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
    public class Trc_WarnSetBll : RepositoryFactory<Trc_WarnSet>
    {
        #region 获取数据
        /// <summary>
        /// ParameterJson is a JSON list of Condition objects. ConditionBuilder turns them into
        /// extra WHERE text plus parameters, which are appended after the keyword filter.
        /// </summary>
        public DataTable GetPageList(string keyword, string ParameterJson, ref JqGridParam jqgridparam)
        {

            var strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            strSql.Append(@"select w.*,p.ProductName,u.Account as addbyname from Trc_WarnSet as w 
                                    LEFT JOIN TRC_Product as p ON w.typeno=p.typeno 
                                    LEFT JOIN " + ConfigHelper.AppSettings("DB_BaseName")+ @"..Base_User AS u ON w.AddBy=u.UserId
                                    where 1=1");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (w.typeno Like @keyword
                                    OR productname LIKE @keyword)");
                lp.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> filterList = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref filterList, "", ""));
                lp.AddRange(filterList);
            }

            return this.Repository().FindTablePageBySql(strSql.ToString(), lp.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 查询追溯码预警信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetPageListByOnLineCount()
        {
            // warnInfo holds the "rcode,level,status" keys of rows already flagged from the warn
            // settings, so the seed pass below can skip the same code and level.
            List<string> warnInfo = new List<string>();  //预警信息
            DataTable warnSetTable = new DataTable();
            var strSql = new StringBuilder();
            strSql.Append(@"select w.RID,w.Status,w.rcode,r.level,CAST(w.warncount as varchar(10)) as warncount,w.applyqcount,(p.ProductName+' '+p.Spec+' '+p.PackageSpec) as ProductName,d.FullName as Statusn,p.typeno,c.contactno,c.contactname  from Trc_WarnSet as w LEFT JOIN TRC_Product as p ON w.typeno=p.typeno  left join TRC_Product_RCode as r on r.RCode=w.rcode and r.typeno=w.typeno left join Trc_Contact c On p.contactno = c.contactno  ");
            strSql.Append(@" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionary as h on  h.Code='TrackCode_Status'");
            strSql.Append(@" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionaryDetail as d on d.Code =w.Status and h.DataDictionaryId=d.DataDictionaryId ");
            warnSetTable = this.Repository().FindTableBySql(strSql.ToString());
            // Clone copies only the column layout. realcount and ContactName are then added to
            // hold the values computed below.
            DataTable dataTable = warnSetTable.Clone();
            dataTable.Columns.Add("realcount", typeof(string));
            dataTable.Columns.Add("ContactName", typeof(string));

            foreach (DataRow row in warnSetTable.Rows)
            {
                DbParameter[] parameter = { DbFactory.CreateDbParameter("@RID", row["RID"]?.ToString() ?? string.Empty) };
                // Status picks which counter column is read; for example, Status 2 reads S2 from
                // the RID's TRC_TrackCode_Counting row.
                DataTable dt = Database.FindTableBySql("select S" + row["Status"]?.ToString() + " from TRC_TrackCode_Counting where RID=@RID", parameter);
                int realcount = 0;
                // With no counting row, realcount stays 0, so a setting with a positive warncount
                // is always flagged.
                if (dt.Rows.Count > 0)
                {
                    realcount = Convert.ToInt32(dt.Rows[0][0]);
                }
                if (realcount < Convert.ToInt32(row["warncount"]))//如果数量小于预警值 则获取该行值
                {
                    DataRow newrow = dataTable.NewRow();
                    // Copies the setting row column by column by position, which works because
                    // dataTable was cloned from the same schema.
                    for (int i = 0; i < row.Table.Columns.Count; i++)
                    {
                        newrow[i] = row[i];
                    }
                    newrow["realcount"] = realcount.ToString();
                    dataTable.Rows.Add(newrow);
                    newrow["ContactName"] = "";
                    warnInfo.Add(newrow["rcode"]?.ToString() + "," + newrow["level"]?.ToString() + "," + newrow["status"]?.ToString());
                }
            }


            StringBuilder strSql2 = new StringBuilder();
            // Second source: each seed whose CodeType is the tracking-code label, with its usage
            // counts from Trc_Sta_JCode and the WarnSetCountSN ratio. warncount is shown as a
            // percent, so a ParaValue of 0.3 gives "30%".
            strSql2.Append(@"select c.ContactName,(p.ProductName+' '+p.Spec+' '+p.PackageSpec) as ProductName,s.*,j.Consume,j.Count as realcount,j.Abandoned,j.Exampling,j.LastImportCount,'未使用' Statusn,r.RCode,r.Level,CAST(CAST(CAST(ps.ParaValue AS DECIMAL(8,2))*100 as int) as varchar(10))+'%'  as  warncount,ps.ParaValue
                                        from     TRC_Seed as s
                            left join TRC_Product_RCode as r on r.RCode=s.BatchNo                                        
                            left join TRC_Product as p on r.TypeNo=p.TypeNo                                        
                            left join Trc_Contact as c on c.ContactNo=p.ContactNo           
                            left join Trc_Sta_JCode as j on s.BatchNo=j.RCode
                            left join TRC_ParaSet as ps on ps.ParaCode='WarnSetCountSN'
                            where 1=1 and CodeType ='追溯码'");
            DataTable seedTable = new DataTable();
            seedTable = this.Repository().FindTableBySql(strSql2.ToString());
            // ApplySNCount supplies the request quantity stored in applyqcount for seed rows.
            var model = new RepositoryFactory<TRC_ParaSet>().Database.FindEntity<TRC_ParaSet>("ParaCode", "ApplySNCount");


            foreach (DataRow row in seedTable.Rows)
            {
                if (row["realcount"] != DBNull.Value && row["LastImportCount"] != DBNull.Value && row["productname"] != DBNull.Value && row["statusn"] != DBNull.Value && row["warncount"] != DBNull.Value && row["realcount"] != DBNull.Value && row["rcode"] != DBNull.Value && Convert.ToDecimal(row["LastImportCount"]) != 0)
                {
                    // Remaining stock is taken as a share of the last import, for example 200 /
                    // 1000 = 0.2, and compared with the ParaValue ratio, for example 0.3. A
                    // LastImportCount of 0 gives no share, so that row is skipped.
                    decimal realcount = Convert.ToDecimal(row["realcount"]) / Convert.ToDecimal(row["LastImportCount"]);
                    decimal warncount = Convert.ToDecimal(row["ParaValue"]);
                    // The key uses status 0, so a seed is skipped only when a warn setting with
                    // status 0 for the same code and level was already flagged.
                    var str = row["rcode"]?.ToString() + "," + row["level"]?.ToString() + "," + 0;
                    //如果数量小于预警值 则获取该行值
                    if (realcount < warncount && !warnInfo.Contains(str))
                    {
                        DataRow newrow = dataTable.NewRow();
                        newrow["ContactName"] = row["ContactName"].ToString();
                        newrow["productname"] = row["productname"].ToString();
                        newrow["statusn"] = row["statusn"].ToString();
                        newrow["warncount"] = row["warncount"].ToString();
                        newrow["realcount"] = row["realcount"].ToString();
                        newrow["rcode"] = row["rcode"].ToString();
                        newrow["level"] = row["level"].ToString();
                        // A null ParaValue stores "0".
                        newrow["applyqcount"] = model.ParaValue == null ? "0" : model.ParaValue;
                        dataTable.Rows.Add(newrow);

                    }
                }
            }

            var isHUAXIUDIUpload = ConfigHelper.AppSettings("IsHUAXIUDIUpload");
            // A setting that is present but is not a boolean string makes Convert.ToBoolean throw.
            if (!string.IsNullOrEmpty(isHUAXIUDIUpload) && Convert.ToBoolean(isHUAXIUDIUpload))
            {
                StringBuilder strSql3 = new StringBuilder();
                // Level 1 UDI codes are counted as codes of length 18, and other codes are grouped
                // by their level. Each group gets a fixed threshold of 5000, and these rows are
                // added whatever the count.
                strSql3.Append(@"Select COUNT(*) as realcount, 1 as level,'UDI一级码' as 'name', '5000' as 'warncount' from Trc_TrackCode_FromJalberio as h with(nolock) Where LEN(h.Code) = 18
                              Union All
                              Select COUNT(*) as realcount, h.level, (Case [Level] When 1 Then '药品一级码' When 2 Then '药品二级码' Else '药品三级码' End) as 'name', '5000' as 'warncount' 
                              From Trc_TrackCode_FromJalberio as h with(nolock) Where LEN(h.Code) != 18 Group By h.[Level] ");
                DataTable udiCountTable = new DataTable();
                udiCountTable = Database.FindTableBySql(strSql3.ToString());
                // Walking backwards and inserting each row at position 0 puts the UDI rows at the
                // top in the query's own order.
                for (int i = udiCountTable.Rows.Count - 1; i > -1; i--)
                {
                    DataRow newrow = dataTable.NewRow();
                    var row = udiCountTable.Rows[i];
                    newrow["realcount"] = row["realcount"].ToString();
                    newrow["warncount"] = row["warncount"].ToString();
                    newrow["level"] = row["level"].ToString();
                    newrow["rcode"] = row["name"].ToString();
                    newrow["ContactName"] = "";
                    newrow["productname"] = "";
                    newrow["statusn"] = "未使用";
                    dataTable.Rows.InsertAt(newrow, 0);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// 执行追溯码申请
        /// </summary>
        /// <returns></returns>
        public int ExeCuteApplySN()
        {
            // ApplySNCount is the quantity used when a row carries an applyqcount of 0.
            var model = new RepositoryFactory<TRC_ParaSet>().Database.FindEntity<TRC_ParaSet>("ParaCode", "ApplySNCount");
            DataTable dataTable = GetPageListByOnLineCount();
            int i = 0;
            foreach (DataRow row in dataTable.Rows)
            {

                TRC_Product product = new RepositoryFactory<TRC_Product>().Database.FindEntity<TRC_Product>("typeno", row["typeno"]);
                // A row whose product has no ContactNo creates no request and is not counted.
                if (string.IsNullOrEmpty(product.ContactNo))
                {

                    continue;
                }
                //品牌商资料
                Trc_BrandOwner brandOwner = new RepositoryFactory<Trc_BrandOwner>().Database.FindEntity<Trc_BrandOwner>("BrandOwnerNo", product.ContactNo);

                var msg = "创建成功";
                Trc_ApplySN applySn = new Trc_ApplySN();
                applySn.TypeNo = row["typeno"].ToString();
                applySn.RCode = row["rcode"].ToString();

                // Example: applyqcount "0" with an ApplySNCount ParaValue of "5000" requests 5000,
                // while applyqcount "2000" requests 2000.
                applySn.QCount = Convert.ToInt32(row["applyqcount"]) == 0 ? Convert.ToInt32(model.ParaValue) : Convert.ToInt32(row["applyqcount"]);
                // Create() runs on applySn before the insert. The ApplyNo and Status used by the
                // two log writes are read from applySn after that.
                applySn.Create();
                var affectedRows = new RepositoryFactory<Trc_ApplySN>().Database.Insert<Trc_ApplySN>(applySn);
                Base_SysLogBll.Instance.WriteLog<Trc_ApplySN>(applySn, OperationType.Insert, affectedRows.ToString(), msg, applySn.ApplyNo);
                Trc_ApplySN_Log applySnLog = new Trc_ApplySN_Log()
                {
                    Action = "新申请",
                    ApplyNo = applySn.ApplyNo,
                    Msg = msg,
                    AddOn = DateTime.Now,
                    Status = Convert.ToInt32(applySn.Status)
                };
                new RepositoryFactory<Trc_ApplySN_Log>().Database.Insert<Trc_ApplySN_Log>(applySnLog);
                // Counts each request created; the method returns this count.
                i++;
            }
            return i;
        }


        #endregion
    }
}

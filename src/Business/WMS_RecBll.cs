/*
 * Handles receiving documents in WMS_Rec. It offers paged and unpaged list queries, status and
 * AddBy updates, export queries, an appended-code export delegated to WMS_InvBll, and import from
 * an uploaded JSON file. Import reads and checks the file, looks up each code's parent, level,
 * batch and product, then in one transaction inserts the header, one detail per batch, and
 * per-code rows linked to each saved detail. RecDto and RecCodeDto give the shape of that JSON.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Text;
using System.Data;
using System.IO;
using System.Web;

namespace Mirara.Business
{
    public class WMS_RecBll : RepositoryFactory<WMS_Rec>
    {

        #region 获取数据
        /// <summary>
        /// The keyword matches anywhere in RecNo through %keyword%; for example, "001" matches
        /// "R0012". beginDate and endDate are inclusive bounds on ShippingOn and are passed as
        /// strings.
        /// </summary>
        public System.Data.DataTable GetPageList(string keyword, string beginDate, string endDate, string ParameterJson, ref JqGridParam jqgridparam)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // The DB_BaseName setting is placed before "..Table", SQL Server's three-part name
            // with the default schema, so departments and users are read from that database.
            sbSql.Append(@"SELECT  r.*,d.fullname as departName,u.RealName as departmanager,s.ContactName as SenderName,r1.ContactName as RecieverName from WMS_Rec as r
                                            left join Trc_Contact as s on s.ContactNo=r.Sender         
                                            left join Trc_Contact as r1 on r1.ContactNo=r.Reciever       
			                                left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_Department as d on d.DepartmentId=r.DepartmentId");
            // The department manager's name comes from joining the department's Manager column to
            // Base_User.userid.
            sbSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_User as u on u.userid=d.Manager where 1=1");
            if (!string.IsNullOrEmpty(keyword))
            {
                sbSql.Append(" AND (r.RecNo like @keyword)");
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(beginDate))
            {
                sbSql.Append(" AND r.ShippingOn >= @beginDate");
                dbParameter.Add(DbFactory.CreateDbParameter("@beginDate", beginDate));
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                sbSql.Append(" AND r.ShippingOn <= @endDate");
                dbParameter.Add(DbFactory.CreateDbParameter("@endDate", endDate));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> dbParamet = new List<DbParameter>();
                sbSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref dbParamet, "", ""));
                dbParameter.AddRange(dbParamet);
            }

            return this.Repository().FindTablePageBySql(sbSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Same select and keyword filter as the paged overload, but without date or JSON
        /// conditions and without paging, so every matching row is returned.
        /// </summary>
        public System.Data.DataTable GetPageList(string keyword)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            sbSql.Append(@"SELECT  r.*,d.fullname as departName,u.RealName as departmanager,s.ContactName as SenderName,r1.ContactName as RecieverName from WMS_Rec as r
                                            left join Trc_Contact as s on s.ContactNo=r.Sender         
                                            left join Trc_Contact as r1 on r1.ContactNo=r.Reciever       
			                                left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_Department as d on d.DepartmentId=r.DepartmentId");
            sbSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_User as u on u.userid=d.Manager where 1=1");
            if (!string.IsNullOrEmpty(keyword))
            {
                sbSql.Append(" AND (r.RecNo like @keyword)");
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }


            return this.Repository().FindTableBySql(sbSql.ToString(), dbParameter.ToArray());
        }

        #endregion

        #region 扩展方法
        public int Insert(WMS_Rec entity)
        {
            return this.Repository().Insert(entity);
        }

        public int Update(string RecNo, int Status)
        {
            // Status is an int, so it is inlined as digits. Single quotes in RecNo are doubled;
            // for example, O'1 becomes 'O''1'. A null RecNo concatenates as an empty string,
            // giving RecNo=''.
            var sbSql = new StringBuilder("update WMS_Rec set Status=" + Status + " where RecNo='" + RecNo?.Replace("'", "''") + "'");
            return this.Repository().ExecuteBySql(sbSql);
        }

        public int UpdateAddBy(string RecNo,string AddBy)
        {
            // Uses the same quote doubling. A null AddBy writes an empty string rather than NULL.
            var sbSql = new StringBuilder("update WMS_Rec set AddBy='" + AddBy?.Replace("'", "''") + "' where RecNo='" + RecNo?.Replace("'", "''") + "'");
            return this.Repository().ExecuteBySql(sbSql);
        }



        /// <summary>
        /// 获取物流码导出数据
        /// </summary>
        /// <param name="RecNo"></param>
        /// <returns></returns>
        public DataTable GetRecExportProc(string RecNo)
        {
            List<DbParameter> dbParameter = new List<DbParameter>() {
                DbFactory.CreateDbParameter("@RecNo", RecNo)
            };
            string _procName = "usp_wms_Rec_Export";
            // Returns whatever table usp_wms_Rec_Export produces for @RecNo.
            var dt = base.Repository().FindTableByProc(_procName, dbParameter.ToArray());
            return dt;
        }

        

        /// <summary>
        /// 获取入库单扫描数据及收货方
        /// </summary>
        /// <param name="InvNo"></param>
        /// <returns></returns>
        public DataTable GetRecExportScanData(string InvNo)
        {
            List<DbParameter> dbParameter = new List<DbParameter>() {
                DbFactory.CreateDbParameter("@InvNo", InvNo)
            };
            // The parameter named @InvNo carries a RecNo value. Filtering on i.RecNo drops scan
            // rows with no matching Wms_Rec row, even though the join is a left join.
            DataTable dt = base.Database.FindTableBySql("Select s.*,i.Reciever from WMS_Rec_ScanIn as s with(nolock) left join Wms_Rec as i with(nolock) On s.RecNo = i.RecNo Where i.RecNo = @InvNo", dbParameter.ToArray());
            return dt;
        }



        /// <summary>
        /// 为入库单追加物流码
        /// </summary>
        /// <param name="RecNos"></param>
        public void ExportAppendCodeForRec(string RecNos)
        {
            // The three arrays line up by index, nine entries each, with the nine columns the
            // query selects.
            string[] ExportFieldArr = new string[] { "RecNo", "Receiver", "ProductName", "CAJCode", "AppendCode", "Type", "BatchNo", "ShippingOn", "ExportDate" };
            string[] LabelArr = new string[] { "入库单单号", "收货方名称", "产品名称", "大箱码", "物流码", "入库类型", "生产批号", "入库时间", "导出时间" };
            int[] WidthArr = new int[] { 100, 200, 300, 260, 260, 100, 100, 100, 100 };
            // The query is a format template. {0} takes the code table, {1} the RecNo and {2} the
            // DataDictionaryId; all are left unfilled here and passed on as text. CONVERT style 23
            // renders dates as yyyy-mm-dd.
            string sql = "Select i.RecNo,c.ContactName as Receiver,p.ProductName as ProductName,"
                + "ido.JCode as CAJCode,dd.FullName as Type,te.AppendCode,id.BatchNo,CONVERT(varchar, i.ShippingOn, 23) as ShippingOn,"
                 + "CONVERT(varchar, GETDATE(), 23) as ExportDate From WMS_Rec i "
                + "left join Trc_Contact c On c.ContactNo = i.Manufacture "
                + "left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_DataDictionaryDetail dd On dd.Code = i.RecType "
                + "left join WMS_RecDetail id On id.RecNo = i.RecNo left join TRC_Product p On p.TypeNo = id.ProductNo "
                + "left join {0} ido On i.RecNo = ido.RecNo left join TRC_TrackCode_Export te On ido.JCode = te.JCode "
                + "Where i.RecNo = '{1}'" // RecNo 入库单单号   CAJCode  大箱码   AppendCode 物流码
                + "And dd.DataDictionaryId = '{2}'";
            // RecNos is handed over unsplit, together with the "RecType" dictionary code and the
            // document label.
            WMS_InvBll invBll = new WMS_InvBll();
            invBll.ExportAppendCode(RecNos, ExportFieldArr, LabelArr, WidthArr, "RecType", "入库单", sql);


        }


        public void ImportRecFile(HttpPostedFileBase filePath)
        {
            string strJson = string.Empty;

            // Reads the whole upload as text. Disposing the reader also closes the upload's
            // InputStream.
            using (var sr = new StreamReader(filePath.InputStream))
            {// 读取文件
                strJson = sr.ReadToEnd();
                if (string.IsNullOrEmpty(strJson))
                {
                    throw new Exception($"文件内容为空！");
                }

            }

            var recdto = E9.Util.JsonHelper.Deserialize<RecDto>(strJson);


            // An existing document with the same number stops the import before any write.
            var recExists = base.Repository().FindCount("RecNo", recdto?.RecTaskNo) > 0;

            if(recExists) throw new Exception($"文件内入库单号'{recdto?.RecTaskNo}'已存在系统中，无法进行导入！"); 
                // A null DTO or an empty code list is also rejected before any write.
                if (recdto?.RecScanQueryDtoList == null || recdto.RecScanQueryDtoList.Count == 0)
            {
                throw new Exception("入库文件内不存在追溯码信息！");
            }
           
            var jcodeArr = recdto.RecScanQueryDtoList.Select(x => x.JCode);
            // Builds the body of an IN list. Quotes are doubled, then each comma becomes ','; for
            // example, A1 and B'2 give A1','B''2, wrapped below as ('A1','B''2'). A comma inside a
            // code would split it into two values.
            var jcodeStr = string.Join(",", jcodeArr).Replace("'", "''").Replace(",", "','");

            // RecTaskNo is emitted as a literal InvNo column so every row carries it. Codes
            // missing from TRC_TrackCode_Export return no row, so the counts below include only
            // found codes.
            var sql =
                     " Select te.JCode, te.ParentJCode, te.[Level],  w.BatchNo, pr.TypeNo, '" + recdto.RecTaskNo?.Replace("'", "''") + "' as InvNo From TRC_TrackCode_Export te with(nolock)" +
                     "Left Join TRC_WorkTask w On te.TaskNo = w.TaskNo "+
                     "Left Join TRC_Product_RCode pr On te.RID = pr.ID "+
                     "Where te.JCode in('" + jcodeStr + "') Order By w.BatchNo ";

            List<JCodeEntity> scanQueryList = base.Database.FindListBySql<JCodeEntity>(sql);

            
            // The transaction starts only after all reads and checks. Every insert below passes
            // dbtrans.
            var dbtrans = base.Database.BeginTrans();
            try
            {
                
                // ShippingOn takes the first DTO entry's ScanTime. Convert.ToDateTime gives
                // DateTime.MinValue for null and throws on unparseable text, which triggers the
                // rollback. Quantity is the number of codes found in the lookup.
                var recEntity = new WMS_Rec()
                {
                    RecNo = recdto.RecTaskNo,
                    RecType = 3,
                    Status = 0,
                    ShippingOn = Convert.ToDateTime(recdto.RecScanQueryDtoList.FirstOrDefault()?.ScanTime),
                    ShippingType = "2",
                    Quantity = scanQueryList.Count
                };
                base.Repository().Insert(recEntity,dbtrans);
                // Codes are grouped by BatchNo. Codes with a null BatchNo form one group whose key
                // is null.
                IEnumerable<IGrouping<string, JCodeEntity>> jcodeGroupList = scanQueryList.GroupBy(x => x.BatchNo);
                foreach(var dr in jcodeGroupList)
                {

                    // 主表
                   
                    JCodeEntity firstOne = dr.FirstOrDefault();
                    // The detail's time comes from the DTO entry of the group's first code. If a
                    // code appears twice in the file, its first entry wins.
                    string ScanTime =  recdto.RecScanQueryDtoList.FirstOrDefault(x => x.JCode == firstOne.JCode)?.ScanTime;
                    // ProductNo is taken from the group's first code only. PlanCount is the group
                    // size; for example, a batch of three codes gives 3.
                    var recDetailEntity = new WMS_RecDetail
                    {
                        RecNo = recEntity.RecNo,
                        ProductNo = firstOne?.TypeNo,
                        BatchNo = dr.Key,
                        AddOn = Convert.ToDateTime(ScanTime),
                        PlanCount = dr.Count()
                    };
                    base.Database.Insert(recDetailEntity, dbtrans); 

                    // 从表 集合
                   
                    var savedDetail = base.Database.FindEntityBySql<WMS_RecDetail>(" Select * from WMS_RecDetail with(nolock) Where RecNo = '" + recDetailEntity.RecNo?.Replace("'", "''") + "' and BatchNo = '" + recDetailEntity.BatchNo?.Replace("'", "''") + "' ");
                   
                    // Each per-code row gets its RecDetailID from the detail re-read just above by
                    // RecNo and BatchNo, not from recDetailEntity.
                    List<WMS_RecDetailObj> recDetailObjEntityList = new List<WMS_RecDetailObj>();
                    foreach (var code in dr)
                    {
                        // Each code's scan time is looked up in the file's list by JCode.
                        RecCodeDto item = recdto.RecScanQueryDtoList.FirstOrDefault(x => x.JCode == code.JCode);
                        WMS_RecDetailObj recDetailObjEntity = new WMS_RecDetailObj
                        {
                            RecNo = recEntity.RecNo,
                            JCode = code.JCode,
                            ParentJCode = code.ParentJCode,
                            Level = code.Level,
                            AddOn = Convert.ToDateTime(item?.ScanTime),
                            RecDetailID = savedDetail?.ID
                        };
                        recDetailObjEntityList.Add(recDetailObjEntity);
                    }

                    // All code rows of one batch are inserted in a single call, inside the same
                    // transaction.
                    base.Database.Insert(recDetailObjEntityList, dbtrans); 
                  

                }

                // Commit happens only after every batch is written. Any exception rolls back the
                // header, details and code rows, then rethrows.
                dbtrans.Commit();
            }
            catch (Exception)
            {
                dbtrans.Rollback();
                throw;
            }
        }
        #endregion
    }
    /// <summary>
    /// The import reads RecTaskNo as the new document number and RecScanQueryDtoList as its codes.
    /// </summary>
    public class RecDto
    {
        /// <summary>
        /// 
        ///{
        ///   'RecTaskNo': '单据号',
        ///'RecType': ' 入库类型',
        ///'IsOnLine': '是否在线',
        ///  'RecScanQueryDtoList': '追溯码集合 ,最大上限50000条'
        /// }
        /// </summary>
        public string RecTaskNo { get; set; }
        public int? RecType { get; set; }
        public bool? IsOnLine { get; set; }
        /// <summary>
        /// 追溯码集合 ,最大上限50000条
        /// </summary>
        public List<RecCodeDto> RecScanQueryDtoList { get; set; }
    }

    public class RecCodeDto
    {
        //"RecTaskNo": "单据号",
        //"ScanTime": "扫码时间"， 
        //"JCode": "追溯码"
        public string RecTaskNo { get; set; }
        /// <summary>
        /// ScanTime is kept as text and parsed with Convert.ToDateTime during import.
        /// </summary>
        public string ScanTime { get; set; }
        public string JCode { get; set; }
    }
}

/*
 * Keeps outbound orders in WMS_Inv: paged and keyword lists, lookup of the orders that hold a
 * given code, status and creator updates, and Excel exports of each order's codes. Each export
 * writes one .xls per comma-separated order number into a folder under the application base
 * directory. With one number it downloads that file; with several, the files are copied into a
 * timestamped folder, zipped and downloaded. Orders are also created from imported files. A JSON
 * file becomes a header, one detail per product and batch, and the code rows, all in one
 * transaction. An XML shipping file is first saved to a temp folder by ImportShippingFile;
 * SubmitUploadShippingFile later finds it by its stored name, parses it in AnalyseShippingFile and
 * deletes it. Text placed directly into SQL goes through EscapeSql.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.ServerforDN;
using Mirara.Utilities;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Mirara.Business
{
    /// <summary>
    /// The base class supplies both Repository() and Database; methods here use each, and the
    /// transactional imports work through Database.
    /// </summary>
    public class WMS_InvBll : RepositoryFactory<WMS_Inv>
    {
        #region 导出正反向出库明细码报表 +public void ExportTask2wms(string OutNos)
        /// <summary>
        /// OutNos is a comma-separated list. Each number gets its own file named
        /// "&lt;number&gt;-出库明细码Excel文件.xls", which overwrites any earlier file of that name in the
        /// export folder.
        /// </summary>
        public void ExportTask2wms(string OutNos)
        {
            // The three arrays line up by position: column i takes field i, label i and width i.
            string[] ExportFieldArr = { "Level", "JCode", "ParentJCode" };
            string[] LabelArr = { "级别", "追溯码", "追溯码父码" };
            int[] WidthArr = { 100, 300, 300 };
            List<JqGridColumn> columlist = Common.GetJqGridColumnList(ExportFieldArr, LabelArr, WidthArr);
            //获取物理相对路径
            string VirtualPath = @"\exportFile\" + "InvReportExportExcel\\";
            //获取绝对路径
            string saveFilePath = AppDomain.CurrentDomain.BaseDirectory + VirtualPath;

            if (!Directory.Exists(saveFilePath))
            {
                Directory.CreateDirectory(saveFilePath);
            }

            // Split does not trim, so spaces around the commas stay in the order numbers and in
            // the file names.
            string[] OutNoArr = OutNos.Split(',');
            foreach (var no in OutNoArr)
            {
                string fileName = no + "-出库明细码Excel文件"; //文件命名
                string FilePath = saveFilePath + fileName + ".xls";//文件路径

                string JqGridJson = string.Empty;
                // Recursive CTE: the anchor takes the order's codes from WMS_InvDetailObj, and the
                // recursive part adds every code whose ParentJCode is a code already found. Root
                // carries the top code down each tree, so ORDER BY root groups each tree. Sort
                // adds row_number × 5^level, so a child sorts after its parent. For example, an
                // anchor row numbered 2 at level 1 gets 2×5=10, and its level-2 child numbered 1
                // gets 10+1×25=35.
                string selectSql = @"
with temp 
as
(
select JCode, isnull(ParentJCode,'') ParentJCode,[Level],Jcode as Root,(ROW_NUMBER() OVER(ORDER BY JCode )) * power(5,level)  as sort
from TRC_TrackCode_Export
where JCode in(select JCode from WMS_InvDetailObj where InvNo='{0}')
union all
select a.JCode, isnull(a.ParentJCode,'') ParentJCode,a.[Level],temp.Root as Root,temp.Sort+ (ROW_NUMBER() OVER(ORDER BY a.JCode ))* power(5,a.level)  AS sort
from TRC_TrackCode_Export a
inner join temp on a.[ParentJCode] = temp.[JCode]
) select * from temp  ORDER BY root,sort;
";
                List<DbParameter> dbParameter = new List<DbParameter>();
                StringBuilder strSql = new StringBuilder();
                // The order number is formatted into the SQL text through EscapeSql rather than
                // bound as a parameter. The only placeholder in selectSql is {0}.
                strSql.AppendFormat(selectSql, EscapeSql(no));
                // The finished statement is passed as the single @strSql argument to the
                // usp_sql2table procedure, which returns the table.
                dbParameter.Add(DbFactory.CreateDbParameter("@strSql", strSql.ToString()));
                JqGridJson = JsonHelper.ToJson(base.Repository().FindTableByProc("usp_sql2table", dbParameter.ToArray()));

                bool IsFlag = true;          
                bool IsTextFormat = false;

                // The table is serialized to JSON and written to FilePath together with the column
                // definitions. The field list tells the writer which JSON properties to use.
                TRC_TrackCodeBll.JqGridToExcel(JsonHelper.ToJson(columlist), JqGridJson, string.Join(",", ExportFieldArr), fileName, IsTextFormat, IsFlag, FilePath);
            }

            // With one number, the path is rebuilt from OutNos itself, which then equals the
            // single element and matches the name built inside the loop.
            if (OutNoArr.Length == 1)
            {
                FileDownHelper.DownLoad(VirtualPath + OutNos + "-出库明细码Excel文件.xls");
            }
            else
            {
                // This goes to Common.BatDownload, not this class's own BatDownload. The "{0}" in
                // the name pattern is filled with each order number.
                Common.BatDownload(OutNoArr, VirtualPath, "明细码报表Bat" + DateTime.Now.ToString("yyyyMMddHHmmss"), "{0}-出库明细码Excel文件.xls");
            }
        }

        #endregion

        #region +public DataTable GetPageList(string keyword, string batch, string beginDate, string endDate, string reciever,string paramterJson, ref JqGridParam jqgridparam)
        /// <summary>
        /// "where 1=1" lets each filter below begin with " AND". User values are bound as
        /// parameters, and keyword and reciever are wrapped in % so they match anywhere in the
        /// text. Department and user tables come from the database named by the DB_BaseName
        /// setting.
        /// </summary>
        public DataTable GetPageList(string keyword, string batch, string beginDate, string endDate, string reciever, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"SELECT  i.*,d.fullname as departName,u.RealName as departmanager,s.ContactName as SenderName,r.ContactName as RecieverName from WMS_Inv as i with(nolock)
                                            left join Trc_Contact as s with(nolock) on s.ContactNo=i.Sender         
                                            left join Trc_Contact as r with(nolock) on r.ContactNo=i.Reciever         
				                            left join " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_Department as d with(nolock) on d.DepartmentId=i.DepartmentId");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_User as u with(nolock) on u.userid=d.Manager where 1=1");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (i.InvNo like @keyword)");
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(batch))
            {
                strSql.Append(" AND (i.InvNo in (select InvNo from WMS_InvDetail where BatchNo=@batch))");
                dbParameter.Add(DbFactory.CreateDbParameter("@batch", batch));
            }
            if (!string.IsNullOrEmpty(beginDate))
            {
                // Dates stay strings; SQL Server converts them when comparing with ShippingOn.
                strSql.Append(" AND i.ShippingOn >= @beginDate");
                dbParameter.Add(DbFactory.CreateDbParameter("@beginDate", beginDate));
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                strSql.Append(" AND i.ShippingOn <= @endDate");
                dbParameter.Add(DbFactory.CreateDbParameter("@endDate", endDate));
            }
            if (!string.IsNullOrEmpty(reciever))
            {
                strSql.Append(" AND (r.ContactName like @reciever)");
                dbParameter.Add(DbFactory.CreateDbParameter("@reciever", "%" + reciever + "%"));
            }

            // ParameterJson is turned into a Condition list; ConditionBuilder returns the extra
            // WHERE text and fills its own parameter list, which is merged into the main one.
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> ParameterList = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref ParameterList));
                dbParameter.AddRange(ParameterList);
            }

            // jqgridparam is passed by ref, so the paging call can write back into the caller's
            // object.
            return base.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        #endregion

        #region +public DataTable GetPageList(string keyword)
        /// <summary>
        /// Same joins as the paged overload but without nolock hints or paging; only the keyword
        /// filter applies, and all matching rows are returned.
        /// </summary>
        public DataTable GetPageList(string keyword)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"SELECT  i.*,d.fullname as departName,u.RealName as departmanager,s.ContactName as SenderName,r.ContactName as RecieverName from WMS_Inv as i
                                            left join Trc_Contact as s on s.ContactNo=i.Sender         
                                            left join Trc_Contact as r on r.ContactNo=i.Reciever         
				                            left join " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_Department as d on d.DepartmentId=i.DepartmentId");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_User as u on u.userid=d.Manager where 1=1");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (i.InvNo like @keyword)");
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            return base.Repository().FindTableBySql(strSql.ToString(), dbParameter.ToArray());
        }
        #endregion

        #region 追溯
        #region +public DataTable GetFlowList(string jcode, string ParameterJson,ref JqGridParam jqgridparam)
        /// <summary>
        /// UNION of the outbound order and the receipt (WMS_Rec) whose detail objects hold jcode.
        /// Each half compares its number with "=" against a subquery. The code must therefore map
        /// to at most one order per side: more rows make SQL Server raise an error, and none leaves
        /// that half empty.
        /// </summary>
        public DataTable GetFlowList(string jcode, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();

            #region 组装语句

            // The address joins four contact fields with +, so a NULL in any part makes the whole
            // address NULL under SQL Server's default null concatenation.
            strSql.Append(@"select i.InvNo, i.PO,i.ShippingOn,c.ContactName as sendername,c1.ContactName as recievername,(c1.Add_Country+c1.Add_State+c1.Add_City+c1.Add_Street)  as 'address',d.FullName as invtypename from dbo.WMS_Inv as i ");
            strSql.Append(" left join Trc_Contact as c on c.ContactNo=i.Sender ");
            strSql.Append(" left join Trc_Contact as c1 on c1.ContactNo=i.Reciever  ");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionary as h on  h.Code='InvType'  ");
            // The type name comes from the dictionary headed by Code 'InvType', matching detail
            // Code against InvType cast to varchar.
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionaryDetail as d on d.Code=cast(i.InvType as varchar)  and h.DataDictionaryId=d.DataDictionaryId  ");
            strSql.Append(@"where InvNo=(select InvNo from WMS_InvDetailObj where JCode=@jcode) union ");

            // UNION aligns columns by position, so RecNo is returned under the InvNo column name.
            // UNION also removes duplicate rows.
            strSql.Append("select r.RecNo, r.PO,r.ShippingOn,c.ContactName as sendername,c1.ContactName as recievername,(c1.Add_Country+c1.Add_State+c1.Add_City+c1.Add_Street)  as 'address',d.FullName as invtypename  from dbo.WMS_Rec as r ");
            strSql.Append(" left join Trc_Contact as c on c.ContactNo=r.Sender ");
            strSql.Append(" left join Trc_Contact as c1 on c1.ContactNo=r.Reciever ");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionary as h on  h.Code='RecType'  ");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_DataDictionaryDetail as d on d.Code=cast(r.RecType as varchar)  and h.DataDictionaryId=d.DataDictionaryId  ");
            strSql.Append(" where RecNo=(select RecNo from WMS_RecDetailObj where JCode=@jcode) ");
            // The one @jcode parameter serves both halves of the union.
            dbParameter.Add(DbFactory.CreateDbParameter("@jcode", jcode));
            #endregion
            return base.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        #endregion
        #endregion

        #region 维护服务

        #region +public int Insert(WMS_Inv entity)
        public int Insert(WMS_Inv entity)
        {
            return base.Repository().Insert(entity);
        }
        #endregion

        #region +public int Update(string InvNo, int Status)
        public int Update(string InvNo, int Status)
        {
            // Status is an int, so it goes in unquoted; InvNo is escaped and quoted. The result is
            // what ExecuteBySql returns.
            StringBuilder strSql = new StringBuilder("update WMS_Inv set Status=" + Status + " where InvNo='" + EscapeSql(InvNo) + "'");
            return base.Repository().ExecuteBySql(strSql);
        }
        #endregion

        #region +public int UpdateAddby(string InvNo, string Addby)
        public int UpdateAddby(string InvNo, string Addby)
        {
            // Both values are escaped and put in quotes.
            StringBuilder strSql = new StringBuilder("update WMS_Inv set Addby='" + EscapeSql(Addby) + "' where InvNo='" + EscapeSql(InvNo) + "'");
            return base.Repository().ExecuteBySql(strSql);
        }
        #endregion

        #region +public DataTable GetInvExportProc(string InvNo)
        public DataTable GetInvExportProc(string InvNo)
        {
            List<DbParameter> dbParameter = new List<DbParameter>
            {
                DbFactory.CreateDbParameter("@invNo", InvNo)
            };

            // Export rows come from the usp_wms_Inv_Export procedure, with the order number bound
            // as @invNo.
            return base.Repository().FindTableByProc("usp_wms_Inv_Export", dbParameter.ToArray());
        }
        #endregion

        #region +public DataTable GetInvExportScanData(string InvNo)
        public DataTable GetInvExportScanData(string InvNo)
        {
            // Although this is a left join, the WHERE on i.InvNo drops any scan rows that have no
            // matching order, so it acts like an inner join.
            DataTable dt = base.Database.FindTableBySql(@"Select s.*,i.Reciever from WMS_Inv_ScanIn as s with(nolock) left join Wms_Inv as i with(nolock) On s.InvNo = i.InvNo Where i.InvNo = '" + EscapeSql(InvNo) + "'");
            return dt;
        }
        #endregion

        #region +public DataTable GetInvDetail(string Invno)
        public DataTable GetInvDetail(string Invno)
        {
            // Reads from the uv_InvDetail view by order number.
            string sql = "Select * From uv_InvDetail Where Invno = '" + EscapeSql(Invno) + "'";
            return base.Repository().FindTableBySql(sql);
        }
        #endregion

        #endregion

        #region  [+]物流码，查看
        #region +出库单导出追溯码
        /// <summary>
        /// Fills ExportAppendCode's template: {0} is the code table, {1} the escaped order number
        /// and {2} the dictionary id. The dd.DataDictionaryId filter sits in WHERE, so rows whose
        /// type has no matching dictionary detail are left out.
        /// </summary>
        public void ExportAppendCodeForInv(string InvNos)
        {
            string[] ExportFieldArr = { "InvNo", "Receiver", "ProductName", "CAJCode", "AppendCode", "Type", "BatchNo", "ShippingOn", "ExportDate" };
            string[] LabelArr = { "出库单单号", "收货方名称", "产品名称", "大箱码", "物流码", "出库类型", "生产批号", "出库时间", "导出时间" };
            int[] WidthArr = { 100, 200, 300, 260, 260, 100, 100, 100, 100 };
            string QuerySql = @"Select i.InvNo,c.ContactName as Receiver,p.ProductName as ProductName,ido.JCode as CAJCode,dd.FullName as Type,te.AppendCode,id.BatchNo,CONVERT(varchar, i.ShippingOn, 23) as ShippingOn,CONVERT(varchar, GETDATE(), 23) as ExportDate
                                From WMS_Inv i
                                    left join Trc_Contact c On c.ContactNo = i.Reciever
                                    left join "+ ConfigHelper.AppSettings("DB_BaseName") + @"..Base_DataDictionaryDetail dd On dd.Code = i.InvType
                                    left join WMS_InvDetail id On id.InvNo = i.InvNo
                                    left join TRC_Product p On p.TypeNo = id.ProductNo
                                    left join {0} ido On i.InvNo = ido.InvNo
                                    left join TRC_TrackCode_Export te On ido.JCode = te.JCode
                                Where i.InvNo = '{1}'
                                And dd.DataDictionaryId = '{2}' ";

            // Passing "出库单" as TypeName makes ExportAppendCode use the outbound code tables.
            ExportAppendCode(InvNos, ExportFieldArr, LabelArr, WidthArr, "InvType", "出库单", QuerySql);
        }
        #endregion

        #region + public void ExportAppendCode(string InvNos, string[] ExportFieldArr, string[] LabelArr, int[] WidthArr, string InvType, string TypeName, string QuerySql)
        /// <summary>
        /// 导出物流码报表
        /// </summary>
        public void ExportAppendCode(string InvNos, string[] ExportFieldArr, string[] LabelArr, int[] WidthArr, string InvType, string TypeName, string QuerySql)
        {
            //filedName,Label,IsHide,Width,Align(Json使用)
            List<JqGridColumn> col = new List<JqGridColumn>();
            // LabelArr and WidthArr are indexed by the positions in ExportFieldArr. A shorter
            // array throws IndexOutOfRangeException.
            for (var i = 0; i < ExportFieldArr.Length; i++)
            {
                JqGridColumn model = new JqGridColumn
                {
                    name = ExportFieldArr[i],
                    label = LabelArr[i],
                    hidden = "false",
                    width = WidthArr[i],
                    align = "center"
                };

                col.Add(model);
            }

            //获取物理相对路径
            string virtualPath = @"\exportFile\" + "appendCodeExcel\\";
            // 获取绝对路径
            string saveFilePath = AppDomain.CurrentDomain.BaseDirectory + virtualPath;
            if (!Directory.Exists(saveFilePath))

            {
                Directory.CreateDirectory(saveFilePath);
            }

            RepositoryFactory<Base_DataDictionary> base_DataDictionaryRepository = new RepositoryFactory<Base_DataDictionary>();
            // The dictionary header is found by its Code (here "InvType"). If none exists, ?.
            // leaves the id null, and it is formatted into {2}.
            string dataDictionaryId = base_DataDictionaryRepository.Repository().FindEntity("Code", InvType)?.DataDictionaryId;

            bool IsFlag = true;
            bool IsTextFormat = false;
            //如果开启了防尘功能，则数据源为扫描记录
            string isWmsScan = ConfigHelper.AppSettings("IsWmsScan");
            // TypeName "出库单" selects the outbound tables; any other value selects the receipt
            // tables.
            string tableName = TypeName == "出库单" ? "WMS_InvDetailObj" : "WMS_RecDetailObj";
            // Convert.ToBoolean accepts only "true" or "false" (any case). Any other non-empty
            // IsWmsScan value throws FormatException before any file is written.
            if (!string.IsNullOrEmpty(isWmsScan) && Convert.ToBoolean(isWmsScan))
            {
                tableName = TypeName == "出库单" ? "WMS_Inv_ScanIn" : "WMS_Rec_ScanIn";
            }

            string[] invNoArr = InvNos.Split(',');
            foreach (string invNo in invNoArr)  //单据循环
            {
                string fileName = TypeName + invNo + "物流码文件";  //文件命名
                string filePath = saveFilePath + fileName + ".xls";  //文件路径
                string JqGridJson = string.Empty;
                // Only the order number is escaped; the table name and dictionary id are placed
                // into the text as they are.
                string queryString = string.Format(QuerySql, tableName, EscapeSql(invNo), dataDictionaryId);
                JqGridJson = JsonHelper.ToJson(base.Database.FindTableBySql(queryString));

                TRC_TrackCodeBll.JqGridToExcel(JsonHelper.ToJson(col), JqGridJson, string.Join(",", ExportFieldArr), fileName, IsTextFormat, IsFlag, filePath);
            }

            if (invNoArr.Length == 1)
            {
                // This path repeats the naming at the start of the loop, so the single download
                // finds the file just written.
                FileDownHelper.DownLoad(virtualPath + TypeName + invNoArr[0] + "物流码文件.xls");
            }
            else
            {
                // Name pattern example: TypeName "出库单" and number A1 give "出库单A1物流码文件.xls", the
                // same name the loop wrote.
                BatDownload(invNoArr, virtualPath, TypeName+"物流码Bat" + DateTime.Now.ToString("yyyyMMddHHmmss"), TypeName + "{0}物流码文件.xls");
            }

        }
        #endregion

        #region +公共方法
        #region +public void BatDownload(string[] invNoArr, string VirtualPath, BatDirName, string FileNameFormat, string FileVirtualPath=null)
        /// <summary>
        /// 复制若干导出文件，集合成一个文件夹，打包成zip，然后下载
        /// </summary>
        /// <param name="invNoArr">出库单号</param>
        /// <param name="VirtualPath">虚拟路径</param>
        /// <param name="BatDirName">集合的目录名</param>
        /// <param name="FileNameFormat">文件命名</param>
        public void BatDownload(string[] invNoArr, string VirtualPath, string BatDirName, string FileNameFormat, string FileVirtualPath = null)
        {
            // The batch folder name carries a timestamp to the second. File.Copy here does not
            // overwrite, so a file already in that folder makes it throw IOException.
            string VirtualPathBat = VirtualPath + BatDirName;//虚拟路径
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + VirtualPathBat);

            foreach (var no in invNoArr)
            {
                string fileNameOld = string.Format(FileNameFormat, no);
                string fileVirtualPathIn = string.Empty;
                string filePathOld = string.Empty;
                // Without FileVirtualPath, every file is looked for in VirtualPath. With it, the
                // string is a format whose {0} takes each number, giving a folder per number.
                if (FileVirtualPath == null)
                {
                    filePathOld = AppDomain.CurrentDomain.BaseDirectory + VirtualPath + fileNameOld;
                }
                else
                {
                    fileVirtualPathIn = string.Format(FileVirtualPath, no);
                    filePathOld = AppDomain.CurrentDomain.BaseDirectory + fileVirtualPathIn + fileNameOld;
                }

                // The first missing file throws. Files already copied and the batch folder stay,
                // because cleanup happens only after the loop.
                if (File.Exists(filePathOld))
                {
                    //拷贝
                    File.Copy(filePathOld, AppDomain.CurrentDomain.BaseDirectory + VirtualPathBat + @"/" + fileNameOld);
                }
                else
                {
                    throw new Exception("出库单" + no + "对应的文件不存在，请确认已否已导出！");
                }
            }

            //打包成zip
            GZipHelper.ZipFile(VirtualPathBat, VirtualPathBat + ".zip");
            //删除文件夹
            Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + VirtualPathBat, true);
            //下载处理
            FileDownHelper.DownLoad(VirtualPathBat + ".zip");
        }

        #endregion

        #region +private static string EscapeSql(string value)
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal; for
            // example O'Neil becomes O''Neil. A null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #endregion

        #endregion

        #region +线下事件

        #region +导入出库单文件
        public void ImportInvFile(HttpPostedFileBase filePath)
        {
            string content = string.Empty;
            // The whole upload is read as text; StreamReader uses UTF-8 unless it detects a byte
            // order mark.
            using (StreamReader reader = new StreamReader(filePath.InputStream))
            {
                content = reader.ReadToEnd();
                if (string.IsNullOrEmpty(content))
                {
                    throw new Exception("文件内容为空！");
                }
            }

            InvDto invDto = E9.Util.JsonHelper.Deserialize<InvDto>(content);
            // An order number already in WMS_Inv blocks the import before any write.
            bool isExist = base.Repository().FindCount("InvNo", invDto?.InvTaskNo) > 0;
            if (isExist)
            {
                throw new Exception("文件内出库单号'" + invDto?.InvTaskNo + "'已存在系统中，无法进行导入！");
            }
            // A file with an empty scan list is rejected.
            if (invDto.InvReportScanRecordDtoList.Count == 0)
            {
                throw new Exception("出库文件内不存在追溯码信息！");
            }

            IEnumerable<string> jcodes = invDto.InvReportScanRecordDtoList.Select(x => x.JCode);
            // The codes are joined with commas, escaped, and each comma is turned into "','". For
            // example, codes A1 and B2 become A1','B2, which the query wraps as in('A1','B2').
            string jcodeIn = EscapeSql(string.Join(",", jcodes)).Replace(",", "','");
            // Batch comes from the code's work task and product type from its RCode row. The order
            // number is added as a constant column. Codes missing from TRC_TrackCode_Export return
            // no row, so they are neither counted nor stored.
            string querySql = " Select te.JCode, te.ParentJCode, te.[Level],  w.BatchNo, pr.TypeNo, '" + EscapeSql(invDto.InvTaskNo) + "' as InvNo From TRC_TrackCode_Export te with(nolock)Left Join TRC_WorkTask w On te.TaskNo = w.TaskNo Left Join TRC_Product_RCode pr On te.RID = pr.ID Where te.JCode in('" + jcodeIn + "') Order By w.BatchNo ";
            List<JCodeEntity> codeList = base.Database.FindListBySql<JCodeEntity>(querySql);

            // Every write below is given isOpenTrans. Any exception rolls back the header, details
            // and code rows together and is rethrown with "throw;", which keeps its stack trace.
            DbTransaction isOpenTrans = base.Database.BeginTrans();
            try
            {
                WMS_Inv invEntity = new WMS_Inv
                {
                    InvNo = invDto.InvTaskNo,
                    InvType = invDto.InvType == 10 ? 1 : invDto.InvType,
                    Status = 0,
                    ShippingOn = Convert.ToDateTime(invDto.InvReportScanRecordDtoList.FirstOrDefault()?.ScanTime),
                    ShippingType = "2",
                    Quantity = codeList.Count
                };
                base.Repository().Insert(invEntity, isOpenTrans);

                //按产品、批号分组生成出库单明细
                foreach (var group in codeList.GroupBy(x => new { x.TypeNo, x.BatchNo }))
                {
                    // Codes are grouped by product type and batch. The first code's scan time
                    // becomes the detail's AddOn.
                    JCodeEntity firstOne = group.FirstOrDefault();
                    string scanTime = invDto.InvReportScanRecordDtoList.Where(x => x.JCode == firstOne.JCode).FirstOrDefault()?.ScanTime;
                    WMS_InvDetail invDetail = new WMS_InvDetail
                    {
                        InvNo = invEntity.InvNo,
                        ProductNo = firstOne?.TypeNo,
                        BatchNo = group.ElementAtOrDefault(0).BatchNo,
                        AddOn = Convert.ToDateTime(scanTime)
                    };
                    // PlanCount is the number of codes found for this product and batch.
                    invDetail.PlanCount = group.Count();
                    base.Database.Insert<WMS_InvDetail>(invDetail, isOpenTrans);

                    // The new detail's ID is read back by order, product and batch. This read is
                    // not given the transaction, and the nolock hint lets it see the uncommitted
                    // row.
                    WMS_InvDetail savedDetail = base.Database.FindEntityBySql<WMS_InvDetail>(" Select * from Wms_InvDetail with(nolock) Where InvNo = '" + EscapeSql(invDetail.InvNo) + "' and ProductNo = '" + EscapeSql(invDetail.ProductNo) + "' and BatchNo = '" + EscapeSql(invDetail.BatchNo) + "'");

                    List<WMS_InvDetailObj> detailObjList = new List<WMS_InvDetailObj>();
                    foreach (JCodeEntity code in group)
                    {
                        // Each code searches the whole scan list for its record, so the time grows
                        // with codes × records. A missing record gives a MinValue AddOn.
                        InvCodeDto scanRecord = invDto.InvReportScanRecordDtoList.Where(x => x.JCode == code.JCode).FirstOrDefault();
                        WMS_InvDetailObj detailObj = new WMS_InvDetailObj
                        {
                            InvNo = invEntity.InvNo,
                            JCode = code.JCode,
                            ParentJCode = code.ParentJCode,
                            Level = code.Level,
                            AddOn = Convert.ToDateTime(scanRecord?.ScanTime),
                            InvDetailID = savedDetail?.ID
                        };
                        detailObjList.Add(detailObj);
                    }
                    // The group's code rows go in as one list insert inside the same transaction.
                    base.Database.Insert<WMS_InvDetailObj>(detailObjList, isOpenTrans);
                }

                // Commits only after every group has written its detail and codes.
                isOpenTrans.Commit();
            }
            catch (Exception)
            {
                isOpenTrans.Rollback();
                throw;
            }
        }
        #endregion

        #region+上传WMS释放包装文件
        /// <summary>
        /// The file is stored under L4FileUploadTemp as the original base name + "_" + a 32-hex
        /// GUID + ".xml", whatever its original extension. The returned JSON gives both names.
        /// FileName2 is the name that SubmitUploadShippingFile later looks up in the same folder.
        /// </summary>
        public string ImportShippingFile(HttpPostedFileBase Filedata)
        {

            //保存文件
            string fileName = string.Empty;
            int count = 1;
            int successCount = 0;
            DataTable dt = new DataTable();

            // Removes anything up to the last backslash. With no backslash, LastIndexOf gives -1,
            // so index is 0 and the whole name is kept.
            int index = Filedata.FileName.LastIndexOf('\\') + 1;
            fileName = Filedata.FileName.Substring(index, Filedata.FileName.Length - index);

            // The name must contain a dot; otherwise LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string fileNameOriginalNoExtension = fileName.Substring(0, fileName.LastIndexOf('.'));
            string fileZero = Path.GetFileName(fileNameOriginalNoExtension) + "_" + Guid.NewGuid().ToString().Replace("-", "") + ".xml";
            string dirLocalTemp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp");
            if (!Directory.Exists(dirLocalTemp))
            {
                Directory.CreateDirectory(dirLocalTemp);
            }
            string realFile = Path.Combine(dirLocalTemp, fileZero);
            // The save is outside the try, so a failed save throws to the caller instead of being
            // returned as text.
            Filedata.SaveAs(realFile);

            string message = string.Empty;
            try
            {
                dt.Columns.Add("FileName");
                dt.Columns.Add("FileName2");
                DataRow dr = dt.NewRow();
                dr["FileName"] = fileName;
                dr["FileName2"] = fileZero;
                dt.Rows.Add(dr);
                var returnresult = new
                {
                    successCount = successCount,
                    count = count,
                    rows = dt,
                    message = message
                };

                string result = JsonHelper.ToJson(returnresult);
                return result;
            }
            catch (Exception ex)
            {
                // On failure, the exception text is returned in place of the JSON result.
                return ex.ToString();
            }
        }

        /// <summary>
        /// Passes an empty string as the final argument to the shared system log.
        /// </summary>
        public void WriteLog(string ObjectId, OperationType OperationType, string Status, string Remark = "")
        {
            //写日志
            Base_SysLogBll.Instance.WriteLog(ObjectId, OperationType, Status, Remark, "");
        }

        /// <summary>
        /// Processes the stored upload names in order; each file becomes one committed order and
        /// one success log entry.
        /// </summary>
        public void SubmitUploadShippingFile(List<L4FileObject> files)
        {
            String dirLocalTemp = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp");
            String requestId = Guid.NewGuid().ToString();

            // A null or empty list does nothing and writes no log.
            if (files != null && files.Count > 0)
            {
                try
                {
                    foreach (L4FileObject file in files)
                    {
                        //获取文件路径
                        String realFile = GetUploadTempFilePath(dirLocalTemp, file.FileName2);
                        // A null path means the stored name resolves outside the temp folder, and
                        // that file is refused.
                        if (realFile == null)
                        {
                            throw new Exception("上传的文件不存在：" + file.FileName);
                        }
                        //解析上传的Shipping文件获取物流码明细后生成出库单
                        String invNo =  AnalyseShippingFile(realFile, requestId);
                        //记录日志
                        this.WriteLog("", OperationType.Upload, "1", "成功导入Shipping文件：" + file.FileName +",出库单号："+invNo);
                    }
                }
                catch (Exception ex)
                {
                    //记录日志-错误
                    this.WriteLog("", OperationType.Upload, "-1", "导入Shipping文件错误：" + ex.Message);
                    throw ex;
                }
                finally
                {
                    // Runs on success and on failure, deleting the temp file of every listed
                    // upload, processed or not.
                    foreach (L4FileObject f in files)
                    {
                        //获取文件路径
                        String tempFile = GetUploadTempFilePath(dirLocalTemp, f.FileName2);
                        //清除文件
                        if (tempFile != null)
                        {
                            // File.Delete raises no error when the file is already gone.
                            System.IO.File.Delete(tempFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取上传临时目录下的文件完整路径，不在该目录内时返回null
        /// </summary>
        private static String GetUploadTempFilePath(String dirLocalTemp, String fileName)
        {
            // Gives the base one trailing separator, so the prefix test cannot accept a sibling
            // such as "L4FileUploadTempX".
            String baseDir = System.IO.Path.GetFullPath(dirLocalTemp).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments. If fileName is rooted, Combine returns it
            // unchanged, and the prefix test then rejects it unless it lies in the folder.
            String fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, fileName));
            // Ordinal, case-insensitive, so different letter case in the path does not reject a
            // file that is in the folder.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// 解析WMS上传的Shipping文件内容
        /// 依据物流码明细生成出库单数据
        /// </summary>
        /// <param name="realFile">文件名</param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private String AnalyseShippingFile(String realFile, String requestId)
        {
            // The current user's account is stamped as both creator and editor of the new order.
            String account = ManageProvider.Provider.Current().Account;
            XElement document;
            // DTD processing is ignored and the resolver is null, so the reader fetches no
            // external DTD or entity.
            using (XmlReader xmlReader = XmlReader.Create(realFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                document = XElement.Load(xmlReader);
            }
            // Order and picked-item containers use the first namespace; the elements inside them
            // use the second.
            XNamespace nsm = "urn:tracelink:mapper:sl:serialized_operations_manager";
            XNamespace nss = "urn:tracelink:mapper:sl:commontypes";

            // Each First() throws InvalidOperationException when its element is missing, which
            // stops the import before any database write.
            var txOrderDetails = document.Descendants(nsm + "OrderDetails").First();
            XElement orderItem = txOrderDetails.Descendants(nss + "OrderItem").First();
            XElement senderInfo = txOrderDetails.Descendants(nss + "SenderInfo").First();
            XElement receiverInfo = txOrderDetails.Descendants(nss + "ReceiverInfo").First();
            // Serials are gathered later from all AddPickedItems elements, not just the first.
            var txPickedItems = document.Descendants(nsm + "AddPickedItems");
            XElement poIdentifier = txOrderDetails.Descendants(nss + "TransactionIdentifier").Where(item => E9.Util.XElementHelper.GetAttributeString(item, "type") == "PO").First();
            XElement dateNode = txOrderDetails.Descendants(nss + "TransactionDate").First();
            XElement timeNode = txOrderDetails.Descendants(nss + "TransactionTime").First();
            // Date and time text are joined with a space and parsed with the current culture's
            // rules.
            DateTime shippingOn = Convert.ToDateTime(dateNode.Value + " " + timeNode.Value);

            Trc_ContactBll contactBll = new Trc_ContactBll();
            //发件方查询
            XElement senderGln = senderInfo.Descendants(nss + "BusinessId").Where(item => E9.Util.XElementHelper.GetAttributeString(item, "type") == "GLN").First();
            XElement senderSgln = senderInfo.Descendants(nss + "BusinessId").Where(item => E9.Util.XElementHelper.GetAttributeString(item, "type") == "SGLN").First();

            // Contacts are found by their GLN and SGLN pair. The sender and receiver are used
            // below without a null check, so matching contacts must exist.
            Trc_Contact sender = contactBll.GetContactByGLN(senderGln.Value, senderSgln.Value);
            //收件人查询
            XElement reGln = receiverInfo.Descendants(nss + "BusinessId").Where(item => E9.Util.XElementHelper.GetAttributeString(item, "type") == "GLN").First();
            XElement reSgln = receiverInfo.Descendants(nss + "BusinessId").Where(item => E9.Util.XElementHelper.GetAttributeString(item, "type") == "SGLN").First();

            var reReceiver = contactBll.GetContactByGLN(reGln.Value, reSgln.Value);

            WMS_Inv invEntity = new WMS_Inv();
            // The order number is the current local time to ten-thousandths of a second, 18
            // digits.
            invEntity.InvNo = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            invEntity.Manufacture = sender.ContactNo;
            invEntity.InvType = 1;
            invEntity.Sender = sender.ContactNo;
            invEntity.Reciever = reReceiver.ContactNo;
            invEntity.PO = poIdentifier.Value;
            invEntity.ShippingOn = shippingOn;
            invEntity.AddOn = DateTime.Now;
            invEntity.IsDeleted = false;
            invEntity.AddBy = account;
            invEntity.EditBy = account;
            invEntity.EditOn = DateTime.Now;
            invEntity.AddOn = DateTime.Now;
            invEntity.DepartmentId = "";
            // Only CompanyId (column 1) from the first work line is used; DepartmentId stays "".
            DataTable dtTrware = this.Database.FindTableBySql("select top 1 isnull(DepartmentId,''), isnull(CompanyId,'') from trc_workline with(nolock)");
            if (dtTrware != null && dtTrware.Rows.Count > 0)
            {
                invEntity.CompanyId = dtTrware.Rows[0][1].ToString();
            }
            // ImportInvFile sets ShippingType "2"; orders from shipping files get "3".
            invEntity.ShippingType = "3";

            //添加出库单明细
            //遍历文档打包项内容
            string txRefNum = orderItem.Element(nss + "PackagingItemCode").Value;//包装项GTIN
            string batchNo = orderItem.Element(nss + "LotNumber").Value;//lot号
            // The Quantity text must be an integer, or Convert.ToInt32 throws before the
            // transaction starts.
            int iQuantity = Convert.ToInt32(orderItem.Element(nss + "Quantity").Value);//PlannedQuantity计划数量
            // Planned quantity goes to BaseCount and PlanCount starts at 0, unlike the JSON
            // import, which sets PlanCount to the code count.
            WMS_InvDetail invDetail = new WMS_InvDetail
            {
                BatchNo = batchNo,
                BaseCount = iQuantity,
                PlanCount = 0,
                InvNo = invEntity.InvNo,
                AddOn = invEntity.AddOn,
                PO = invEntity.PO
            };
            TRC_ProductBll productBll = new TRC_ProductBll();
            TRC_Product product = productBll.GetProductByGtin(txRefNum);

            TRC_Product_RCodeBll rcodeBll = new TRC_Product_RCodeBll();

            TRC_Product_RCode productRCode = rcodeBll.GetRCodeEntyByRCode(txRefNum);

            // With no product for the GTIN, ProductNo stays null.
            if (product != null && !String.IsNullOrEmpty(product.TypeNo))
            {
                invDetail.ProductNo = product.TypeNo;
            }
            // The detail, its code objects and the order header are written in one transaction.
            DbTransaction isOpenTrans = this.Database.BeginTrans();
            try
            {
                // The detail is inserted first so its ID can be read back for the code rows.
                this.Database.Insert(invDetail, isOpenTrans);

                // 获取刚插入出库单明细的Id
                var sqlQueryInvDetailId = this.Database.FindTableBySql("Select ID From WMS_InvDetail WITH(nolock) where InvNo='" + invEntity.InvNo + "' AND ISNULL(ProductNo,'')='" + EscapeSql(invDetail.ProductNo ?? "") + "'");
                int invDetailId = 0;
                // The lookup compares ISNULL(ProductNo,'') with the escaped product number or '',
                // so a detail without a product still matches. If no row is found, the code rows
                // get InvDetailID 0.
                if (sqlQueryInvDetailId != null && sqlQueryInvDetailId.Rows.Count > 0)
                {
                    invDetailId = Convert.ToInt32(sqlQueryInvDetailId.Rows[0][0]);
                }

                #region 采用批量插入WMS_InvDetailObj
                // 批量插入出库单物流码对象
                StringBuilder strSB = new StringBuilder();
                String strSQL;
                // One INSERT per Serial element; all of them go into one batch string.
                foreach (XElement e in txPickedItems.Descendants(nss + "Serial"))
                {
                    //新增出库物流码追溯对象
                    string serial = EscapeSql(e.Value);
                    // ParentJCode and Level are filled by subqueries on TRC_TrackCode_Export, so a
                    // serial not found there is stored with NULLs. AddOn was set above, so .Value
                    // has a value.
                    strSQL = string.Format(@"INSERT INTO WMS_InvDetailObj (InvDetailID, InvNo, JCode, ParentJCode, [Level], AddOn) VALUES( {0},'{1}','{2}',(SELECT ParentJCode FROM TRC_TrackCode_Export WITH(nolock) WHERE JCode='{3}'),(SELECT LEVEL FROM TRC_TrackCode_Export WITH(nolock) WHERE JCode='{4}'),'{5}' );",
                        invDetailId, invEntity.InvNo, serial, serial, serial, invEntity.AddOn.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    strSB.AppendLine(strSQL);
                }

                // The whole batch runs as one command inside the transaction.
                this.Database.ExecuteBySql(strSB, isOpenTrans);
                #endregion

                // The header is inserted last, after its detail and codes, in the same
                // transaction.
                this.Database.Insert(invEntity, isOpenTrans);
                // Commit and Rollback are called on Database; the transaction object is not used
                // for them.
                this.Database.Commit();
            }
            catch (Exception)
            {
                this.Database.Rollback();
                throw;
            }
            //记录日志
            this.WriteLog("", OperationType.Upload, "1", "Shipping文件导入自动生成出库单  出库单号：" + invEntity.InvNo);
            // Returns the generated order number, which the caller writes into its own log entry.
            return invEntity.InvNo;
        }

        #endregion
        #endregion
    }
}

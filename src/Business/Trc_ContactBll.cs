/*
 * Handles contact records: an Excel export of non-deleted contacts, paged and filtered lookups, a
 * lookup by GLN, two bulk imports and three packaging operations that call stored procedures.
 * Queries are SQL text with bound parameters, and a comma-separated category list is expanded into
 * one parameter per value by BuildInList. The text import reads a GBK file line by line and
 * inserts contacts whose ContactNo is new, counting the rest as duplicates. The Excel import reads
 * the first sheet that has data rows through NPOI, trying the 2007 format before the older one,
 * and splits rows into updates and inserts by whether their ContactNo exists. The packaging
 * methods pass their arguments to a procedure and read a count column from its first result row.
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
using System.Text.RegularExpressions;
using System.Linq;
using E9.OP;
using Mirara;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.IO;
using NPOI.SS.UserModel;
using System;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:Trc_ContactBll
    /// 属性描述:实体业务类
    /// 创建时间:2015-09-02
    /// </summary>
    public class Trc_ContactBll : RepositoryFactory<Trc_Contact>
    {
        #region 导出Excel
        /// <summary>
        /// 获取预出Excel数据
        /// </summary>
        /// <param name="data">主表</param>
        /// <param name="dataDetail">明细表</param>
        /// <param name="DataColumn">导出列名</param>
        /// <param name="fileName">导出文件名称</param>
        public void GetExcellTemperature(out DataTable data, out DataTable dataDetail, out string DataColumn, out string fileName)
        {
            // The sixteen headers are separated by | and follow the order of the sixteen columns
            // selected below, so a caller can pair headers and columns by position.
            DataColumn = "编码|名称|简称|GLN|SGLN|州|城市|街道|邮编|街道2|国家|电话|联系人|证书到期|邮箱|授权编号";
            fileName = "往来单位Excel导出";
            data = new DataTable();
            // dataDetail is returned as an empty table; only data is filled.
            dataDetail = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Only rows with IsDeleted = 0 are exported, in ID order.
            strSql = strSql.Append(@"SELECT
	                                ContactNo,
                                    FullName,
	                                ContactName,                                    
                                    GLN,
                                    SGLN,
                                    Add_State,
                                    Add_City,
                                    Add_Street,
                                    Add_PostCode,
                                    Add_Street2,
                                    Add_Country,
                                    Con_Phone,
                                    Con_Name,
                                    LicenseExp,
                                    Con_EMail,
                                    License
                                    FROM
	                                    Trc_Contact
                                    WHERE
	                                     IsDeleted = 0
                                    ORDER BY ID");
            data = new RepositoryFactory<Trc_Contact>().Repository().FindTableBySql(strSql.ToString());
            data.TableName = "Trc_Contact";
        }
        #endregion
        public DataTable GetPageList(string keyword,string Category, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The left join adds RunTimeInv from the brand-owner row whose BrandOwnerNo equals the
            // contact's ContactNo; contacts without such a row get null in that column.
            strSql.Append(@"SELECT  c.*,b.RunTimeInv from Trc_Contact c Left Join Trc_BrandOwner b 
                            On c.ContactNo = b.BrandOwnerNo Where 1=1");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (c.ContactNo Like @keyword
                                    OR c.ContactName LIKE @keyword)");
                // The keyword is wrapped in % on both sides and tested against both ContactNo and
                // ContactName through one parameter.
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }
            if (!string.IsNullOrEmpty(Category))
            {
                strSql.Append(" AND Category=@Category");
                parameter.Add(DbFactory.CreateDbParameter("@Category", Category));
            }

            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> parameterJson = new List<DbParameter>();
                // ConditionBuilder supplies a WHERE fragment plus the parameters its placeholders
                // need, and both are appended after the fixed filters.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameterJson));
                parameter.AddRange(parameterJson);
            }
            return new RepositoryFactory<Trc_Contact>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        public DataTable GetList(string Category)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();

            strSql.Append(@"SELECT  *
                            FROM    Trc_Contact with(nolock) where Category in(" + BuildInList(Category, "@Category", parameter) + ")");

            return this.Repository().FindTableBySql(strSql.ToString(), parameter.ToArray());
        }
        public DataTable GetList2(string Category,string filter)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();

            strSql.Append(@"SELECT  * FROM    Trc_Contact with(nolock) where Category in(" + BuildInList(Category, "@Category", parameter) + ") and ContactName LIKE @filter ");
            // The filter is wrapped in %; a null filter concatenates to %%, which matches every
            // non-null ContactName.
            parameter.Add(DbFactory.CreateDbParameter("@filter", "%" + filter + "%"));

            return this.Repository().FindTableBySql(strSql.ToString(), parameter.ToArray());
        }

        public DataTable GetFormList(string keywords)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();

            strSql.Append(@"SELECT  c.*,b.RunTimeInv from Trc_Contact c Left Join Trc_BrandOwner b 
                            On c.ContactNo = b.BrandOwnerNo 
                            Where c.ContactNo = @keywords");
            // A null key is bound as an empty string, so the parameter always carries a value.
            parameter.Add(DbFactory.CreateDbParameter("@keywords", keywords ?? string.Empty));

            return this.Repository().FindTableBySql(strSql.ToString(), parameter.ToArray());
        }

        public DataTable GetListP(string keyword)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // This is the same keyword search as GetPageList, but unpaged and without the
            // brand-owner join, the category filter or the JSON conditions.
            strSql.Append(@"SELECT  * from Trc_Contact  where 1=1 ");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (ContactNo Like @keyword
                                    OR ContactName LIKE @keyword)");
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }

            return this.Repository().FindTableBySql(strSql.ToString(), parameter.ToArray());
        }

        public Trc_Contact GetContactByGLN(string gln, string sgln)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@gln", gln ?? string.Empty));
            parameter.Add(DbFactory.CreateDbParameter("@sgln", sgln ?? string.Empty));
            // The bound values are crossed: stored GLN is compared with the sgln argument, and
            // stored SGLN with the gln argument, either as stored or with its dots removed, so a
            // stored SGLN of 12.34 matches a gln of 1234.
            string sql = "select * from Trc_Contact with(nolock) where GLN=@sgln and (SGLN=@gln or replace(sgln,'.','')=@gln)";
           return this.Repository().FindEntityBySql(sql, parameter.ToArray());
        }

        public List<Trc_Contact> GetContactsByCategory(string Category)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // This uses the same category expansion as GetList, but returns entities instead of a
            // DataTable.
            strSql.Append("SELECT * FROM Trc_Contact with(nolock) where Category in(" + BuildInList(Category, "@Category", parameter) + ")");
            var ls= this.Repository().FindListBySql(strSql.ToString(), parameter.ToArray());
            return ls;
        }

        /// <summary>
        /// 将逗号分隔的值转为参数列表
        /// </summary>
        private static string BuildInList(string values, string prefix, List<DbParameter> parameter)
        {
            // Each item is trimmed of spaces and then of single quotes, so '1', '2' yields
            // @Category0 = 1 and @Category1 = 2 and returns the text @Category0,@Category1; a null
            // or empty input adds no parameters and returns an empty string.
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(values))
            {
                string[] items = values.Split(',');
                for (int i = 0; i < items.Length; i++)
                {
                    string name = prefix + i;
                    names.Add(name);
                    parameter.Add(DbFactory.CreateDbParameter(name, items[i].Trim().Trim('\'')));
                }
            }
            return string.Join(",", names);
        }

        #region 全柴实现代经销商导入
        /// <summary>
        /// Returns a summary of total, inserted and duplicate counts, or False if anything in the
        /// try throws.
        /// </summary>
        public string ExpTextAgent(string filePathName)
        {
            int countAll = 0;    //文件EXcel总条数
            int countS = 0;      //成功上传 不包括重复上传
            int countC = 0;    //重复上传

            // The file is decoded as GBK, and the reader is closed in the finally block whatever
            // the outcome.
            StreamReader srReadFile = new StreamReader(filePathName, System.Text.Encoding.GetEncoding("GBK"));
            try
            {
                string fileContext = srReadFile.ReadToEnd();

                //如果文件有空行，读出来的内容会多出空行，以下是处理
                if (fileContext.Length > 2)
                {
                    // At most one leading \n and then one leading \r\n are stripped.
                    if (fileContext.Substring(0, 1) == "\n")
                    {
                        fileContext = fileContext.Substring(1, fileContext.Length - 1);
                    }
                    if (fileContext.Substring(0, 2) == "\r\n")
                    {
                        fileContext = fileContext.Substring(2, fileContext.Length - 2);
                    }
                }
                // For text ending in \r\n, this check removes the \n and the next one then sees a
                // final \r, which stays until the Replace("\r","") on each field. A file shorter
                // than two characters makes Substring throw here, and the method returns False.
                if (fileContext.Substring(fileContext.Length - 1, 1) == "\n")
                    fileContext = fileContext.Substring(0, fileContext.Length - 1);

                if (fileContext.Substring(fileContext.Length - 2, 2) == "\r\n")
                    fileContext = fileContext.Substring(0, fileContext.Length - 2);



                // Newlines become | and the text is split on |, so a | already inside a line also
                // splits that line.
                string[] ss = fileContext.Replace("\n", "|").Split('|');

                string fullName = string.Empty;
                string contactName = string.Empty;
                string ContactNo = string.Empty;

                // countAll counts every split piece, including blank lines and lines skipped for
                // having too few fields.
                countAll = ss.Length;

                for (int i = 0; i < ss.Length; i++)
                {
                    if (ss[i] != "" && ss[i].Split(',').Length > 2)
                    {
                        // Fields are positional, in the order full name, short name, contact
                        // number; fields after the third are ignored.
                        fullName = ss[i].Split(',')[0].Replace("\r", "").Replace("\n", "");
                        // A line with fewer than three commas-separated fields is skipped.
                        contactName = ss[i].Split(',')[1].Replace("\r", "").Replace("\n", "");
                        ContactNo = ss[i].Split(',')[2].Replace("\r", "").Replace("\n", "");

                        int recordCount = 0;
                        // A ContactNo that already exists counts as a duplicate and that line is
                        // not written.
                        recordCount = this.Database.FindCount<Trc_Contact>("ContactNo", ContactNo);

                        if (recordCount > 0)
                        {
                            countC++;
                            continue;
                        }

                        // Contacts created by this import get Category 10, and every other field
                        // keeps its default value.
                        Trc_Contact newContact = new Trc_Contact()
                        {
                            ContactName = contactName,
                            FullName = fullName,
                            Category = 10, 
                            ContactNo = ContactNo,
                        };
                        this.Database.Insert(newContact);

                        countS++;
                    }
                }
                return string.Format("文件总数：{0},成功上传：{1},重复上传：{2}", countAll, countS, countC);

            }
            catch (Exception ex)
            {
                // No transaction wraps the inserts, so rows inserted before a failure remain even
                // though the result is only False.
                return "False";
            }
            finally
            {
                srReadFile.Close();
            }
        }

        public String ImportExcelContact(string filePathName)
        {
          
            DataTable dt = GetTableFromExcel(filePathName);
            List<Trc_Contact> ListAdd = new List<Trc_Contact>();
            List<Trc_Contact> ListEdit = new List<Trc_Contact>();

             
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string ContactNo = DataHelper.ReadString(dt.Rows[i], 0);
                // Column positions are fixed: 0 is the number, 1 the full name, 2 the short name,
                // 3 to 12 run from GLN to contact name and 14 is the e-mail; column 13 is not
                // read. Every imported contact gets Category 1.
                Trc_Contact contact = new Trc_Contact()
                {
                    ContactNo = ContactNo,
                    ContactName = DataHelper.ReadString(dt.Rows[i], 2),
                    FullName = DataHelper.ReadString(dt.Rows[i], 1),
                    GLN = DataHelper.ReadString(dt.Rows[i], 3),
                    SGLN = DataHelper.ReadString(dt.Rows[i], 4),
                    Add_State = DataHelper.ReadString(dt.Rows[i], 5),
                    Add_City = DataHelper.ReadString(dt.Rows[i], 6),
                    Add_Street = DataHelper.ReadString(dt.Rows[i], 7),
                    Add_PostCode = DataHelper.ReadString(dt.Rows[i], 8),
                    Add_Street2 = DataHelper.ReadString(dt.Rows[i], 9),
                    Add_Country = DataHelper.ReadString(dt.Rows[i], 10),
                    Con_Phone = DataHelper.ReadString(dt.Rows[i], 11),
                    Con_Name = DataHelper.ReadString(dt.Rows[i], 12),
                    Con_EMail = DataHelper.ReadString(dt.Rows[i], 14),
                    Category=1
                };
                // Each row is checked against the database, not against other rows of the sheet;
                // rows with an existing ContactNo go to the update list and the rest to the insert
                // list.
                bool boolExist = this.Repository().FindCount("ContactNo", ContactNo) > 0;
                if (boolExist)
                {
                    ListEdit.Add(contact);
                }
                else ListAdd.Add(contact);
            }
            // Updates run before inserts, as two separate repository calls with no transaction
            // shared in this method; the message reports the list sizes, not the counts the calls
            // return.
            int updatedCount = this.Repository().Update(ListEdit);
            int insertedCount = this.Repository().Insert(ListAdd);
            // Success is judged by the rows inserted and updated together.
            return insertedCount + updatedCount > 0 ? string.Format("导入成功，总数量：{0}，导入新增：{1}，导入更新：{2}", dt.Rows.Count, ListAdd.Count, ListEdit.Count) : "导入失败";
        }
        #endregion

        #region excel导入
        private DataTable GetTableFromExcel(string fileName)
        {
            // The sheets come from ExcelToISheetList, and only the first table built from them is
            // used.
            List<ISheet> lstiSheet = ExcelToISheetList(fileName);
            List<DataTable> tables = ReLstDataTable(lstiSheet);
            // If no sheet has a data row, tables is empty and this index throws.
            DataTable firstTable = tables[0];

            return firstTable;
        }
        private List<DataTable> ReLstDataTable(List<ISheet> lstISheet)
        {
            // One DataTable is built per sheet whose LastRowNum is above 0, that is, with at least
            // one row after row 0; a sheet that holds only a header row is skipped.
            List<DataTable> LstDataTable = new List<DataTable>();
            for (int i = 0; i < lstISheet.Count; i++)
            {

                #region 按SHEET循环

                ISheet sheet = lstISheet[i];
                int LastRowIndex = sheet.LastRowNum;
                if (LastRowIndex > 0)
                {
                    // Row 0 supplies the column names, and its LastCellNum bounds the cells read
                    // in every data row.
                    IRow firstRow = sheet.GetRow(0);
                    int cellCount = firstRow.LastCellNum;
                    DataTable dt = new DataTable();
                    //3,针对DataTable供数据源专一新建一个DataTable对象
                    int RowNum = 1;
                    List<string> cellHeadValueList = new List<string>();


                    for (int j = firstRow.FirstCellNum; j < cellCount; ++j)
                    {
                        ICell cell = firstRow.GetCell(j);
                        if (cell != null)
                        {
                            if (cell.StringCellValue != null)
                            {
                                string tmpHeadValue = cell.StringCellValue;
                                // DataTable column names must be unique, so a repeated header gets
                                // _ plus a 32-character dash-free GUID appended.
                                if (cellHeadValueList.Contains(tmpHeadValue))
                                {
                                    tmpHeadValue = tmpHeadValue + "_" + System.Guid.NewGuid().ToString().Replace("-", "");
                                }
                                DataColumn column = new DataColumn(tmpHeadValue);
                                dt.Columns.Add(column);
                                cellHeadValueList.Add(tmpHeadValue);
                            }
                        }
                    }

                    for (int r1 = RowNum; r1 <= LastRowIndex; r1++)
                    {
                        IRow row = sheet.GetRow(r1);

                        // GetRow returns null for a row that has no cells, and such rows are
                        // skipped rather than added as empty rows.
                        if (row == null) continue;

                        DataRow dataRow = dt.NewRow();
                        // Values are written by sheet column index j, so the DataTable columns
                        // line up with the sheet columns only when the header starts at column 0
                        // with no gaps.
                        for (int j = row.FirstCellNum; j < cellCount; ++j)
                        {
                            ICell cell = row.GetCell(j);

                            if (cell == null)
                            {
                                // A missing cell is stored as an empty string.
                                dataRow[j] = "";
                            }
                            else
                            {

                                // Cell types not listed here, such as formulas and booleans, leave
                                // the field unset, so it stays DBNull.
                                switch (cell.CellType)
                                {
                                    case CellType.Blank:
                                        dataRow[j] = "";
                                        break;
                                    case CellType.Numeric:
                                        short format = cell.CellStyle.DataFormat;
                                        // Numeric cells whose style format code is 14, 31, 57 or
                                        // 58 are read as dates; other numeric cells are stored as
                                        // doubles.
                                        if (format == 14 || format == 31 || format == 57 || format == 58)
                                            //日期
                                            dataRow[j] = cell.DateCellValue;
                                        else
                                            dataRow[j] = cell.NumericCellValue;
                                        break;
                                    case CellType.String:
                                        dataRow[j] = cell.StringCellValue;
                                        break;
                                }
                            }
                        }
                        dt.Rows.Add(dataRow);
                    }
                    LstDataTable.Add(dt);
                }
                #endregion

            }
            return LstDataTable;
        }

        private List<ISheet> ExcelToISheetList(string file)
        {
            List<ISheet> lstiSheet = new List<ISheet>();
            bool boolTest = true;
            try
            {
                // The 2007 (XSSF) reader is tried first; if it throws, the older HSSF reader is
                // tried, and if that also throws the returned list is empty.
                lstiSheet = GetExcelSheetList2007(file);

            }
            catch (Exception ex)
            {

                boolTest = false;
            }
            if (!boolTest)
            {
                boolTest = true;
                try
                {
                    lstiSheet = GetExcelSheetList2003(file);
                }

                catch (Exception ex)
                {
                    boolTest = false;
                }
            }
            return lstiSheet;
        }

        private List<ISheet> GetExcelSheetList2003(string files)
        {
            List<ISheet> lstSheet = new List<ISheet>();
            using (FileStream fs = new FileStream(files, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new HSSFWorkbook(fs);
                // Sheets are read by index until GetSheetAt returns null or throws, either of
                // which marks the end of the workbook.
                int sheetNum = 0;
                while (true)
                {
                    try
                    {
                        ISheet sheet = workbook.GetSheetAt(sheetNum);
                        if (sheet != null)
                        {
                            lstSheet.Add(sheet);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        break;
                    }
                    sheetNum++;
                }
            }
            return lstSheet;
        }
        private List<ISheet> GetExcelSheetList2007(string files)
        {
            List<ISheet> lstSheet = new List<ISheet>();
            using (FileStream fs = new FileStream(files, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = new XSSFWorkbook(fs);
                // This uses the same index walk as the older-format reader, with XSSFWorkbook
                // parsing the file.
                int sheetNum = 0;
                while (true)
                {
                    try
                    {
                        ISheet sheet = workbook.GetSheetAt(sheetNum);
                        if (sheet != null)
                        {
                            lstSheet.Add(sheet);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        break;
                    }
                    sheetNum++;
                }
            }
            return lstSheet;
        }
        #endregion

        //桌面包装
        public int Group(string ParentJCode, string JCodeList)
        {
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                parameters.Add(DbFactory.CreateDbParameter("@ParentJCode", ParentJCode));
                // JCodeList goes to the procedure as a single string parameter, in whatever form
                // usp_wms_PackageGroup accepts.
                parameters.Add(DbFactory.CreateDbParameter("@JCode", JCodeList));
                DataSet result = this.Database.FindDataSetByProc("usp_wms_PackageGroup", parameters.ToArray());
                int msg = 0;
                // The result is the count column of the first row of the first result table; it is
                // 0 when the procedure returns no table, and a first table with no rows makes
                // Rows[0] throw.
                if (result.Tables.Count > 0)
                {
                    if (result.Tables[0].Rows[0]["count"]!=null)
                    {
                        msg = Convert.ToInt32(result.Tables[0].Rows[0]["count"]);
                    } 
                }
                return msg;
            }
            catch (Exception e)
            {
                // Exceptions are rethrown unchanged.
                throw;
            }
        }

        //桌面替换
        public int Replace(string JCode,string NewJCode)
        {
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                parameters.Add(DbFactory.CreateDbParameter("@JCode", JCode));
                parameters.Add(DbFactory.CreateDbParameter("@NewJCode", NewJCode));
                // The old and new codes go to usp_wms_PackageReplace, and the count is read the
                // same way as in Group.
                DataSet result = this.Database.FindDataSetByProc("usp_wms_PackageReplace", parameters.ToArray());
                int msg = 0;
                if (result.Tables.Count > 0)
                {
                    if (result.Tables[0].Rows[0]["count"] != null)
                    {
                        msg = Convert.ToInt32(result.Tables[0].Rows[0]["count"]);
                    }
                }
                return msg;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        //桌面取消
        public int Cancel(string JCode)
        {
            try
            {
                List<DbParameter> parameters = new List<DbParameter>();
                parameters.Add(DbFactory.CreateDbParameter("@JCode", JCode));
                // The code goes to usp_wms_PackageCancel, and the count is read the same way as in
                // Group.
                DataSet result = this.Database.FindDataSetByProc("usp_wms_PackageCancel", parameters.ToArray());
                int msg = 0;
                if (result.Tables.Count > 0)
                {
                    if (result.Tables[0].Rows[0]["count"] != null)
                    {
                        msg = Convert.ToInt32(result.Tables[0].Rows[0]["count"]);
                    }
                }
                return msg;
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}

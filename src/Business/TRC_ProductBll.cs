/*
 * Manages product master data: it reads products and their codes from TRC_Product and
 * TRC_Product_RCode for paged grids and lists, exports and imports them through Excel, links
 * products to production lines and packaging roles, and pulls product data from a remote UDI web
 * API. Most reads use the repository layer inherited from RepositoryFactory. Those queries are
 * built in a StringBuilder, with values either bound as DbParameters or quoted through EscapeSql.
 * Bulk writes take a separate path: a DataTable is shaped from a TOP 0 select of the target table,
 * then GetConnection opens a raw SqlConnection and SqlBulkCopy writes the rows in a SqlTransaction
 * after deleting the old ones. The web sync uses two transactions in a row, one for new products
 * and one for products already stored.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Configuration;
using System;
using Mirara.Utilities;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Newtonsoft.Json;
using E9.OP;
using System.Data.SqlClient;

namespace Mirara.Business
{
    /// <summary>
    /// Service for products and their codes, lines and packaging roles. Repository() and Database
    /// come from the RepositoryFactory&lt;TRC_Product&gt; base. Where a query needs another entity
    /// type, a fresh RepositoryFactory of that type is created.
    /// </summary>
    public class TRC_ProductBll : RepositoryFactory<TRC_Product>
    {
        /// <summary>
        /// Builds the two-sheet Excel export of PhysicDetailType 999 products that
        /// ImportExcelContact reads back. It outputs the product table, the code table, a
        /// pipe-separated header string and a file name, and does not write the file itself.
        /// </summary>
        public void GetExcellTemperature(out DataTable data, out DataTable dataDetail, out string DataColumn, out string fileName)
        {
            // The labels match the selected columns one to one and in order: 14 for the product
            // sheet here, and the next line adds 11 for the code sheet. Inserting a column in a
            // SELECT without adding its label here shifts every header after it.
            DataColumn = "NDC|名称|剂型|制剂规格|包装单位|包装规格|准字号|保质期(天)|物流产品码|品牌商|国家药品编码|国家药品编码类型|备注|状态";
            DataColumn += "|NDC|GTIN|版本号|级别|码标识类|包装类型|Filter|SN来源|种子模板1|种子模板2|GCP";
            fileName = "序列化产品Excel导出";
            data = new DataTable();
            dataDetail = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Selects only enabled (status 0), undeleted products of type 999. The brand name
            // comes from the first Trc_Contact row with a matching ContactNo, and Status is turned
            // into a text label so that the sheet is readable.
            strSql = strSql.Append(@"SELECT
	                                TypeNo,
	                                ProductName,
                                    ProdType,
                                    Spec,
                                    PackUnit,
                                    PackageSpec,
                                    AuthorizedNo,
                                    ValidityTerm,
                                    SourceCode,
                                    (SELECT top 1 ContactName  from Trc_Contact where ContactNo=TRC_Product.ContactNo) ContactName,
                                    CountryDrugCode,
                                    CountryDrugCodeType,
                                    Remark,
                                    CASE Status
                                    WHEN 0 THEN '启用'
                                    ELSE '冻结' END

                                    FROM
	                                    TRC_Product
                                    WHERE
	                                    PhysicDetailType = '999'
                                    AND status = 0
                                    AND FlagDelete = 0
                                    ORDER BY ID");
            // The table name is set after loading, so that each sheet can be told apart from the
            // other.
            data = new RepositoryFactory<TRC_Product>().Repository().FindTableBySql(strSql.ToString());
            data.TableName = "TRC_Product";

            // The code query uses the same product filter in a subquery, so code rows are exported
            // only for products that appear on the first sheet.
            strSql = new StringBuilder();
            // The IdentityType and SnSource labels are the reverse of the mapping used by
            // ImportExcelContact, so an exported file can be imported again.
            strSql = strSql.Append(@"SELECT
                                        TypeNo,
                                        RCode,
                                        Version,
                                        [Level],
                                         CASE IdentityType
                                        WHEN 0 THEN 'GTIN'
                                        WHEN 1 THEN 'NTIN'
                                        ELSE CONVERT(VARCHAR(10), IdentityType) END,
                                        PackingType,
                                        Filter,
                                         CASE SnSource
                                        WHEN 0 THEN '散列码'
                                        WHEN 1 THEN '序号'
                                        ELSE '引用' END,
                                        SeedTemplateNo,
                                        SeedTemplateNo2,
                                        GCP
                                        FROM
	                                        TRC_Product_RCode
                                        WHERE
	                                        ProductID IN (
		                                        SELECT
			                                        ID
		                                        FROM
			                                        TRC_Product
		                                        WHERE
			                                        PhysicDetailType = '999'
		                                        AND status = 0
		                                        AND FlagDelete = 0)
                                        ORDER BY id ");
            // Both result sets are ordered by ID, so codes of the same product are not necessarily
            // grouped together.
            dataDetail = new RepositoryFactory<TRC_Product_RCode>().Repository().FindTableBySql(strSql.ToString());
            dataDetail.TableName = "TRC_Product_RCode";

        }

        //导出主数据Excel
        public void GetExcellRENRIZAMasterData(out DataTable data, out DataTable dataDetail, out string DataColumn, out string fileName)
        {
            // Forty-two of these header labels name the columns that ImportExcelRENRIZAProduct
            // reads by name. Renaming a label here breaks re-import of an exported file.
            DataColumn = "客户名称|产品编号|自定义产品编号|产品名称|产品英文名称|型号|注册证编号|备案证编号|批准日期|注册证有效期|事业部|注册人/生产企业名称|注册人/生产企业住所|原产国1";
            DataColumn += "|原产国2|原产国3|生产地址1|生产地址2|生产地址3|变更批准日期|单位|储运条件|注册人/生产企业联系方式|分类|代理人名称";
            DataColumn += "|代理人住所|代理人联系电话|代理人办公地址|灭菌方式|注意|晶体类型|主体直径|总直径|光焦度|A常数|人工晶状体结构外形图";
            DataColumn += "|标签部件号1|标签部件号2|标签部件号3|说明书版本号1|说明书版本号2|说明书版本号3|主体直径|总直径|光焦度|A常数|人工晶状体结构外形图";
            fileName = "示例客户主数据Excel导出";
            data = new DataTable();
            dataDetail = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Reads every row of the mid-SKU table, newest first by AddOn. dataDetail stays an
            // empty table because this export has a single sheet.
            strSql = strSql.Append(@"SELECT
	                                Customer_Name,
	                                Product_Number,
                                    Custom_Product_Number,
                                    Product_Name,
                                    Product_EN_Name,
                                    Specification,
                                    Registration_Number,
                                    Record_Certificate_No,
                                    Approval_Date,
                                    Registration_Validity,
                                    BU,
                                    Manufacturer_Name,
                                    Manufacturer_Residence,
                                    Origin_Country1,
                                    Origin_Country2,
                                    Origin_Country3,
                                    Production_Address1,
                                    Production_Address2,
                                    Production_Address3,
                                    Change_Approval_Date,
                                    Unit,
                                    Storage_Condition,
                                    Manufacturer_Contact,
                                    Classification,
                                    Agent_Name,
                                    Agent_Residence,
                                    Agent_Telephone_Number,
                                    Agent_Office_Address,
                                    Sterilization_Way,
                                    Attention,
                                    Crystal_Type,
                                    Main_Diameter,
                                    Total_Diameter,
                                    Focal_Power,
                                    A_Constant,
                                    Structure_Outline,
                                    Label_Part_Number1,
                                    Label_Part_Number2,
                                    Label_Part_Number3,
                                    Specification_Version1,
                                    Specification_Version2,
                                    Specification_Version3

                                    FROM
	                                    Trc_MidSkuData_FromRENRIZA
                                    WHERE
                                    1=1

                                    ORDER BY AddOn desc");
            data = new RepositoryFactory<Trc_MidSkuData_FromRENRIZA>().Repository().FindTableBySql(strSql.ToString());
            data.TableName = "Trc_MidSkuData_FromRENRIZA";
        }

        /// <summary>
        /// Doubles each single quote, so that a value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null input returns null, and concatenating null into a string yields
        /// nothing, so the literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static string BuildInParameters(string values, string prefix, List<DbParameter> parameter)
        {
            List<string> names = new List<string>();
            foreach (string item in values.Split(','))
            {
                // Names are numbered by the running count of this call only. Callers that build
                // two IN lists into one parameter list must pass different prefixes, as
                // GetNtProduct does.
                string name = prefix + names.Count;
                names.Add(name);
                parameter.Add(DbFactory.CreateDbParameter(name, item.Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Upserts one code row keyed by TypeNo plus RCode and returns 1 on success. The lookup
        /// runs before the transaction opens. Only the insert or update and its commit run inside
        /// the transaction, and any failure rolls back and is rethrown to the caller.
        /// </summary>
        public int BatchAddProRCode(TRC_Product_RCode entity)
        {
            TRC_Product_RCode existingRCode = new RepositoryFactory<TRC_Product_RCode>().Repository().FindEntityBySql("Select * from TRC_Product_RCode with(nolock) Where TypeNo = '" + EscapeSql(entity.TypeNo) + "' and RCode= '" + EscapeSql(entity.RCode) + "'");
            //获取事务
            IDatabase database = base.Database;
            DbTransaction trans = database.BeginTrans();
            try
            {
                // A lookup row with a null ID is taken to mean no match, so the entity is
                // inserted. Otherwise the stored ID is copied onto the entity, so that the update
                // replaces that row instead of adding a duplicate.
                if (existingRCode.ID == null)
                {
                    database.Insert(entity, trans);
                }
                else
                {
                    entity.ID = existingRCode.ID;
                    database.Update(entity, trans);
                }
                database.Commit();
                return 1;
            }
            catch
            {
                database.Rollback();
                throw;
            }
        }


        //导入主数据
        public string ImportExcelRENRIZAProduct(string filePathName)
        {
            //传入Excel文件路径,返回DataTable对象
            DataTable dt = ExcelHelper.ExcelToDataTable(filePathName);
            // These lists only count new and updated rows for the result message; the rows are
            // written one by one inside the loop.
            List<Trc_MidSkuData_FromRENRIZA> listAdd = new List<Trc_MidSkuData_FromRENRIZA>();
            List<Trc_MidSkuData_FromRENRIZA> listUpdate = new List<Trc_MidSkuData_FromRENRIZA>();
            int affectedCount = 0;
            // Each row is written at once with no surrounding transaction. A failure partway
            // through leaves the earlier rows saved.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                //修改:查重
                Trc_MidSkuData_FromRENRIZA trcMidSkuEntity = new Trc_MidSkuData_FromRENRIZA()
                {
                    Customer_Name = dr["客户名称"].ToString(),
                    Product_Number = dr["产品编号"].ToString(),
                    Custom_Product_Number = dr["自定义产品编号"].ToString(),
                    Product_Name = dr["产品名称"].ToString(),
                    Product_EN_Name = dr["产品英文名称"].ToString(),
                    Specification = dr["型号"].ToString(),
                    Registration_Number = dr["注册证编号"].ToString(),
                    Record_Certificate_No = dr["备案证编号"].ToString(),
                    Registration_Validity = dr["注册证有效期"].ToString(),
                    Manufacturer_Name = dr["注册人/生产企业名称"].ToString(),
                    Manufacturer_Residence = dr["注册人/生产企业住所"].ToString(),
                    Origin_Country1 = dr["原产国1"].ToString(),
                    Origin_Country2 = dr["原产国2"].ToString(),
                    Origin_Country3 = dr["原产国3"].ToString(),
                    Production_Address1 = dr["生产地址1"].ToString(),
                    Production_Address2 = dr["生产地址2"].ToString(),
                    Production_Address3 = dr["生产地址3"].ToString(),
                    Approval_Date = dr["批准日期"].ToString(),
                    Change_Approval_Date = dr["变更批准日期"].ToString(),
                    Unit = dr["单位"].ToString(),
                    Storage_Condition = dr["储运条件"].ToString(),
                    Manufacturer_Contact = dr["注册人/生产企业联系方式"].ToString(),
                    Classification = dr["分类"].ToString(),
                    Agent_Name = dr["代理人名称"].ToString(),
                    Agent_Residence = dr["代理人住所"].ToString(),
                    Agent_Telephone_Number = dr["代理人联系电话"].ToString(),
                    Agent_Office_Address = dr["代理人办公地址"].ToString(),
                    Sterilization_Way = dr["灭菌方式"].ToString(),
                    Attention = dr["注意"].ToString(),
                    Crystal_Type = dr["晶体类型"].ToString(),
                    Main_Diameter = dr["主体直径"].ToString(),
                    Total_Diameter = dr["总直径"].ToString(),
                    Focal_Power = dr["光焦度"].ToString(),
                    A_Constant = dr["A常数"].ToString(),
                    Structure_Outline = dr["人工晶状体结构外形图"].ToString(),
                    Label_Part_Number1 = dr["标签部件号1"].ToString(),
                    Label_Part_Number2 = dr["标签部件号2"].ToString(),
                    Label_Part_Number3 = dr["标签部件号3"].ToString(),
                    BU = dr["事业部"].ToString(),
                    Specification_Version1 = dr["说明书版本号1"].ToString(),
                    Specification_Version2 = dr["说明书版本号2"].ToString(),
                    Specification_Version3 = dr["说明书版本号3"].ToString(),
                    Status = 0,
                };
                // A row matches an existing record when both the product number and the
                // registration number are equal. A new registration number for the same product
                // number therefore creates a new record instead of updating.
                Trc_MidSkuData_FromRENRIZA dataExist = new RepositoryFactory<Trc_MidSkuData_FromRENRIZA>().Repository().FindEntityByWhere(" and Product_Number='" + EscapeSql(dr["产品编号"].ToString()) + "' and  Registration_Number='" + EscapeSql(dr["注册证编号"].ToString()) + "'");
                if (dataExist.ID != null)
                {
                    trcMidSkuEntity.ID = dataExist.ID;
                    affectedCount += new RepositoryFactory<Trc_MidSkuData_FromRENRIZA>().Repository().Update(trcMidSkuEntity);
                    listUpdate.Add(trcMidSkuEntity);
                }
                else
                {
                    // The ID is cleared so that the insert gets a new key from the database
                    // instead of reusing a value.
                    trcMidSkuEntity.ID = null;
                    listAdd.Add(trcMidSkuEntity);
                    affectedCount += new RepositoryFactory<Trc_MidSkuData_FromRENRIZA>().Repository().Insert(trcMidSkuEntity);
                }

            }
            // The message reports total rows, inserts and updates. It reports failure only when no
            // write affected a row, which includes an empty sheet.
            return affectedCount > 0 ? string.Format("导入成功，总数量：{0}，导入新增：{1}，导入更新：{2}", dt.Rows.Count, listAdd.Count, listUpdate.Count) : "导入失败";
        }

        //导入序列化产品Excel格式导入方式
        public string ImportExcelContact(string filePathName)
        {
            //传入Excel文件路径,返回DataTable对象
            DataTable dt = ExcelHelper.ExcelToDataTable(filePathName);
            // The first sheet holds products and is read by column position in the export order.
            // The second sheet (index 1) holds codes and is read by the header names that
            // GetExcellTemperature writes.
            DataTable dtDetail = ExcelHelper.ExcelToDataTable(filePathName, 1);
            List<TRC_Product> listAdd = new List<TRC_Product>();
            List<TRC_Product> listUpdate = new List<TRC_Product>();
            int affectedCount = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Column 0 is the NDC/TypeNo value. It is used as both ProductNo and TypeNo and is
                // the key that links the product to its code rows on the second sheet.
                var typeno = DataHelper.ReadString(dt.Rows[i], 0);
                // Column 9 holds the brand name. It is turned back into a ContactNo by matching
                // ContactName, which reverses the name subquery in the export.
                Trc_Contact trc_Contact = new RepositoryFactory<Trc_Contact>().Repository().FindEntity("ContactName", DataHelper.ReadString(dt.Rows[i], 9));

                // Imported products are always stored as type 999, enabled (Status 0) and ComeFrom
                // 0, whatever the sheet's status column says.
                TRC_Product trcproduct = new TRC_Product()
                {
                    ProductNo = typeno,
                    TypeNo = typeno,
                    ProductName = DataHelper.ReadString(dt.Rows[i], 1),
                    ProdType = DataHelper.ReadString(dt.Rows[i], 2),
                    Spec = DataHelper.ReadString(dt.Rows[i], 3),
                    PackUnit = DataHelper.ReadString(dt.Rows[i], 4),
                    PackageSpec = DataHelper.ReadString(dt.Rows[i], 5),
                    AuthorizedNo = DataHelper.ReadString(dt.Rows[i], 6),
                    ValidityTerm = DataHelper.ReadInt(dt.Rows[i], 7),
                    SourceCode = DataHelper.ReadString(dt.Rows[i], 8),
                    ContactNo = trc_Contact.ContactNo,
                    CountryDrugCode = DataHelper.ReadString(dt.Rows[i], 10),
                    CountryDrugCodeType = DataHelper.ReadString(dt.Rows[i], 11),
                    Remark = DataHelper.ReadString(dt.Rows[i], 12),
                    Status = 0,
                    ComeFrom = 0,
                    PhysicDetailType = 999,
                };
                // The product is matched on TypeNo alone. A match is updated under its stored ID;
                // anything else is inserted.
                TRC_Product storedProduct = Repository().FindEntity("TypeNo", typeno);
                if (storedProduct.ID != null)
                {
                    trcproduct.ID = storedProduct.ID;
                    affectedCount += Repository().Update(trcproduct);
                    listUpdate.Add(trcproduct);
                }
                else
                {
                    listAdd.Add(trcproduct);
                    affectedCount += Repository().Insert(trcproduct);
                }

                // The product is read again after the write, so that a newly inserted product's
                // database ID is available as ProductID for its code rows.
                storedProduct = Repository().FindEntity("TypeNo", typeno);
                // Picks the second-sheet rows whose NDC column equals this product's TypeNo. A
                // product with no matching rows keeps whatever codes it already has.
                DataRow[] drDetail = dtDetail.Select("NDC = '" + typeno + "' ");
                foreach (System.Data.DataRow detailRow in drDetail)
                {
                    // Level must hold an integer, or int.Parse throws and the import stops at that
                    // row. Products and codes written before that point stay saved.
                    TRC_Product_RCode productRCode = new TRC_Product_RCode()
                    {
                        TypeNo = typeno,
                        ProductID = storedProduct.ID,
                        RCode = detailRow["GTIN"].ToString(),
                        Version = detailRow["版本号"].ToString(),
                        Level = int.Parse(detailRow["级别"].ToString()),
                        IdentityType = detailRow["码标识类"].ToString() == "GTIN" ? 0 : (detailRow["码标识类"].ToString() == "NTIN" ? 1 : 6),
                        SnSource = detailRow["SN来源"].ToString() == "散列码" ? 0 : (detailRow["SN来源"].ToString() == "序号" ? 1 : 2),
                        PackingType = detailRow["包装类型"].ToString(),
                        Filter = detailRow["Filter"].ToString(),
                        SeedTemplateNo = detailRow["种子模板1"].ToString(),
                        SeedTemplateNo2 = detailRow["种子模板2"].ToString(),
                        GCP = detailRow["GCP"].ToString(),
                        AddBy = ManageProvider.Provider.Current().Account,
                    };
                    // Each code row is upserted by TypeNo plus RCode in its own transaction, so
                    // re-importing the same file updates codes instead of duplicating them.
                    BatchAddProRCode(productRCode);
                }
            }
            return affectedCount > 0 ? string.Format("导入成功，总数量：{0}，导入新增：{1}，导入更新：{2}", dt.Rows.Count, listAdd.Count, listUpdate.Count) : "导入失败";
        }
        /// <summary>
        /// Paged product grid for everything except the type 999 products, unless PhysicDetailType
        /// is given. The user account shown for addby is looked up in the Base_User table of the
        /// database named by the DB_BaseName setting.
        /// </summary>
        public DataTable GetPageList(string keyword, string ContactNo, string PackageSpec, string Spec, string PhysicDetailType, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // addby shows the account of a user whose UserId matches. If none matches, it shows
            // the account of a user whose Account matches, and if neither matches, the raw stored
            // value. usecount counts work tasks that share the product's TypeNo.
            strSql.Append(@"select  p.id,
										p.typeno,
										productno,
										prodtype,
										spec,
										productname,
										authorizedno,
										packagespec,
										packunit,
										comefrom,
                                        p.status,
										sourcecode,
                                        StandardNo,
										(select count(*) from Trc_WorkTask with(nolock) where TypeNo=p.TypeNo) usecount,   --count(t.id)as usecount,
                                        c.ContactNo,
                                        c.ContactName+'-'+c.ContactNo ContactName,
                                        p.addon,
                                        isnull(u.account,isnull(u2.account,p.addby)) as addby
						   from     trc_product p with(nolock) 
                                    left join  " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_User AS u ON p.addby=u.UserId
                                    left join  " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_User AS u2 ON p.addby=u2.Account
                                    left join Trc_Contact as c on c.ContactNo=p.ContactNo
										where 1=1 and p.FlagDelete=0");

            // Each filter is applied only when its argument is non-empty and is bound as a
            // parameter. Keyword, package spec and spec are wrapped in % for a contains match.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (p.productno Like @keyword
                                    OR p.productname LIKE @keyword
                                    or  p.typeno like @keyword
                                    or  p.sourcecode like @keyword)");
                parameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(ContactNo))
            {
                strSql.Append(" AND c.ContactNo = @ContactNo");
                parameter.Add(DbFactory.CreateDbParameter("@ContactNo", ContactNo));
            }
            if (!string.IsNullOrEmpty(PackageSpec))
            {
                strSql.Append(" AND p.packagespec Like @PackageSpec");
                parameter.Add(DbFactory.CreateDbParameter("@PackageSpec", "%" + PackageSpec + "%"));
            }
            if (!string.IsNullOrEmpty(Spec))
            {
                strSql.Append(" AND p.spec Like @Spec");
                parameter.Add(DbFactory.CreateDbParameter("@Spec", "%" + Spec + "%"));
            }
            // A non-empty value is treated as a comma list. For example, "1,2" becomes
            // "in(@PhysicDetailType0,@PhysicDetailType1)". An empty value instead hides the type
            // 999 products.
            if (!string.IsNullOrEmpty(PhysicDetailType))
            {
                strSql.Append(" AND p.PhysicDetailType in(" + BuildInParameters(PhysicDetailType, "@PhysicDetailType", parameter) + ")");
            }
            else
            {
                strSql.Append(" AND p.PhysicDetailType not in(999)");
            }

            // Extra grid conditions arrive as JSON. ConditionBuilder turns them into SQL text plus
            // their own parameters, which are merged into the shared list.
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> listItems = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref listItems, "", ""));
                parameter.AddRange(listItems);
            }

            // Paging and sorting are applied by FindTablePageBySql using jqgridparam, which is
            // passed by ref.
            return new RepositoryFactory<TRC_Product>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Paged list of enabled, undeleted products for line assignment. When lineno is given,
        /// each row also carries the prodspeed stored for that product on that line.
        /// </summary>
        public DataTable GetPageListLine(string keyword, string PackageSpec, string Spec, string ParameterJson, string lineno, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(lineno))
            {
                // The prodspeed subquery is the only reference to @LineNo. The parameter is added
                // further down under the same lineno check, so the SQL and the parameter list
                // always agree.
                strSql.Append(@"select p.id,
										p.typeno,
										productno,
										prodtype,
										spec,
										productname,
										authorizedno,
										isnull(packagespec,'') packagespec,
										packunit,
										comefrom,
                                        p.status,
										sourcecode, 
									    (SELECT count(*) FROM TRC_WorkTask WITH(nolock) WHERE ProductID=p.ID) as usecount,
                                        p.validityterm,
                                        (Select isnull(prodSpeed,0) From TRC_Line_Product with(nolock) where [LineNo]=@LineNo AND ProductID=p.id) prodspeed
						   from     trc_product as p with(nolock)
										where 1=1 and p.FlagDelete=0 and p.status=0 ");
            }
            else
            {
                // Same columns as the line variant minus prodspeed. usecount counts work tasks by
                // ProductID here, not by TypeNo as in GetPageList.
                strSql.Append(@"select p.id,
										p.typeno,
										productno,
										prodtype,
										spec,
										productname,
										authorizedno,
										isnull(packagespec,'') packagespec,
										packunit,
										comefrom,
                                        p.status,
										sourcecode, 
									    (SELECT count(*) FROM TRC_WorkTask WITH(nolock) WHERE ProductID=p.ID) as usecount,
                                        p.validityterm
						   from     trc_product as p with(nolock)
										where 1=1 and p.FlagDelete=0 and p.status=0 ");
            }

            // The optional filters work as in GetPageList: each is bound only when non-empty, with
            // % wrapping for contains matches.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (p.productno Like @keyword
                                    OR p.productname LIKE @keyword
                                 or  p.typeno like @keyword
                                or  p.sourcecode like @keyword)");
                parameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }

            if (!string.IsNullOrEmpty(PackageSpec))
            {
                strSql.Append(" AND p.packagespec Like @PackageSpec");
                parameter.Add(DbFactory.CreateDbParameter("@PackageSpec", "%" + PackageSpec + "%"));
            }
            if (!string.IsNullOrEmpty(Spec))
            {
                strSql.Append(" AND p.spec Like @Spec");
                parameter.Add(DbFactory.CreateDbParameter("@Spec", "%" + Spec + "%"));
            }

            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> listItems = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref listItems, "", ""));
                parameter.AddRange(listItems);
            }

            if (!string.IsNullOrEmpty(lineno))
            {
                // Parameters are bound by name, so adding @LineNo last does not matter for the
                // subquery that appears earlier in the SQL.
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", lineno));
            }
            return new RepositoryFactory<TRC_Product>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        //层级包装产品列表专用，区别于原生产线关联产品列表仅显示箱层级产品
        public DataTable GetPageListLine2(string lineNo, string PackSpecNo, string ParameterJson, ref JqGridParam jqgridparam)
        {
            // Lists products by membership instead of by text search. The filters by line and by
            // packaging role can be combined, and each is skipped when its argument is empty.
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append(@"select p.id,
										p.typeno,
										productno,
										prodtype,
										spec,
										productname,
										authorizedno,
										isnull(packagespec,'') packagespec,
										packunit,
										comefrom,
                                        p.status,
										sourcecode, 
									    (SELECT count(*) FROM TRC_WorkTask WITH(nolock) WHERE ProductID=p.ID) as usecount,
                                        p.validityterm
						   from     trc_product as p with(nolock)
										where 1=1 and p.FlagDelete=0 and p.status=0 ");

            if (!string.IsNullOrEmpty(lineNo))
            {
                // Keeps only products with a TRC_Line_Product row for this line, matched on
                // product ID.
                strSql.Append(" AND p.ID in (select ProductId from TRC_Line_Product where [LineNo]=@LineNo)");
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", lineNo));
            }

            if (!string.IsNullOrEmpty(PackSpecNo))
            {
                // Keeps only products assigned to this packaging role in TRC_Product_PackSpec.
                strSql.Append(" AND p.id in (select ProductID from TRC_Product_PackSpec where PackRoleNo=@PackSpecNo)");
                parameter.Add(DbFactory.CreateDbParameter("@PackSpecNo", PackSpecNo));
            }

            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> listItems = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref listItems, "", ""));
                parameter.AddRange(listItems);
            }

            return new RepositoryFactory<TRC_Product>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Short product list with only TypeNo, ProductName and Spec filled, sorted by name. The
        /// keyword matches TypeNo or ProductName as a substring.
        /// </summary>
        public List<TRC_Product> GetList(string keyword, string comeFrom)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"SELECT  typeno,ProductName,Spec
                            FROM    TRC_Product where FlagDelete=0 and status=0 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (typeno Like '%" + EscapeSql(keyword) + "%' OR productname LIKE '%" + EscapeSql(keyword) + "%')");
            }
            if (!string.IsNullOrEmpty(comeFrom))
            {
                // comeFrom must be an integer string, or int.Parse throws before any query runs.
                // Parsing also means only a number is written into the SQL.
                strSql.Append(" AND ComeFrom=" + int.Parse(comeFrom) + "");
            }
            strSql.Append(" ORDER BY productname ASC");
            return this.Database.FindListBySql<TRC_Product>(strSql.ToString());
        }
        //寄去下料扫描查物料
        public List<TRC_Product> GetList(string keyword)
        {

            // Input shaped as two space-separated words keeps only the first word. For example,
            // "A100 Widget" searches for "A100", while "A B C" keeps all three words and is
            // searched as one string.
            string[] s = keyword.Split(' ');
            if (s.Length == 2)
                keyword = s[0];
            StringBuilder strSql = new StringBuilder();
            // The returned ProductName is a display string that joins TypeNo, name, spec,
            // authorization number, type and package spec with spaces. The WHERE clause still
            // filters on the stored productname column.
            strSql.Append(@"SELECT  typeno,(TypeNo+' '+ProductName+' '+Spec+' '+AuthorizedNo+' '+ProdType+' '+PackageSpec)AS ProductName
                            FROM    TRC_Product where status=0 and FlagDelete=0 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (typeno Like '%" + keyword.Replace("'", "''") + "%' OR productname LIKE '%" + keyword.Replace("'", "''") + "%')");
            }
            strSql.Append(" ORDER BY productname ASC");
            return this.Database.FindListBySql<TRC_Product>(strSql.ToString());
        }


        //扫描报废查物料
        public List<TRC_Product> GetSNList(string keyword, string contactno = null)
        {
            // Same two-word rule as GetList(keyword). This variant is limited to type 999 products
            // and can also be limited to one contact number.
            string[] s = keyword.Split(' ');
            if (s.Length == 2)
                keyword = s[0];
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"SELECT  typeno,(TypeNo+' '+ProductName+' '+Spec+' '+AuthorizedNo+' '+ProdType+' '+PackageSpec)AS ProductName
                            FROM    TRC_Product where PhysicDetailType='999' and  status=0 and FlagDelete=0 ");
            if (!string.IsNullOrEmpty(contactno))
            {
                strSql.Append(" AND contactno = '" + EscapeSql(contactno) + "'");
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (typeno Like '%" + EscapeSql(keyword) + "%' OR productname LIKE '%" + EscapeSql(keyword) + "%')");
            }
            strSql.Append(" ORDER BY productname ASC");
            return this.Database.FindListBySql<TRC_Product>(strSql.ToString());
        }


        /// <summary>
        /// Returns every enabled, undeleted product when TypeNo is empty. Otherwise it returns the
        /// products with exactly that TypeNo.
        /// </summary>
        public List<TRC_Product> GetProductToTypeNo(string TypeNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"SELECT  *
                            FROM    TRC_Product where status=0 and FlagDelete=0 ");
            if (!string.IsNullOrEmpty(TypeNo))
            {
                strSql.Append(" AND TypeNo = @TypeNo ");
                dbParameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }


            return this.Database.FindListBySql<TRC_Product>(strSql.ToString(), dbParameter.ToArray());
        }

        //寄去下料扫描查物料
        public List<TRC_Product> GetProductToLineList(string keyword, string LineNo = "", string PackNo = "")
        {
            // Input shaped as two parts joined by an underscore keeps only the second part. For
            // example, "L01_A100" searches for "A100"; input without exactly one underscore is
            // used as given.
            string[] s = keyword.Split('_');
            if (s.Length == 2)
                keyword = s[1];
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // DISTINCT keeps one row per product when both subquery filters apply.
            strSql.Append(@"SELECT distinct a.Id,a.typeno,a.ProductName as Name,(a.TypeNo+' '+a.ProductName+' '+a.Spec+' '+a.AuthorizedNo+' '+a.ProdType+' '+a.PackageSpec)AS ProductName,ValidityTerm
                                        FROM    TRC_Product a with(nolock)
                                        where 1=1 and a.FlagDelete=0 and a.status=0 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (a.typeno Like @keyword OR a.productname LIKE @keyword  OR a.spec LIKE @keyword)");
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(LineNo))
            {
                // Membership in the line and in the packaging role is matched on TypeNo here,
                // while GetPageListLine2 matches the same tables on product ID.
                strSql.Append("" +
                    " and a.TypeNo in (select TypeNo from TRC_Line_Product b with(nolock) where b.[LineNo] = @LineNo) ");
                dbParameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
            }
            if (!string.IsNullOrEmpty(PackNo))
            {
                strSql.Append("" +
                    " and a.TypeNo in (select TypeNo from TRC_Product_PackSpec p with(nolock) where p.[PackRoleNo] = @PackNo) ");
                dbParameter.Add(DbFactory.CreateDbParameter("@PackNo", PackNo));
            }
            strSql.Append(" ORDER BY productname ASC");
            return this.Database.FindListBySql<TRC_Product>(strSql.ToString(),dbParameter.ToArray());
        }

        //是否启用产品多层级包装
        private bool IsStartProductPackSet()
        {
            // Enabled only when a TRC_ParaSet row has ParaCode IsProductPackSetEnable and
            // ParaValue exactly '1'. A missing row, or any other value, leaves the feature off.
            bool isEnabled = false;
            string strSql = "Select * From TRC_ParaSet WITH(nolock) where ParaCode='IsProductPackSetEnable' AND ParaValue='1'";
            var dt = this.Database.FindTableBySql(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                isEnabled = true;
            }
            return isEnabled;
        }
        /// <summary>
        /// Replaces the set of products linked to a line with the given product IDs and writes a
        /// log entry once the work is committed. Empty IDs are skipped. The path taken depends on
        /// whether multi-level packaging is enabled.
        /// </summary>
        public int BatchAddLinePro(string LineNo, string[] arrayObjectId)
        {
            var requestId = Guid.NewGuid().ToString();
            //获取事务
            var database = base.Database;
            //打开事务
            DbTransaction trans = database.BeginTrans();
            try
            {
                //启用产品多层级包装配置则关联箱维度产品，同时可获取对应盒，支数等维度的产品
                if (IsStartProductPackSet())
                {
                    // Every existing link for the line is removed first inside trans, so the final
                    // set is exactly the given IDs plus any child products added below.
                    database.Delete("TRC_Line_Product", "LineNo", LineNo, trans);
                    foreach (var objectId in arrayObjectId)
                    {
                        if (objectId.Length > 0)
                        {
                            TRC_Product product = Database.FindEntity<TRC_Product>("id", objectId);

                            TRC_Line_Product lineProd = new TRC_Line_Product();
                            lineProd.ProductID = product.ID;
                            lineProd.TypeNo = product.TypeNo;
                            lineProd.LineNo = LineNo;
                            lineProd.FlagDelete = 0;
                            lineProd.AddBy = ManageProvider.Provider.Current().UserId;
                            // The main product's link must be inserted before the INSERT…SELECT
                            // below. That statement joins on TRC_Line_Product rows for this
                            // product and sees the new row because it runs in the same
                            // transaction.
                            database.Insert(lineProd, trans);

                            //添加关联箱产品的同时添加对应的盒，支，组合等下级产品级关联
                            string addLpProdlistSql = string.Format(@"
 INSERT INTO TRC_Line_Product([LineNo],ProductID,TypeNo,AddBy,AddOn)
 Select addLP.[LineNo],map.ProductId,map.TypeNo,addLP.AddBy,addLP.AddOn 
 From Trc_Product_PackSet map JOIN TRC_Line_Product addLP ON addLP.ProductID=map.MainProductId
 AND NOT EXISTS (SELECT TOP 1 * FROM TRC_Line_Product tp WITH(nolock) WHERE tp.[LineNo]=addLP.[LineNo] AND tp.ProductID=map.ProductId)
 WHERE addLP.ProductId={0}
", product.ID);
                            // Adds each child product that Trc_Product_PackSet maps to this main
                            // product. The NOT EXISTS check skips children already linked to the
                            // line, so a child shared by two main products is added once.
                            database.ExecuteBySql(new StringBuilder(addLpProdlistSql), trans); //关联下级产品到改生产线            
                        }
                    }
                }
                else
                {
                    // TOP 0 returns the line table's schema with no rows. SqlBulkCopy later maps
                    // columns by position, so the DataTable must have exactly the target table's
                    // column order.
                    DataTable dt = Database.FindTableBySql("SELECT TOP 0 * From TRC_Line_Product WITH(nolock)");
                    dt.TableName = "TRC_Line_Product";
                    // Products are loaded once and looked up by ID. Every ID must be numeric and
                    // must exist in Trc_Product, or Convert.ToInt32 or the dictionary indexer
                    // throws.
                    var productsById = GetAllProductData2();
                    foreach (var objectId in arrayObjectId)
                    {
                        if (objectId.Length > 0)
                        {
                            DataRow dr = dt.NewRow();
                            int pid = Convert.ToInt32(objectId);
                            var productRow = productsById[pid];
                            dr["ProductID"] = pid;
                            dr["LineNo"] = LineNo;
                            dr["TypeNo"] = productRow["TypeNo"].ToString();
                            dr["AddBy"] = ManageProvider.Provider.Current().UserId;
                            dr["AddOn"] = DateTime.Now;
                            dr["FlagDelete"] = 0;
                            dt.Rows.Add(dr);
                        }
                    }
                    // The delete and bulk insert run on their own connection and transaction
                    // inside BatchAddProductLineInfo and are committed there, before
                    // database.Commit below.
                    BatchAddProductLineInfo(dt, LineNo, requestId);
                }
                database.Commit();
                // The log call runs only after the commit succeeds. An exception in either path
                // rolls back trans and is rethrown.
                Base_SysLogBll.Instance.WriteLog(LineNo, OperationType.Insert, "1", "生产线" + LineNo + "关联产品成功,产品ID为" + string.Join(",", arrayObjectId), "", true);
                return 1;
            }
            catch
            {
                database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// 比较字符
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsColumnChanged(DataRow dr, string columnName, string value)
        {
            // A DBNull cell and a null or empty value both count as empty, so either pairing
            // returns false. The comparison is ordinal and case-sensitive, so "A" against "a"
            // returns true.
            string s = string.Empty;
            if (DBNull.Value != dr[columnName])
            {
                s = dr[columnName].ToString();
            }
            string value1 = string.IsNullOrEmpty(value) ? string.Empty : value;
            return !s.Equals(value1);
        }
        /// <summary>
        /// 取库中所有产品数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DataRow> GetAllProductData()
        {
            // Loads every product row, including deleted and disabled ones.
            string strsql = "select * from Trc_Product with(nolock)";
            DataTable oldDt = Database.FindTableBySql(strsql);
            Dictionary<string, DataRow> allProd = new Dictionary<string, DataRow>();
            if (oldDt != null && oldDt.Rows.Count > 0)
            {
                foreach (DataRow dr in oldDt.Rows)
                {
                    // Keyed by ProductNo. When two rows share a ProductNo, the later row replaces
                    // the earlier one. An empty table gives an empty dictionary.
                    allProd[dr["ProductNo"].ToString()] = dr;
                }
            }
            return allProd;
        }

        public Dictionary<int, DataRow> GetAllProductData2()
        {
            string strsql = "select * from Trc_Product with(nolock)";
            DataTable oldDt = Database.FindTableBySql(strsql);
            Dictionary<int, DataRow> allProd = new Dictionary<int, DataRow>();
            if (oldDt != null && oldDt.Rows.Count > 0)
            {
                foreach (DataRow dr in oldDt.Rows)
                {
                    // Keyed by the integer ID, which BatchAddLinePro and BatchAddPackAgePro use to
                    // find a product's TypeNo.
                    allProd[Convert.ToInt32(dr["ID"])] = dr;
                }
            }
            return allProd;
        }

        /// <summary>
        /// 商数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DataRow> GetAllProductRCodeData()
        {
            string strsql = "select * from Trc_Product_RCode with(nolock)";
            DataTable oldDt = Database.FindTableBySql(strsql);
            Dictionary<string, DataRow> allProd = new Dictionary<string, DataRow>();
            if (oldDt != null && oldDt.Rows.Count > 0)
            {
                foreach (DataRow dr in oldDt.Rows)
                {
                    // The key joins TypeNo and RCode with an underscore. For example, TypeNo A100
                    // with RCode R1 gives "A100_R1", and a repeated pair keeps the last row.
                    string productNoRCodeKey = dr["TypeNo"].ToString() + "_" + dr["RCode"].ToString();
                    allProd[productNoRCodeKey] = dr;
                }
            }
            return allProd;
        }


        /// <summary>
        /// 取产品资源码信息表结构
        /// </summary>
        /// <returns></returns>
        public DataSet GetProductAndRCodeDownloadDS()
        {
            // Both tables must already exist; EnsureProductDownLoadTable creates them. The TOP 0
            // selects return empty tables whose columns and order match the temp tables, so a
            // caller can fill them for BatchAddProductInfo.
            string strsql = "Select TOP 0 * From TRC_Product_DownLoadTemp WITH(nolock)";
            string strsqlRCode = "Select TOP 0 * From TRC_Product_RCode_DownLoadTemp WITH(nolock)";
            DataTable oldDt = Database.FindTableBySql(strsql);
            // The table names are set here; BatchAddProductInfo itself reads the tables by
            // position, 0 for products and 1 for codes.
            oldDt.TableName = "TRC_Product_DownLoadTemp";
            DataTable oldDt2 = Database.FindTableBySql(strsqlRCode);
            oldDt2.TableName = "TRC_Product_RCode_DownLoadTemp";
            DataSet ds = new DataSet();
            ds.Tables.Add(oldDt);
            ds.Tables.Add(oldDt2);
            return ds;
        }


        /// <summary>
        /// Returns the ContactNo of the first contact whose name matches exactly, or an empty
        /// string when there is none.
        /// </summary>
        public string GetNoByBrandName(string brandName)
        {
            string strsql = "select contactNo from Trc_Contact where ContactName='" + EscapeSql(brandName) + "'";
            DataTable oldDt = Database.FindTableBySql(strsql);
            string ContactNo = string.Empty;
            if (oldDt != null && oldDt.Rows.Count > 0)
            {
                ContactNo = oldDt.Rows[0][0].ToString();
            }
            return ContactNo;
        }
        /// <summary>
        ///创建数据库连接 
        /// </summary>
        /// <returns></returns>
        private SqlConnection GetConnection()
        {
            //打开连接
            string connString = ConfigurationManager.ConnectionStrings["ConnectionString_Track"].ToString();
            // The connection is opened before it is returned. The caller owns it and must dispose
            // it, as the bulk methods do in their finally blocks.
            SqlConnection sqlcon = new SqlConnection(connString);
            sqlcon.Open();
            return sqlcon;
        }

        /// <summary>
        /// Creates the two download temp tables if they do not exist. The sysObjects check with
        /// xtype 'U' makes repeated calls harmless. OperationBatch is the first column of each
        /// table, which BatchAddProductInfo relies on.
        /// </summary>
        void EnsureProductDownLoadTable(string requestId)
        {
            //快速下载表
            string strsql = @"IF NOT Exists(select top 1 * from sysObjects where Id=OBJECT_ID(N'TRC_Product_DownLoadTemp') and xtype='U')
BEGIN
 CREATE TABLE TRC_Product_DownLoadTemp
	(
	OperationBatch       VARCHAR(100),
	TypeNo               VARCHAR (60),
	ProductNo            VARCHAR (60),
	ProdType             VARCHAR (60),
	Spec                 VARCHAR (512),
	ProductName          VARCHAR (256),
	AuthorizedNo         VARCHAR (60),
	PackageSpec          VARCHAR (60),
	PackUnit             VARCHAR (60),
	Remark               VARCHAR (60),
	Status               INT,
	CITICVersion         VARCHAR (20),
	AddBy                VARCHAR (50),
	AddOn                DATETIME,
	EditBy               VARCHAR (50),
	EditOn               DATETIME,
	FlagDelete           INT,
	ComeFrom             INT,
	PhysicDetailType     INT,
	SourceCode           VARCHAR (32),
	ValidityTerm         INT,
	WeighStart           FLOAT,
	WeighEnd             FLOAT,
	E1                   INT,
	ProductCategory      VARCHAR (50),
	TotalContent         VARCHAR (50),
	StandardNo           VARCHAR (50),
	ValidUntil           VARCHAR (20),
	Toxicity             VARCHAR (20),
	PesticideProduceType VARCHAR (50),
	ImageUrl             VARCHAR (200),
	ContactNo            VARCHAR (32),
	CountryDrugCode      VARCHAR (32),
	CountryDrugCodeType  VARCHAR (32),
	Print1               VARCHAR (50),
	Print2               VARCHAR (50),
	Print3               VARCHAR (50),
	Print4               VARCHAR (50)
	)
END";
            string strsqlRcode = @"IF NOT Exists(select top 1 * from sysObjects where Id=OBJECT_ID(N'TRC_Product_RCode_DownLoadTemp') and xtype='U')
BEGIN
 CREATE TABLE TRC_Product_RCode_DownLoadTemp
	(
	OperationBatch  VARCHAR(100),
	TypeNo          VARCHAR (50),
	ProductID       INT NOT NULL,
	RCode           VARCHAR (60),
	Version         VARCHAR (20),
	[Level]         INT,
	CITICVersion    VARCHAR (20),
	PackageSpec     VARCHAR (60),
	AddBy           VARCHAR (50),
	AddOn           DATETIME,
	EditBy          VARCHAR (50),
	EditOn          DATETIME,
	FlagDelete      INT,
	PkgRatio        VARCHAR (32),
	SeedTemplateNo  VARCHAR (32),
	SeedTemplateNo2 VARCHAR (32),
	IdentityType    INT DEFAULT ((0)),
	PackingType     VARCHAR (32),
	AI              VARCHAR (32),
	Filter          VARCHAR (32),
	SnSource        INT DEFAULT ((0)),
	GCP             VARCHAR (16),
	SubRCode        VARCHAR (50),
	SubRCodeCount   INT
	)
END";
            // These statements run through the repository connection, outside the SqlTransaction
            // that BatchAddProductInfo opens afterwards.
            this.Database.ExecuteBySql(new StringBuilder(strsql));
            this.Database.ExecuteBySql(new StringBuilder(strsqlRcode));
        }


        /// <summary>
        /// 批量导入数据至生产线产品关联表
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="lineNo"></param>
        /// <param name="requestId2"></param>
        /// <returns></returns>
        public int BatchAddProductLineInfo(DataTable dt, string lineNo, string requestId2)
        {
            // Replaces every TRC_Line_Product row for lineNo with the rows in dt, on its own
            // connection and transaction. It returns dt's row count. An empty dt clears the line
            // and returns 0.
            SqlConnection conn = GetConnection();
            SqlTransaction trans = conn.BeginTransaction();
            try
            {
                #region  产品信息
                try
                {
                    // The delete and the bulk copy share trans, so a failed copy also restores the
                    // deleted rows.
                    string sqlDelete = "DELETE FROM TRC_Line_Product where [LineNo]='" + EscapeSql(lineNo) + "';";
                    SqlCommand cmd1 = new SqlCommand(sqlDelete, conn);
                    cmd1.CommandTimeout = 300;
                    cmd1.Transaction = trans;
                    cmd1.ExecuteNonQuery();

                    if (dt.Rows.Count > 0)
                    {
                        // No column mappings are set, so SqlBulkCopy maps DataTable columns to
                        // table columns by ordinal. BatchSize equal to the row count sends all
                        // rows in one batch. The timeout is 900 seconds, against 300 seconds for
                        // the delete.
                        SqlBulkCopy bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, trans);
                        bulk.BulkCopyTimeout = 900;
                        bulk.DestinationTableName = "TRC_Line_Product";
                        bulk.BatchSize = dt.Rows.Count;
                        bulk.WriteToServer(dt);
                    }
                    trans.Commit();
                }
                catch (System.Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
                #endregion
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                // The connection is disposed on every exit path, after the transaction has been
                // committed or rolled back.
                conn.Dispose();
            }
            return dt.Rows.Count;
        }
        /// <summary>
        /// 产品下载导入数据，先存入临时表中，然后再同步至正式表中
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="requestId2"></param>
        /// <returns></returns>
        public int BatchAddProductInfo(DataSet ds, string requestId2)
        {
            // Returns 0 without touching the database when there is no DataSet, when it has fewer
            // than two tables, or when no batch id can be found.
            if (ds == null || ds.Tables.Count < 2)
            {
                return 0;
            }

            // The batch id is the first column of the first product row, or of the first code row
            // when there are no products. This column is OperationBatch in the schema that
            // GetProductAndRCodeDownloadDS returns.
            string operationId = string.Empty;
            if (ds.Tables[0].Rows.Count > 0)
            {
                operationId = ds.Tables[0].Rows[0][0].ToString();
            }
            else if (ds.Tables[1].Rows.Count > 0)
            {
                operationId = ds.Tables[1].Rows[0][0].ToString();
            }
            if (string.IsNullOrEmpty(operationId))
            {
                return 0;
            }
            // Collects the distinct TypeNo values of the product table for the return value. For
            // example, rows A, A and B count as 2. Code rows are not counted.
            HashSet<string> prodTypenos = new HashSet<string>();
            EnsureProductDownLoadTable(requestId2);
            SqlConnection conn = GetConnection();
            SqlTransaction trans = conn.BeginTransaction();
            try
            {
                #region  产品信息

                try
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            prodTypenos.Add(dr["TypeNo"].ToString());
                        }
                        // Products and codes are bulk copied by column position into the temp
                        // tables inside trans.
                        SqlBulkCopy bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, trans);
                        bulk.BulkCopyTimeout = 900;
                        bulk.DestinationTableName = "TRC_Product_DownLoadTemp";
                        bulk.BatchSize = ds.Tables[0].Rows.Count;
                        bulk.WriteToServer(ds.Tables[0]);
                    }
                    if (ds.Tables[1].Rows.Count > 0)
                    {
                        SqlBulkCopy bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, trans);
                        bulk.BulkCopyTimeout = 900;
                        bulk.DestinationTableName = "TRC_Product_RCode_DownLoadTemp";
                        bulk.BatchSize = ds.Tables[1].Rows.Count;
                        bulk.WriteToServer(ds.Tables[1]);
                    }

                    // The stored procedure receives the batch id, so it can work on this batch's
                    // rows. It runs in the same transaction, so a failure there also undoes both
                    // bulk copies.
                    string sqlDelete = "exec Usp_TransTempDownloadProductInfo '" + EscapeSql(operationId) + "';";
                    SqlCommand cmd1 = new SqlCommand(sqlDelete, conn);
                    cmd1.CommandTimeout = 300;
                    cmd1.Transaction = trans;
                    cmd1.ExecuteNonQuery();


                    trans.Commit();
                }
                catch (System.Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
                #endregion
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Dispose();
            }
            return prodTypenos.Count;
        }



        /// <summary>
        /// 批量添加产品包装层级关系
        /// </summary>
        /// <param name="PackNo"></param>
        /// <param name="arrayObjectId"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        public int BatchAddPackAgePro(string PackNo, string[] arrayObjectId, string requestId)
        {
            // Builds rows for TRC_Product_PackSpec from the target's TOP 0 schema, so the bulk
            // copy's by-position mapping lines up. Unlike BatchAddLinePro, empty IDs are not
            // skipped: every entry must be a numeric ID of an existing product.
            DataTable dt = Database.FindTableBySql("Select TOP 0 * From TRC_Product_PackSpec WITH(nolock)");
            var productsById = GetAllProductData2();
            foreach (var objectId in arrayObjectId)
            {
                int pid = Convert.ToInt32(objectId);
                DataRow dr = dt.NewRow();
                dr["ProductID"] = pid;
                dr["PackRoleNo"] = PackNo;
                dr["FlagDelete"] = 0;
                // TypeNo is copied from the product row, so that the link also carries the code
                // that GetProductToLineList filters on.
                dr["TypeNo"] = productsById[pid]["TypeNo"];
                dr["AddBy"] = ManageProvider.Provider.Current().UserId;
                dr["AddOn"] = DateTime.Now;
                dt.Rows.Add(dr);
            }

            // The role's existing products are replaced by this set, not merged with it.
            return BatchAddPackRoleProductInfo(dt, PackNo, requestId);
        }





        /// <summary>
        /// 批量导入数据至包装层级产品关联表
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="requestId2"></param>
        /// <returns></returns>
        public int BatchAddPackRoleProductInfo(DataTable dt, string packNo, string requestId2)
        {
            // Works like BatchAddProductLineInfo but for TRC_Product_PackSpec keyed by PackRoleNo:
            // it deletes the role's rows, bulk copies dt in the same transaction, and returns dt's
            // row count.
            SqlConnection conn = GetConnection();
            SqlTransaction trans = conn.BeginTransaction();
            try
            {
                #region  产品信息
                try
                {
                    string sqlDelete = "DELETE FROM TRC_Product_PackSpec where PackRoleNo='" + EscapeSql(packNo) + "';";
                    SqlCommand cmd1 = new SqlCommand(sqlDelete, conn);
                    cmd1.CommandTimeout = 300;
                    cmd1.Transaction = trans;
                    cmd1.ExecuteNonQuery();

                    if (dt.Rows.Count > 0)
                    {
                        SqlBulkCopy bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, trans);
                        bulk.BulkCopyTimeout = 900;
                        bulk.DestinationTableName = "TRC_Product_PackSpec";
                        bulk.BatchSize = dt.Rows.Count;
                        bulk.WriteToServer(dt);
                    }
                    trans.Commit();
                }
                catch (System.Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
                #endregion
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Dispose();
            }
            return dt.Rows.Count;
        }

        /// <summary>
        /// 产品明细列表
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public List<TRC_Product_RCode> GetProductDetilList(string typeno, string PackRatio = "")
        {
            // Returns a product's code rows. The query used depends on the
            // IsShowAllProductDetailWithoutCode setting and the product's PhysicDetailType.
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            var product = new RepositoryFactory<TRC_Product>().Repository().FindEntity("TypeNo", typeno);
            strSql.Append(@"select id,typeno,rcode,version,level,pkgratio,PackageSpec,IdentityType,Filter,PackingType,SnSource,SubRCode,SubRCodeCount from TRC_Product_RCode WHERE FlagDelete=0");
            strSql.Append(" AND typeno = @typeno ");
            TRC_ParaSetBll tps = new TRC_ParaSetBll();
            var showAllSetting = tps.GetParaSetInfo("", "IsShowAllProductDetailWithoutCode");
            bool useImportLevels = false;
            // The import-based query is used only when the setting is not "1" and the product
            // exists with PhysicDetailType below 7. For example, a setting of "1" keeps the base
            // query, and a type 3 product with the setting unset switches to the import query.
            if (string.IsNullOrEmpty(showAllSetting.ParaValue) || showAllSetting.ParaValue != "1")
            {
                useImportLevels = product != null && product.PhysicDetailType < 7;
            }
            if (useImportLevels)
            {
                strSql.Clear();
                // The import query takes level from TRC_TrackCode_Import instead of the code row,
                // and returns only id, rcode, version, level, pkgratio and PackageSpec. Other
                // properties of the returned entities keep their defaults.
                strSql.Append("Select pr.id,pr.rcode,pr.version,tc.level,pr.pkgratio,pr.PackageSpec from TRC_Product_RCode pr ");
                strSql.Append("left join TRC_TrackCode_Import tc On pr.ID = tc.RID WHERE 1 = 1 and pr.TypeNo = @typeno ");
            }
            if (!string.IsNullOrEmpty(PackRatio))
            {
                strSql.Append(" AND pkgratio = @PackRatio ");
                parameter.Add(DbFactory.CreateDbParameter("@PackRatio", PackRatio));
            }
            // The CodeExportLevelScope setting, when present, limits rows by level. The column is
            // taken from the import table or from the code table, matching the query in use.
            var CodeExportLevelScope = ConfigHelper.AppSettings("CodeExportLevelScope");
            if (!string.IsNullOrWhiteSpace(CodeExportLevelScope))
            {
                if (useImportLevels)
                    strSql.Append(" AND tc.level in (" + CodeExportLevelScope + ")");
                else
                    strSql.Append(" AND level in (" + CodeExportLevelScope + ")");
            }
            if (useImportLevels)
            {
                // Grouping on every selected column collapses the rows that the join repeats for
                // one code and level into one row.
                strSql.Append(" Group By  pr.pkgratio, tc.level, pr.id, pr.rcode, pr.version, pr.PackageSpec ");
            }
            parameter.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            return this.Database.FindListBySql<TRC_Product_RCode>(strSql.ToString(), parameter.ToArray());
        }

        //产品有效时间
        public List<TRC_Product> GetProductValidityTerm(string TaskNo)
        {
            // Returns number, name and validity term for the products of a work task's TypeNo. An
            // empty TaskNo lists every task's product, with one row per task.
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append(@"select b.ProductNo,b.ProductName,b.ValidityTerm from TRC_WorkTask a with(nolock)
            inner join TRC_Product b with(nolock) on a.TypeNo = b.TypeNo
            WHERE 1=1 and b.FlagDelete=0 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND a.TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            return this.Database.FindListBySql<TRC_Product>(strSql.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 启用/冻结
        /// </summary>
        /// <param name="TypeNo">产品型号</param> 
        /// <param name="Value">状态值</param>
        /// <returns></returns>
        public int SetEnabled(string TypeNo, string Value)
        {
            // Value must be an integer string, or int.Parse throws before the update. Every row
            // with this TypeNo gets the status; 0 is the value that the list queries here treat as
            // enabled.
            StringBuilder strSql = new StringBuilder(" update TRC_Product set Status=" + int.Parse(Value) + " where typeno='" + EscapeSql(TypeNo) + "'");
            var tab = Database.ExecuteBySql(strSql);
            return tab;
        }

        /// <summary>
        /// Same selection as GetProductToTypeNo. Each returned product's Remark is then replaced
        /// with the JSON of its code list.
        /// </summary>
        public List<TRC_Product> GetProductForWms(string TypeNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"SELECT  *
                            FROM    TRC_Product where status=0 and FlagDelete=0 ");
            if (!string.IsNullOrEmpty(TypeNo))
            {
                strSql.Append(" AND TypeNo = @TypeNo ");
                dbParameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }
            var data = this.Database.FindListBySql<TRC_Product>(strSql.ToString(), dbParameter.ToArray());
            foreach (var model in data)
            {
                // This runs one GetProductDetilList call per product. The Remark change lives only
                // in the returned objects and is not saved.
                model.Remark = JsonHelper.ToJson(GetProductDetilList(model.TypeNo, ""));
            }
            return data;
        }

        public DataTable GetProductPackSetPageList(int MainProductId, string ParameterJson, ref JqGridParam JqgridParam)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            StringBuilder strSql = new StringBuilder();

            // Lists the child products mapped to one main product with their counts. The WHERE
            // clause on p drops mapping rows without an enabled, undeleted product, so the left
            // join behaves like an inner join.
            strSql.Append(@" select ps.id,
                                    ps.MainProductId,
                                    ps.[Count],
                                    ps.ProductId,
										p.typeno,
										p.productno,
										p.prodtype,
										p.spec,
										p.productname,
										p.authorizedno,
										p.packagespec,
										p.packunit,
										p.comefrom,
                                    p.status,
										p.sourcecode
						     from   trc_product_packset as ps
										left join trc_product as p on p.id = ps.ProductId
										where 1=1 and p.FlagDelete=0 and p.status=0 ");


            if (string.IsNullOrEmpty(Convert.ToString(MainProductId)))
            {
                throw new Exception($"参数{MainProductId}不能为空");
            }

            strSql.Append(" AND ps.MainProductId = @MainProductId ");
            parameter.Add(DbFactory.CreateDbParameter("@MainProductId", MainProductId));


            var data = new RepositoryFactory<TRC_Product_PackSet>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref JqgridParam);
            return data;
        }


        /// <summary>
        /// 获取产品打印扩展信息列表
        /// </summary>
        /// <param name="typeno">产品编码</param>
        /// <param name="ParameterJson"></param>
        /// <returns></returns>
        public DataTable GetProductExtendInfoPageList(string typeno, string packagespec, string ParameterJson, JqGridParam JqgridParam)
        {
            List<DbParameter> parameter = new List<DbParameter>();

            // The filter fragment starts with " And" because FindTablePage appends it to its own
            // WHERE clause for TRC_Product_ExtendInfo. TypeNo is always bound, so a null typeno
            // returns no rows.
            StringBuilder strSql = new StringBuilder(" And TypeNo = @TypeNo");
            parameter.Add(DbFactory.CreateDbParameter("@TypeNo", typeno));


            if (!string.IsNullOrEmpty(packagespec))
            {
                strSql.Append(" And PackageSpec like @PackageSpec");
                parameter.Add(DbFactory.CreateDbParameter("@PackageSpec", "%" + packagespec + "%"));
            }

            var data = new RepositoryFactory<TRC_Product_ExtendInfo>().Repository().FindTablePage(strSql.ToString(), parameter.ToArray(), ref JqgridParam);
            return data;
        }

        /// <summary>
        ///产品同步
        /// </summary>
        public UDIResponseDto GetProductInfoFromUDIWebApi()
        {
            try
            {
                // Posts to the configured product API with signed headers and an empty body
                // parameter. The signature is built from an empty request string, so it matches
                // the null body sent.
                string baseUrl = ConfigHelper.AppSettings("HAOHAIUDIProductApiUrl");
                var headerParams = SpliceAndEncrtipBySHA512(string.Empty);
                var response = WebApiHelper.PostJson<UDIResponseDto>(baseUrl, null, headerParams);
                if (!response.success) return response;
                // An empty result is turned into a failure response before any database work.
                if (response.result.Count == 0)
                {
                    response.success = false;
                    response.msg = "未同步到产品信息";
                    return response;
                }
                // The set of product numbers is taken once before any insert. newProducts and
                // updateProducts are lazy filters over it, so enumerating them again later gives
                // the same split.
                string[] dbProductNos = Repository().FindTableBySql("Select Distinct ProductNo From TRC_Product with(nolock)").AsEnumerable().Select(x => x.Field<string>("ProductNo")).ToArray();

                var rcodeRepo = new RepositoryFactory<TRC_Product_RCode>().Repository();
                var seedRepo = new RepositoryFactory<TRC_Seed>().Repository();
                string message = string.Empty;
                string messageInfo = string.Empty;
                var trans = Database.BeginTrans();

                #region 新
                try
                {
                    int newSucCount = 0;
                    var newProducts = response.result.Where(x => !dbProductNos.Contains(x.sku));
                    foreach (var newUdiProd in newProducts)
                    {
                        // A product without a sku stops the whole new-product pass and rolls it
                        // back.
                        if (newUdiProd?.sku == null) throw new Exception("产品" + newUdiProd?.productCname + "的产品编码为空");
                        if (newUdiProd?.udiPackageList != null)
                        {
                            // rcodeJoined is built before the quoting loop, so it holds the raw
                            // keys, while rcodes is changed in place into quoted literals for the
                            // IN list.
                            string[] rcodes = newUdiProd?.udiPackageList.Select(x => x.productKey).ToArray();
                            string rcodeJoined = string.Join(",", rcodes);
                            for (int i = 0; i < rcodes.Length; ++i)
                            {
                                rcodes[i] = "'" + EscapeSql(rcodes[i]) + "'";
                            }
                            var prodRCodes = rcodeRepo.FindListBySql(" Select * from TRC_Product_RCode with(nolock) Where RCode in (" + string.Join(",", rcodes) + ")");
                            //该产品的资源码若有其他产品使用则不同步该产品
                            if (prodRCodes.Count > 0)
                            {
                                var prodRCode = string.Join(",", prodRCodes.Select(x => x.RCode).ToArray());
                                var prodTypeNo = string.Join(",", prodRCodes.Select(x => x.TypeNo).ToArray());
                                messageInfo += " 产品" + newUdiProd?.sku + "同步失败，失败原因：资源码" + prodRCode + "已存在产品" + prodTypeNo + "中。";
                                continue;
                            }
                        }
                        // New products get ComeFrom 1 and type 999. A null qualityPeriod converts
                        // to a ValidityTerm of 0.
                        TRC_Product newProd = new TRC_Product()
                        {
                            ProductNo = newUdiProd?.sku,
                            TypeNo = newUdiProd?.sku,
                            ProductName = newUdiProd?.productCname,
                            PackUnit = newUdiProd?.packageUnit,
                            PackageSpec = newUdiProd?.packageSpec,
                            Spec = newUdiProd?.spec,
                            ProdType = newUdiProd?.unit,
                            AuthorizedNo = newUdiProd?.licenseNumber,
                            ValidityTerm = Convert.ToInt32(newUdiProd?.qualityPeriod),
                            PhysicDetailType = 999,
                            ComeFrom = 1,
                        };

                        newProd.Create();
                        Repository().Insert(newProd, trans);
                        // newSucCount counts inserted products, including those without any code
                        // list.
                        ++newSucCount;
                        if (newUdiProd?.udiPackageList == null) continue;

                        // Codes are inserted from the highest packageLevel down.
                        newUdiProd.udiPackageList = newUdiProd?.udiPackageList.OrderByDescending(x => x.packageLevel).ToList();
                        foreach (var newRCode in newUdiProd.udiPackageList)
                        {
                            var pkgLevel = Convert.ToInt32(newRCode?.packageLevel);
                            // ProductID starts at 0 and is filled in by the UPDATE after the
                            // commit, which joins the code rows to TRC_Product on TypeNo.
                            var newProdRCode = new TRC_Product_RCode()
                            {
                                TypeNo = newUdiProd?.sku,
                                RCode = newRCode?.productKey,
                                Level = pkgLevel,
                                ProductID = 0,
                                IdentityType = 0,
                                PackingType = Enum.GetName(typeof(PackTypeEnum), pkgLevel),
                                SeedTemplateNo = pkgLevel == 1 ? "小盒UDI码" : "大箱UDI码",
                                SeedTemplateNo2 = pkgLevel == 1 ? "小盒UDI码" : "大箱UDI码",
                                AI = "00",
                                SnSource = 0,
                                Version = "99",
                            };

                            newProdRCode.Create();
                            rcodeRepo.Insert(newProdRCode, trans);

                            // A seed row keyed by the code is created only when none exists yet,
                            // with length 20 and level taken from the package level.
                            if (seedRepo.FindCountBySql("Select Count(1) from TRC_Seed with(nolock) Where BatchNo = '" + EscapeSql(newRCode?.productKey) + "'") == 0)
                            {
                                TRC_Seed seed = new TRC_Seed()
                                {
                                    CodeType = "追溯码",
                                    BatchNo = newRCode?.productKey,
                                    LevelNo = pkgLevel,
                                    PlaceHolder = "0",
                                    Length = 20
                                };

                                seed.Create();
                                seedRepo.Insert(seed, trans);
                            }
                        }
                    }
                    // The commit covers products, codes and seeds of the new-product pass. The
                    // ProductID re-link below runs afterwards, outside any transaction.
                    trans.Commit();

                    message = $" 新增成功：共{newSucCount}个；";
                    // Count() here enumerates again every incoming product that was not stored,
                    // including those skipped for code conflicts. Their TypeNos are re-linked as
                    // well, which also sets ProductID on older local code rows for the same
                    // TypeNo.
                    if (newProducts.Count() > 0)
                    {
                        var proNos = newProducts.Select(x => x.sku).Distinct().ToArray();
                        for (int i = 0; i < proNos.Length; ++i)
                        {
                            proNos[i] = "'" + EscapeSql(proNos[i]) + "'";
                        }

                        //重新关联产品及其资源码的产品ID
                        //将本地旧的没有具体产品信息的资源码补充上具体产品ID
                        var sqlBuilder = new StringBuilder("Update pr Set pr.ProductID = p.ID From TRC_Product_RCode pr Left Join TRC_Product p On pr.TypeNo = p.TypeNo Where pr.TypeNo in(" + string.Join(",", proNos) + ")");
                        rcodeRepo.ExecuteBySql(sqlBuilder);
                    }
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    // The error text starts with the conflict notes gathered so far, so skipped
                    // products are still reported.
                    throw new Exception(messageInfo + e.Message);
                }
                #endregion

                //更新
                var updateTrans = Database.BeginTrans();
                try
                {
                    int updateSucCount = 0;
                    // The update pass runs in its own transaction after the new-product pass is
                    // committed. A failure here rolls back only the updates.
                    var updateProducts = response.result.Where(x => dbProductNos.Contains(x.sku));
                    foreach (var updateProd in updateProducts)
                    {
                        // The product is matched on ProductNo. Name, units, specs and validity
                        // term are overwritten, while AuthorizedNo and other columns keep their
                        // stored values.
                        var prodEntity = Repository().FindEntityBySql("Select * from TRC_Product with(nolock) Where ProductNo = '" + EscapeSql(updateProd?.sku) + "'");

                        prodEntity.ProductName = updateProd?.productCname;
                        prodEntity.PackUnit = updateProd?.packageUnit;
                        prodEntity.PackageSpec = updateProd?.packageSpec;
                        prodEntity.Spec = updateProd?.spec;
                        prodEntity.ProdType = updateProd?.unit;
                        prodEntity.ValidityTerm = Convert.ToInt32(updateProd?.qualityPeriod);
                        Repository().Update(prodEntity, updateTrans);
                        ++updateSucCount;

                        if (updateProd?.udiPackageList == null) continue;

                        foreach (var updateProdRCode in updateProd.udiPackageList)
                        {
                            var prodRCodes = rcodeRepo.FindListBySql(" Select * from TRC_Product_RCode with(nolock) Where RCode = '" + EscapeSql(updateProdRCode?.productKey) + "'");
                            //获取的资源码属于其他产品，不修改
                            var usedByOtherProduct = prodRCodes.Count > 0 && prodRCodes.FirstOrDefault(x => x.TypeNo != updateProd?.sku) != null;
                            if (usedByOtherProduct)
                            {
                                messageInfo += "产品" + updateProd?.sku + "更新失败，失败原因：资源码" + updateProdRCode?.productKey + "已存在系统中且不属于此产品。";
                                continue;
                            }
                            //更新产品资源码
                            if (prodRCodes.Count == 1 && prodRCodes.FirstOrDefault()?.TypeNo == updateProd.sku)
                            {
                                var prodRCode = prodRCodes.FirstOrDefault();
                                var level = Convert.ToInt32(updateProdRCode.packageLevel);
                                prodRCode.Level = level;
                                prodRCode.PackingType = Enum.GetName(typeof(PackTypeEnum), level);
                                prodRCode.SeedTemplateNo = level == 1 ? "小盒UDI码" : "大箱UDI码";
                                prodRCode.SeedTemplateNo2 = level == 1 ? "小盒UDI码" : "大箱UDI码";
                                prodRCode.Modify(prodRCode.ID.ToString());
                                rcodeRepo.Update(prodRCode, updateTrans);
                            }
                            //添加产品资源码
                            if (prodRCodes.Count == 0)
                            {
                                var level = Convert.ToInt32(updateProdRCode.packageLevel);
                                var newProdRCode = new TRC_Product_RCode()
                                {
                                    TypeNo = updateProd.sku,
                                    RCode = updateProdRCode.productKey,
                                    Level = level,
                                    ProductID = prodEntity?.ID,
                                    IdentityType = 0,
                                    PackingType = Enum.GetName(typeof(PackTypeEnum), level),
                                    AI = "00",
                                    SnSource = 0,
                                };
                                newProdRCode.Create();
                                rcodeRepo.Insert(newProdRCode, updateTrans);
                                if (seedRepo.FindCountBySql("Select Count(1) from TRC_Seed with(nolock) Where BatchNo = '" + EscapeSql(updateProdRCode?.productKey) + "'") == 0)
                                {
                                    TRC_Seed seed = new TRC_Seed()
                                    {
                                        CodeType = "追溯码",
                                        BatchNo = updateProdRCode?.productKey,
                                        LevelNo = level,
                                        PlaceHolder = "0",
                                        Length = 20
                                    };

                                    seed.Create();
                                    seedRepo.Insert(seed, updateTrans);
                                }
                            }
                        }
                    }
                    updateTrans.Commit();
                    message += string.Format("更新成功：共{0}个；", updateSucCount);
                }
                catch (Exception e)
                {
                    updateTrans.Rollback();
                    throw new Exception(message + messageInfo + e.Message);
                }
                // The messages report both counts plus any conflict notes, while success stays as
                // the API returned it.
                response.sysReturnMsg = message + messageInfo;
                return response;
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Builds the three authentication headers: app id, timestamp and signature. The signature
        /// is the SHA-512 result of the joined string, using the app id and secret from settings. A
        /// null requestParam is treated as empty, so it adds nothing between its separators.
        /// </summary>
        public static Dictionary<string, string> SpliceAndEncrtipBySHA512(string requestParam = "")
        {
            string appId = ConfigHelper.AppSettings("HAOHAIUDIAppID");
            string appSecret = ConfigHelper.AppSettings("HAOHAIUDIAppSecret");
            requestParam = string.IsNullOrEmpty(requestParam) ? "" : requestParam;
            string timeStamp = WebEncript.GetTimeStamps();
            //签名字符串拼接规则：AppId@$@AppSecret@$@RequestParam@$@Ticks@$@AppSecret@$@AppId
            string encriptStr = appId + "@$@" + appSecret + "@$@" + requestParam + "@$@" + timeStamp + "@$@" + appSecret + "@$@" + appId;
            //签名字符编码规则：字符串二进制数组sha512算法
            string signatureStr = WebEncript.EncryptBySHA512(encriptStr);
            var headerDataDict = new Dictionary<string, string>()
            {
                { "Access_AppId", appId},
                { "Access_Timestamp", timeStamp},
                { "Access_Siganature", signatureStr}
            };
            return headerDataDict;
        }

        public TRC_Product GetProductByGtin(string gtin)
        {
            // Finds the product that owns a code through the ProductID link, so codes still
            // holding ProductID 0 do not match.
            string sql = "Select p.* From TRC_Product p WITH(nolock) JOIN TRC_Product_RCode r WITH(nolock) ON p.ID=r.ProductID where r.RCode='" + EscapeSql(gtin) + "'";
            TRC_Product product = this.Database.FindEntityBySql<TRC_Product>(sql);
            return product;
        }

        public TRC_Product GetProductById(int productId)
        {
            // productId is an int, so formatting it into the SQL yields only a number.
            string sql = string.Format("Select * From TRC_Product p WITH(nolock) where Id={0}", productId);
            var product = this.Database.FindEntityBySql<TRC_Product>(sql);
            return product;
        }
        public List<TRC_Product> GetNtProduct(string ids = null, string productNos = null)
        {
            // Returns type 999 products, including deleted and disabled ones, optionally limited
            // by ID list and ProductNo list. Each list is a comma string bound through
            // BuildInParameters with its own prefix.
            string sqlBuilder = @"select * 
                        from TRC_Product p where PhysicDetailType = '999' ";
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(ids)) sqlBuilder += " and Id in (" + BuildInParameters(ids, "@Id", parameter) + ")";
            if (!string.IsNullOrEmpty(productNos)) sqlBuilder += " and ProductNo in (" + BuildInParameters(productNos, "@ProductNo", parameter) + ")";
            var ntProds = this.Database.FindListBySql<TRC_Product>(sqlBuilder, parameter.ToArray());
            return ntProds;
        }
        public List<TRC_Product_RCode> GetNtProductRCode()
        {
            // Returns codes whose ProductID belongs to a type 999 product. Codes still holding
            // ProductID 0 from the web sync are not included.
            string sqlBuilder = @"select * from trc_product_rcode
                where productId in (select id from TRC_Product
                where PhysicDetailType = '999')";
            var productRCodes = this.Database.FindListBySql<TRC_Product_RCode>(sqlBuilder);
            return productRCodes;
        }
    }
}

/*
 * Manages SN application records: it updates their status, lists them with product data, and
 * imports a file of serial numbers for one product resource code. ImportSN reads the first line of
 * the upload to get the GTIN and a parsing mode, which depends on the SNFileFormat setting. It
 * then looks up the resource code and product and passes the parsed SNs to CheckAndInsertSNData.
 * That method rejects empty or already imported ranges, writes the SNs to a dated file, bulk loads
 * it through stored procedures, then records an apply row, a transfer log row and a statistics
 * update. Each result is a pair: 1 for success, 0 for rejected, -1 for failure.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System;
using System.IO;
using System.Text;
using System.Web;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Repository;
using Mirara.DataAccess;
using System.Data.Common;
using E9.OP;
using Mirara.Business;

namespace Mirara.Business
{
	public class Trc_ApplySNBll : RepositoryFactory<Trc_ApplySN>
    {
        public int UpdateApplyByStatus(string KeyValue, string Status)
        {
            IDatabase db = base.Database;
            // The update runs in its own transaction. Any exception rolls it back and returns 0,
            // so 0 means either no row had that id or the update failed.
            DbTransaction Trans = db.BeginTrans();
            try
            {
                StringBuilder str = new StringBuilder("update Trc_ApplySN set Status=@Status where id=@KeyValue");
                List<DbParameter> parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@Status", Status));
                parameter.Add(DbFactory.CreateDbParameter("@KeyValue", KeyValue));
                int affectedRows = db.ExecuteBySql(str, parameter.ToArray(), Trans);
                db.Commit();
                return affectedRows;
            }
            catch (Exception)
            {
                db.Rollback();
                return 0;
            }
        }

        public DataTable GetPageList(string keywords,string contactno, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The left joins keep apply records whose resource code or product is missing. The
            // always-true 1 =1 lets each optional filter start with AND.
            strSql.Append(@"SELECT  a.*,r.Filter,r.PackingType,p.ContactNo FROM Trc_ApplySN a left join TRC_Product_RCode r On a.RCode = r.RCode and a.TypeNo = r.TypeNo left join TRC_Product p On p.TypeNo = r.TypeNo where 1 =1 ");
            
            if (!string.IsNullOrEmpty(contactno))
            {
                strSql.Append(" And p.ContactNo = @ContactNo");
                parameter.Add(DbFactory.CreateDbParameter("@ContactNo", contactno));
            }
            if (!string.IsNullOrEmpty(keywords))
            {

                // One keyword value is matched exactly against apply number, type number or
                // resource code.
                strSql.Append(" AND (ApplyNo= @ApplyNo Or a.TypeNo = @ApplyNo Or a.Rcode = @ApplyNo)");
                parameter.Add(DbFactory.CreateDbParameter("@ApplyNo", keywords));
            }
            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        public Tuple<int, string> ImportSN(HttpPostedFileBase Filedata)
        {
            // The ConnectionString_Track provider is used only for the duplicate check and the
            // bulk import. Record inserts go through the repository databases instead.
            DataProvider provider = DataProvider.GetNewProvider("ConnectionString_Track");
            try
            {
                string gtin = string.Empty;
                string headLine = string.Empty;

                string snFileFormat = ConfigHelper.AppSettings("SNFileFormat");
                string gtinSnFormat = "GTIN,SN";
                StreamReader reader = new StreamReader(Filedata.InputStream);
                
                headLine = reader.ReadLine();

                string[] arrstrheadLine = headLine.Split(',');
                // A header with exactly two columns is rejected when no format is configured. A
                // header with more than two columns is rejected when the format is GTIN,SN.
                if ((string.IsNullOrEmpty(snFileFormat) && arrstrheadLine.Length == 2) || (snFileFormat == gtinSnFormat && arrstrheadLine.Length > 2))
                {
                    return Tuple.Create(0, "请检查文件格式与配置格式(SNFileFormat)是否相符");
                }
                // Any configured format other than GTIN,SN takes the GTIN from the fourth column,
                // while GTIN,SN takes it from the first.
                gtin = snFileFormat != gtinSnFormat ? arrstrheadLine[3] : arrstrheadLine[0];

                TRC_Product_RCode productrcode = Database.FindEntity<TRC_Product_RCode>("RCode", gtin);
                TRC_Product product = Database.FindEntityByWhere<TRC_Product>("and typeno = @typeno", new DbParameter[] { DbFactory.CreateDbParameter("@typeno", productrcode.TypeNo) });
                // Both lookups must yield non-empty keys, otherwise the rest of the file is never
                // read.
                if (string.IsNullOrEmpty(productrcode.RCode) || string.IsNullOrEmpty(product.TypeNo))
                {
                    return new Tuple<int, string>(0, "产品或资源码不存在");
                }
                List<string> sns = new List<string>();
                // An empty SNFileFormat uses the fixed-offset parser. Any other value, not only
                // GTIN,SN, uses the column parser.
                if (string.IsNullOrEmpty(snFileFormat))
                {
                    sns = ReadAndSaveSNForGeneral(reader, arrstrheadLine, gtin, sns);
                }
                else
                {
                    sns = ReadAndSaveSNForSpecial1(reader, arrstrheadLine, gtin, sns);
                }
                return CheckAndInsertSNData(provider, sns, productrcode, gtin, Filedata.FileName);

            }
            catch (Exception ex)
            {
                // Any exception, including parse errors from the readers, becomes result -1 with
                // the exception message.
                return new Tuple<int, string>(-1, "[异常]" + ex.Message);
            }
        }

        public List<string> ReadAndSaveSNForGeneral(StreamReader reader, string[] arrstrheadLine, string gtin, List<string> sns)
        {
            // If the first header column equals AI00, the start moves one character left and one
            // more character is trimmed from the end.
            bool isUpperCase = "AI00".Equals(arrstrheadLine[0]);
            // The SN starts 4 + GTIN length characters in. For a 14-character GTIN that is index
            // 18, or 17 with AI00.
            int startIdx = 4 + gtin.Length;
            if (isUpperCase) startIdx--;
            // The header line is not added to the list in this mode; only the lines after it are
            // parsed.
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    // The SN ends at the first comma at or after the start, or at the end of the
                    // line. Example: a 30-character line with no comma and no AI00 gives
                    // characters 18 to 29, twelve in all.
                    int endidx = line.Contains(",") ? line.IndexOf(',', startIdx) : line.Length;
                    string sn = line.Substring(startIdx, endidx - startIdx - (isUpperCase ? 1 : 0));
                    sns.Add(sn);
                }
            }
            reader.Close();
            return sns;
        }
        public List<string> ReadAndSaveSNForSpecial1(StreamReader reader, string[] arrstrheadLine, string gtin, List<string> sns)
        {
            // In this mode the header line is itself data, so its second column is the first SN.
            sns.Add(arrstrheadLine[1]);
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    // Each later non-empty line adds its second comma-separated column.
                    sns.Add(line.Split(',')[1]);
                }
            }
            return sns;
        }
        public Tuple<int, string> CheckAndInsertSNData(DataProvider provider, List<string> sns, TRC_Product_RCode productrcode, string gtin, string FileName)
        {
            if (sns.Count == 0)
            {
                return new Tuple<int, string>(0, "SN无效");
            }
            // The first and last SN in file order stand for the whole range, both in the duplicate
            // check and in the stored records.
            string sn1 = sns[0];
            string sn2 = sns[sns.Count - 1];
            bool existFile = provider.ExecuteScalar<int>("select count(1) from trc_ApplySN where RCode=@RCode and SN1=@SN1 and SN2=@SN2", new SqlParameter[] {
                new SqlParameter("@RCode", string.Format("{0}", gtin)),
                new SqlParameter("@SN1", string.Format("{0}", sn1)),
                new SqlParameter("@SN2", string.Format("{0}", sn2)) }) > 0;
            // A file counts as already imported when a record exists with the same GTIN and the
            // same first and last SN.
            if (existFile)
            {
                return new Tuple<int, string>(0, "文件重复导入");
            }
            string newpath = CreateImportSNFilePath(FileName);

            File.WriteAllLines(newpath, sns);

            // usp_TrackCode_BeforeImport runs before the bulk load into the PackCode column of
            // TRC_Tmp. USP_TrackCode_Import runs only after that load succeeds.
            provider.ExecuteNonQuery("usp_TrackCode_BeforeImport", new SqlParameter[0]);
            bool isbatchimportsuccess = provider.BatchImport(newpath, "TRC_Tmp", new string[] { "PackCode" });
            if (!isbatchimportsuccess)
            {
                return new Tuple<int, string>(-1, "SN导入失败");
            }
            else
            {
                // SNLength comes from the first SN, and BatchNo is built from the current time.
                provider.ExecuteNonQuery(
                        " exec USP_TrackCode_Import @ProductID, @RCode, @Level, @BatchNo, @SNLength, @UserName",
                        new SqlParameter[] {
                            new SqlParameter("@ProductID", string.Format("{0}", productrcode.ProductID)),
                            new SqlParameter("@RCode", string.Format("{0}", productrcode.RCode)),
                            new SqlParameter("@Level", string.Format("{0}", productrcode.Level)),
                            new SqlParameter("@BatchNo", DateTime.Now.ToString("yyMMddHHmssfff")),
                            new SqlParameter("@SNLength", string.Format("{0}", sn1.Length)),
                            new SqlParameter("@UserName", string.Format("{0}", Mirara.Utilities.ManageProvider.Provider.Current().UserName)) });
            }

            TRC_TrackCode_Trans_Log translog = new TRC_TrackCode_Trans_Log();

            Trc_ApplySN applySn = new Trc_ApplySN();
            applySn.TypeNo = productrcode.TypeNo;
            applySn.RCode = gtin;
            applySn.QCount = sns.Count;
            // Status is set to 3, and both the requested and returned counts are set to the number
            // of SNs. The upload's file name is kept as ApplyToken.
            applySn.Status = 3;
            applySn.ApprovedOn = DateTime.Now;
            applySn.SN1 = sn1;
            applySn.SN2 = sn2;
            applySn.RCount = sns.Count;
            applySn.ApplyToken = FileName;
            applySn.ReturnOn = DateTime.Now;
            applySn.Create();
            new RepositoryFactory<Trc_ApplySN>().Database.Insert(applySn);

            translog.Level = productrcode.Level;
            translog.Version = productrcode.Version;
            translog.TransType = "SN申请(导入)";
            translog.BatchNo = DateTime.Now.ToString("yyyyMMddhhmmssfff"); 
            translog.TypeNo = productrcode.TypeNo;
            translog.StartNo = sn1;
            translog.EndNo = sn2;
            translog.Count = sns.Count;
            translog.ActionCount = 0;
            // The log's FileName takes ApplyNo from the record after Create and Insert, not from
            // the upload name.
            translog.FileName = applySn.ApplyNo;
            translog.IsActived = false;
            translog.ActiveOn = System.DateTime.Now;
            translog.CopyCount = 0;
            translog.CopyByCopy = 0;
            translog.SourceLevel = 0;
            translog.ShcemaID = false;
            translog.SchemaID = 0;
            translog.AddBy = Mirara.Utilities.ManageProvider.Provider.Current().UserId;
            translog.AddOn = DateTime.Now;
            translog.EditOn = DateTime.Now;
            translog.FlagDelete = 0;
            translog.RCode = productrcode.RCode;
            translog.RID = productrcode.ID;
            translog.Create();

            new RepositoryFactory<TRC_TrackCode_Trans_Log>().Database.Insert<TRC_TrackCode_Trans_Log>(translog);
            //插入统计表
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@rcode", applySn.RCode));
            parameter.Add(DbFactory.CreateDbParameter("@count", sns.Count));
            // Adds the number of imported SNs to the statistics for this resource code. It runs
            // last, after both records are inserted.
            Repository().ExecuteByProc("usp_TrackCode_Import_Sta", parameter.ToArray());

            return new Tuple<int, string>(1, "导入成功");
        }

        public string CreateImportSNFilePath(string FileName)
        {
            string typeNoDir = DateTime.Now.ToString("yyyyMMdd");
            // Only the final name part of the upload name is kept, so C:\in\a.csv becomes a.csv.
            // Empty, . and .. are refused.
            string fileName = Path.GetFileName(FileName);
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                throw new ArgumentException("文件名无效");
            }
            // Files go under a per-day folder, Resource/TrcRCodeFile/yyyyMMdd. MapPath needs a
            // current HTTP request.
            string baseDir = Path.GetFullPath(HttpContext.Current.Server.MapPath(string.Format(@"~/Resource/TrcRCodeFile/{0}", typeNoDir)))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            String pathres = Path.GetFullPath(Path.Combine(baseDir, fileName));
            string dirPath = Path.GetDirectoryName(pathres);
            // The resolved file must sit directly in that folder, compared without regard to case.
            if (!string.Equals(dirPath, baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("文件名无效");
            }
            
            // A same-day file with the same name is replaced, and the folder is created if it is
            // missing.
            if (File.Exists(pathres)) File.Delete(pathres);
            Directory.CreateDirectory(dirPath);

            return pathres;
        }
	}
}

using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Entity.E9TrcModule;
using Mirara.Repository;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Mirara.Business
{
    /// <summary>
    /// 追溯码导入导出（SQL Server）：the code operations of TrackCodeSource when TrackCodeDBType is "SqlServer".
    /// Uploaded code files are kept under ~/Resource/TrcExportFileImport/, where TRC_WorkTaskForSqlBll imports them.
    /// </summary>
    public class TRC_TrackCode_ImportBll : RepositoryFactory<TRC_TrackCode_Import>
    {
        /// <summary>
        /// 打开追溯码文件: keeps the upload and tells what it holds — its path for the import, and the transfer log the
        /// import writes (first and last code, count).
        /// </summary>
        public string OpenTrackCodeNew(HttpPostedFileBase Filedata)
        {
            string fileName = Path.GetFileName(Filedata.FileName.Replace('\\', '/'));
            string virtualPath = string.Format("~/Resource/TrcExportFileImport/{0}/{1}", DateTime.Now.ToString("yyyyMMdd"), fileName);
            string fullPath = AppPath.Map(virtualPath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            Filedata.SaveAs(fullPath);
            List<string> codes = File.ReadAllLines(fullPath).Select(l => l.Split(',')).Where(f => f.Length > 1 && f[1] != "").Select(f => f[1]).ToList();
            TRC_TrackCode_Trans_Log log = new TRC_TrackCode_Trans_Log
            {
                TransType = "导入追溯码",
                FileName = fileName,
                StartNo = codes.FirstOrDefault(),
                EndNo = codes.LastOrDefault(),
                Count = codes.Count,
                AddBy = ManageProvider.Provider.Current().UserId,
                AddOn = DateTime.Now
            };
            return new { success = codes.Count, Msg = fileName, filepath = virtualPath, lsLog = new[] { log } }.ToJson();
        }

        public string OpenTrackCodeNewActive(HttpPostedFileBase Filedata)
        {
            return OpenTrackCodeNew(Filedata);
        }

        public string OpenTrackCodeNewOutIn(HttpPostedFileBase Filedata)
        {
            return OpenTrackCodeNew(Filedata);
        }

        /// <summary>
        /// 打开SN文件: an SN file of a product's code goes in through the SN import.
        /// </summary>
        public string OpenTrackCodeSN(HttpPostedFileBase Filedata, string TypeNo, string RCode)
        {
            return new Trc_ApplySNBll().ImportSN(Filedata).Item2;
        }

        public int ImportTrackCodeNew(string lsLog, string filepathlist, string type)
        {
            return new TRC_WorkTaskForSqlBll().ImportTrackCodeNew(lsLog, filepathlist);
        }

        public int ImportTrackCodeNewActive(string lsLog, string filepathlist, string type)
        {
            return ImportTrackCodeNew(lsLog, filepathlist, type);
        }

        public int ImportTrackCodeNewOutIn(string lsLog, string filepathlist, string type)
        {
            return ImportTrackCodeNew(lsLog, filepathlist, type);
        }

        public int ImportTrackCodeZoo(string filepathlist, bool IsAnimalDrugWithSpec, string DrugTypeNos)
        {
            return new TRC_WorkTaskForSqlBll().ImportTrackCodeNew("[]", filepathlist);
        }

        /// <summary>
        /// 剩余追溯码数量: the unused codes of a resource code and level in the pool.
        /// </summary>
        public string GetJcodeCount(string RID, string Level)
        {
            return Database.FindCountBySql("SELECT COUNT(1) FROM TRC_TrackCode_Import WHERE RID = @RID AND [Level] = @Level AND ISNULL(Status, 0) = 0",
                new DbParameter[] { DbFactory.CreateDbParameter("@RID", RID), DbFactory.CreateDbParameter("@Level", Level) }).ToString();
        }

        /// <summary>
        /// 编码接口导出追溯码: the log's count of pool codes of its resource code become codes of its print batch, written
        /// to a file for the printer; gives back the file's path.
        /// </summary>
        public string TrackCodeExport(TRC_TrackCode_Trans_Log translog)
        {
            IDatabase db = Database;
            DbTransaction trans = db.BeginTrans();
            try
            {
                List<TRC_TrackCode_Import> codes = db.FindListBySql<TRC_TrackCode_Import>("SELECT TOP " + Convert.ToInt32(translog.Count) + " * FROM TRC_TrackCode_Import WHERE RID = @RID AND ISNULL(Status, 0) = 0 ORDER BY ID",
                    new DbParameter[] { DbFactory.CreateDbParameter("@RID", translog.RID) });
                foreach (TRC_TrackCode_Import code in codes)
                {
                    db.Insert(new TRC_TrackCode { JCode = code.JCode, Level = code.Level, RID = code.RID, RCode = code.RCode, Status = 1, PrintBatchNo = translog.BatchNo, AddBy = translog.AddBy, AddOn = DateTime.Now }, trans);
                    db.ExecuteBySql(new StringBuilder("UPDATE TRC_TrackCode_Import SET Status = 1, PrintBatchNo = @PrintBatchNo WHERE ID = @ID"),
                        new DbParameter[] { DbFactory.CreateDbParameter("@PrintBatchNo", translog.BatchNo), DbFactory.CreateDbParameter("@ID", code.ID) }, trans);
                }
                string virtualPath = "~/Resource/TrcExportFile/" + translog.BatchNo + ".txt";
                string fullPath = AppPath.Map(virtualPath);
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllLines(fullPath, codes.Select(c => c.JCode));
                translog.TransType = "导出印刷";
                translog.ActionCount = codes.Count;
                translog.IsActived = true;
                translog.FileName = Path.GetFileName(fullPath);
                db.Insert(translog, trans);
                db.Commit();
                return virtualPath;
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// 追溯码生成: reserves count numbers of the seed (inside the caller's transaction) and puts the codes made from
        /// them into the pool of the resource code.
        /// </summary>
        public int ProductionTrackCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, DbTransaction trans)
        {
            long first = Convert.ToInt64(seed.Seed) + 1;
            new TRC_SeedBll().CreateSeed(seed, count, trans);
            foreach (string code in Codes(seed, first, count))
            {
                Database.Insert(new TRC_TrackCode_Import { JCode = code, Level = rcode.Level, RID = rcode.ID, RCode = rcode.RCode, Status = 0, ImportBatchNo = seed.BatchNo + "-" + first, AddOn = DateTime.Now }, trans);
            }
            return count;
        }

        /// <summary>
        /// 物流码生成: the same, from the logistics-code seed into TRC_AppendCode.
        /// </summary>
        public int ProductionAppendCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, DbTransaction trans)
        {
            long first = Convert.ToInt64(seed.Seed) + 1;
            new TRC_SeedBll().CreateAppendCodeSeed(seed, count, trans);
            foreach (string code in Codes(seed, first, count))
            {
                Database.Insert(new TRC_AppendCode { AppendCode = code, Level = rcode.Level, RID = rcode.ID, RCode = rcode.RCode, Status = 0, AddOn = DateTime.Now }, trans);
            }
            return count;
        }

        /// <summary>
        /// A seed's codes: leading text, the number padded with zeros to the seed's length, trailing text.
        /// </summary>
        private static IEnumerable<string> Codes(TRC_Seed seed, long first, int count)
        {
            for (long n = first; n < first + count; n++)
            {
                yield return seed.Leading + n.ToString().PadLeft(seed.Length ?? 0, '0') + seed.Trailing;
            }
        }
    }
}

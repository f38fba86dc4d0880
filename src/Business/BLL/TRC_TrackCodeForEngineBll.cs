using Mirara.Entity;
using Mirara.Utilities;
using System;
using System.Data;
using System.Data.Common;
using System.Web;

namespace Mirara.Business.BLL
{
    /// <summary>
    /// The code operations of TrackCodeSource when TrackCodeDBType is not "SqlServer" (the code engine). What this
    /// project's own classes do is handed to them; making and exporting codes belong to the code engine itself, a
    /// server no file of the project describes, so those two refuse.
    /// </summary>
    public class TRC_TrackCodeForEngineBll
    {
        public DataTable GetPageList(string ParmContent, ref JqGridParam jqgridparam)
        {
            return new TRC_TrackCodeBll().GetPageList(ParmContent, "", ref jqgridparam);
        }

        public string OpenTrackCodeNew(HttpPostedFileBase Filedata)
        {
            return new TRC_TrackCode_ImportBll().OpenTrackCodeNew(Filedata);
        }

        public int ImportTrackCodeNew(string lsLog, string filepathlist)
        {
            return new TRC_WorkTaskForSqlBll().ImportTrackCodeNew(lsLog, filepathlist);
        }

        public int ImportTrackCodeZoo(string filepathlist)
        {
            return new TRC_WorkTaskForSqlBll().ImportTrackCodeNew("[]", filepathlist);
        }

        public string GetJcodeCount(string RCode, string Level, string Version)
        {
            return new TRC_WorkTaskForSqlBll().GetJcodeCountByProduct(RCode, Level, "0").ToString();
        }

        public int ProductionTrackCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, DbTransaction trans)
        {
            throw new NotSupportedException("追溯码生成需要编码引擎");
        }

        public string TrackCodeExport(TRC_TrackCode_Trans_Log translog)
        {
            throw new NotSupportedException("追溯码导出需要编码引擎");
        }
    }
}

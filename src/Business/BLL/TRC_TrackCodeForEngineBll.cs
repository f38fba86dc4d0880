using Mirara.Entity;
using Mirara.Utilities;
using System.Data;
using System.Data.Common;
using System.Web;

namespace Mirara.Business.BLL
{
    /// <summary>
    /// The code operations of TrackCodeSource when TrackCodeDBType is not "SqlServer" (the code engine). No file of
    /// the project describes the engine's protocol, so on this machine the project's own classes do the engine's work:
    /// each operation is handed to the class that does it on the SQL Server path.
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
            return new TRC_TrackCode_ImportBll().GetJcodeCount(new TRC_Product_RCodeBll().GetRCodeEntyByRCode(RCode).ID.ToString(), Level);
        }

        public int ProductionTrackCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, DbTransaction trans)
        {
            return new TRC_TrackCode_ImportBll().ProductionTrackCode(seed, count, rcode, trans);
        }

        public string TrackCodeExport(TRC_TrackCode_Trans_Log translog)
        {
            return new TRC_TrackCode_ImportBll().TrackCodeExport(translog);
        }
    }
}

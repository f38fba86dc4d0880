/*
 * Routes track-code import, export, counting, paging and code-production calls to one of two back
 * ends. The choice comes from the TrackCodeDBType app setting, which is read once when the object
 * is built. When SetSource equals "SqlServer", calls go to TRC_TrackCode_ImportBll, or to
 * TRC_TrackCodeBll for paging. Any other value, including a missing setting, sends calls to
 * TRC_TrackCodeForEngineBll. A fresh back-end object is created for each call, so SetSource is the
 * only state shared between calls. The engine side has fewer variants, so several methods fall
 * onto one engine method and drop the arguments it does not take.
 */
using System;
using System.Web;
using System.Data;
using Mirara.Business.BLL;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Business;

namespace Mirara.Business
{
    public class TrackCodeSource : ITrackCodeSource
    {
        /// <summary>
        /// This is public and settable, so a caller can switch back end after construction. The
        /// comparison below is exact and case-sensitive.
        /// </summary>
        public String SetSource { get; set; }
        public TrackCodeSource()
        {
            SetSource = Mirara.Utilities.ConfigHelper.AppSettings("TrackCodeDBType");
        }
        public string OpenTrackCodeNewActive(HttpPostedFileBase Filedata)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().OpenTrackCodeNewActive(Filedata);
            }
            else
            {
                // The engine has no Active variant, so OpenTrackCodeNew, OpenTrackCodeNewActive
                // and OpenTrackCodeNewOutIn all end up at its OpenTrackCodeNew.
                return new BLL.TRC_TrackCodeForEngineBll().OpenTrackCodeNew(Filedata);
            }
        }
        public string OpenTrackCodeNew(HttpPostedFileBase Filedata)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().OpenTrackCodeNew(Filedata);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().OpenTrackCodeNew(Filedata);
            }
        }
        public string OpenTrackCodeNewOutIn(HttpPostedFileBase Filedata)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().OpenTrackCodeNewOutIn(Filedata);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().OpenTrackCodeNew(Filedata);
            }
        }
        public int ImportTrackCodeNewOutIn(string lsLog, string filepathlist, string type)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().ImportTrackCodeNewOutIn(lsLog, filepathlist, type);
            }
            else
            {
                // The type argument is not passed on the engine path, here and in the other two
                // Import methods.
                return new BLL.TRC_TrackCodeForEngineBll().ImportTrackCodeNew(lsLog, filepathlist);
            }
        }
        public int ImportTrackCodeNew(string lsLog, string filepathlist, string type)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().ImportTrackCodeNew(lsLog, filepathlist, type);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().ImportTrackCodeNew(lsLog, filepathlist);
            }
        }
        public int ImportTrackCodeNewActive(string lsLog, string filepathlist, string type)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().ImportTrackCodeNewActive(lsLog, filepathlist, type);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().ImportTrackCodeNew(lsLog, filepathlist);
            }
        }
        public string OpenTrackCodeSN(HttpPostedFileBase Filedata, string TypeNo, string RCode)
        {
            // This always uses the SQL Server implementation, whatever SetSource holds.
            // ProductionAppendCode below does the same.
            return new TRC_TrackCode_ImportBll().OpenTrackCodeSN(Filedata, TypeNo, RCode);
        }
        public string TrackCodeExport(TRC_TrackCode_Trans_Log translog)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().TrackCodeExport(translog);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().TrackCodeExport(translog);
            }
        }
        public string GetJcodeCount(string RID, string RCode, string Level, string Version)
        {
            if (SetSource == "SqlServer")
            {
                // The SQL Server path counts by RID and Level, while the engine path counts by
                // RCode, Level and Version. Callers must therefore supply both identifiers.
                return new TRC_TrackCode_ImportBll().GetJcodeCount(RID, Level);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().GetJcodeCount(RCode, Level, Version);
            }
        }
        public int ImportTrackCodeZoo(string filepathlist, Boolean IsAnimalDrugWithSpec, string DrugTypeNos)
        {
            if (SetSource == "SqlServer")
            {
                return new TRC_TrackCode_ImportBll().ImportTrackCodeZoo(filepathlist, IsAnimalDrugWithSpec, DrugTypeNos);
            }
            else
            {
                // IsAnimalDrugWithSpec and DrugTypeNos are not passed to the engine.
                return new BLL.TRC_TrackCodeForEngineBll().ImportTrackCodeZoo(filepathlist);
            }
        }

        public DataTable GetPageList(string ParmContent, string ParameterJson, ref JqGridParam jqgridparam)
        {
            if (SetSource == "SqlServer")
            {
                // jqgridparam is passed by ref, so any paging values the back end sets reach the
                // caller. The trailing false is a fixed fourth argument to
                // TRC_TrackCodeBll.GetPageList.
                return new TRC_TrackCodeBll().GetPageList(ParmContent, ParameterJson, ref  jqgridparam,false);
            }
            else
            {
                // ParameterJson is not used on the engine path.
                return new BLL.TRC_TrackCodeForEngineBll().GetPageList(ParmContent, ref  jqgridparam);
            }
        }
        public int ProductionTrackCode(TRC_Seed seed, int count,TRC_Product_RCode rcode, System.Data.Common.DbTransaction trans)
        {
            if (SetSource == "SqlServer")
            {
                // The caller's transaction is passed through unchanged to either back end.
                return new TRC_TrackCode_ImportBll().ProductionTrackCode(seed, count, rcode, trans);
            }
            else
            {
                return new BLL.TRC_TrackCodeForEngineBll().ProductionTrackCode(seed, count, rcode, trans);
            }
        }
        public int ProductionAppendCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, System.Data.Common.DbTransaction trans)
        {
            return new TRC_TrackCode_ImportBll().ProductionAppendCode(seed, count, rcode, trans);
        }
    }
}

using System;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Resource;
using Mirara.Business;
using System.Data;
using System.Data.Common;
using System.Web;

namespace Mirara.Business
{
    /// <summary>
    /// Contract for loading, generating and exporting trace codes; implementations take uploaded
    /// files or comma-separated file path lists.
    /// </summary>
    public interface ITrackCodeSource
    {
        /// <summary>
        /// 打开序列号文件
        /// </summary>
        /// <param name="Filedata"></param>
        /// <returns></returns>
        string OpenTrackCodeNew(HttpPostedFileBase Filedata);

        /// <summary>
        /// 激活企业生成JCode
        /// </summary>
        /// <param name="Filedata"></param>
        /// <returns></returns>
        string OpenTrackCodeNewActive(HttpPostedFileBase Filedata);


        /// <summary>
        /// 导入获取的追溯码源文件
        /// </summary> 
        /// <param name="lsLog">生成日志的文件流</param>
        /// <param name="filepathlist">获取的文件列表,以逗号分隔</param> 
        int ImportTrackCodeNew(string lsLog, string filepathlist, string type);

        /// <summary>
        /// 打开追溯码生成方案文件--SN码
        /// </summary>
        /// <param name="Filedata"></param>
        /// <returns></returns>
        string OpenTrackCodeSN(HttpPostedFileBase Filedata, string TypeNo, string RCode);


        /// <summary>
        /// 编码接口导出追溯码
        /// </summary>
        /// <param name="translog"></param>
        /// <returns></returns>
        string TrackCodeExport(TRC_TrackCode_Trans_Log translog);

        /// <summary>
        /// 查询因赋码导致数量不够的追溯码个数
        /// </summary>
        /// <param name="RID"></param>
        /// <param name="RCode"></param>
        /// <param name="Level"></param>
        /// <returns></returns>
        string GetJcodeCount(string RID, string RCode, string Level, string Version);

        /// <summary>
        /// 导入动物包含规格的追溯码
        /// </summary>
        /// <param name="filepathlist"></param>
        /// <param name="IsAnimalDrugWithSpec"></param>
        /// <param name="DrugTypeNos"></param>
        /// <returns></returns>
        int ImportTrackCodeZoo(string filepathlist, bool IsAnimalDrugWithSpec, string DrugTypeNos);

        /// <summary>
        /// jqgridparam is passed by ref so the implementation can write paging results back into
        /// it.
        /// </summary>
        DataTable GetPageList(string ParmContent, string ParameterJson, ref JqGridParam jqgridparam);
        /// <summary>
        /// Runs inside the caller's transaction; committing or rolling back stays with the caller.
        /// </summary>
        int ProductionTrackCode(TRC_Seed seed, int count, TRC_Product_RCode rcode, DbTransaction trans);
    }
}

namespace Mirara.Business
{
    /// <summary>
    /// The numeric values may be persisted or compared, so keep existing numbers unchanged when
    /// adding members.
    /// </summary>
    public enum PackTypeEnum { EA=1, CA=2,PL=3 }
    public enum RelationFormatEnum { HaoHaiUDI=1 }
}

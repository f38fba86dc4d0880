using System.Data.OleDb;
using Mirara.Repository;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Data.Common;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_CustomReportBll
    /// 属性描述:实体业务类
    /// 创建时间:2018-11-12
    /// </summary>
    public class TRC_CustomReportBll : RepositoryFactory<TRC_CustomReport>
    {
    }

}

using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System.Data.Common;
namespace Mirara.Business
{
    /// <summary>
    /// 工单操作相关
    /// </summary>
    public class E9WorkTaskOP
    {
    }
}

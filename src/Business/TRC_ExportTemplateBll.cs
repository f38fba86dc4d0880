/*
 * Returns every export template row as a DataTable, with no filtering, parameters or paging.
 */
using System.Data;
using System.Data.OleDb;
using Mirara.Repository;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Text;
using System.Data.Common;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_ExportTemplateBll
    /// 属性描述:实体业务类
    /// 创建时间:2018-12-05
    /// </summary>
    public class TRC_ExportTemplateBll : RepositoryFactory<TRC_ExportTemplate>
    {

        #region 获取列表数据
        public DataTable GetList()
        {
            StringBuilder strSql = new StringBuilder();           

            strSql.Append(@"SELECT  *
                            FROM    TRC_ExportTemplate ");

            // The query text is fixed, so it runs through this class's own repository with no
            // parameter array.
            return this.Repository().FindTableBySql(strSql.ToString());
        }
        #endregion
    }
}

/*
 * Returns every TRC_UploadDrugTemplate row as a DataTable, with no filter and no paging.
 */
using Mirara.Entity;
using Mirara.Repository;
using Mirara.DataAccess;
using System.Data;
using System.Text;
using Mirara.Utilities;
using System.Data.Common;
namespace Mirara.Business
{
    public class TRC_UploadDrugTemplateBll : RepositoryFactory<TRC_UploadDrugTemplate>
    {
        public DataTable GetList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"SELECT  *
                            FROM    TRC_UploadDrugTemplate ");

            return Repository().FindTableBySql(strSql.ToString());

        }
    }
}

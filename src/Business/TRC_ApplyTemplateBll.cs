/*
 * Returns every row of the TRC_ApplyTemplate table as one unfiltered, unpaged DataTable, using the
 * repository that RepositoryFactory supplies.
 */
using System.Data;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Repository;
using Mirara.Business;

namespace Mirara.Business
{
    public class TRC_ApplyTemplateBll : RepositoryFactory<TRC_ApplyTemplate>
    {

        public DataTable GetList()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append(@"SELECT  *
                            FROM    TRC_ApplyTemplate ");
            // Row order is whatever the database returns.
            return Repository().FindTableBySql(strSql.ToString());
        }

    }
}

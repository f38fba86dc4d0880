/*
 * Saves one inventory scan record, then calls usp_wms_InvScanObj with its document number, detail
 * ID, scan type and code. It returns the "count" value from the first row of the first result
 * table, or 0 when no table comes back.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace Mirara.Business
{
    public class WMS_Inv_ScanInBll : RepositoryFactory<WMS_Inv_ScanIn>
    {

        public int Insert(WMS_Inv_ScanIn entity)
        {
            try
            {
                this.Repository().Insert(entity);
                List<DbParameter> dbParams = new List<DbParameter>();
                dbParams.Add(DbFactory.CreateDbParameter("@InvNo", entity.InvNo));
                dbParams.Add(DbFactory.CreateDbParameter("@InvDetailID", entity.InvDetailID));
                dbParams.Add(DbFactory.CreateDbParameter("@ScanType", entity.ScanType));
                dbParams.Add(DbFactory.CreateDbParameter("@JCode", entity.JCode));
                var objs = this.Database.FindDataSetByProc("usp_wms_InvScanObj", dbParams.ToArray());
                int count = 0;
                if (objs.Tables.Count > 0)
                {
                    if (objs.Tables[0].Rows[0]["count"] != null)
                    {
                        count = Convert.ToInt32(objs.Tables[0].Rows[0]["count"]);
                    }
                }
                return count;

            }
            catch (Exception)
            {
                // A bare throw passes the original exception and stack trace on unchanged.
                throw;
            }
        }
    }
}

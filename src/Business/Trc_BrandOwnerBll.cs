/*
 * Gives Trc_BrandOwner data access through RepositoryFactory without adding any members of its
 * own.
 */
using System.Data.SqlClient;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Business;
using Mirara.DataAccess;
using Mirara.Repository;
using System.Data.Common;

namespace Mirara.Business
{
	public class Trc_BrandOwnerBll : RepositoryFactory<Trc_BrandOwner>
    {
       
	}
}

/*
 * Gives Trc_Bom data access through RepositoryFactory, with no members of its own.
 */
using Mirara.Entity;
using Mirara.Repository;

namespace Mirara.Business
{
	public class Trc_BomBll : RepositoryFactory<Trc_Bom>
    {

    }
}

using Mirara.Entity;
using Mirara.Repository;

namespace Mirara.Business
{
    public class Base_DepartmentBll : RepositoryFactory<Base_Department>
    {
        /// <summary>
        /// The department of that id; an empty one when there is none.
        /// </summary>
        public Base_Department GetDepartmentId(string DepartmentId)
        {
            return Repository().FindEntity(DepartmentId);
        }
    }
}

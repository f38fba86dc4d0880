using System.Linq;
using Mirara.DataAccess;

namespace Mirara.Repository
{
    /// <summary>
    /// The base of the business classes: the database of entity T and a repository of T over it.
    /// </summary>
    public class RepositoryFactory<T> where T : new()
    {
        private readonly string connectionName;
        private IDatabase database;

        public RepositoryFactory()
        {
            ConnectionStringAttribute attribute = typeof(T).GetCustomAttributes(typeof(ConnectionStringAttribute), true).OfType<ConnectionStringAttribute>().FirstOrDefault();
            connectionName = attribute != null ? attribute.Name : "ConnectionString_Base";
        }

        public RepositoryFactory(IDatabase db)
        {
            database = db;
        }

        /// <param name="conn">the name of a connection string</param>
        public RepositoryFactory(string conn)
        {
            connectionName = conn;
        }

        public IDatabase Database
        {
            get { return database ?? (database = new ProviderDatabase(connectionName)); }
        }

        public IRepository<T> Repository()
        {
            return new Repository<T>(Database);
        }
    }
}

using System;

namespace Mirara.Repository
{
    /// <summary>
    /// Names the connection string (in the config file) of the database that an entity's table is in.
    /// Entities without it are in the framework's own database, ConnectionString_Base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConnectionStringAttribute : Attribute
    {
        public ConnectionStringAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

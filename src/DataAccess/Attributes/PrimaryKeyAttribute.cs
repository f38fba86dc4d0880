using System;

namespace Mirara.DataAccess.Attributes
{
    /// <summary>
    /// Names the key column of the table an entity maps to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

using System.Linq;
using Mirara.DataAccess;

namespace Mirara.Utilities
{
    public class ModelHandler<T>
    {
        /// <summary>
        /// The column properties of T, in the order they are declared, joined with commas.
        /// </summary>
        public static string GetPropertyStr()
        {
            return string.Join(",", EntityMapping.Columns(typeof(T)).Select(p => p.Name));
        }
    }
}

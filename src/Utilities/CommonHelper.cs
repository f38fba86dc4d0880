using System;

namespace Mirara.Utilities
{
    public class CommonHelper
    {
        /// <summary>
        /// A new GUID as text.
        /// </summary>
        public static string GetGuid
        {
            get { return Guid.NewGuid().ToString(); }
        }
    }
}

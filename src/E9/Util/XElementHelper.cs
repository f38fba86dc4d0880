using System.Xml.Linq;

namespace E9.Util
{
    public static class XElementHelper
    {
        /// <summary>
        /// The value of an attribute of the element; null when it has none.
        /// </summary>
        public static string GetAttributeString(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }
    }
}

/*
 * Describes a code template as a prefix, a version, industry classification strings and a
 * description, plus an ordered list of items, each with a name, an idType, a required flag and
 * metadata holding a type and a minimum and maximum length.
 */
using System.Collections.Generic;

namespace Mirara.Business
{
    //Template模板
    public class Template
    {
        public string prefix { get; set; }
        public string version { get; set; }
        public string industryCategory { get; set; }
        public string industrySpecific { get; set; }
        public string industryTrade { get; set; }
        public string industrySubclass { get; set; }
        public string description { get; set; }

        public List<TemplateItem> items { get; set; }

        /// <summary>
        /// Creating the list here means a new template starts with an empty item list rather than
        /// null, so items can be added at once; TemplateItem does the same for its metadata object.
        /// </summary>
        public Template()
        {
            items = new List<TemplateItem>();
        }

    }


    public class TemplateItem
    {
        public string name { get; set; }
        public string idType { get; set; }
        public bool required { get; set; }

        public TemplateItemMetaData metadata { get; set; }

        public TemplateItem()
        {
            metadata = new TemplateItemMetaData();
        }
    }

    public class TemplateItemMetaData
    {
        public string type { get; set; }
        public int minLength { get; set; }
        public int maxLength { get; set; }
    }


}

using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Mirara.Repository;

namespace Mirara.Entity
{
    /// <summary>
    /// A kind of entry of the data dictionary, found by its code (Base database).
    /// </summary>
    [Description("Base_DataDictionary")]
    [PrimaryKey("DataDictionaryId")]
    public class Base_DataDictionary : BaseEntity
    {
        public string DataDictionaryId { get; set; }
        public string Code { get; set; }
    }
}

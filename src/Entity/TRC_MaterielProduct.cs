/*
 * Links a materiel to a product by holding their two integer IDs under its own ID key. Create and
 * Modify do nothing, so callers must set every value themselves, including ID on update.
 */
using Mirara.DataAccess.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_MaterielProduct"),PrimaryKeyAttribute("ID")]
    public class TRC_MaterielProduct:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("MaterielID")]  
        public int? MaterielID { get; set; }
        [DisplayName("ProductID")]  
        public int? ProductID { get; set; }
        #endregion Model

        public override void Create()
        {

        }

        public override void Modify(string KeyValue)
        {
            
        }
    }
}

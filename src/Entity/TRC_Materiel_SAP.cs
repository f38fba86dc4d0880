/*
 * Holds one SAP materiel row whose display names label code, name, dosage form, specification,
 * approval number, packaging and status; Modify converts a string key into the integer ID.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_Materiel_SAP"),PrimaryKeyAttribute("ID")]
    public class TRC_Materiel_SAP:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("编码"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ProductNo { get; set; }
        [DisplayName("名称"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ProductName { get; set; }
        [DisplayName("剂型"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ProdType { get; set; }
        [DisplayName("制剂规格"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Spec { get; set; }
        [DisplayName("准字号"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AuthorizedNo { get; set; }
        [DisplayName("包装规格"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string PackageSpec { get; set; }
        [DisplayName("包装单位"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string PackUnit { get; set; }
        /// <summary>
        /// Status is a nullable int with no range enforced here, and the class defines no meaning
        /// for its values.
        /// </summary>
        [DisplayName("状态")]  
        public int? Status { get; set; }
        #endregion Model

        public override void Create()
        {

        }

        /// <summary>
        /// Convert.ToInt32 turns "8" into 8 and null into 0, and throws FormatException on
        /// non-numeric text.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            ID = Convert.ToInt32(KeyValue);
        }
    }
}

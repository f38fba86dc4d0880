/*
 * Holds one TRC_UploadDrugTemplate record: sender and receiver fields, their certificate strings,
 * an upload URI and a remark, all keyed by the integer ID. Create does nothing, so a new record
 * starts with only what the caller set, and Modify only copies the given key into ID.
 */
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    [Description("TRC_UploadDrugTemplate")]
    [PrimaryKey("ID")]
    public class TRC_UploadDrugTemplate : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        /// <summary>
        /// Every string column here carries DisplayFormat with ConvertEmptyStringToNull set to
        /// false, so MVC model binding keeps a submitted empty field as an empty string instead of
        /// turning it into null.
        /// </summary>
        [DisplayName("From")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string From { get; set; }
        [DisplayName("To")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string To { get; set; }
        [DisplayName("SenderCertificate")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SenderCertificate { get; set; }
        [DisplayName("RevieverCertificate")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string RevieverCertificate { get; set; }
        [DisplayName("UploadExportDrugUri")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string UploadExportDrugUri { get; set; }
        [DisplayName("CertificatePws")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CertificatePws { get; set; }
        [DisplayName("Remark")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }

        public override void Create()
        {
        }
        /// <summary>
        /// Takes an int? key and is declared without override, so it is a separate overload from
        /// the string-keyed Modify; passing null sets ID to null.
        /// </summary>
        public void Modify(int? KeyValue)
        {
            this.ID = KeyValue;
        }
    }
}

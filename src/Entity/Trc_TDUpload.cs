/*
 * Document upload job keyed on JobNo, tracking invoice, product and batch numbers, document type
 * and file, status, application and approval, a ReturnID and an UploadToken. Create generates the
 * JobNo and stamps apply and add times, taking user names only inside a web request; Modify just
 * sets the key.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

using Mirara.Utilities;



namespace Mirara.Entity
{
    ///<summary>
    ///Trc_TDUpload
    ///</summary>
    [Description("Trc_TDUpload")]
    [PrimaryKey("JobNo")]
    public class Trc_TDUpload : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("JobNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string JobNo { set; get; }
		
		[DisplayName("InvNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string InvNo { set; get; }
		
		[DisplayName("ProductNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ProductNo { set; get; }
		
		[DisplayName("BatchNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BatchNo { set; get; }
		
		[DisplayName("DocType")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string DocType { set; get; }
		
		[DisplayName("Status")]
		public int? Status { set; get; }
		
		[DisplayName("ApplyOn")]
		public DateTime? ApplyOn { set; get; }
		
		[DisplayName("ApplyBy")]
		public string ApplyBy { set; get; }
		
		[DisplayName("DocFile")]
		public string DocFile { set; get; }
		
		[DisplayName("ApprovedBy")]
		public string ApprovedBy { set; get; }
		
		[DisplayName("ApprovedOn")]
		public DateTime? ApprovedOn { set; get; }
		
		[DisplayName("ReturnID")]
		public int? ReturnID { set; get; }

		[DisplayName("AddBy")]
		public string AddBy { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("EditBy")]
		public string EditBy { set; get; }
		
		[DisplayName("EditOn")]
		public DateTime? EditOn { set; get; }
		
		[DisplayName("UploadToken")]
		public string UploadToken { set; get; }

        public override void Create()
        {
            // JobNo is "TD" plus 15 digits of local time (two-digit year through milliseconds), 17
            // characters in all, so it is distinct only between calls at least a millisecond
            // apart.
            JobNo = "TD" + DateTime.Now.ToString("yyMMddHHmmssfff");
            // DateTime.Now is read separately for JobNo, ApplyOn and AddOn, so the three can
            // differ by a few milliseconds.
            ApplyOn = DateTime.Now;
            AddOn = DateTime.Now;
            // Outside an HTTP request AddBy and ApplyBy keep whatever the caller set.
            if (System.Web.HttpContext.Current != null)
            {
                AddBy = ManageProvider.Provider.Current().UserName;
                ApplyBy = ManageProvider.Provider.Current().UserName;
            }
        }

        public override void Modify(string KeyValue)
        {
            // Only the key is set; EditBy and EditOn are not stamped.
            this.JobNo = KeyValue;
        }
    }
}

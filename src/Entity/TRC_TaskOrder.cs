/*
 * Task order row keyed on ID with OrderNo, SKU, PlanCount, an OrderStrOn to OrderEndOn window,
 * batch, ProductOn and OverdueDate and a Status; Create and Modify change nothing, so callers fill
 * every field.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///TRC_TaskOrder
    ///</summary>
    [Description("TRC_TaskOrder")]
    [PrimaryKey("ID")]
    public class TRC_TaskOrder : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("OrderNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string OrderNo { set; get; }
		
		[DisplayName("SKU")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SKU { set; get; }
		
		/// <summary>
		/// PlanCount is nullable, unlike LeastCount below.
		/// </summary>
		[DisplayName("PlanCount")]
		public int? PlanCount { set; get; }
		
		[DisplayName("OrderStrOn")]
		public DateTime? OrderStrOn { set; get; }
		
		[DisplayName("OrderEndOn")]
		public DateTime? OrderEndOn { set; get; }
		
		[DisplayName("CompanyCode")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CompanyCode { set; get; }
		
		[DisplayName("BatchNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BatchNo { set; get; }
		
		[DisplayName("ProductOn")]
		public DateTime? ProductOn { set; get; }
		
		[DisplayName("OverdueDate")]
		public DateTime? OverdueDate { set; get; }
		
		[DisplayName("Status")]
		public int? Status { set; get; }
		
		[DisplayName("Note")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Note { set; get; }

		/// <summary>
		/// SKUNote reuses the display name of Note, so the two show the same label wherever
		/// DisplayName is read.
		/// </summary>
		[DisplayName("Note")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SKUNote { set; get; }

		/// <summary>
		/// LeastCount has no attributes and, being a non-nullable int, is 0 unless the caller sets
		/// it.
		/// </summary>
		public int LeastCount { set; get; }

		
		public override void Create()
		{
			
		}
		
		/// <summary>
		/// The key argument is ignored; ID keeps whatever value the caller assigned.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}

/*
 * Entity for TRC_ApplyTemplate rows keyed by ID, holding six string fields and an integer Size.
 * Empty strings are kept rather than turned into null. Create sets no defaults, and the key comes
 * only through the int? overload of Modify.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///TRC_ApplyTemplate
	/// </summary>
	[Description("TRC_ApplyTemplate")]
	[PrimaryKey("ID")]
	public class TRC_ApplyTemplate : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// Url
		/// </summary>
		[DisplayName("Url")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Url { get; set; }
		/// <summary>
		/// UserID
		/// </summary>
		[DisplayName("UserID")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
        public string UserID { get; set; }
		/// <summary>
		/// Password
		/// </summary>
		[DisplayName("Password")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Password { get; set; }
        /// <summary>
        /// VendorId
        /// </summary>
        [DisplayName("VendorId")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string VendorId { get; set; }
		/// <summary>
		/// Name
		/// </summary>
		[DisplayName("Name")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Name { get; set; }
		/// <summary>
		/// Value
		/// </summary>
		[DisplayName("Value")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Value { get; set; }
		/// <summary>
		/// Size
		/// </summary>
		[DisplayName("Size")]
		public int Size {get;set;}
		/// <summary>
		/// Assigns nothing, so Size stays 0 and every string stays null unless the caller sets it.
		/// </summary>
		public override void Create()
		{
		}
        /// <summary>
        /// This is an overload taking int?, not an override. A call made through the base type with
        /// a string key does not reach it.
        /// </summary>
        public void Modify(int? KeyValue)
		{
			// The key is copied as given: Modify(42) sets ID to 42, and Modify(null) clears it.
			this.ID=KeyValue;
		}
	}
}

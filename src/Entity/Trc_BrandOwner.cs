using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_BrandOwner
	/// </summary>
	[Description("Trc_BrandOwner")]
	[PrimaryKey("BrandOwnerNo")]
	public class Trc_BrandOwner : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// 编号
		/// </summary>
		[DisplayName("编号")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BrandOwnerNo {get;set;}
		/// <summary>
		/// 创建时间
		/// </summary>
		[DisplayName("创建时间")]
		public DateTime? AddOn {get;set;}
		/// <summary>
		/// 创建人
		/// </summary>
		[DisplayName("创建人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy {get;set;}
		/// <summary>
		/// 编辑时间
		/// </summary>
		[DisplayName("编辑时间")]
		public DateTime? EidtOn {get;set;}
		/// <summary>
		/// 是否有效
		/// </summary>
		[DisplayName("是否有效")]
		public bool? IsDeleted {get;set;}
		/// <summary>
		/// 运行环境
		/// </summary>
		[DisplayName("运行环境")]
		public string RunTimeInv{ get; set; }
		/// <summary>
		/// Create leaves BrandOwnerNo empty, so the caller must supply the key before inserting.
		/// AddOn and AddBy are also not stamped.
		/// </summary>
		public override void Create()
		{
		}
		/// <summary>
		/// The edit timestamp property is spelled EidtOn, not EditOn. Code that maps by name has to
		/// use that spelling.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			// The key is copied unchanged, and nothing is validated.
			this.BrandOwnerNo=KeyValue;
		}
	}
}

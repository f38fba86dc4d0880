using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_Bom
	/// </summary>
	[Description("Trc_Bom")]
	[PrimaryKey("ID")]
	public class Trc_Bom : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// Bom_No
		/// </summary>
		[DisplayName("Bom_No")]
		public string Bom_No {get;set;}		
		 
		/// <summary>
		/// Bom_Name
		/// </summary>
		[DisplayName("Bom_Name")]
		public string Bom_Name {get;set;}

		
		/// <summary>
		/// Bom_Unit
		/// </summary>
		[DisplayName("Bom_Unit")]
		public string Bom_Unit {get;set;}

		/// <summary>
		/// Bom_Parent
		/// </summary>
		[DisplayName("Bom_Parent")]
		public int? Bom_Parent {get;set;}

		/// <summary>
		/// AddOn
		/// </summary>
		[DisplayName("AddOn")]
		public DateTime? AddOn {get;set;}
		
		
		/// <summary>
		/// AddBy
		/// </summary>
		[DisplayName("AddBy")]
		public string AddBy {get;set;}
		
		/// <summary>
		/// Create sets nothing, so ID, AddOn and AddBy must come from the caller or the store.
		/// Bom_Parent holds another BOM's ID, and null presumably marks a root.
		/// </summary>
		public override void Create()
		{
		}
		/// <summary>
		/// Convert.ToInt32 turns a null string into 0. It throws FormatException for text that
		/// isn't a number and OverflowException for values outside the Int32 range.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			// The key column is ID, so the string key must be the numeric ID in text form.
			this.ID= Convert.ToInt32(KeyValue);
		}
	}
}

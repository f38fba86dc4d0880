/*
 * Entity for rows that pair an AgentID with a ContactID under an ID primary key. Create and Modify
 * assign nothing, so the caller must set all three values.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///TRC_AgentSAP_Contact
	/// </summary>
	[Description("TRC_AgentSAP_Contact")]
	[PrimaryKey("ID")]
	public class TRC_AgentSAP_Contact : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// AgentID
		/// </summary>
		[DisplayName("AgentID")]
		public int? AgentID {get;set;}
		/// <summary>
		/// ContactID
		/// </summary>
		[DisplayName("ContactID")]
		public int? ContactID {get;set;}
		public override void Create()
		{
		}
		/// <summary>
		/// KeyValue is ignored, so ID is not set from it here.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}

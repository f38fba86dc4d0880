/*
 * Company identifiers carried in the model of an enterprise-info response.
 */
namespace Mirara.Business.Ali
{
    public class EntModel
    {
        public string ent_id { get; set; }

        public string network_type { get; set; }

        public string  ref_ent_id { get; set; }
    }
}

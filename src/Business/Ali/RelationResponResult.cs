/*
 * Relation-upload response: the outer message and success fields wrap a model holding a flag and
 * message, all strings.
 */
namespace Mirara.Business.Ali
{
    public class RelationResponModel
    {
        public string flag { get; set; }
        public string response_message { get; set; }
    }

    public class RelationResponResult
    {
        public RelationResponModel  model { get; set; }

        public string msg_code { get; set; }
        public string msg_info { get; set; }
        public string response_success { get; set; }
    }

}

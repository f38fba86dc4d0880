/*
 * EntResult reads an enterprise lookup with a nested EntModel. The in/out bill response keeps
 * model as a plain string. All flags and codes stay strings.
 */
namespace Mirara.Business.Ali
{
    public class EntResult
    {
        public EntModel model { get; set; }

        public string msg_code { get; set; }
        public string msg_info { get; set; }
        public string response_success { get; set; }
    }

    public class Alibaba_alihealth_drug_kyt_uploadinoutbill_response
    {
        public string model { get; set; }
        public string msg_code { get; set; }

        public string msg_info { get; set; }
        public string response_success { get; set; }

        public string request_id { get; set; }
    }
}

// Part of the TOP SDK replacement (see TopClient.cs): the three drug-code APIs this project calls.
using System.Collections.Generic;
using Top.Api.Response;

namespace Top.Api.Request
{
    /// <summary>Uploads a relation of wholesale enterprises.</summary>
    public class AlibabaAlihealthDrugKytUploadrelationRequest : ITopRequest<AlibabaAlihealthDrugKytUploadrelationResponse>
    {
        public string GetApiName() { return "alibaba.alihealth.drug.kyt.uploadrelation"; }
        public IDictionary<string, string> GetParameters() { return new Dictionary<string, string>(); }
    }

    /// <summary>Reads the information of an enterprise by its name.</summary>
    public class AlibabaAlihealthDrugKytGetentinfoRequest : ITopRequest<AlibabaAlihealthDrugKytGetentinfoResponse>
    {
        public string EntName { get; set; }
        public string GetApiName() { return "alibaba.alihealth.drug.kyt.getentinfo"; }
        public IDictionary<string, string> GetParameters() { return new Dictionary<string, string> { { "ent_name", EntName } }; }
    }

    /// <summary>Uploads an inbound or outbound bill.</summary>
    public class AlibabaAlihealthDrugKytUploadinoutbillRequest : ITopRequest<AlibabaAlihealthDrugKytUploadinoutbillResponse>
    {
        public string GetApiName() { return "alibaba.alihealth.drug.kyt.uploadinoutbill"; }
        public IDictionary<string, string> GetParameters() { return new Dictionary<string, string>(); }
    }
}

namespace Top.Api.Response
{
    public class AlibabaAlihealthDrugKytUploadrelationResponse : TopResponse { }
    public class AlibabaAlihealthDrugKytGetentinfoResponse : TopResponse { }
    public class AlibabaAlihealthDrugKytUploadinoutbillResponse : TopResponse { }
}

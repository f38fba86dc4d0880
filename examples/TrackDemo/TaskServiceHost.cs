using System;
using System.ServiceModel;
using Mirara.Business;
using ZENLENIA.Track.Service;

namespace TrackDemo
{
    /// <summary>
    /// Hosts the production-line service (WorkTaskServiceInstance, contract ITaskManage) over HTTP, the host's part
    /// that the web server does in production. Mono's WCF accepts the class in a self-hosted ServiceHost.
    /// </summary>
    public static class TaskServiceHost
    {
        public static ServiceHost Open(Uri address)
        {
            ServiceHost host = new ServiceHost(typeof(WorkTaskServiceInstance), address);
            host.AddServiceEndpoint(typeof(ITaskManage), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }
    }
}

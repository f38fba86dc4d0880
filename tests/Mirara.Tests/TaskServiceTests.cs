using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using E9.Model;
using Mirara.Business;
using Mirara.Utilities;
using ZENLENIA.Track.Service;
using Xunit;
using TrackDemo;
using static Mirara.Tests.WorkTaskTests;

namespace Mirara.Tests
{
    /// <summary>
    /// The production-line service hosted over HTTP on 127.0.0.1 and called through a WCF client channel, with
    /// nobody signed in, as the line client calls it.
    /// </summary>
    public class TaskServiceTests : DbTest
    {
        [Fact]
        public void LineClientLoadsDeletesAndMovesTasks()
        {
            SeedTask("W1", status: 1);
            SeedTask("W2", status: 2);
            SeedTask("W3", status: 4);
            Sql("INSERT INTO TRC_WorkLine ([LineNo], LineName) VALUES ('L2', '二线'); UPDATE TRC_WorkTask_Line SET [LineNo] = 'L2' WHERE TaskNo = 'W1'");
            AppDomain line = AppDomain.CreateDomain("line client", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ((LineClient)line.CreateInstanceAndUnwrap(typeof(LineClient).Assembly.FullName, typeof(LineClient).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(line);
            }
        }

        /// <summary>
        /// The host and the line client run in an application domain of their own: closing a ServiceHost, Mono's
        /// WCF leaves a completed TransactionScope as the ambient transaction of its threads, which the tests'
        /// later database connections would meet. Nobody is signed in there.
        /// </summary>
        public sealed class LineClient : MarshalByRefObject
        {
            public void Run()
            {
                Uri address = new Uri("http://127.0.0.1:" + new Random().Next(20000, 40000) + "/TaskService.svc");
                ServiceHost host = TaskServiceHost.Open(address);
                try
                {
                    ChannelFactory<ITaskManage> factory = new ChannelFactory<ITaskManage>(new BasicHttpBinding(), new EndpointAddress(address));
                    ITaskManage line = factory.CreateChannel();

                    List<E9_WorkTask> tasks = line.LoadTaskes(null);
                    Assert.Equal(new[] { "W2", "W1" }, tasks.Select(t => t.TaskNo).ToArray());
                    Assert.Equal("1:10", tasks[0].PackageCascade);
                    Assert.Equal("二线", line.LoadTaskes("L2").Single().LineName);

                    Assert.True(line.TaskAction("W2", 5, TaskStatus.完成, "line-1").Result);
                    Assert.True(line.TaskActionOld("W1", TaskStatus.暂停, "line-1").Result);
                    Assert.Equal(new[] { "W1" }, line.LoadTaskes(null).Select(t => t.TaskNo).ToArray());
                    Assert.Equal(4, new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo("W2").Status);
                    Assert.Equal("System", new TRC_WorkTaskLogBll().Repository().FindListBySql("SELECT * FROM TRC_WorkTaskLog WHERE TaskNo = 'W2'").Single().AddBy);

                    Assert.True(line.AddWorkTask(new E9_WorkTask { TaskNo = "W9" }).Result);
                    Assert.Null(new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo("W9"));
                    Assert.True(line.DeleteWorkTask("W1").Result);
                    Assert.Empty(line.LoadTaskes(null));
                    Assert.Throws<FaultException<ExceptionDetail>>(() => line.TaskNumber("W3"));
                    factory.Close();
                }
                finally
                {
                    host.Close();
                }
            }
        }
    }
}

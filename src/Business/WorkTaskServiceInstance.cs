/*
 * Exposes work-task operations through a WCF service that implements ITaskManage. Most of its
 * members hand the call to a new TRC_WorkTaskBll. Only LoadTaskes builds its own SQL, which it
 * runs through that object's Database. The add and delete paths catch any exception and return it
 * in a CommandResult. LoadTaskes returns an empty list on failure. TaskAction lets exceptions
 * travel to the caller as service faults.
 */
using Mirara.Business.Entity.E9TrcModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirara.ServerforDN;
using System.Data.SqlClient;
using Newtonsoft.Json;
using E9.Model;
using System.ServiceModel;
using ZENLENIA.Track.Service;
using Mirara.Repository;

namespace Mirara.Business
{
    /// <summary>
    /// Creates one instance per client session with ConcurrencyMode.Multiple, so calls in the same
    /// session may overlap. The class keeps no fields and every method creates its own
    /// TRC_WorkTaskBll, so concurrent calls share no state here. The host must run with ASP.NET
    /// compatibility enabled.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode =
        System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
    public class WorkTaskServiceInstance : ITaskManage
    {
        /// <summary>
        /// 添加工单
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public CommandResult AddWorkTask(E9_WorkTask task)
        {
            var model = new CommandResult();
            try
            {
                TRC_WorkTaskBll bll = new TRC_WorkTaskBll();
                model.Result = true;
            }
            catch (Exception ex)
            {
                model.Result = false;
                model.Message = ex.Message;
            }
            return model;
        }

        public CommandResult DeleteWorkTask(string taskNo)
        {
            // On an exception, Result becomes false and Message holds the exception text, so
            // callers get a result object instead of a fault.
            var model = new CommandResult();
            try
            {
                TRC_WorkTaskBll bll = new TRC_WorkTaskBll();
                // The second argument is always null from this entry point.
                bll.DeleteTask(taskNo, null);
                model.Result = true;
            }
            catch (Exception ex)
            {
                model.Result = false;
                model.Message = ex.Message;
            }
            return model;
        }

        public TaskBoxNo GetBoxNo(string taskNo, int level)
        {
            throw new NotImplementedException();
        }

        public CommandResult IsPackageFull(string taskNo, string boxNo, int level)
        {
            throw new NotImplementedException();
        }

        public E9_WorkTask LoadEdiTask(string taskNo, string lineNo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 加载任务
        /// </summary>
        /// <param name="owner">返工工单传呼号否则传空</param>
        /// <returns></returns>
        public List<E9_WorkTask> LoadTaskes(string owner)
        {
            // Created before the try, so a failure in building or running the query still returns
            // an empty list, never null.
            var model = new List<E9_WorkTask>();
            try
            { 
                StringBuilder sb = new StringBuilder();
                // The trailing space lets the optional filter and the ORDER BY clause be appended
                // without running into the status list.
                sb.Append("select * from uv_worktask where status in (1,2,3,8) ");
                if(!string.IsNullOrEmpty(owner))
                {
                    // Doubling single quotes keeps the value inside the SQL string literal. For
                    // example, owner L'2 becomes [LINENO] ='L''2'.
                    sb.AppendFormat(" and  taskno in (SELECT TaskNo FROM TRC_WorkTask_Line WHERE  [LINENO] ='{0}')", owner.Replace("'", "''"));
                }
                // Sorts newest tasks first by their AddOn time.
                sb.Append(" order by AddOn desc");

                TRC_WorkTaskBll trcworkbll = new TRC_WorkTaskBll();
                // Replaces the empty list only if the query returns without throwing.
                model = trcworkbll.Database.FindListBySql<E9_WorkTask>(sb.ToString());
            }
            catch(Exception)
            {
            }
            return model;
        }

        public SearchListResult2 Search(SearchCriteria sc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        public SearchResult2 SearchEntity(SearchCriteria sc)
        {
            throw new NotImplementedException();
        }

        public bool SetBoxNo(string taskNo, TaskBoxNo boxNo)
        {
            throw new NotImplementedException();
        }

        public void StartTask(E9_WorkTask task, string process, string actor)
        {
            throw new NotImplementedException();
        }

        public void StopTask(string taskCode)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按钮操作
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="noCount"></param>
        /// <param name="setstatus"></param>
        /// <param name="actor"></param>
        /// <returns>当操作成开始或者打包时需要返回最新的数量和任务状态</returns>
        public CommandResult TaskAction(string taskNo, int noCount, TaskStatus setstatus, string actor)
        {
            // There is no try/catch here, unlike AddWorkTask and DeleteWorkTask. Exceptions from
            // the business layer become service faults, and IncludeExceptionDetailInFaults carries
            // their details to the client.
            TRC_WorkTaskBll bll=new TRC_WorkTaskBll();
            return bll.TaskAction(taskNo,noCount,setstatus,actor);
        }

        /// <summary>
        /// 按钮操作 2019-05-15 增加行参在返工工单中的任务是按工序操作的，
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="setstatus"></param>
        /// <param name="actor"></param>
        /// <returns></returns>
        public CommandResult TaskActionOld(string taskNo, TaskStatus setstatus, string actor)
        {
            // Forwards with noCount fixed at 0, so callers of this overload cannot pass a count.
            return TaskAction(taskNo, 0, setstatus, actor);
        }

        public CommandResult TaskNumber(string taskNo)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        ///此函数在生产线使用不能删除
        /// </summary>
        /// <param name="associate"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public CommandResult TrackCodeAssociate(JCodeAssociate associate, string userid)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Data.Common;
using Mirara.Entity;
using Mirara.Repository;

namespace Mirara.Business
{
    public class TRC_WorkTaskLogBll : RepositoryFactory<TRC_WorkTaskLog>
    {
        public void AddWorkTaskLog(string TaskNo, string Operate, string Description)
        {
            AddWorkTaskLog(TaskNo, Operate, Description, null);
        }

        /// <summary>
        /// Logs an action on a task, inside isOpenTrans when one is given; user, when given, is who did it,
        /// else the signed-in user.
        /// </summary>
        public void AddWorkTaskLog(string TaskNo, string Operate, string Description, DbTransaction isOpenTrans, string user = "")
        {
            TRC_WorkTaskLog log = new TRC_WorkTaskLog { TaskNo = TaskNo, ActionType = Operate, ActionDescription = Description, FlagDelete = 0 };
            log.Create();
            if (!string.IsNullOrEmpty(user))
            {
                log.AddBy = user;
            }
            log.AddOnN = log.AddOn.Value.ToString("yyyy-MM-dd HH:mm:ss");
            Database.Insert(log, isOpenTrans);
        }
    }
}

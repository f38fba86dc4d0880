/*
 * Declares the WCF service contract of the production line: each method marked OperationContract
 * is an operation clients call remotely, naming tasks by their number and the actor or user by a
 * string. Seven of the fifteen operations answer with a CommandResult; the rest return data, a
 * bool or nothing.
 */
using System.Collections.Generic;
using System.ServiceModel;
using E9.Model;

namespace ZENLENIA.Track.Service
{
    /// <summary>
    /// The WCF contract of the production-line service.
    /// </summary>
    [ServiceContract]
    public interface ITaskManage
    {
        [OperationContract]
        CommandResult AddWorkTask(E9_WorkTask task);
        [OperationContract]
        CommandResult DeleteWorkTask(string taskNo);
        [OperationContract]
        TaskBoxNo GetBoxNo(string taskNo, int level);
        [OperationContract]
        CommandResult IsPackageFull(string taskNo, string boxNo, int level);
        [OperationContract]
        E9_WorkTask LoadEdiTask(string taskNo, string lineNo);
        [OperationContract]
        List<E9_WorkTask> LoadTaskes(string owner);
        [OperationContract]
        SearchListResult2 Search(SearchCriteria sc);
        [OperationContract]
        SearchResult2 SearchEntity(SearchCriteria sc);
        [OperationContract]
        bool SetBoxNo(string taskNo, TaskBoxNo boxNo);
        /// <summary>
        /// StartTask and StopTask return void but are not marked IsOneWay, so a client still waits
        /// for the service's reply.
        /// </summary>
        [OperationContract]
        void StartTask(E9_WorkTask task, string process, string actor);
        [OperationContract]
        void StopTask(string taskCode);
        /// <summary>
        /// Both TaskAction forms take the target state as TaskStatus, which WCF sends by member
        /// name, so client and service need the same enum members.
        /// </summary>
        [OperationContract]
        CommandResult TaskAction(string taskNo, int noCount, TaskStatus setstatus, string actor);
        [OperationContract]
        CommandResult TaskActionOld(string taskNo, TaskStatus setstatus, string actor);
        [OperationContract]
        CommandResult TaskNumber(string taskNo);
        [OperationContract]
        CommandResult TrackCodeAssociate(JCodeAssociate associate, string userid);
    }
}

namespace ZENLENIA.Track.Service
{
    /// <summary>
    /// The states the production line sets on a task (TRC_WorkTask.Status): 3 is the state a task goes back to,
    /// 6 the state of an exported task.
    /// </summary>
    public enum TaskStatus
    {
        暂停 = 2,
        退回 = 3,
        完成 = 4,
        已打印 = 5,
        已导出 = 6
    }
}

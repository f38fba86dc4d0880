using System;

namespace E9.Model
{
    /// <summary>
    /// A production task as the production-line client loads it (a row of the view uv_worktask).
    /// </summary>
    public class E9_WorkTask
    {
        public string TaskNo { get; set; }
        public string OrderNo { get; set; }
        public string TypeNo { get; set; }
        public string ProductName { get; set; }
        public string BatchNo { get; set; }
        public string PackSpecNo { get; set; }
        public string PackageCascade { get; set; }
        public string LineNo { get; set; }
        public string LineName { get; set; }
        public int Status { get; set; }
        public int PlanCount { get; set; }
        public int FinishCount { get; set; }
        public DateTime? ProductOn { get; set; }
        public string OverdueDate { get; set; }
        public DateTime? AddOn { get; set; }
    }

    /// <summary>The box numbers of a task's level (an operation that the service does not serve).</summary>
    public class TaskBoxNo
    {
    }

    /// <summary>The criteria of a search of the production-line client (an operation that the service does not serve).</summary>
    public class SearchCriteria
    {
    }

    /// <summary>The answer of SearchEntity (an operation that the service does not serve).</summary>
    public class SearchResult2
    {
    }

    /// <summary>The answer of Search (an operation that the service does not serve).</summary>
    public class SearchListResult2
    {
    }

    /// <summary>A code association sent by the production line (an operation that the service does not serve).</summary>
    public class JCodeAssociate
    {
    }
}

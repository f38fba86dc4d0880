namespace Mirara.Utilities
{
    /// <summary>
    /// A grid's paging: the page asked for (from 1), rows a page, the sort column and direction; records is
    /// set to the count of all rows.
    /// </summary>
    public class JqGridParam
    {
        public int page { get; set; }
        public int rows { get; set; }
        public string sidx { get; set; }
        public string sord { get; set; }
        public int records { get; set; }
    }
}

namespace Mirara.Utilities
{
    /// <summary>
    /// A column of a grid: its field, its heading, width, alignment and whether it is hidden ("true"/"false").
    /// </summary>
    public class JqGridColumn
    {
        public string name { get; set; }
        public string label { get; set; }
        public int width { get; set; }
        public string align { get; set; }
        public string hidden { get; set; }
    }

    /// <summary>
    /// The answer of an action to the page.
    /// </summary>
    public class JsonMessage
    {
        public bool Success { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A node of a tree on a page.
    /// </summary>
    public class TreeJsonEntity
    {
        public string id { get; set; }
        public string parentId { get; set; }
        public string text { get; set; }
        public string value { get; set; }
        public string img { get; set; }
        public bool isexpand { get; set; }
        public bool complete { get; set; }
        public bool hasChildren { get; set; }
        public string Attribute { get; set; }
        public string AttributeA { get; set; }
        public string AttributeValueA { get; set; }
    }
}

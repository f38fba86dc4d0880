namespace E9.Model
{
    /// <summary>
    /// The answer of a command of the production-line service: whether it worked, and why not.
    /// </summary>
    public class CommandResult
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
}

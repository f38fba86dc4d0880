namespace Mirara.DataAccess
{
    /// <summary>
    /// What an entry of the system log records.
    /// </summary>
    public enum OperationType
    {
        Add,
        create,
        delete,
        Delete,
        error,
        Extract,
        Insert,
        InsertAndGetID,
        other,
        Update,
        Upload
    }
}

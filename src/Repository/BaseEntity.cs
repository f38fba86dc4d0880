namespace Mirara.Repository
{
    /// <summary>
    /// The base of every entity. Callers call Create before a new record is inserted and Modify(key) before
    /// a record is updated; each entity fills in its own key and audit fields.
    /// </summary>
    public class BaseEntity
    {
        public virtual void Create()
        {
        }

        public virtual void Modify(string KeyValue)
        {
        }
    }
}

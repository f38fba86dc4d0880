/*
 * Empty BaseEntity subclass carrying the ConnectionString_Track attribute; every entity below
 * derives from it.
 */
using Mirara.Repository;

namespace Mirara.Entity
{
    [ConnectionString("ConnectionString_Track")]
    public class E9TrackEntity : BaseEntity
    {
    }
}

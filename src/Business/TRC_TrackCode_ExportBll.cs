/*
 * Binds the TRC_TrackCode_Export entity to the generic RepositoryFactory base, adding nothing
 * else.
 */
using Mirara.Entity;
using Mirara.Repository;

namespace Mirara.Business {
    public class TRC_TrackCode_ExportBll : RepositoryFactory<TRC_TrackCode_Export> {

        public TRC_TrackCode_ExportBll() {
            
        }
    }
}

/*
 * Lists the GenericEntity entries that make up a custodian's assets.
 */
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public class CustodianAssetInfo
    {
        public List<GenericEntity> galaxyEntity;
    }
}

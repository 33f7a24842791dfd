using System.Collections.Generic;

namespace AppDataContract
{
    /// <summary>
    /// Save request holding the list of lookup entities to store.
    /// </summary>
    public class DCSaveLookupEntityReq
    {
        public List<DCLookupEntity> entitiesToSave;
    }
}

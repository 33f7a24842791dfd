/*
 * Returns the store apps listed as tools.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetAllToolsResp
    {
        public List<StoreApp> toolsList;
    }
}

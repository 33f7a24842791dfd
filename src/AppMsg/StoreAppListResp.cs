/*
 * Returns the store's applications as a list of StoreApp entries, which is null until set.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class StoreAppListResp
    {
        public List<StoreApp> apps;
    }
}

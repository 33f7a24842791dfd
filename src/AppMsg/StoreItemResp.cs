/*
 * Returns store items together with a GenericResp that holds the outcome.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class StoreItemResp
    {
        public GenericResp msg;
        public List<StoreItem> items;
    }
}

/*
 * Pairs a retention policy with the object ids listed under it.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class IdxRetentionInfo
    {
        public IdxRetentionPolicy policy;
        public List<string> objectIds;
    }
}

/*
 * Grant list paired with isGrantSet, a bool that tracks it.
 */
using System.Collections.Generic;

namespace IdxMetadataMsg
{
    public class ACLAccessControlList
    {
        public bool isGrantSet;
        public List<ACLGrant> Grant;
    }
}

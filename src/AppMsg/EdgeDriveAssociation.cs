/*
 * Lists the user capabilities held for an edge drive association.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class EdgeDriveAssociation
    {
        public List<UserCapability> userCapabilities;
    }
}

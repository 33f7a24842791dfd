/*
 * Lists external groups and users together with their capability settings for a share.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class ShareUserAndGroupCapabilityList
    {
        public List<ExternalGroupDetailsAndCapabilities> externalGroupDetailsAndCapabilities;
        public List<UserDetailsAndCapabilities> userDetailsAndCapabilities;
    }
}

using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseDetailInput
    {
        public int clientGroupId;
        public int clientID;
    }
}

using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetContainerAccessReq
    {
        public int accessType;
        public int ccn;
        public int containerType;
        public int ownerType;
        public UserInfo userInfo;
    }
}

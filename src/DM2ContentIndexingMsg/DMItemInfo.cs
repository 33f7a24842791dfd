using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DMItemInfo
    {
        public string appId;
        public string appType;
        public string clientId;
        public string commcellId;
        public string fileNameConv;
        public int sizeKB;
    }
}

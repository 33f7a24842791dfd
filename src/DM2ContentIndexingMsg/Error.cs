using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class Error
    {
        public NameValueMap customMap;
        public string DMFAILED;
        public string errLogMessage;
        public string ERROR_INVALID_INPUT;
        public int errorCode;
    }
}

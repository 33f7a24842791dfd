using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVImportIndexResp
    {
        public Error error;
    }
}

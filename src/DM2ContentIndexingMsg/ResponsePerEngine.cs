using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ResponsePerEngine
    {
        public CVXformedSearchResp resultXform;
    }
}

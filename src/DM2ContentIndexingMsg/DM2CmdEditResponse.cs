using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdEditResponse
    {
        public GetAdvanceSearchGroupDataResp actions;
        public string basicInfo;
        public Error error;
        public string users;
    }
}

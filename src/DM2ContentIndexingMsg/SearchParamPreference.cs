using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchParamPreference
    {
        public string paramName;
        public string userGuid;
    }
}

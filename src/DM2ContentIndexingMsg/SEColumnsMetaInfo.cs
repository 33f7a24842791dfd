using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEColumnsMetaInfo
    {
        public string columnName;
        public string dataType;
    }
}

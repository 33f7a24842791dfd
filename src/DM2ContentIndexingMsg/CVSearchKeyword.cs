using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchKeyword
    {
        public bool isExactWordsOptionSelected;
        public string keyword;
    }
}

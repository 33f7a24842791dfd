using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SuggestionInfo
    {
        public int count;
        public string suggestionStr;
    }
}

/*
 * Pairs plain suggested strings with SuggestionInfo entries that carry counts.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class KeywordSuggestion
    {
        public List<string> suggestedStrings;
        public List<SuggestionInfo> suggestionInfos;
    }
}

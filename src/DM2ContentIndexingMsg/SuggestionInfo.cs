/*
 * Pairs a suggestion string with an int count.
 */
namespace DM2ContentIndexingMsg
{
    public class SuggestionInfo
    {
        public int count;
        public string suggestionStr;
    }
}

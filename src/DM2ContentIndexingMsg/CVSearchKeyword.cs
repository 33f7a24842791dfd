/*
 * A keyword with an exact-words flag.
 */
namespace DM2ContentIndexingMsg
{
    public class CVSearchKeyword
    {
        public bool isExactWordsOptionSelected;
        public string keyword;
    }
}

/*
 * Carries a single bool field, retrieve, which defaults to false.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchAndRetrieve
    {
        public bool retrieve;
    }
}

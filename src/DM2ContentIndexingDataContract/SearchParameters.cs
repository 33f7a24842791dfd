/*
 * One search parameter as a name string and value string.
 */
namespace DM2ContentIndexingDataContract
{
    public class SearchParameters
    {
        public string param;
        public string value;
    }
}

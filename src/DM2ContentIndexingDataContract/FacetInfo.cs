/*
 * A facet name with an integer count.
 */
namespace DM2ContentIndexingDataContract
{
    public class FacetInfo
    {
        public int count;
        public string name;
    }
}

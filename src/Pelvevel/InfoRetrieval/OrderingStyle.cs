/*
 * How facet results are ordered; unset fields read Indeterminate.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum OrderingStyle
    {
        Indeterminate = 0,
        Numeric = 1,
        RecencyBased = 2,
        AlphabeticalAsc = 3
    }
}

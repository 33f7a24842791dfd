namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A facet of an engine's results with its score and the order applied to it.
    /// </summary>
    public class IRResultFacet
    {
        public string ID;
        public string Name;
        public double Score;
        public IRFacet FacetInfo;
        public OrderingStyle AppliedOrdering;
    }
}

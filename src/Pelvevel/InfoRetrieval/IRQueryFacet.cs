namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A facet a search is refined by, with the operator joining its bins and the order of its results.
    /// </summary>
    public class IRQueryFacet
    {
        public string Name;
        public ValueType FType;
        public IRBooleanOperator BoolOp;
        public IRFacet FacetInfo;
        public OrderingStyle ResultOrdering;

        public IRQueryFacet(string name, ValueType type)
        {
            Name = name;
            FType = type;
        }
    }
}

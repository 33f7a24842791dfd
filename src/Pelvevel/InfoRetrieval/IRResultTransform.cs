using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The facets an engine computed over its results.
    /// </summary>
    public class IRResultTransform
    {
        public string ID;
        public string EngineID;
        public OrderingStyle AppliedOrdering;
        public List<IRResultFacet> Facets = new List<IRResultFacet>();

        public void RemoveFacetByName(string name)
        {
            Facets.RemoveAll(f => f.Name == name);
        }
    }
}

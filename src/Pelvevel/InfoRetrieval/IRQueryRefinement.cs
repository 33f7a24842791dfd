/*
 * Refines a search by facets joined by FacetOperator; the facet list starts empty and the extra
 * info is untyped.
 */
using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    public class IRQueryRefinement
    {
        public string ID;
        public string EngineID;
        public IRBooleanOperator FacetOperator;
        public object InfoForQueryRefinement;
        public List<IRQueryFacet> Facets = new List<IRQueryFacet>();

        public IRQueryRefinement(string id)
        {
            ID = id;
        }
    }
}

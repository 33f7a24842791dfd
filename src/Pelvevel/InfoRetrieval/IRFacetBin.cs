using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// One bin of a facet: the values it covers, how they compare, and how many results fall in it.
    /// </summary>
    public class IRFacetBin
    {
        public string ID;
        public string FacetID;
        public string Name;
        public string friendlyName;
        public long Count;
        public IRComparisonOperator ComparisonOp;
        public List<string> Vals = new List<string>();

        public IRFacetBin(string facetID, string name)
        {
            ID = facetID;
            FacetID = facetID;
            Name = name;
        }

        public void AddValues(IEnumerable<string> values)
        {
            if (values != null)
            {
                Vals.AddRange(values);
            }
        }
    }
}

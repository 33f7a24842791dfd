/*
 * Holds one facet with its type, result count and bins. Bins arrive in batches through
 * AddFacetBins, which ignores a null batch and drops null bins.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvevel.InfoRetrieval
{
    public class IRFacet
    {
        public string ID;
        public string Name;
        public string FriendlyName;
        public long Count;
        public ValueType FType;
        public List<IRFacetBin> Bins = new List<IRFacetBin>();

        public IRFacet(string name, ValueType type)
        {
            Name = name;
            FType = type;
        }

        /// <summary>
        /// Bins that could not be converted (null) are left out.
        /// </summary>
        public void AddFacetBins(IEnumerable<IRFacetBin> bins)
        {
            if (bins != null)
            {
                // Bins are appended in the order given, after those already held.
                Bins.AddRange(bins.Where(b => b != null));
            }
        }
    }
}

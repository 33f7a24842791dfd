using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// This ResultXformPolicy implementation is used to remove the set of Facets that are negligible
    /// OR that we do not wish to be shown to the user with our current UI which is a key-value based UI
    /// </summary>
    internal class FacetFilterResXFormPolicy : AResultXformPolicy
    {
        private List<string> facetsToFilter;

        internal FacetFilterResXFormPolicy()
        {
            Init();
        }

        public override IRResultTransform Apply(IRResultTransform resXform)
        {

            // A null, facet-less or empty transform is handed back unchanged, so the caller always
            // gets the same object it passed in.
            if (resXform == null || resXform.Facets == null || resXform.Facets.Count < 1)
            {
                return resXform; //nothing to transform, return as is.
            }

            // Removal is by facet name, so a name that is not present is expected to be left
            // alone; every listed name is tried on every call.
            foreach (string facetName in facetsToFilter)
            {
                resXform.RemoveFacetByName(facetName);
            }

            return resXform;
        }

        private void Init()
        {
            facetsToFilter = new List<string>();
            // These three navigator facets are dropped because the key-value results page cannot
            // show them; add further hidden facets here.
            facetsToFilter.Add("cistatenavigator");
            facetsToFilter.Add("jobnavigator");
            facetsToFilter.Add("clientnavigator");
        }
    }

}

/*
 * A graph search: a base CVSearchGroup, from and to field names, maximum depth, a return-root flag
 * and traversal filters.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVGraphSearchGroup
    {
        public string fromField;
        public int maxDepth;
        public bool returnRoot;
        public CVSearchGroup searchGrp;
        public string toField;
        public List<CVSearchFilter> traversalFilter;
    }
}

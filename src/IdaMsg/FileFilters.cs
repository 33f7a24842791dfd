/*
 * Filter criteria of doc types, exclude paths and size bounds; the min and max sizes each pair
 * with a matching is...Set bool.
 */
using System.Collections.Generic;

namespace IdaMsg
{
    public class FileFilters
    {
        public string includeDocTypes;
        public bool isminDocSizeSet, ismaxDocSizeSet;
        public long minDocSize, maxDocSize;
        public List<string> excludePaths;
    }
}

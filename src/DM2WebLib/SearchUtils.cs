global using SearchUtils = com.pelvevel.biz.search.SearchUtils;

namespace DM2WebLib
{
    // The first commit names the search helpers also as DM2WebLib.SearchUtils (SearchImpl.DiscoveryAndPreview.cs); the unqualified name stays the search one.
    public class SearchUtils : com.pelvevel.biz.search.SearchUtils
    {
    }
}

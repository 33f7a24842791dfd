using System.Collections.Generic;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        private static Dictionary<string, Route> Search() => new Dictionary<string, Route>
        {
            { "/SearchImpl/Search", Route.Of<CVSearchReq>((c, r) => new SearchImpl().Search(r)) },
        };
    }
}

using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        private static Dictionary<string, Route> Containers() => new Dictionary<string, Route>
        {
        };
    }
}

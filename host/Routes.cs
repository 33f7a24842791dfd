using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    /// <summary>
    /// The jobs the host serves: one POST route per business call, named after it.
    /// </summary>
    public static class Routes
    {
        public static readonly Dictionary<string, Route> Table = new Dictionary<string, Route>
        {
        };
    }
}

/*
 * Wraps a list of SEDataSourceRouteEntry items in one object.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSourceRoutes
    {
        public List<SEDataSourceRouteEntry> routes;
    }
}

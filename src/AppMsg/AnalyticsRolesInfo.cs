using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper holding a list of AnalyticsRoleInfo entries.
    /// </summary>
    public class AnalyticsRolesInfo
    {
        public List<AnalyticsRoleInfo> rolesInfo;
    }
}

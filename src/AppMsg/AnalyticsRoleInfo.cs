namespace AppMsg
{
    /// <summary>
    /// One role, given as an integer id, a name and a version string.
    /// </summary>
    public class AnalyticsRoleInfo
    {
        public int roleId;
        public string roleName;
        public string roleVersion;
    }
}

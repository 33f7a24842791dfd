// Stand-in for the management server's common constants.
namespace DM2WebDB
{
    public class dmCommonBase
    {
        public const int APP_TYPE_SHAREPOINT_ONLINE = 1001;
        public const int APP_TYPE_ONE_DRIVE = 1002;
        public const int APP_TYPE_DYNAMICS_365 = 1003;
        public const int APP_TYPE_TEAMS = 1004;
    }
}

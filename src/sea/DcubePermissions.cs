/*
 * Two integer permission identifiers, 2 and 41, named as constants.
 */
namespace com.pelvevel.biz.sea
{
    public class DcubePermissions
    {
        public const int AGENT_MANAGEMENT = 2;
        public const int DOWNLOAD_CENTER_MANAGEMENT = 41;
    }
}

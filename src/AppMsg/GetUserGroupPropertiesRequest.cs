/*
 * Asks for user groups by property level, filter flag and parent provider.
 */
namespace AppMsg
{
    public class GetUserGroupPropertiesRequest
    {
        public ListPropertyLevels level;
        public UserGroupFilterFlag flag;
        public CvEntitiesMsg.ProviderEntity parentProvider;
    }
}

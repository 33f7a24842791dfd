/*
 * Holds backup set id, instance id and instance type as integers.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseAppsInfo
    {
        public int backupSetId;
        public int instanceId;
        public int instanceType;
    }
}

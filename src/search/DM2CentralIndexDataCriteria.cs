/*
 * Nests DataTypes with a single member, FOLDER, valued 0.
 */
namespace com.pelvevel.biz.search
{
    public static class DM2CentralIndexDataCriteria
    {
        public enum DataTypes
        {
            FOLDER
        }
    }
}

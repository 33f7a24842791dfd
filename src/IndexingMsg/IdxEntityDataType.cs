/*
 * Single entity data type at 0, which is also the default.
 */
namespace IndexingMsg
{
    public enum IdxEntityDataType
    {
        CloudPaaS = 0
    }
}

/*
 * Permission type codes stored as fixed ushort values.
 */
namespace AppMsg
{
    public enum PermissionTypeFlags : ushort
    {
        SHARE_OBJECT = 0x001f,
        READ_UIBASED = 0x00c9,
        SEAR_VIEW = 0x00cc,
        VIEW_ED_TASK = 0x00df
    }
}

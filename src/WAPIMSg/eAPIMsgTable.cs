/*
 * Message table ids; the only member, AC_UPDT_ENTITY_ASSC, is 1.
 */
namespace WAPIMSg
{
    public enum eAPIMsgTable
    {
        AC_UPDT_ENTITY_ASSC = 1
    }
}

/*
 * Security entity kinds with fixed codes: NONE 0, USER_ENTITY 13, USERGROUP_ENTITY 15.
 */
namespace AppMsg
{
    public enum SecurityEntityType
    {
        NONE = 0,
        USER_ENTITY = 13,
        USERGROUP_ENTITY = 15
    }
}

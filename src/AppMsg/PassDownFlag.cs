/*
 * Pass-down options numbered 0 to 2; PASS_DOWN_NONE is the default.
 */
namespace AppMsg
{
    public enum PassDownFlag
    {
        PASS_DOWN_NONE,
        YES,
        PASS_DOWN_ONLY_TO_DIRECTLY_INHERITING_ITEMS
    }
}

/*
 * Declares one string constant whose value is the same as its own name.
 */
namespace AppMsg
{
    public static class UIFields
    {
        public const string DELETION_SEED = "DELETION_SEED";
    }
}

/*
 * Holds a nested item enum whose only member is 1.
 */
namespace IndexingMsg
{
    public static class CommonUtil
    {
        public enum CVQIDXItem
        {
            ITEM2_DIR = 1
        }
    }
}

/*
 * Nests two enums: DATA_TYPE_FOLDER is 4, as in IndexingV2.DataType.Folder, and
 * CONTENTINDEXING_SUCCESS is 0.
 */
namespace com.pelvevel.biz.search
{
    public static class CommonDefines
    {
        public enum DataType
        {
            DATA_TYPE_FOLDER = 4
        }

        public enum CI_STATUS_JOB
        {
            CONTENTINDEXING_SUCCESS
        }
    }
}

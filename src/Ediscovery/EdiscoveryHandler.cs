/*
 * Holds result codes: zero means no error, one a failed datasource update.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class EdiscoveryHandler
    {
        public enum ERRORCODE
        {
            UPDATE_DATASOURCE_FAILED = 1,
            NO_ERROR = 0
        }
    }
}

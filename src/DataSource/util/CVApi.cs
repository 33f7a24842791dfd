/*
 * Message type codes; the subclient properties update request is 1.
 */
namespace com.pelvevel.biz.DataSource.util
{
    public static class CVApi
    {
        public const uint TMMSG_UPDATESUBCLIENTPROPERTIES_REQ = 1;
    }
}

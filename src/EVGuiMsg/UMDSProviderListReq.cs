/*
 * Provider list request carrying a header and a getPassword flag.
 */
namespace EVGuiMsg
{
    public class UMDSProviderListReq
    {
        public Header header;
        public bool getPassword;
    }
}

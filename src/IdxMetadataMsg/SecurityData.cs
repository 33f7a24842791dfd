/*
 * Security information held as a single string.
 */
namespace IdxMetadataMsg
{
    public class SecurityData
    {
        public string securityInfo;
    }
}

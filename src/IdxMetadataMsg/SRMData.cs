/*
 * Wraps one file system data block, which stays null until assigned.
 */
namespace IdxMetadataMsg
{
    public class SRMData
    {
        public SRMFSData fsDAta;
    }
}

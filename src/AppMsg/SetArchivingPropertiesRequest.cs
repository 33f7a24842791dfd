/*
 * Wraps one archiver data source for setting archiving properties.
 */
namespace AppMsg
{
    public class SetArchivingPropertiesRequest
    {
        public TMMsgMsg.ArchiverDataSource archivingDataSource;
    }
}

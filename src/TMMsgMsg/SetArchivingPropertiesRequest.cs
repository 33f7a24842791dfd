namespace TMMsgMsg
{
    public class SetArchivingPropertiesRequest
    {
        public ArchiverDataSource archivingDataSource;
    }
}

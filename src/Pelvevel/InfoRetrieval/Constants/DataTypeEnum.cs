namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public enum DataTypeEnum
        {
            VM_DATA_INDEXING,
            VM_DATA_FOLDER,
            DataTypeDynamic365
        }

        // DATA_TYPE of a folder, as the edge criteria name it.
        public enum IndexingDataType
        {
            Folder = 4
        }
    }
}

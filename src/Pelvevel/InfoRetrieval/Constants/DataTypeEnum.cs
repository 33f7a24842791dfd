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
    }
}

namespace com.pelvevel.biz.search
{
    public static class IndexingV2
    {
        public enum DataType
        {
            Folder
        }
    }
}

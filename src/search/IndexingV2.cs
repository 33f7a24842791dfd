namespace com.pelvevel.biz.search
{
    public static class IndexingV2
    {
        // DATA_TYPE of a folder (BaseCollectFileParser writes "4" for a directory); the criteria name it these ways.
        public enum DataType
        {
            Folder = 4,
            FOLDER = Folder,
            DOCUMENT_FOLDER = Folder
        }
    }
}

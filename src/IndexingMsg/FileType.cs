namespace IndexingMsg
{
    /// <summary>
    /// File mode bits of an indexed item.
    /// </summary>
    public static class FileType
    {
        public const uint S_IFDIR = 0x4000;
        public const uint S_IFREG = 0x8000;
    }
}

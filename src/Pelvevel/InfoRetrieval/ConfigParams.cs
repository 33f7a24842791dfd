namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Settings of the query layer that the web server reads from its registry.
    /// </summary>
    public static class ConfigParams
    {
        public static class StreamReader
        {
            public static int MaxDocumentsPerResponse = 10;
            public static int MaxResponseInMemory = 3;
        }
    }
}

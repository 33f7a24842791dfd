namespace XmlManagedMsg
{
    /// <summary>
    /// Keys of the JSON objects that data-source templates and properties are sent as.
    /// </summary>
    public static class CommonConstants
    {
        public const string templateId = "templateId";
        public const string dsId = "dsId";
        public const string value = "value";
        public const string type = "type";
        public const string schema = "schema";
        public const string url = "url";
    }
}

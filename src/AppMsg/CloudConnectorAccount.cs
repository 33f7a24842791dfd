namespace AppMsg
{
    /// <summary>
    /// Account given as a content name and value pair.
    /// </summary>
    public class CloudConnectorAccount
    {
        public string contentName;
        public string contentValue;
    }
}

namespace AppMsg
{
    /// <summary>
    /// Holds a single included-accounts entry, not a list of them.
    /// </summary>
    public class CloudConnectorContent
    {
        public CloudConnectorAccount includeAccounts;
    }
}

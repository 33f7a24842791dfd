namespace DM2WebLib
{
    /// <summary>The kind of an Exchange search provider, as stored (by number) in its property.</summary>
    public enum SearchProviderSubType
    {
        ExchangeSearch = 0,
        ExchangeEnterpriseUserMailbox,
        ExchangeEnterpriseJournalMailbox,
        JournalMailbox,
        ElasticServiceServiceName
    }
}

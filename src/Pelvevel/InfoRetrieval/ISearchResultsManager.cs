namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Runs a search's criteria on one search engine (a context of the search container).
    /// </summary>
    public interface ISearchResultsManager
    {
        string Name { get; }
        int LastErrorCode { get; }
        string LastErrorMessage { get; }

        bool InitializeSearchResultsManager(IRContextInfo context);
        IRResultCollection ExecuteSearch(IRSearchCriteria criteria);
    }
}

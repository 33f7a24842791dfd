namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A results manager already bound to its engine, for running on a worker thread; the result is
    /// an IRResultCollection.
    /// </summary>
    public interface ISearchResultsManagerProxy
    {
        string Name { get; }

        object ExecuteSearch(IRSearchCriteria criteria);
    }
}

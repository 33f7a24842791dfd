using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search.federation
{
    /// <summary>
    /// A federator runs one search across several indexes and passes each result set to the
    /// assigned mixer, which produces the merged aggregate.
    /// </summary>
    public interface IFederator
    {
        Pelvevel.InfoRetrieval.IRResultAggregate ExecuteSearch(Pelvevel.InfoRetrieval.IRSearchContainer criteria);

        IRResultsMixer Mixer { set; }

        Pelvevel.InfoRetrieval.IRResultAggregate Results { get; }
    }

    /// <summary>
    /// Result sets are added first and then mixed; Results only holds the merged output once
    /// MixResults has run.
    /// </summary>
    public interface IRResultsMixer
    {
        bool AddResultSet(Pelvevel.InfoRetrieval.IRResultCollection result);

        bool MixResults();

        Pelvevel.InfoRetrieval.IRResultAggregate Results {get;}

        /// <summary>
        /// This is the total count of results in the FAST index corresponding to the search query.
        /// </summary>
        long TotalResultCount{ get;}

        /// <summary>
        /// This identifies the maximum number of results that is to be selected for the mixing algorithm
        /// </summary>
        long PageSize { set; }
    }
}

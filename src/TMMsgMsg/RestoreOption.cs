/*
 * Restore options: one object each for virtual server, common, Exchange, destination, file and
 * browse settings, plus a search-and-retrieve request.
 */
namespace TMMsgMsg
{
    public class RestoreOption
    {
        public VirtualServerRestoreOption virtualServerRstOption;
        public RestoreCommonOptions commonOptions;
        public ExchangeRstOption exchangeOption;
        public RestoreDestination destination;
        public FileRstOption fileOption;
        public BrowseOption browseOption;
        public DM2ContentIndexingMsg.SearchAndRetrieve searchAndRetrieve;
    }
}

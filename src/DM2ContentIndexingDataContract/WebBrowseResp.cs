/*
 * Browse results as BrowseItem entries, with errors, paging info and the requested source path.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class WebBrowseResp
    {
        public List<BrowseItem> browseItem;
        public List<Error> errList;
        public PagingInfo pagingInfo;
        public string requestedSrcPath;
    }
}

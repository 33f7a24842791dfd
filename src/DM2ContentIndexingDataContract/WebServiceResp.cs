/*
 * Browse results as BrowseItem entries, with a name change list, errors, paging info and the
 * requested source path.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class WebServiceResp
    {
        public List<BrowseItem> browseItem;
        public List<Error> errList;
        public List<Contents> nameChangeList;
        public PagingInfo pagingInfo;
        public string requestedSrcPath;
    }
}

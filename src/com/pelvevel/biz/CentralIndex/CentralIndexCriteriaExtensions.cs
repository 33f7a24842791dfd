using System.Collections.Generic;
using AppMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public static class CentralIndexCriteriaExtensions
    {
        /// <summary>
        /// The Exchange update's names for InsertNewItems: with deleteExisting the items' entries are deleted first; with
        /// replaceItemAttachment the fields that are no backup metadata (the attachment's preview) are written, not skipped.
        /// </summary>
        public static void InsertNewItems(this global::com.pelvevel.biz.search.CentralIndexSearchCriteria criteria, CVCentralIndexItemReq req,
            bool replaceItemAttachment, bool deleteExisting, Dictionary<string, string> extraParams)
        {
            if (deleteExisting)
            {
                criteria.DeleteItems(req);
            }
            criteria.InsertNewItems(req, !replaceItemAttachment, true, extraParams);
        }
    }
}

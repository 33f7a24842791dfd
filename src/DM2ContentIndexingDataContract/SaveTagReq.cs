/*
 * Inputs for saving tags: container, tag list and operation type, plus either explicit items, a
 * filter when enableFilter is set, a search request or review set ids, and sync flags.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class SaveTagReq
    {
        public Container container;
        public bool enableFilter;
        public AdvancedFilter filter;
        public bool forceSync;
        public GResultItems items;
        public CommonDataContract.OperationType operationType;
        public List<string> reviewSetIdList;
        public CVSearchReq searchReq;
        public bool syncWithCI;
        public List<Tag> tags;
        public string userGuid;
    }
}

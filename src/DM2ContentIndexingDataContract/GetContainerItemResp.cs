/*
 * Returns container items in several forms: downloads, grouped counts both global and local,
 * result items, search queries and tag sets per container, with the total hit count as a long and
 * an integer starting offset.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetContainerItemResp
    {
        public GDownLoadItems downloadItems;
        public List<Error> errList;
        public int fromResultOffset;
        public GroupItemsResp groupItems;
        public GroupItemsResp localGroupItems;
        public GResultItems resultItems;
        public SearchQueries searchQueries;
        public List<ContainerTags> tagSetsAndItems;
        public long totalHits;
    }
}

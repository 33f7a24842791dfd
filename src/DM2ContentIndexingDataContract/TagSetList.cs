using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class TagSetList
    {
        public Container container;
        public List<TagSetList> tagSetsAndItems;
    }
}

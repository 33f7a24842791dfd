/*
 * Wraps a list of ContainerTags entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class TagSetList
    {
        public List<ContainerTags> tagSetsAndItems;
    }
}

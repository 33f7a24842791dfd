/*
 * Pairs a container with a list of tags.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class ContainerTags
    {
        public Container container;
        public List<Tag> tags;
    }
}

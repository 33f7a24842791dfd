/*
 * Pairs one container with its list of tags.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ContainerTags
    {
        public Container container;
        public List<Tag> tags;
    }
}

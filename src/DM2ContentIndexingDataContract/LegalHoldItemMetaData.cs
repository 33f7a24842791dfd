/*
 * Wraps result items in two nested layers: containerItems holds contItem, a list whose entries
 * each wrap one GResultItem.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class LegalHoldItemMetaData
    {
        public ContainerItemList containerItems;

        public class ContainerItemList
        {
            public List<ContainerItem> contItem;
        }

        public class ContainerItem
        {
            public GResultItem resultItem;
        }
    }
}

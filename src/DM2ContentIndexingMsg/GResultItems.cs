/*
 * Wraps the list of result items, which is null until assigned.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GResultItems
    {
        public List<GResultItem> resultItem;
    }
}

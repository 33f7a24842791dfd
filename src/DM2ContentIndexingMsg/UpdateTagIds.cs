/*
 * Wraps one list of int tag ids.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class UpdateTagIds
    {
        public List<int> tagIds;
    }
}

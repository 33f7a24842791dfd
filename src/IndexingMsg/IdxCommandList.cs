/*
 * Wraps an ordered list of index commands, which stays null until assigned.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class IdxCommandList
    {
        public List<IdxCommand> commands;
    }
}

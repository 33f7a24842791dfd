/*
 * Holds a public list of Container items, with no behavior.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetContainersResp
    {
        public List<Container> containers;
    }
}

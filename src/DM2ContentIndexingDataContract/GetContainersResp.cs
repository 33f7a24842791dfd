/*
 * Returns a list of containers.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetContainersResp
    {
        public List<Container> containers;
    }
}

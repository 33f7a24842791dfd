/*
 * Returns the container an operation worked on, with a list of errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class ContainerOperationResp
    {
        public Container container;
        public List<Error> errList;
    }
}

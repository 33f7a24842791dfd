/*
 * Holds a list of TagSetList records.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetAllContainerResp
    {
        public List<TagSetList> listOftagSetList;
    }
}

/*
 * Returns servers, errors and a total record count.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetCIServerResp
    {
        public List<Error> ErrList;
        public List<CIServer> listOfCIServer;
        public int totalRecords;
    }
}

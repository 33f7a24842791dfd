/*
 * Carries a simple search reply whose result is a single string, plus errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVSimpleSearchResp
    {
        public List<Error> errList;
        public string searchResult;
    }
}

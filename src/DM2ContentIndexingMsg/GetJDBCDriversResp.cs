/*
 * Carries a list of driver name strings together with one Error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetJDBCDriversResp
    {
        public List<string> drivers;
        public Error error;
    }
}

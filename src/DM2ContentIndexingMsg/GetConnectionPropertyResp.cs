/*
 * Returns connection properties and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetConnectionPropertyResp
    {
        public List<SEConnectionProperty> connections;
        public Error error;
    }
}

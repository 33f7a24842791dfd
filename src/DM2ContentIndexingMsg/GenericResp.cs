/*
 * Returns an error list, a code and message, a message name and a token.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GenericResp
    {
        public List<Error> errList;
        public int errorCode;
        public string errorMessage;
        public string messageName;
        public string token;
    }
}

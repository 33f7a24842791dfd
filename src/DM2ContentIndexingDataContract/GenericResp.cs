/*
 * A generic reply: an error list plus a single code and message, a payload as a string, a message
 * name and a token.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GenericResp
    {
        public List<Error> errList;
        public int errorCode;
        public string errorMessage;
        public string genericRespObject;
        public string messageName;
        public string token;
    }
}

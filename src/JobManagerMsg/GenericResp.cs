/*
 * A common reply: one error code and message, plus a list of further errors.
 */
using System.Collections.Generic;

namespace JobManagerMsg
{
    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
        public List<Error> errList;
    }
}

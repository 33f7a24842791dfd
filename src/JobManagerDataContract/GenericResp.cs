/*
 * A list of errors plus one string response object.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class GenericResp
    {
        public List<Error> errList;
        public string genericRespObject;
    }
}

using System.Collections.Generic;

namespace AppMsg
{
    public class GenericResp : XmlMsg
    {
        public int errorCode;
        public string errorMessage;
        public List<DM2ContentIndexingMsg.Error> errList;
        public bool iserrorMessageSet
        {
            get { return errorMessage != null; }
        }
    }
}

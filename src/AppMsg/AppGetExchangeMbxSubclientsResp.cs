using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Response whose only field is a list of ExchSubclientInfo entries.
    /// </summary>
    public class AppGetExchangeMbxSubclientsResp
    {
        public List<ExchSubclientInfo> subclients;
    }
}

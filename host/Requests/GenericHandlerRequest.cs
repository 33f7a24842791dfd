namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of WebReports.WebReports_GenericHandler besides the caller's id.</summary>
    public class GenericHandlerRequest
    {
        public string request;
        public int requestType;
    }
}

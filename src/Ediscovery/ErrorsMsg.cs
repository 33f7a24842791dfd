namespace com.pelvevel.biz.Ediscovery
{
    public static class ErrorsMsg
    {
        public enum CvEDiscoveryException
        {
            E_INVALID_PARAMETER
        }

        public enum CvSearchException
        {
            E_FAILED_TO_GET_ANALYTICS_STATUS
        }
    }
}

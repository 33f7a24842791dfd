namespace com.pelvevel.biz.Ediscovery
{
    public static class ErrMsg
    {
        public enum ErrorMessages
        {
            ErrNotAuthorized
        }
    }
}

namespace com.pelvevel.biz.downloadFile
{
    public enum DCServerType
    {
        CS
    }
}

namespace com.pelvevel.biz
{
    public enum DMProductErrorCode
    {
        INFO_COLLECTION_ALREADY_EXISTS
    }
}

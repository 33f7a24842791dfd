namespace com.pelvevel.biz.search
{
    public enum roleType
    {
        ROLE_ANALYTICS
    }
}

namespace com.pelvevel.biz.container.type
{
    public static class ManagedLogger
    {
        public enum DebugLevel
        {
            ApplicationLvl = 1,
            ApiLvl = 5
        }
    }
}

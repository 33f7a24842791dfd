namespace com.pelvevel.biz.logging
{
    public static class CloudAppDRoutines
    {
        // Debug levels of the data source job log lines.
        public enum level
        {
            DEBUG_L2 = 2,
            DEBUG_L3 = 3
        }
    }
}

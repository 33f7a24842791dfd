namespace com.pelvevel.biz.search
{
    public static class SReportSearch
    {
        public static class dmItemReportRange
        {
            /// <summary>Largest job id an item report can record.</summary>
            public const ulong MAX_JOB_VALUE = int.MaxValue;
        }
    }
}

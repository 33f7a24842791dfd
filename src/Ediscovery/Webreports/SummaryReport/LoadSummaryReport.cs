namespace com.pelvevel.biz.Ediscovery.Webreports.SummaryReport
{
    /// <summary>
    /// Summary report loader of e-discovery tasks; TaskManager imports it statically and takes no member from it yet.
    /// </summary>
    public static class LoadSummaryReport
    {
    }
}

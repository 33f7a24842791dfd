namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The output format of an export; callers pass it as a number.
    /// </summary>
    public enum CVExportSearchWriter
    {
        CSV = 0,
        EXCEL = 1,
        XML = 2,
        JSON = 3,
        HTML = 4,
        COLA = 5,
        CVExportDB = 6,
        CVExportReport_csv = 7,
        CVExportReport_json = 8
    }
}

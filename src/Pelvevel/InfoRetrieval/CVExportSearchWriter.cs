namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The output format of an export; callers pass it as a number (the report writers are the CSV and JSON ones).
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
        CVExportReport_csv = CSV,
        CVExportReport_json = JSON
    }
}

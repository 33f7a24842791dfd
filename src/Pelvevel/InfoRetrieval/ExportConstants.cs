namespace Pelvevel.InfoRetrieval
{
    public static class ExportConstants
    {
        /// <summary>
        /// Lines per CSV report file: the rows a spreadsheet takes, less the header.
        /// </summary>
        public const long MaxCsvLines = 1048575;
    }
}

/*
 * Holds CSV content both as one raw string and as a header list with SECSVRow rows.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SECSVData
    {
        public bool alwaysEncapsulate;
        public string csvString;
        public List<string> header;
        public List<SECSVRow> values;
    }
}

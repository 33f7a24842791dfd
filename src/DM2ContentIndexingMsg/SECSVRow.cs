/*
 * Holds one row as a list of string cells.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SECSVRow
    {
        public List<string> data;
    }
}

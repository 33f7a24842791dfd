/*
 * Wraps a list of SETableInfo entries in one object.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SESchemaInfo
    {
        public List<SETableInfo> tablesInfo;
    }
}

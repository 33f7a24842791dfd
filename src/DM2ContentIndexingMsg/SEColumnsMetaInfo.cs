/*
 * Pairs a column name with its data type, both plain strings.
 */
namespace DM2ContentIndexingMsg
{
    public class SEColumnsMetaInfo
    {
        public string columnName;
        public string dataType;
    }
}

/*
 * Single member EDF_ADD_EDIT_DATA_SOURCE, with value 0.
 */
namespace DM2ContentIndexingMsg
{
    public enum DataFields
    {
        EDF_ADD_EDIT_DATA_SOURCE
    }
}

/*
 * Declares five values 0 to 4; postTypeCSVData is the default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEPostType
    {
        postTypeCSVData,
        postTypeCSVString,
        postTypeJSONData,
        postTypeNone,
        postTypeXMLData
    }
}

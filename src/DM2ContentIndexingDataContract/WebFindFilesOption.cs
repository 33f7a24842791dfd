/*
 * A class with no members, so its instances carry no data.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebFindFilesOption
    {

    }
}

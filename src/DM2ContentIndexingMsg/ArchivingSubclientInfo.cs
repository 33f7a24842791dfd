/*
 * A class with no members, so its instances carry no data.
 */
namespace DM2ContentIndexingMsg
{
    public class ArchivingSubclientInfo
    {
    }
}

/*
 * Declares no members, so its instances carry no data at all.
 */
namespace AppMsg
{
    public class EvMessageEntitiesXML
    {
    }
}

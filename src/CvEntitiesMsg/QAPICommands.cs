/*
 * Declares one command value, QCOMMAND_UPDATESECURITYASSOCIATON, equal to 0.
 */
namespace CvEntitiesMsg
{
    public enum QAPICommands
    {
        QCOMMAND_UPDATESECURITYASSOCIATON = 0
    }
}

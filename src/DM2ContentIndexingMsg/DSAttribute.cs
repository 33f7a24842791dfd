/*
 * Its one member, MarkedForDeletion, is 0x0004; the default value 0 has no name.
 */
namespace DM2ContentIndexingMsg
{
    public enum DSAttribute
    {
        MarkedForDeletion = 0x0004
    }
}

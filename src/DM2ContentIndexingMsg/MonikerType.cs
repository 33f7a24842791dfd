/*
 * Declares one value, None, which is also the enum's default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum MonikerType
    {
        None
    }
}

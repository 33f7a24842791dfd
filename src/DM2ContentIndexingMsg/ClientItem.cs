/*
 * Pairs an unsigned id, which cannot be negative, with a name.
 */
namespace DM2ContentIndexingMsg
{
    public class ClientItem
    {
        public uint id;
        public string name;
    }
}

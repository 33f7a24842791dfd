/*
 * Declares an empty internal class that has only a parameterless constructor.
 */
namespace DM2WebBusinessCore
{
    internal class Placeholder
    {
        public Placeholder()
        {
        }
    }
}

/*
 * Object types: eFolder is 0 and eMessage is 1.
 */
namespace databrowseMsg
{
    public enum ObjectType
    {
        eFolder = 0,
        eMessage = 1
    }
}

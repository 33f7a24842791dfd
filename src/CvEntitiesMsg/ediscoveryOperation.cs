/*
 * Declares an enum with no members, so its default 0 has no name.
 */
namespace CvEntitiesMsg
{
    public enum ediscoveryOperation
    {
    }
}

/*
 * Chooses whether hidden entities are shown: 0 shows all of them, 1 only the non-hidden ones.
 */
namespace CvEntitiesMsg
{
    public enum ShowHideEnabled
    {
        SHOW_ALL_ENTITIES = 0,
        ONLY_SHOW_NONHIDDEN_ENTITES = 1
    }
}

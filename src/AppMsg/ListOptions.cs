/*
 * Picks a property level, default CommcellLevelProperty, and an all-entities switch.
 */
namespace AppMsg
{
    public class ListOptions
    {
        public ListPropertyLevels propertyLevel;
        public bool allEntities;
    }
}

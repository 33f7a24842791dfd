/*
 * Holds a definition's name and its case name as two plain strings.
 */
namespace IdaMsg
{
    public class CMDefinitionEntity
    {
        public string name, caseName;
    }
}

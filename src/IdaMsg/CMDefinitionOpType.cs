/*
 * Three operations numbered 1 to 3, so a default 0 matches none of them.
 */
namespace IdaMsg
{
    public enum CMDefinitionOpType
    {
        CMS_CR = 1,
        CMS_MODN = 2,
        CMS_DEL = 3
    }
}

/*
 * One attribute as a key string and value string.
 */
namespace DM2ContentIndexingMsg
{
    public class CEOpTypeAttrMap
    {
        public string attrKey;
        public string attrValue;
    }
}

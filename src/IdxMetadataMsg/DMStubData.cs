/*
 * Holds one long, lastAppearance, which is zero until set.
 */
namespace IdxMetadataMsg
{
    public class DMStubData
    {
        public long lastAppearance;
    }
}

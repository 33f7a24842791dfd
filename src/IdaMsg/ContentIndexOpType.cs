/*
 * Single indexing operation at 0, which an unset field also reads as.
 */
namespace IdaMsg
{
    public enum ContentIndexOpType
    {
        ce_ciop_metadata = 0
    }
}

/*
 * Lists API operations numbered 0 to 5, with NONE as the default 0.
 */
namespace CVInfoRetrievalService.DataContract
{
    public enum ApiOperationType
    {
        NONE,
        ADD,
        DELETE,
        DISABLE,
        ENABLE,
        UPDATE
    }
}

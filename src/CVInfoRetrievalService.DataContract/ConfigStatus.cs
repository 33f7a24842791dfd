/*
 * Declares one status, Pending, with value 0.
 */
namespace CVInfoRetrievalService.DataContract
{
    public enum ConfigStatus
    {
        Pending
    }
}

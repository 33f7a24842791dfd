/*
 * Carries a single int status.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class HashAdditionalInfo
    {
        public int status;
    }
}

/*
 * Query ranges whose values equal their hour counts: 1 and 168.
 */
namespace DM2ContentIndexingDataContract
{
    public enum EJobStatusQueryRange
    {
        EJSQR_1HOUR = 1,
        EJSQR_168HOURS = 168
    }
}

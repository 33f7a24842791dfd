/*
 * The two operations a job operation request can apply: resume or stop.
 */
namespace JobManagerDataContract
{
    public enum JobOperation
    {
        RESUME,
        STOP
    }
}

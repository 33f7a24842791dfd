/*
 * Wraps one Error object, which stays null until assigned.
 */
namespace JobManagerDataContract
{
    public class JobError
    {
        public Error error;
    }
}

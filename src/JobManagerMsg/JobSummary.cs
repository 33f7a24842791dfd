/*
 * A job summary of this message set, holding only the status text.
 */
namespace JobManagerMsg
{
    public class JobSummary
    {
        public string status;
    }
}

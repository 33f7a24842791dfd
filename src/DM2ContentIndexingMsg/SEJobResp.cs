/*
 * Pairs one Error with one SEDSStatus object.
 */
namespace DM2ContentIndexingMsg
{
    public class SEJobResp
    {
        public Error error;
        public SEDSStatus status;
    }
}

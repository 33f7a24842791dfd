/*
 * Pairs one Error with an upload path string.
 */
namespace DM2ContentIndexingMsg
{
    public class SEGetUploadInfoResp
    {
        public Error error;
        public string uploadPath;
    }
}

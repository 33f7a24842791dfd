/*
 * Login result as a status flag with an optional Error.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebServiceLoginResp
    {
        public Error error;
        public bool status;
    }
}

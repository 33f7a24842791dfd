namespace DM2ContentIndexingDataContract
{
    public class WebServiceHeader
    {
        public string impersonateUserToken;
    }
}

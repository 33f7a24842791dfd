namespace DM2ContentIndexingDataContract
{
    public class GAppSpecificResult
    {
        public GEMailResult eMail;
    }
}

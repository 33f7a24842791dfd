namespace DM2ContentIndexingDataContract
{
    public class LegalHold
    {
        public string name;
    }
}

namespace DM2ContentIndexingMsg
{
    public class GAppSpecificFlags
    {
        public bool deleted;
    }
}

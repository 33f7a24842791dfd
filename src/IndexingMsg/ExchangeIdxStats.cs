namespace IndexingMsg
{
    public class ExchangeIdxStats
    {
        public int subclientId;
        public Stats stat;
    }
}

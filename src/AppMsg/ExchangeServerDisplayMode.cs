namespace AppMsg
{
    public enum ExchangeServerDisplayMode
    {
        Clouds,
        Engines
    }
}

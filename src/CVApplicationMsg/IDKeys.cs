namespace CVApplicationMsg
{
    // Imported statically by ExchangeIndexServerImpl, which uses none of its keys.
    public static class IDKeys
    {
    }
}

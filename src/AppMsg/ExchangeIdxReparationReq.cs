namespace AppMsg
{
    public class ExchangeIdxReparationReq
    {
    }
}

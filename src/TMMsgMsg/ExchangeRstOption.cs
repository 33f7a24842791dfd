namespace TMMsgMsg
{
    public class ExchangeRstOption
    {

    }
}

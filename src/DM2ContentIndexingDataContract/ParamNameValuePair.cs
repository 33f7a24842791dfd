namespace DM2ContentIndexingDataContract
{
    public class ParamNameValuePair
    {

    }
}

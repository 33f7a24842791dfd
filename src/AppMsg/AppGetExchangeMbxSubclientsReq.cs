namespace AppMsg
{
    /// <summary>
    /// Request whose only field is the integer mbxType.
    /// </summary>
    public class AppGetExchangeMbxSubclientsReq
    {
        public int mbxType;
    }
}

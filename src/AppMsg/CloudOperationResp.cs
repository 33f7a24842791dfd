namespace AppMsg
{
    /// <summary>
    /// XmlMsg subclass returning cloud and pseudo-client ids with a generic result.
    /// </summary>
    public class CloudOperationResp : XmlMsg
    {
        public int cloudId;
        public int pseudoClientId;
        public GenericResp genericResp;
    }
}

namespace AppMsg
{
    /// <summary>
    /// Response wrapping one generic entity result.
    /// </summary>
    public class CreateInstanceResponse
    {
        public GenericEntityResponse response;
    }
}

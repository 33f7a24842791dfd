namespace AppMsg
{
    /// <summary>
    /// Response wrapping a single generic entity result.
    /// </summary>
    public class CreateSubClientResponse
    {
        public GenericEntityResponse response;
    }
}

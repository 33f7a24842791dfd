namespace AppMsg
{
    /// <summary>
    /// Response whose only field is a generic entity result.
    /// </summary>
    public class CreatePseudoClientResponse
    {
        public GenericEntityResponse response;
    }
}

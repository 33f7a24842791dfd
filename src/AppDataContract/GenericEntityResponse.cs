namespace AppDataContract
{
    /// <summary>
    /// Result holding an integer error code and an error string.
    /// </summary>
    public class GenericEntityResponse
    {
        public int errorCode;
        public string errorString;
    }
}

namespace AppMsg
{
    /// <summary>
    /// One audit argument: an int type, a long value and a string value.
    /// </summary>
    public class AuditArgumentInfoXML
    {
        public int type;
        public long longlongArg;
        public string stringArg;
    }
}

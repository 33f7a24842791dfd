namespace DM2WebLib
{
    public static class XsltUtils
    {
        /// <summary>The kinds of container a client keeps.</summary>
        public enum DM2ClientType
        {
            CONTAINER_TYPE_RESULTSET = 1
        }
    }
}

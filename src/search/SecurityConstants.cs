namespace com.pelvevel.biz.search
{
    public static class SecurityConstants
    {
        /// <summary>Everyone, Authenticated Users and Users, in the index's SID form ('-' as 'X'), each after a ';'.</summary>
        public const string WELLKNOWNSIDSTRING = ";SX1X1X0;SX1X5X11;SX1X5X32X545";
    }
}

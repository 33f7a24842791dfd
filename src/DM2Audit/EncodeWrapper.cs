namespace com.pelvevel.biz.DM2Audit
{
    internal static class EncodeWrapper
    {
        /// <summary>The message's XML, as utils.EncodeWrapper writes it.</summary>
        internal static string Encode(object obj)
        {
            return global::com.pelvevel.biz.common.utils.EncodeWrapper(obj);
        }
    }
}

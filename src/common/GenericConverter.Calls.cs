/*
 * Forwards each of three static calls to the like-named method of utils, passing arguments
 * unchanged and returning its result, with no checks or conversion here.
 */
namespace com.pelvevel.biz.common
{
    /// <summary>The helpers of utils the search classes reach through GenericConverter.</summary>
    public partial class GenericConverter
    {
        public static string EncodeWrapper(object obj) => utils.EncodeWrapper(obj);

        public static DM2ContentIndexingMsg.Error AddMsgError(int errCode, string errMessage, string functionName) => utils.AddMsgError(errCode, errMessage, functionName);

        public static DM2ContentIndexingMsg.UserInfo GetUserInfoFromDNName(string DNName) => utils.GetUserInfoFromDNName(DNName);
    }
}

using System.Collections.Generic;

namespace com.pelvevel.biz.container
{
    internal static class ListStrings
    {
        /// <summary>The list's items joined by the delimiter (utils.GetStringFromList).</summary>
        internal static string GetStringFromList(this List<string> strList, string delimiter)
        {
            return global::com.pelvevel.biz.common.utils.GetStringFromList(strList, delimiter);
        }
    }
}

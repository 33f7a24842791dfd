using System.Collections.Concurrent;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.helper.tag
{
    public static class TagNameUtil
    {
        /// <summary>Tags seen so far, by id, shared by every request.</summary>
        public static readonly ConcurrentDictionary<string, Tag> TagNames = new ConcurrentDictionary<string, Tag>();
    }
}

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;

namespace com.pelvevel.biz.Ediscovery
{
    internal static class TaskManagerCalls
    {
        /// <summary>An element named after the workflow input.</summary>
        internal static XmlElement CreateElement(this XmlDocument doc, WorkflowInput name)
        {
            return doc.CreateElement(name.ToString());
        }

        /// <summary>The commit parameters of posts to a data source (TaskManager.GetCommitParam), asked of a task manager.</summary>
        internal static NameValueCollection GetCommitParam(this TaskManager taskManager)
        {
            return TaskManager.GetCommitParam();
        }

        /// <summary>The atomic update of the filter's documents, committed plainly (no soft commit).</summary>
        internal static string BuildAtomicUpdateQuery(this global::com.pelvevel.biz.sea.EdiscoveryQueryBuilder builder, List<string> updateQueries, string filterQuery)
        {
            return builder.BuildAtomicUpdateQuery(updateQueries, filterQuery, false);
        }

        /// <summary>The items in lists of the given size (the last one shorter).</summary>
        internal static IEnumerable<List<T>> Section<T>(this IEnumerable<T> items, int size)
        {
            return items.Chunk(size).Select(c => c.ToList());
        }
    }
}

/*
 * Lazily splits a list into consecutive chunks of at most size items, so 5 items with size 2 give
 * chunks of 2, 2 and 1; a size of zero or less yields nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public static class ExtensionClass
    {
        public static IEnumerable<List<T>> Partition<T>(this IList<T> source, int size)
        {
            if (size <= 0) yield break;
            for (var i = 0; i < System.Math.Ceiling(source.Count / (double)size); i++)
            {
                yield return new List<T>(source.Skip(size * i).Take(size));
            }
        }
    }
}

/*
 * Converts a sequence into a new list item by item. It also supplies trivial converters that can
 * be passed to it.
 */
using System;
using System.Collections.Generic;

namespace Pelvevel.Utils
{
    public static class CollectionUtils
    {
        /// <summary>Each item converted, in order; null for a null collection.</summary>
        public static List<TOut> ConvertCollectionToList<TOut, TIn>(IEnumerable<TIn> source, Converter<TIn, TOut> converter)
        {
            // A null source gives null, not an empty list.
            if (source == null)
                return null;
            List<TOut> result = new List<TOut>();
            foreach (TIn item in source)
                result.Add(converter(item));
            return result;
        }

        /// <summary>
        /// Extension form for a converter whose input and output types are the same; the result is
        /// always a new list.
        /// </summary>
        public static List<T> ProcessItemsInCollection<T>(this IEnumerable<T> source, Converter<T, T> process)
        {
            return ConvertCollectionToList(source, process);
        }

        /// <summary>
        /// Identity, usable as a Converter&lt;string, string&gt; that leaves items unchanged.
        /// </summary>
        public static string StringConvertor(string value)
        {
            return value;
        }

        public static string IntToString(int value)
        {
            return value.ToString();
        }
    }
}

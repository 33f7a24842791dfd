/*
 * Holds name value pairs with a list operation type, and reads one pair's value as a typed result.
 */
using System;
using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMaps
    {
        public ListOperationType opType;
        public List<NameValueMap> nameValues;

        /// <summary>Converts the value of the first pair named <paramref name="name"/>; false when absent or not convertible.</summary>
        public bool TryGetValue<T>(string name, ref T result)
        {
            // Find takes the first exact, case-sensitive name match; a null list means no match.
            NameValueMap map = nameValues == null ? null : nameValues.Find(m => m.name == name);
            if (map == null || map.value == null)
            {
                return false;
            }
            try
            {
                // Converts with the current culture: value "42" with T int yields 42.
                result = (T)Convert.ChangeType(map.value, typeof(T));
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // result keeps its incoming value, e.g. for "abc" as int.
                return false;
            }
        }
    }
}

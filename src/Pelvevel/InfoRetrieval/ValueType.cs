using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The data type of a set of search values and the modifiers (e.g. MODE=ALL) that say how to match them.
    /// </summary>
    public class ValueType
    {
        public ValueDataType ValTyp;
        public List<ValueModifier> Modifiers = new List<ValueModifier>();

        /// <summary>
        /// Sets a modifier, replacing one of the same name.
        /// </summary>
        public void InsertModifier(string key, string val, ValueDataType type)
        {
            Modifiers.RemoveAll(m => m.Key == key);
            Modifiers.Add(new ValueModifier { Key = key, Val = val, Type = type });
        }
    }
}

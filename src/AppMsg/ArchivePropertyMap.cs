/*
 * String-to-string dictionary with a List-style ForEach that runs the action once for every entry,
 * in the dictionary's own enumeration order.
 */
using System;
using System.Collections.Generic;

namespace AppMsg
{
    public class ArchivePropertyMap : Dictionary<string, string>
    {
        public void ForEach(Action<KeyValuePair<string, string>> action)
        {
            foreach (KeyValuePair<string, string> entry in this)
            {
                action(entry);
            }
        }
    }
}

// Stand-in for the native event-message library (its localized message catalogue is not on this
// machine): a message is its id followed by the arguments pushed for it.
using System.Collections.Generic;

namespace CVManaged
{
    public class EvEventManaged
    {
        private readonly List<string> args = new List<string>();

        public void push(string arg)
        {
            args.Add(arg);
        }

        /// <summary>Formats message msgId with the pushed arguments, which it uses up; at most maxLength characters.</summary>
        public int evPrintf(uint msgId, out string message, int maxLength, uint localeId)
        {
            message = "[" + msgId + "]" + (args.Count > 0 ? " " + string.Join(" ", args) : string.Empty);
            if (message.Length > maxLength)
                message = message.Substring(0, maxLength);
            args.Clear();
            return 0;
        }
    }
}

using System;
using System.Linq;

namespace Pelvevel.Utils
{
    /// <summary>
    /// The OWNER field of an e-mail: its mailbox owner or its sender.
    /// </summary>
    public static class OwnerFieldPopulation
    {
        /// <summary>
        /// The mailbox, the first part of the item's path (its links, else its file path), when the
        /// mailbox owner is asked for; the sender otherwise.
        /// </summary>
        public static string getOwnerField(string from, string links, string filePath, bool populateAsMailboxOwner)
        {
            if (!populateAsMailboxOwner)
            {
                return from;
            }
            string path = String.IsNullOrEmpty(links) ? filePath : links;
            return (path ?? String.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? from;
        }

        /// <summary>
        /// The domain of an owner written DOMAIN\user or user@domain; an owner with neither gives an empty name.
        /// </summary>
        public static string getOwnerName(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return String.Empty;
            }
            int slash = input.IndexOf('\\');
            if (slash > 0)
            {
                return input.Substring(0, slash);
            }
            int at = input.LastIndexOf('@');
            return at >= 0 ? input.Substring(at + 1).TrimEnd('>', ' ') : String.Empty;
        }
    }
}

/*
 * Holds separate string lists of group names and user names.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ShareEntity
    {
        public List<string> groups;
        public List<string> users;
    }
}

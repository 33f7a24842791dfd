// Stand-in for the management server's tagging; its licence is never valid here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmTagging
    {
        public static dmTagging instance()
        {
            return new dmTagging();
        }

        public static dmTagging getInstance()
        {
            return new dmTagging();
        }

        /// <summary>No tagging licence is installed on the stand-in: always false, and nothing sets it.</summary>
        public bool IsTaggingLicenseValid()
        {
            return false;
        }

        /// <summary>True when the cached count still equals the number of tags; the count is brought up to date.</summary>
        public bool IsTagsCacheValid(ref int cachedTagCount)
        {
            int count = WebDbStore.Select("tag").Count;
            bool valid = count == cachedTagCount;
            cachedTagCount = count;
            return valid;
        }

        public List<string> getBlacklistedTagIDList()
        {
            return WebDbStore.Select("tag", "blacklisted", 1).Select(t => WebDbStore.Str(t, "tagId")).ToList();
        }
    }
}

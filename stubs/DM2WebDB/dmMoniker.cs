// Stand-in for the management server's monikers (named value lists).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmMoniker
    {
        // Monikers are moniker rows: type, name, value.
        public Dictionary<string, string> GetMonikerNames(DM2ContentIndexingMsg.MonikerType monikerType, int parentId)
        {
            return WebDbStore.Select("moniker", "type", (int)monikerType).GroupBy(m => WebDbStore.Str(m, "name")).ToDictionary(g => g.Key, g => WebDbStore.Str(g.First(), "value"));
        }

        public string GetMonikerValue(string monikerName)
        {
            return WebDbStore.Value("moniker", "value", "name", monikerName);
        }
    }
}

/*
 * Holds a client id, a token, an integer start time and a property list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ComplianceAppImportSettings
    {
        public int fsClientId;
        public List<SEProperty> properties;
        public string token;
        public int startTime;
    }
}

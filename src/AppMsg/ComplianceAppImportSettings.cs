using System.Collections.Generic;

namespace AppMsg
{
    public class ComplianceAppImportSettings
    {
        public int fsClientId;
        public string token;
        public int startTime;
        public List<DM2ContentIndexingMsg.SEProperty> properties;
    }
}

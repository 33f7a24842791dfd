// Stand-in for the management server's entity-extraction tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmEntityExtraction
    {
        /// <summary>The content analyzers (index servers of role "Content Analyzer") the user may use.</summary>
        public DM2ContentIndexingDataContract.ContentAnalyzerDetails GetContentAnalyzerCloud(int userId)
        {
            return new DM2ContentIndexingDataContract.ContentAnalyzerDetails
            {
                contentAnalyzerList = WebDbStore.Select("indexServer", "role", "Content Analyzer").Where(s => new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, WebDbStore.Int(s, "clientId")))
                    .Select(s => new DM2ContentIndexingDataContract.ContentAnalyzer { caUrl = WebDbStore.Str(s, "url"), clientId = WebDbStore.Int(s, "clientId"), cloudId = WebDbStore.Int(s, "cloudId") }).ToList()
            };
        }
    }
}

/*
 * Holds a list of content analyzers.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class ContentAnalyzerDetails
    {
        public List<ContentAnalyzer> contentAnalyzerList;
    }
}

using System.Collections.Generic;

namespace AppMsg
{
    public class ActivateSummaryResponse
    {
        public List<GenericActivateSummary> genericActivateSummary;
    }
}

/*
 * A reply that carries a list of generic activate summaries.
 */
using System.Collections.Generic;

namespace WebReportMsg
{
    public class ActivateSummaryResponse
    {
        public List<GenericActivateSummary> genericActivateSummary;
    }
}

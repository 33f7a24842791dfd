/*
 * Selects which events to search; FutureEvents is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum CvEventSearchType
    {
        FutureEvents,
        FuturePastRunningEvents,
        HistricalEvents
    }
}

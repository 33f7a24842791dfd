/*
 * Analytics job phases; TRAINING is 0 and the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum AnalyticsJobPhase
    {
        TRAINING,
        DATA_CREATION
    }
}

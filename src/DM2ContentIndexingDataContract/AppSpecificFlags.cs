/*
 * Carries a single deleted flag specific to an app.
 */
namespace DM2ContentIndexingDataContract
{
    public class AppSpecificFlags
    {
        public bool deleted;
    }
}

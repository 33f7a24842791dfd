/*
 * Holds one backup set's metrics as a single string.
 */
namespace AppMsg
{
    public class MetricsBackupSet
    {
        public string metrics;
    }
}

/*
 * Holds subclient settings shared across kinds: backup on or off, SLA exclusion and the stream
 * count.
 */
namespace AppMsg
{
    public class SubClientCommonProp
    {
        public bool enableBackup;
        public bool excludeFromSLA;
        public int numberOfBackupStreams;
    }
}

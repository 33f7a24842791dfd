/*
 * Job options: admin, backup, restore and server options, plus workflow job options kept as a
 * string.
 */
namespace TMMsgMsg
{
    public class JobOption
    {
        public AdminOption adminOpts;
        public BackupOption backupOpts;
        public RestoreOption restoreOptions;
        public ServerOptions serverOptions;
        public string workflowJobOptions;
    }
}

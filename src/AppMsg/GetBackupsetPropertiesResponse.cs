/*
 * Returns backup set infos and errors as two separate lists.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetBackupsetPropertiesResponse
    {
        public List<BackupSetInfo> backupsetProperties;
        public List<GenericEntityResponse> errors;
    }
}

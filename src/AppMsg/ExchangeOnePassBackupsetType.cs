/*
 * Backup set type enum; File, its only member, is 0.
 */
namespace AppMsg
{
    public enum ExchangeOnePassBackupsetType
    {
        File
    }
}

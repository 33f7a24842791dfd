/*
 * Lists version flags numbered implicitly from NONE = 0 to _ALL = 20. Names that differ only in
 * case, such as VERSION (13) and Version (14), are separate values, and inserting a member shifts
 * every later value.
 */
namespace AppMsg
{
    public enum VersionFlags
    {
        NONE,
        COPY_FLAG_DEFAULT,
        COPY_FLAG_HIDE_ONLY,
        COPY_FLAG_HISTORY,
        DM_IDX_CREATE,
        DM_IDX_UPDATE,
        INSERT_FOR_SEARCH,
        INSERT_FOR_VERSIONING,
        MIGRATED,
        NON_VERSION,
        NonVersion,
        RefOnly,
        UPDATE_DEL_FLAGS,
        VERSION,
        Version,
        VersionCreate,
        VersionDisable,
        VersionEnabled,
        VersionStore_Off,
        VersionUpdate_All,
        _ALL
    }
}

/*
 * Property levels numbered 0 to 17 by position, so CommcellLevelProperty is the default and MAX is
 * 17; inserting a member renumbers every later one.
 */
namespace AppMsg
{
    public enum ListPropertyLevels
    {
        CommcellLevelProperty,
        DETAIL,
        LIST_GENERAL,
        LIST_MEDIUM,
        LIST_PROPERTY_LEVELS_1,
        LIST_PROP_ALL,
        LIST_PROP_GENERIC,
        LIST_PROXY_SERVERS,
        LIST_SUBCLIENT_FS_CONTENT,
        ListAssociations,
        UserGroup,
        all,
        ce_proplvl_basic,
        ce_proplvl_detail,
        ce_proplvl_template,
        cvListPropertyLevel_BkpSetProps,
        CONFIG_LEVEL_USER_MAILBOX,
        MAX
    }
}

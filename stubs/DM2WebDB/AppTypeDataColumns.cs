// Stand-in for the management server's application-type columns.
namespace DM2WebDB
{
    public enum AppTypeDataColumns
    {
        apptypeid,
        groupname,
        groupnameresourcekeystr,
        isemailapp,
        isfileapp,
        isonlineapp,
        isofflineapp
    }
}

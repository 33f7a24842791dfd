// Stand-in for the management server's parameters of a database-class instance (the commcell it serves).
namespace DM2WebDB
{
    public class dbParam : dbBase
    {
    }
}

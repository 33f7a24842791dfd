/*
 * Declares an enum with one member, LDAP, whose value is 0.
 */
namespace AppMsg
{
    public enum TPPMType
    {
        LDAP
    }
}

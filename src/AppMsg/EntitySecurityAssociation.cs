/*
 * Wraps one list of security associations for an entity.
 */
namespace AppMsg
{
    public class EntitySecurityAssociation
    {
        public SecurityAssociationForEntityList securityAssociations;
    }
}

/*
 * Combines edge drive associations with eDiscovery info for a pseudo client.
 */
namespace AppMsg
{
    public class EdgeDrivePseudoClientProperties
    {
        public EdgeDriveAssociation edgeDriveAssociations;
        public EDiscoveryInfo eDiscoveryInfo;
    }
}

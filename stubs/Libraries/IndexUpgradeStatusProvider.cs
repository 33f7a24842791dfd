// Stand-in for the index server's upgrade status provider (DM2ContentIndexingServer...IndexUpgradeStatusProvider), which src/ only imports with using static.
namespace DM2ContentIndexingServer.IndexOperationMgr.IndexUpgration
{
    public static class IndexUpgradeStatusProvider
    {
    }
}

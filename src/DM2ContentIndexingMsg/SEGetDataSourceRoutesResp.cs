/*
 * Pairs one Error with one SEDataSourceRoutes object.
 */
namespace DM2ContentIndexingMsg
{
    public class SEGetDataSourceRoutesResp
    {
        public Error error;
        public SEDataSourceRoutes routes;
    }
}

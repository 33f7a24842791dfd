/*
 * Wraps the single StoreApp that a store request acts on.
 */
namespace AppMsg
{
    public class StoreAppReq
    {
        public StoreApp app;
    }
}

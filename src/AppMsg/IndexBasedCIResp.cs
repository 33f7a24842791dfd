/*
 * Returns ciSuccessItems and ciFailedItems counts plus a GenericResp error.
 */
namespace AppMsg
{
    public class IndexBasedCIResp
    {
        public GenericResp error;
        public int ciSuccessItems;
        public int ciFailedItems;
    }
}

/*
 * Declares a single method that submits a bulk job request, with an optional event operation.
 */
namespace com.pelvevel.biz.BulkJobOption
{
    public interface IBulkJobCreateReq
    {
        object SubmitJob(object request, DM2ContentIndexingDataContract.EventOperation eventOper = default(DM2ContentIndexingDataContract.EventOperation));
    }
}

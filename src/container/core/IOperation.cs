/*
 * Generic create, retrieve, update and delete contract in which every method takes and returns
 * object, so callers must cast the results.
 */
namespace com.pelvevel.biz.container.core
{
    using DM2ContentIndexingCppSharp;
    using DBBaseClassPlatform;
    using System.Data.SqlClient;

    public interface IOperation
    {
        object create(object reqObj);
        object retrieve(object retrieveObj);
        object update(object updateReqObj);
        object delete(object deleteReqObj);
    }
}

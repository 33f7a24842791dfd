/*
 * Extended entity class ids; the first member takes value zero.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum EntityExtendedClass
    {
        EE_DataClassifier_SE_Federated_HANDLER_INFO,
        EE_EDiscovery_TASK_PROFILE = 9515
    }
}

/*
 * Configures the VM version core with the edismax parser and the same commit timings as the VM
 * core. It adds no handlers or processors of its own. This core is the dest of the version
 * processor that ContentStoreVMConfigAttributes sets up on the VM core.
 */
using CVInfoRetrievalService.DataContract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreVMVersionConfigAttributes : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreVMVersionConfigAttributes";
        public ContentStoreVMVersionConfigAttributes(ContentStoreConfigReq iConfig) : base(iConfig) {}

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Left empty, so this core gets no init params, request handlers or update processors.
        /// </summary>
        protected override void PopulatePostConfig()
        {
        }

        protected override bool ShouldUseEdisMaxParser() {
            return true;
        }
        protected override void PopulatePropertiesConfig()
        {
            // These are the same 3-minute hard and 1-hour soft commit intervals as the VM core, so
            // both cores follow the same commit timing.
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "180000"), ConfigPropertyType.UpdateHandler));
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "3600000"), ConfigPropertyType.UpdateHandler));
        }
    }
}

/*
 * Configures the file-system index-log core with no extra components, because PopulatePostConfig
 * adds nothing. It sets a single property: soft commits every 1000 ms, against 30000 ms in the
 * file-system content config.
 */
using System;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreFsIdxLogsConfigAttributes: ContentStoreBaseConfigAttribute
    {
        public const String TYPE_NAME = "ContentStoreFsIdxLogsConfig";

        public ContentStoreFsIdxLogsConfigAttributes(biz.indexing.role.ContentStoreConfigReq iConfig) : base(iConfig)
        {

        }

        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }

        protected override void PopulatePostConfig()
        {
        }

        protected override void PopulatePropertiesConfig()
        {

            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000")));
        }
    }
}

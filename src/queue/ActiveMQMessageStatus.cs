/*
 * Names message states, with ordinals 0 to 2: indexing, in preview and preview done.
 */
using CvRTCClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace com.pelvevel.biz.queue
{
    #region ENUMS

    public enum ActiveMQMessageStatus
    {
        INDEXING, INPREVIEW, PREVIEWDONE
    }
    #endregion
}

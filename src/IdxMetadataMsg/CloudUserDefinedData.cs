/*
 * User-defined metadata and tags held as name-value lists, each with an is...Set bool.
 */
using System.Collections.Generic;

namespace IdxMetadataMsg
{
    public class CloudUserDefinedData
    {
        public bool isuserDefinedMetadataSet, isuserDefinedTagsSet;
        public List<AppMsg.NameValueMap> userDefinedMetadata, userDefinedTags;
    }
}

/*
 * Provider list response holding AppMsg.UMDSProvider objects in a list.
 */
using System.Collections.Generic;

namespace EVGuiMsg
{
    public class UMDSProviderListResp
    {
        public List<AppMsg.UMDSProvider> providers;
    }
}

/*
 * Wraps a list of download center packages.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GDownloadCenterResultItems
    {
        public List<global::AppMsg.DCPackage> packages;
    }
}

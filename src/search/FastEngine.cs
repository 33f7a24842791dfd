/*
 * Implements the preview engine hooks as no-ops: nothing is added to the URL map, pickEngineName
 * returns false, and getURL returns an empty url, so fireQuery fetches nothing.
 */
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    public class FastEngine : ViewSourceServlet
    {
        protected override PreviewURL getURL(PreviewRequest previewReq)
        {
            return new PreviewURL();
        }
        protected override void populateKeyword(string keyword)
        {
        }

        protected override void populateNodes(string engineName, int cloudId)
        {
        }

        protected override bool pickEngineName(ref string engineName)
        {
            return false;
        }
    }
}

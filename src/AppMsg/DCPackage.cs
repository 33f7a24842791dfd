/*
 * Describes a package: id, name, preview and visibility switches, a validity window held as two
 * long values, category, subcategory, extra properties, platforms and the entities it is visible
 * to.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class DCPackage
    {
        public int packageId;
        public string name;
        public bool isPresentOnEarlyPreview;
        public bool isPresentOnVisibleTo;
        public long validFrom;
        public long validTo;
        public DCCategory category;
        public DCSubCategory subCategory;
        public DCPackageExtraProps extraPropContainer;
        public List<DCPlatform> platforms;
        public List<DCVisibleToEntity> visibleTo;
    }
}

/*
 * Holds a package's extra properties, here one custom script description.
 */
namespace AppMsg
{
    public class DCPackageExtraProps
    {
        public CustomScriptDescription customScriptDescription;
    }
}

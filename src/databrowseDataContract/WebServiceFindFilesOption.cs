/*
 * File options of a find request; the class declares no fields.
 */
namespace databrowseDataContract
{
    public class WebServiceFindFilesOption
    {
    }
}

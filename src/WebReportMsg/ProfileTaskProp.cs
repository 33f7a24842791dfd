/*
 * One attribute of a profile task as a name and value pair.
 */
namespace WebReportMsg
{
    public class ProfileTaskProp
    {
        public string attrName, attrVal;
    }
}

// Stand-in for the content analyzer library's task result (DM2UIUtils.ContentAnalyzer.TaskResult), which src/ only names in a using alias.
namespace DM2UIUtils.ContentAnalyzer
{
    public class TaskResult
    {
    }
}

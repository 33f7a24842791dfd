// Stand-in for the recall library's settings (CVRecall.Base.Config.CVSettings), which src/ only names in a using alias.
namespace CVRecall.Base.Config
{
    public class CVSettings
    {
    }
}

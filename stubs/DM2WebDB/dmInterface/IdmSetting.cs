// Stand-in for the management server's settings interface (implemented by dmSetting).
namespace DM2WebDB.dmInterface
{
    public interface IdmSetting
    {
        object GetSetting(string name);
    }
}

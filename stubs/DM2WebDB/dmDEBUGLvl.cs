// Stand-in for the management server's debug levels.
namespace DM2WebDB
{
    public enum dmDEBUGLvl
    {
        dmDEBUGLvl_CRITICAL,
        dmDEBUGLvl_TRACE,
        dmDEBUGLvl_VERBOSE,
        dmDEBUGLvl_DEBUG3
    }
}

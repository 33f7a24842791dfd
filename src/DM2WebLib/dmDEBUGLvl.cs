namespace DM2WebLib
{
    /// <summary>Log levels: lower numbers matter more.</summary>
    public enum dmDEBUGLvl
    {
        dmDEBUGLvl_CRITICAL = 1,
        dmDEBUGLvl_DEBUG3 = 3,
        dmDEBUGLvl_VERBOSE = 10,
        dmDEBUGLvl_TRACE = 20
    }
}

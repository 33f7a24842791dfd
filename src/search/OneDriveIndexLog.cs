namespace com.pelvevel.biz.search
{
    /// <summary>The OneDrive index logger (OneDriveIndexLogger) as an object: debug, info and error at levels 3, 2 and 1.</summary>
    public class OneDriveIndexLog
    {
        public void debug(string function, string umessage, params object[] argLis) => OneDriveIndexLogger.debug(function, umessage, argLis);

        public void info(string function, string umessage, params object[] argLis) => OneDriveIndexLogger.info(function, umessage, argLis);

        public void error(string function, string umessage, params object[] argLis) => OneDriveIndexLogger.error(function, umessage, argLis);

        public void error(string function, object xmlObj) => OneDriveIndexLogger.error(function, xmlObj);
    }
}

/*
 * Property names; Process reads the redacted file path under REDACTFILEPATH.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public class RedactionConstants
    {
        public const string REDACTIONKEYWORDSNOTFOUND = "RedactionKeywordsNotFound";
        public const string REDACTFILEPATH = "RedactFilePath";
    }
}

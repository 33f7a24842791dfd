using System;

namespace com.pelvevel.biz.search
{
    public static class CvStringComparison
    {
        public const StringComparison InvariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
    }
}

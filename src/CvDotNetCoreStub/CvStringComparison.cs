/*
 * Exposes StringComparison.InvariantCultureIgnoreCase again as a constant in this namespace.
 */
using System;

namespace CvDotNetCoreStub
{
    public static class CvStringComparison
    {
        public const StringComparison InvariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
    }
}

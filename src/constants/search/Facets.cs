/*
 * Holds three internal navigator name constants for client, job and CI state facets.
 */
using com.pelvevel.biz.container.core;
namespace com.pelvevel.biz.constants.search
{
    internal static class Facets
    {
        internal const string CLIENT = "clientnavigator";
        internal const string JOB = "jobnavigator";
        internal const string CISTATE = "cistatenavigator";
    }
}

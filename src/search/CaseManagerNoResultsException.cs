/*
 * Declares a parameterless exception type deriving from NoResultsException, adding no members.
 */
namespace com.pelvevel.biz.search
{
    public class CaseManagerNoResultsException : NoResultsException
    {
        public CaseManagerNoResultsException() : base()
        {

        }
    }
}

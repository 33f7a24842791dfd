/*
 * Holds the settings of a Solr graph query and renders them as {!graph ...} local parameters,
 * optionally followed by a macro part that names child and parent subqueries.
 */
using System;
using System.Web;

namespace com.pelvevel.biz.sea
{
    class DatacubeGraphQueryParameter
    {
        string fromField;
        string toField;
        bool returnRoot;
        string traversalFilter;
        string edgeFilter;
        string additionalFilter;
 
        public DatacubeGraphQueryParameter(string from, string to, bool retRoot, string traversal, string edge, int traverseLevel)
        {
            this.fromField = from;
            this.toField = to;
            this.returnRoot = retRoot;
            this.traversalFilter = traversal;
            this.edgeFilter = edge;
            // A traverseLevel above zero becomes a maxDepth term, so 2 gives maxDepth=2; zero or
            // less adds nothing.
            this.additionalFilter = (traverseLevel > 0) ? string.Format("{0}={1}", "maxDepth", traverseLevel) : "";
        }

        public override string ToString()
        {
            return string.Format("!graph from={0} to={1} returnRoot={2} traversalFilter='{3}' {4}",
                this.fromField, this.toField, this.returnRoot.ToString().ToLower(), this.traversalFilter, this.additionalFilter);
        }

        public String BuildRawQuery(string HandlerFilter)
        {
            // With HandlerFilter fq this yields fq={!graph ...} followed directly by edgeFilter,
            // which ToString leaves out.
            return HandlerFilter + "=" + "{" + ToString() + "}" + this.edgeFilter;
        }

        public string BuildRawQueryWithMacro(string HandlerFilter, char Macro, 
            string ChildQueryName, string ChildQueryValue, string ParentQueryName, string ParentQueryValue)
        {
            string firstPart = BuildRawQuery(HandlerFilter);

            string delim = "&";
            string secondPart = Macro + "{" + ChildQueryName + "}" +delim+HandlerFilter+ "=$" + "{" + ParentQueryName + "}" + delim;
            // The third part gives each subquery name its value in parentheses, as in c=(x)&p=(y).
            // No separator is placed between edgeFilter and the macro character.
            string thirdPart = String.Format("{0}=({1}){2}{3}=({4})",
                 ChildQueryName, ChildQueryValue, "&", ParentQueryName, ParentQueryValue);
 
            return firstPart + secondPart + thirdPart;
        }
    }
}

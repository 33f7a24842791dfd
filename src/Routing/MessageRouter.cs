/*
 * Routes a call by looking up a context and action pair in an embedded XML message map, creating
 * the mapped class by reflection and invoking the mapped method with the given arguments. The
 * resource is read and parsed again on every call. A failed lookup or a failed instantiation
 * becomes an exception that names both identifiers, with the caught exception attached as its
 * inner exception when there is one.
 */
using System;
using System.Xml;

using com.pelvevel.biz.legacy;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.Routing
{
    public class MessageRouter
    {
        public static object RouteMessage(string contextId, string actionId, object[] methodArgs)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string sFileContents = ReflectionUtil.GetFromResources("com.pelvevel.biz.com.pelvevel.biz.resources.MessageMap.xml", typeof(MessageRouter));
            xmlDoc.LoadXml(sFileContents);
            XmlNode xmlMessageMap = null;  			
			
            object objResult = null;
            Exception x=null;

            try
            {
                // The identifiers are placed in the XPath without escaping. An identifier that
                // contains a single quote breaks the expression, and the resulting exception
                // becomes the inner exception of the not-found error below.
                xmlMessageMap = xmlDoc.SelectSingleNode(String.Format("MessageMaps/MessageMap[@ContextIdentifier='{0}' and @ActionIdentifier='{1}']", contextId, actionId));
            }
            catch (Exception ex)
            {
                x = ex;
            }
            finally
            {
                // This runs both when no node matched and when the select threw, so the caller
                // always sees one kind of not-found exception.
                if (xmlMessageMap == null)
                {
                    string sMsg = String.Format("Unable to find appropriate message map for given ContextIdentifier = {0} and ActionIdentifier = {1}", contextId, actionId);
                    if (x != null)
                        throw new Exception(sMsg, x);
                    else
                        throw new Exception(sMsg);
                }
            }

            // If a map entry lacks either attribute, the indexer returns null and reading .Value
            // throws NullReferenceException.
            string sClassFullName = xmlMessageMap.Attributes["ClassFullName"].Value;
            string sMethodName = xmlMessageMap.Attributes["MethodName"].Value;

            object objInstance = null;

            try
            {
                objInstance = ReflectionUtil.CreateClassInstance(sClassFullName, null, typeof(MessageRouter));
            }
            catch (Exception ex)
            {
                x = ex;
            }
            finally
            {
                // This follows the same pattern as the lookup: a null instance or a caught
                // creation error both become one exception, and the method is invoked only after
                // the class was created.
                if (objInstance == null)
                {
                    string sMsg = String.Format("Unable to instantiate the class {0} from obtained message map for given ContextIdentifier = {1} and ActionIdentifier = {2}", sClassFullName, contextId, actionId);
                    if (x != null)
                        throw new Exception(sMsg, x);
                    else
                        throw new Exception(sMsg);

                }
                else
                {
                    // This call sits outside any catch, so exceptions from the mapped method leave
                    // RouteMessage as they are and are not wrapped in the routing message.
                    objResult = ReflectionUtil.InvokeMethod(objInstance, sMethodName, methodArgs);
                }
            }

            return objResult;
        }
    }
}

/*
 * Builds an XML security response that holds one user found by name, and defines the SecurityResp
 * shape it serializes; Utility.ReadSecurityRespXml decodes such documents back into objects.
 */
using System.Collections.Generic;
using System.Xml;
using CvEntitiesMsg;

namespace CvXmlMsg
{
    public class SecurityAPI
    {
        public class SecurityResp
        {
            public List<UserEntity> users;
        }

        public static class Impersonation
        {
            /// <summary>The management server's user of that name as a SecurityResp document, or null where it has none.</summary>
            public static XmlDocument GetUserByName(string sessionId, int userId, string userName)
            {
                // A null or empty GUID means there is no such user, so the method returns before
                // looking up the id or building any XML.
                string userGuid = DM2WebDB.dmSecurity.getUserGuid(userName);
                if (string.IsNullOrEmpty(userGuid))
                    return null;
                SecurityResp resp = new SecurityResp
                {
                    users = new List<UserEntity>
                    {
                        new UserEntity { userName = userName, userGUID = userGuid, userId = DM2WebDB.dmSecurity.getUserIdFromUserName(userName) }
                    }
                };
                XmlDocument doc = new XmlDocument();
                // The response is first encoded to a string by XMLEncoder and then parsed back, so
                // callers receive a DOM rather than text.
                doc.LoadXml(XmlManagedMsg.XMLEncoder.encode(resp));
                return doc;
            }
        }
    }
}

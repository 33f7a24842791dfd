/*
 * Builds a create-user request for an e-discovery client's service user, XML-encodes it and raises
 * SubmitCreateUser so that a subscriber submits it and puts the reply XML into the event
 * arguments. The reply is then decoded, and only its first result is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.Ediscovery
{
    // The service user an e-discovery client is associated with.
    public class EDiscoveryUser
    {
        /// <summary>
        /// The reply is read from UserResponseXml as soon as the event returns, so a handler must
        /// fill it in before returning.
        /// </summary>
        public event CreateUserEventHandler SubmitCreateUser;

        // Creates the enabled user "EDiscoveryUser_clientName" with a random password nobody knows; null when nobody answers or the creation fails.
        public CvEntitiesMsg.UserEntity CreateDummyEDiscoveryUser(string clientName)
        {
            const string functionName = "EDiscoveryUser:CreateDummyEDiscoveryUser";
            AppMsg.CreateUserRequest request = new AppMsg.CreateUserRequest
            {
                users = new List<AppMsg.UserInfo>
                {
                    new AppMsg.UserInfo
                    {
                        userEntity = new CvEntitiesMsg.UserEntity { userName = EDiscoveryConstants.EdiscoveryConstants.CVD_APPUSER_NAME_PREFIX + clientName },
                        password = Guid.NewGuid().ToByteArray(),
                        enableUser = true
                    }
                }
            };
            UserEventArgs args = new UserEventArgs(XMLHelper.encode(request));
            SubmitCreateUser?.Invoke(this, args);
            if (string.IsNullOrWhiteSpace(args.UserResponseXml))
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "No answer to the creation of the e-discovery user of client [{0}]", clientName);
                return null;
            }
            AppMsg.CreateUserResponse response = new AppMsg.CreateUserResponse();
            XmlManagedMsg.XMLDecoder.ReadXml(args.UserResponseXml, response);
            // Any further results in the reply are ignored.
            var created = response.response?.FirstOrDefault();
            if (created == null || created.errorCode != 0 || created.entity == null)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Creation of the e-discovery user of client [{0}] failed: [{1}]", clientName, args.UserResponseXml);
                return null;
            }
            // When the reply gives no user name, the requested name is used instead.
            return new CvEntitiesMsg.UserEntity { userId = created.entity.userId, userName = created.entity.userName ?? request.users[0].userEntity.userName };
        }
    }
}

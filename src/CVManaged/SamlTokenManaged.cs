/*
 * ValidateSamlToken throws NotImplementedException for any token, so userId, ownerName,
 * expiryStamp, sessionid and errorString are never assigned.
 */
using System;

namespace CVManaged
{
    public class SamlTokenManaged
    {
        public int ValidateSamlToken(string tokenString, ref int userId, ref string ownerName, ref string errorString, ref int expiryStamp, ref string sessionid)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }

    }
}

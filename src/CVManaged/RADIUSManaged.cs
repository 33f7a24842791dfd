/*
 * The login method throws NotImplementedException on every call, so none of its ref outputs, such
 * as userId or radiusCode, is assigned.
 */
using System;

namespace CVManaged
{
    public class RADIUSManaged
    {
        public int login(string username, string password, ref int userId, ref string userGuid, ref string reply_message, ref int radiusCode)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }
}

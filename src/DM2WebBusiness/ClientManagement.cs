/*
 * Returns a fixed list of ten labels, "Client 1" to "Client 10", without using the userGuid
 * argument.
 */
using DM2WebDB;
using System;
using DM2WebLib;
using System.Collections.Generic;

namespace DM2WebBusiness
{
    public class ClientManagement
    {
        public List<String> getClients(String userGuid)
        {
            List<String> clients = new List<String>();
            for(int i=0; i<10; i++)
            {
                clients.Add("Client " + (i+1));
            }
            return clients;
        }
    }
}

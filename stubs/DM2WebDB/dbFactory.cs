// Stand-in for the management server's database-object factory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dbFactory
    {
        private class EntityTokens : dmInterface.IdmEntityToken
        {
            public object getEntityTokenList()
            {
                return string.Join(",", WebDbStore.Select("entityToken").Select(t => WebDbStore.Str(t, "token")));
            }
        }

        public static object getDBBase(DBObject kind)
        {
            return new EntityTokens();
        }
    }
}

// Stand-in for the management server's database-class factory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmWebDBFactory
    {
        public enum dmClassName
        {
            CONTAINER_DB,
            SCHEDULE_DB
        }

        /// <summary>A database-class instance of the kind asked for (each kind is one of the stand-in's classes).</summary>
        public static object createDBClassInstance(dbParam param, dmClassName className)
        {
            return className == dmClassName.CONTAINER_DB ? (object)new dmContainer() : dmSchedule.instance();
        }
    }
}

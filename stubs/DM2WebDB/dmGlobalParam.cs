// Stand-in for the management server's global parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmGlobalParam
    {
        /// <summary>The parameter's value, or null when it is not set.</summary>
        public object GetGlobalParam(string name)
        {
            return WebDbStore.Value("globalParam", "value", "name", name);
        }

        public bool GetGlobalParamAsBoolean(string name, bool defaultValue)
        {
            string value = GetGlobalParam(name) as string;
            bool b;
            int i;
            return value == null ? defaultValue : bool.TryParse(value, out b) ? b : int.TryParse(value, out i) ? i != 0 : defaultValue;
        }

        private static int IntParam(string name, int defaultValue)
        {
            int value;
            return int.TryParse(new dmGlobalParam().GetGlobalParam(name) as string, out value) ? value : defaultValue;
        }

        public static void UpdateGlobalParam(string name, string value, bool createIfMissing)
        {
            if (createIfMissing)
                WebDbStore.Upsert("globalParam", new object[] { "name", name }, "value", value);
            else
                WebDbStore.Update("globalParam", new object[] { "name", name }, "value", value);
        }

        public int GetEdiscoveryDefaultAccessNode()
        {
            return IntParam("EdiscoveryDefaultAccessNode", 0);
        }

        public string DefaultWebConsoleURLPrefix
        {
            get { return GetGlobalParam("DefaultWebConsoleURLPrefix") as string; }
        }

        public int? ImplicitSearchByDisplayNameForEmailFields
        {
            get
            {
                int value;
                return int.TryParse(GetGlobalParam("ImplicitSearchByDisplayNameForEmailFields") as string, out value) ? value : 0;
            }
        }

        public static bool EnableManagedSyncForOutlookContentStore
        {
            get { return IntParam("EnableManagedSyncForOutlookContentStore", 0) != 0; }
        }

        public static bool HardDeleteIndexServerCollection
        {
            get { return IntParam("HardDeleteIndexServerCollection", 0) != 0; }
        }

        public static int GenerateOriginalAttachmentDuringCI
        {
            get { return IntParam("GenerateOriginalAttachmentDuringCI", 0); }
        }
    }
}

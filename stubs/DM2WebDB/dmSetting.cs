// Stand-in for the management server's web-console settings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSetting : dmInterface.IdmSetting
    {
        public static dmInterface.IdmSetting instance()
        {
            return new dmSetting();
        }

        /// <summary>The setting's value, or null when it is not set.</summary>
        public object GetSetting(string name)
        {
            return WebDbStore.Value("setting", "value", "name", name);
        }

        public void Insert(string name, string value)
        {
            WebDbStore.Upsert("setting", new object[] { "name", name }, "value", value);
        }

        private static string Setting(string name)
        {
            return WebDbStore.Value("setting", "value", "name", name);
        }

        public static bool GetSettingBoolValue(string name, bool defaultValue)
        {
            string value = Setting(name);
            bool b;
            int i;
            return value == null ? defaultValue : bool.TryParse(value, out b) ? b : int.TryParse(value, out i) ? i != 0 : defaultValue;
        }

        public static int GetSettingIntValue(string name, int defaultValue)
        {
            int value;
            return int.TryParse(Setting(name), out value) ? value : defaultValue;
        }

        public static int GetIntegerDMSetting(string name, int defaultValue)
        {
            return GetSettingIntValue(name, defaultValue);
        }

        public static char GetSettingCharValue(string name, char defaultValue)
        {
            string value = Setting(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value[0];
        }

        public static char GetReplaceCharforInvalidFileNameChar()
        {
            return GetSettingCharValue("ReplaceCharForInvalidFileNameChar", '_');
        }

        public static int GetExchangeServerDisplayMode()
        {
            return GetSettingIntValue("ExchangeServerDisplayMode", 0);
        }

        public static EDMRestoreOffsetSyncOption GetRestoreOffsetSyncOption()
        {
            return GetSettingBoolValue(EDMSetting.RestoreOffsetSyncOption.ToString(), false) ? EDMRestoreOffsetSyncOption.Enabled : EDMRestoreOffsetSyncOption.Disabled;
        }

        public static int GetRetrievePollIntervalInMS()
        {
            return GetSettingIntValue("RetrievePollIntervalInMS", 5000);
        }

        public static int GetTimeoutInMSForRetrieveAPI()
        {
            return GetSettingIntValue("TimeoutInMSForRetrieveAPI", 600000);
        }

        /// <summary>Index-server nodes that previews must not use (the setting lists them separated by ',').</summary>
        public static List<string> GetSkipNodeListForPreview()
        {
            string value = Setting("SkipNodeListForPreview");
            return value == null ? null : value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
        }

        public static bool HasForceRemoveJournalEnvelopeSetting
        {
            get { return GetSettingBoolValue("ForceRemoveJournalEnvelope", false); }
        }

        public static bool SynchronousRSolrCoreDelete
        {
            get { return GetSettingBoolValue("SynchronousRSolrCoreDelete", false); }
        }

        public static bool IsAddToIndexDisabledForPowerRestores(bool isCloudModeData)
        {
            return GetSettingBoolValue(isCloudModeData ? "DisableAddToIndexForCloudPowerRestores" : "DisableAddToIndexForPowerRestores", false);
        }

        public static bool IsEnableTagFiltering()
        {
            return GetSettingBoolValue("EnableTagFiltering", false);
        }
    }
}

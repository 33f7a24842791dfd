using System;
using System.IO;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Contains utility functions.
    /// </summary>
    public static class GenericUtils
    {        
        /// <summary>
        /// Performs a deep clone on an object. Deep clone will also copy sub objects recursivley. Which will
        /// fail for object that are not serializable
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <param name="a">object to clone.</param>
        /// <returns>returns a clone of the input object. NOTE: the same type as the input object.</returns>
        public static T DeepClone<T>(this T a)
        {
            // Serializes with the runtime type, so a derived object comes back as that type. The
            // type must suit XmlSerializer: public, with a parameterless constructor. Only public
            // read/write members are copied, and a null argument throws.
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // BinaryFormatter is gone from .NET; the messages clone through their XML form.
                    System.Xml.Serialization.XmlSerializer formatter = new System.Xml.Serialization.XmlSerializer(a.GetType());
                    formatter.Serialize(stream, a);
                    stream.Position = 0;
                    return (T)formatter.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DeepClone", ex);
                throw;
            }
        }
        public static T GetDMSetting<T>(string setting, T defaultValue)
        {
            object ooResult = new DM2WebDB.dmSetting().GetSetting(setting);
            T result = defaultValue;

            try
            {
                // Only string settings are converted; "30" becomes 30 for int. Other types, and
                // values that fail conversion, leave defaultValue. Errors from GetSetting itself
                // propagate.
                if (ooResult != null && ooResult is string)
                {
                    result = (T)Convert.ChangeType(ooResult, typeof(T));
                }
            }
            catch { }
            return result;
        }
        public static string CreateDocumentId(int commCellNo, int clientId,  string url, long afid, long afof)
        {           
            // The fields are joined with '|', e.g. "2|15|url|7|0", and the hash is written into
            // stEncryptedBuffer.
            string stUniqueId = string.Format("{0}|{1}|{2}|{3}|{4}", commCellNo, clientId, url, afid, afof);
            string stEncryptedBuffer = string.Empty;

            CVCICliWrapper.CVCIMD5 cvci = new CVCICliWrapper.CVCIMD5();
            cvci.CVCIMDHash(stUniqueId, ref stEncryptedBuffer);
            return stEncryptedBuffer;
        }

        public static int UnixTime
        {
            get
            {
                // Whole seconds since the Unix epoch. The cast drops the fraction.
                return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }
    }
}

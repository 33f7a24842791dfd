using AutoMapper;
using System;
using DM2WebLib.Utils;
using cvConverters;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System.Linq;
using XmlManagedMsg;
using DM2WebLib;
using com.pelvevel.biz.legacy;

using DM2WebLib.DM2Cache;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Wraps cvConverters conversion; the mapper setup is reset by timer through a cache entry.
    /// </summary>
    public partial class GenericConverter
    {
        private class MapClass
        {
            public Type source;
            public Type destination;
        }

        /// <summary>
        /// Guards initiailizedMap and initiailizeLeafdMap; the reset in CacheCallBack takes the
        /// write side.
        /// </summary>
        static readonly System.Threading.ReaderWriterLockSlim lockObj = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// List of Source, Destination Types of CreateMap initialization. This is used to prevent multiple initialization
        /// of CreateMap for a given pair.
        /// </summary>
        static List<string> initiailizedMap = new List<string>();
        static List<string> initiailizeLeafdMap = new List<string>();

        // Constructor to populate cache entries for generic cvconverters callback
        static GenericConverter()
        {
            // the default timeout for the generic mapper interface cache call back.
            const int DEFAULT_CACHE_TIMEOUT_InSeconds = 5 * 3600;

            AddMapInfoToCache(DEFAULT_CACHE_TIMEOUT_InSeconds);
        }



        private static bool isPrimitive(Type class1)
        {
            return (class1.IsPrimitive || class1.Equals(typeof(byte[])) ||
                class1.Equals(typeof(string)) ||
                class1.Equals(typeof(int)) ||
                class1.Equals(typeof(uint)) ||
                class1.Equals(typeof(bool)) ||
                class1.Equals(typeof(long)) ||
                class1.Equals(typeof(ulong)) ||
                class1.Equals(typeof(float)));
        }

        private static bool isValidObject(Type clazz)
        {
            bool retVal = false;
            string Namespace = clazz.Namespace;
            // Matches any namespace that contains "Msg" or "DataContract" anywhere, not only at
            // the end.
            if (Namespace.LastIndexOf("Msg") > -1 || Namespace.LastIndexOf("DataContract") > -1)
            {
                retVal = true;
            }             
            return retVal;
        }

        private static MapClass getMessageMap(Type clazz, bool isDataContract)
        {
            string refererdTo = string.Empty;
            string className = clazz.FullName;
            MapClass retVal = new MapClass();
            Type destinationType = null;
            string currentTargetClassName = string.Empty;
            if (isDataContract)
            {
                // Maps a type to its counterpart by swapping the namespace token, trying first the
                // XmlManagedMsg or IMWSDataContract assembly, then every loaded assembly.
                currentTargetClassName = className.Replace("DataContract", "Msg");
                refererdTo = string.Format("{0},XmlManagedMsg", currentTargetClassName);
            }
            else
            {
                currentTargetClassName = className.Replace("Msg", "DataContract");
                refererdTo = String.Format("{0},IMWSDataContract", currentTargetClassName);
            }

            destinationType = Type.GetType(refererdTo);

            if (destinationType == null)
            {
                destinationType = GetType(currentTargetClassName);
            }

            retVal.destination = destinationType;
            retVal.source = clazz;

            return retVal;
        }

        // Get the type based on the name. This uses the current appdomain
        // to search for the correct assembly that contains the typename specified.
        // returns null if the specific type is not found.
        public static Type GetType(System.String typeName)
        {
            try
            {
                // Try Type.GetType() first. This will work with types defined
                // in the same assembly as the caller, etc.
                var type = Type.GetType(typeName);
                if (type != null)
                    return type;

               // look through all loaded assemblies and check whether there is a loaded assembly with given type name
                foreach (var activeAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Returns the first loaded assembly that holds the name, so a name defined
                    // twice resolves by load order.
                    type = activeAssembly.GetType(typeName);
                    if (type != null)
                        return type;
                }
            }
            catch(Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("GetType", 1, "input typename : [{0}]", typeName);
                GlobalInitializer.getLogger().logException("GetType", ex);
            }
          

            return null;
        }

        /// <summary>
        /// Despite the local variable's name, this takes only a read lock and reports whether the
        /// pair was recorded as mapped.
        /// </summary>
        private static bool isTypeInitialized(Type tSource, Type tDest)
        {
            bool isWriteLock = false;
            if (tDest != null && tSource != null)
            {
                using (ReadWriterLockMgr readerLock = new ReadWriterLockMgr(lockObj))
                {                    
                    readerLock.ReadLock();
                    if (initiailizedMap.Contains(GetTypeString(tSource, tDest)))
                    {
                        isWriteLock = true;
                    }
                }
            }

            return isWriteLock;

        }

        private static String GetTypeString(Type tSource, Type tDest)
        {
            if (tSource == null || tDest == null)
            {
                return null;
            }
            return String.Format("{0}_{1}", tSource.ToString(), tDest.ToString());
        }

        /// <summary>
        /// Returns null on failure; the source is encoded into the log for diagnosis.
        /// </summary>
        public static object Convert(object source, Type tSource, Type tDest)
        {

            string TAG = "GenericConverter::Convert";
            object retVal = null;
            try
            {
                retVal = utils.GenericConverter(source, tDest);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                GlobalInitializer.getLogger().DebugLvl(TAG, 1, "Conversion failure for Source Type :[{0}] to DestinationType : [{1}]. Source [{2}]", tSource.FullName.ToString(), tDest.FullName.ToString(), utils.EncodeWrapper(source));
            }

            return retVal;
        }

        public static void CacheCallBack(object key, object value, CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            GlobalInitializer.getLogger().DebugLvl("GenericConverter:CacheCallBack", 2, " Key - [{0}] removed with [{1}], resetting mapper configuration", key, reason.ToString());
            // decallocate all memory held in initialized maps
            // handles loading and resetting map created for cvMapper Caching.
            using (ReadWriterLockMgr readerLock = new ReadWriterLockMgr(lockObj))
            {
                readerLock.WriteLock();

                // The mapper reset and the clearing of both lists stay under one write lock so
                // readers never see a half-reset state.
                Mapper.Reset();

                initiailizedMap.Clear();

                initiailizeLeafdMap.Clear();

                // since we are resetting map whenn configured timeout we have to ensure that maps slots gets smoothly replenished.
                AddMapInfoToCache(DM2WebLib.dmConf.GetGenericIntVal("MapperResetInSec", 18000));
            }
        }

        private static void AddMapInfoToCache(int timeout = (5 * 3600))
        {            
            CacheImpl.AddToCustomEntity("GenericConverter", true, null, timeout, 0, CacheCallBack);
            
        }
    }
}

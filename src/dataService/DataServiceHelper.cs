/*
 * Wraps a DataServiceImpl in a request whose class-name list is the same List object as this
 * helper's classNames. getData adds a name to that list, runs the request again and, if it
 * finished with no errors, returns the cached value for that name. Only "CIServer" has a cache
 * lookup; any other name yields null.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    public class DataServiceHelper
    {
        /// <summary>
        /// All fields are set up by init, which the constructor calls.
        /// </summary>
        DataServiceReq req;
        DataServiceResp resp;
        int commCell;
        List<String> classNames;
        DataServiceImpl serviceImpl;

        public DataServiceHelper(int ccn)
        {
            commCell = ccn;
            init();
        }
        public void init()
        {
            req = new DataServiceReq();
            resp = new DataServiceResp();
            serviceImpl = new DataServiceImpl(DM2WebLib.Utils.XmlUtil.GetDataContractAssemblyName());
            classNames = new List<string>();
            // The request holds this same list, so names added later are seen by the request.
            // Names pile up across getData calls: each call reruns every name added before it.
            req.className = classNames;
        }

        public object getCachedData(string name, params object[] parmeters)
        {
            // A null name returns null and an empty name returns "", not a cached value.
            if (string.IsNullOrEmpty(name))
                return name;

            if (name == "CIServer")
            {
                if (parmeters != null && parmeters.Length > 0)
                {
                    for (int i = 0; i < parmeters.Length; i++)
                    {
                        // Each parameter is cast to int and looked up in turn; the first hit is
                        // returned. A parameter that is not a boxed int throws
                        // InvalidCastException.
                        CIServer cis = CIServerImpl.getCIServerFromCacheOnly((int)parmeters[i]);
                        if (cis != null)
                            return cis;
                    }
                }
            }
            return null;
        }
        public object getData(string name, params object[] parameters)
        {
            // resp starts non-null from init. Once a run returns null, every later call returns
            // null without running the request.
            if (resp != null)
            {
                classNames.Add(name);
                resp = serviceImpl.GetData(req);
                // A null errList also returns null, as does any error.
                if (resp != null && resp.errList != null && resp.errList.Count == 0)
                {
                    return getCachedData(name, parameters);
                }
            }
            return null;
        }

    }
}

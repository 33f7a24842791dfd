/*
 * For each class name in a request, builds a type name as prefix + name + "Impl", creates that
 * type by reflection and lets it fill one shared DataServiceResp through IDataService.execute. The
 * response is created on the first non-null name and carries the request and the OEM id. An
 * unknown name or a thrown exception becomes an error entry, and the remaining names are still
 * processed. GetData copies ccn, the user GUID and the name list into fields, so an instance holds
 * per-call state between the two methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DM2ContentIndexingMsg;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.dataService 
{
    public class DataServiceImpl
    {
        /// <summary>
        /// These fields are overwritten by each GetData call with a non-null request.
        /// </summary>
        private int ccn = 0;
        private string userGUID;
        private List<string> dataToBePopulated;
        private DataServiceResp resp;
        private string assemblyName = "XmlManagedMsg"; // Default Legacy

        public DataServiceImpl()
        {
           
        }


        public DataServiceImpl(string assemblyName)
        {
            this.assemblyName = assemblyName;
        }
        public DataServiceResp GetData(DataServiceReq req)
        {
            // With a null request, the fields keep the previous call's values.
            if (req != null)
            {
                ccn = req.ccn;
                userGUID = req.userGuid;
                dataToBePopulated = req.className;
            }
            // Cleared so each call builds a new response. If no name is non-null, GetData returns
            // null.
            resp = null;
            processData(req);
            return resp;
        }

        private void processData(DataServiceReq req)
        {
            // "Foo" resolves to com.pelvevel.biz.dataService.FooImpl; Type.GetType with no
            // assembly name only looks in this assembly and the core library.
            string implPrefix ="com.pelvevel.biz.dataService.";

            // Names run in list order, so a later service sees and may replace what an earlier one
            // put in resp.
            foreach (string name in dataToBePopulated)
            {
                if (name != null)
                {
                    try
                    {
                        string implNameStr = implPrefix + name + "Impl";
                        // The response is created once per call, so later names add to the same
                        // lists and errors.
                        if (resp == null)
                        {
                            resp= new DataServiceResp();
                            resp.request = req;
                            resp.oemId = getOEMId();
                        }
                        if (Type.GetType(implNameStr) != null)
                        {
                            // A type that does not implement IDataService fails this cast. The
                            // catch records it as DATA_SERVICE_ERROR.
                            IDataService implInstance = (IDataService)Activator.CreateInstance(Type.GetType(implNameStr));
                            implInstance.execute(ref resp, ccn, userGUID);
                        }
                        else
                        {
                            Error errorObj = new Error();
                            if (resp.errList == null)
                                resp.errList = new List<Error>();
                            // A name with no matching type is recorded as DATA_SERVICE_IMPL_ERROR
                            // and the loop moves on.
                            errorObj.errLogMessage = String.Format("Error Instantiating the class : [{0}]. ", implNameStr);
                            errorObj.errorCode = (int)ServerErrorCodes.DATA_SERVICE_IMPL_ERROR;
                            resp.errList.Add(errorObj);

                        }
                    }
                    catch (Exception e)
                    {
                        //create Error Obj
                        Error errorObj = new Error();
                        if (resp.errList == null)
                            resp.errList = new List<Error>();
                        // Both the message and the stack trace are kept in the log text.
                        errorObj.errLogMessage = String.Format("Error Occurred : [{0}]. Stack Trace: [{1}]",e.Message,e.StackTrace);
                        errorObj.errorCode = (int)ServerErrorCodes.DATA_SERVICE_ERROR;
                        resp.errList.Add(errorObj);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the OEM id from the database. When GetOEMID reports failure, the value it left
        /// in the ref argument is returned and the failure is logged. An exception returns 0.
        /// </summary>
        public Int32 getOEMId()
        {
            Int32 iOEMId = 0; 
            try
            {
                
                if(!new DM2WebDB.dmClient().GetOEMID(ref iOEMId))
                    GlobalInitializer.getLogger().DebugLvl("DataServiceImpl::getOEMId", 1, "Could not Retrieve OEMID");

                
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("DataServiceImpl::getOEMId", e);
                iOEMId = 0;
            }
            
            GlobalInitializer.getLogger().DebugLvl("DataServiceImpl::getOEMId", 3, "Response sent.. with OEMID :[{0}] ",iOEMId);
            return iOEMId;
        }



        /// <summary>
        /// Static so other services, such as SitePreferenceImpl, can build errors in the same
        /// format.
        /// </summary>
        public static Error createErrorObj(int code, String message)
        {
            Error errObj = new Error();
            errObj.errorCode = code;
            errObj.errLogMessage = message;
            return errObj;
        }

    }



  
}

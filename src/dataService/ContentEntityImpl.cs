/*
 * Reads the entity token list from the database as an XML string, decodes it into a
 * ContentEntityList and appends each entity to resp.listOfContentEntity. An empty string from the
 * database adds nothing and records no error. A decoded list with no entities is only logged.
 * Failures while decoding or copying are logged and recorded as CONTENT_ENTITY_IMPL_ERROR.
 * Failures while getting the database object or the string are recorded the same way without
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System.Diagnostics;
using XmlManagedMsg;
using AppMsg;
using com.pelvevel.biz.legacy;


namespace com.pelvevel.biz.dataService
{
    public class ContentEntityImpl : IDataService
    {

        public ContentEntityImpl()
        {

        }


        public void execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.listOfContentEntity == null)
                resp.listOfContentEntity = new List<ContentEntity>();

            PopulateEntities(ref resp, ccn, userGUID);
        }

        private void PopulateEntities(ref DataServiceResp resp, int ccn, string userGUID)
        {

            ILogger logger = GlobalInitializer.getLogger();
            string moduleName = "ContentEntityList:PopulateEntities";
            try
            {
                // get from DB
                dmInterface.IdmEntityToken dbObj = (dmInterface.IdmEntityToken)dbFactory.getDBBase(DBObject.IDM_ENTITY_TOKEN);
                String entityTokenList = (String)dbObj.getEntityTokenList();
                if (!string.IsNullOrEmpty(entityTokenList))
                {
                    // convert to managed class
                    AppMsg.ContentEntityList entitlyList = new AppMsg.ContentEntityList();

                    try
                    {
                        // The XML is decoded into the list object created just above.
                        XMLDecoder.ReadXml(entityTokenList, entitlyList,"App","");

                        if (entitlyList != null && entitlyList.ceList != null && entitlyList.ceList.Count > 0)
                        {
                            foreach (ContentEntity entity in entitlyList.ceList)
                            {
                                // Entities are appended in decoded order after any entries already
                                // in the response.
                                resp.listOfContentEntity.Add(entity);

                            }
                        }
                        else
                        {
                            // An empty list is not an error. The raw XML is logged so the input
                            // can be inspected.
                            logger.DebugLvl(moduleName, 1, "Received empty List. XML:[{0}]", entityTokenList);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only this inner catch logs the exception before adding the error entry.
                        logger.logException(moduleName, e);
                        //create Error Obj
                        Error errorObj = new Error();
                        errorObj.errLogMessage = e.StackTrace;
                        errorObj.errorCode = (int)ServerErrorCodes.CONTENT_ENTITY_IMPL_ERROR;
                        resp.errList.Add(errorObj);
                    }
                }
            }
            catch (Exception ex)
            {
                //create Error Obj
                Error errorObj = new Error();
                errorObj.errLogMessage = ex.StackTrace;
                errorObj.errorCode = (int)ServerErrorCodes.CONTENT_ENTITY_IMPL_ERROR;
                resp.errList.Add(errorObj);
            }
        }


        public void refresh()
        {
        }
    }
}

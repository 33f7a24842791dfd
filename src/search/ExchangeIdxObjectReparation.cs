/*
 * Base for Exchange index repair jobs. Create picks a concrete repair class from the repair type.
 * Callers then run it through reparate, which does nothing unless a subclass overrides it. Each
 * instance keeps the job id and its own copy of the subclient info.
 */
using System;
using System.Collections.Generic;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebService;
using DM2ContentIndexingMsg;
using System.Xml.Serialization;

namespace com.pelvevel.biz.search
{
    public abstract class ExchangeIdxObjectReparation : ExchangeIdxSearchCriteria
    {
        protected long m_jobId;
        protected AppMsg.ExchSubclientInfo m_scInfo = new AppMsg.ExchSubclientInfo();
        public ExchangeIdxObjectReparation(AppMsg.ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo.subclientId, listOfCIServer)
        {
            m_jobId = inJobId;
            // Encoding scInfo to XML and reading it back into m_scInfo gives this instance a
            // separate copy of the subclient info.
            XmlManagedMsg.XMLDecoder.ReadXml(XmlManagedMsg.XMLEncoder.encode(scInfo), m_scInfo);
        }

        public static ExchangeIdxObjectReparation Create(AppMsg.ExchangeIdxReparationType type, AppMsg.ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
        {
            string MethodName = "ExchangeIdxObjectReparation::Create";
            ExchangeIdxObjectReparation obj = null;
            String collectionName = "";
            // The collection name is only logged. It is the text after the last '/' of the first
            // server URL, so ".../solr/mbx1" gives "mbx1". It stays empty when the URL is empty.
            if (listOfCIServer?[0]?.cIServerURL.Length > 0)
            {
                collectionName = listOfCIServer[0].cIServerURL.Substring(listOfCIServer[0].cIServerURL.LastIndexOf('/') + 1);
            }
            ExchangeIndexLogger.Logger.DebugLvl(MethodName, 2, String.Format("Repartion type:{0}, SubclientId:{1}, CollectionName:{2}",
                type.ToString(), scInfo.subclientId, collectionName));
            switch (type)
            {
                case AppMsg.ExchangeIdxReparationType.StubCopy:
                    obj = new ExchIdxStubCopyReparation(scInfo, listOfCIServer, inJobId);
                    break;

                case AppMsg.ExchangeIdxReparationType.Path:
                    obj = new ExchangeIdxPathBasedReparation(scInfo, listOfCIServer, inJobId);
                    break;

                case AppMsg.ExchangeIdxReparationType.ModifiedTime:
                    obj = new ExchangeModifiedTimedBasedReparation(scInfo, listOfCIServer, inJobId);
                    break;

                case AppMsg.ExchangeIdxReparationType.RemoveDuplicateMailbox:
                    obj = new ExchangeIdxDuplicateMaiboxReparation(scInfo, listOfCIServer, inJobId);
                    break;
                // An unsupported type is logged and null is returned, so callers must check for
                // null.
                default:
                    ExchangeIndexLogger.Logger.DebugLvl(MethodName,1,"Repartion type is not supported {0}", type);
                    break;
            }

            return obj;
        }

        public virtual void reparate()
        {

        }
    }
}

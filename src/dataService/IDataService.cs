/*
 * Data service contract in which execute writes into a response passed by ref, given a ccn number
 * and a user GUID string. refresh takes no arguments.
 */
using DBBaseClassPlatform;
using DM2ContentIndexingCppSharp;
using DM2ContentIndexingMsg;


using System.Timers;
using CvEntitiesMsg;
using com.pelvevel.biz.exception;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz;
using com.pelvevel.biz.COMPLIANCE;
using DM2WebDB;

namespace com.pelvevel.biz.dataService {
    using Newtonsoft.Json;

    using System.Xml.Serialization;

    public interface IDataService {
        void execute(ref DM2ContentIndexingMsg.DataServiceResp resp, int ccn, string userGUID);
        void refresh();
    }
}
